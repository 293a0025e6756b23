using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// 仓库退货单类型的Business层接口。
	/// </summary>
	public partial interface IWarehouseReturn : IDbObject, IObject, IDisposable
	{
	}
}
