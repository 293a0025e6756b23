using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 收货地址的Business层接口。
	/// </summary>
	public partial interface IAddress : IDbObject, IObject, IDisposable
	{
	}
}
