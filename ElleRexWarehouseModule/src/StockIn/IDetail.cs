using System;
using CalbeRio;

namespace ElleRex.WarehouseModule.StockIn
{
	/// <summary>
	/// 入库单明细类型的Business层接口。
	/// </summary>
	public partial interface IDetail : IDbObject, IObject, IDisposable
	{
	}
}
