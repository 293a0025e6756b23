using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Purchase
{
	/// <summary>
	/// 采购单明细类型的Business层接口。
	/// </summary>
	public partial interface IDetail : IDbObject, IObject, IDisposable
	{
	}
}
