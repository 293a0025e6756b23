using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Purchase.Delivery
{
	/// <summary>
	/// 采购单发货明细类型的Business层接口。
	/// </summary>
	public partial interface IDetail : IDbObject, IObject, IDisposable
	{
	}
}
