using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Purchase
{
	/// <summary>
	/// 采购单退货明细类型的Business层接口。
	/// </summary>
	public partial interface IReturnDetail : IDbObject, IObject, IDisposable
	{
	}
}
