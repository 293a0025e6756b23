using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Supplier
{
	/// <summary>
	/// 供应商地址类型的Business层接口。
	/// </summary>
	public partial interface IAddresses : IDbObject, IObject, IDisposable
	{
	}
}
