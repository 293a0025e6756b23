using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 收藏的Business层接口。
	/// </summary>
	public partial interface ICollect : IDbObject, IObject, IDisposable
	{
	}
}
