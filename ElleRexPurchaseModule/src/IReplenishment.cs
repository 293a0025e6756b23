using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// 补货单类型的Business层接口。
	/// </summary>
	public partial interface IReplenishment : IDbObject, IObject, IDisposable
	{
	}
}
