using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// 退货单类型的Business层接口。
	/// </summary>
	public partial interface IReturn : IDbObject, IObject, IDisposable
	{
	}
}
