using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 卡密的Business层接口。
	/// </summary>
	public partial interface ICard : ElleRex.GoodsModule.Goods.ICard, IDbObject, IObject, IDisposable
	{
	}
}
