using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Contract
{
	/// <summary>
	/// 合同货物类型的Business层接口。
	/// </summary>
	public partial interface IGoods : IDbObject, IObject, IDisposable
	{
	}
}
