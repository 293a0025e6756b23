using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Return
{
	/// <summary>
	/// 退货单明细类型的Business层接口。
	/// </summary>
	public partial interface IDetail : IDbObject, IObject, IDisposable
	{
	}
}
