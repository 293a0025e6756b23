using System;
using CalbeRio;

namespace ElleRex.ShopModule.Bll
{
	/// <summary>
	/// 入库单类型的Business层接口。
	/// </summary>
	public partial interface IStockIn : IDbObject, IObject, IDisposable
	{
	}
}
