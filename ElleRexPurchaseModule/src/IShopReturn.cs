using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// 门店退货单类型的Business层接口。
	/// </summary>
	public partial interface IShopReturn : IDbObject, IObject, IDisposable
	{
	}
}
