using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Order.Delivery
{
	/// <summary>
	/// 配送详情的Business层接口。
	/// </summary>
	public partial interface IDetail : IDbObject, IObject, IDisposable
	{
	}
}
