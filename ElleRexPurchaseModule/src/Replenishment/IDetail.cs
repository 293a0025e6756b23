using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Replenishment
{
	/// <summary>
	/// 补货单明细类型的Business层接口。
	/// </summary>
	public partial interface IDetail : IDbObject, IObject, IDisposable
	{
	}
}
