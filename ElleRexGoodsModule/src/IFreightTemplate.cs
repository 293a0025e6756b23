using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 运费模板的Business层接口。
	/// </summary>
	public partial interface IFreightTemplate : IDbObject, IObject, IDisposable
	{
	}
}
