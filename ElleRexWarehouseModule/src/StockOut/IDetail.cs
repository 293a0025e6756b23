using System;
using CalbeRio;

namespace ElleRex.WarehouseModule.StockOut
{
	/// <summary>
	/// 出库单明细类型的Business层接口。
	/// </summary>
	public partial interface IDetail : IDbObject, IObject, IDisposable
	{
	}
}
