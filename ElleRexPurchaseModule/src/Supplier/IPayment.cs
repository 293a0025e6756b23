using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Supplier
{
	/// <summary>
	/// 供应商收款账户类型的Business层接口。
	/// </summary>
	public partial interface IPayment : IDbObject, IObject, IDisposable
	{
	}
}
