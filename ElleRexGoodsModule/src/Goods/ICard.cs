using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Goods
{
	/// <summary>
	/// 商品卡密的Business层接口。
	/// </summary>
	public partial interface ICard : IDbObject, IObject, IDisposable
	{
	}
}
