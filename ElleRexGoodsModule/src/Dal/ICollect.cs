using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Dal
{
	/// <summary>
	/// 数据访问层 ICollect 接口类
	/// </summary>
	public partial interface ICollect : IDalBase
	{
	}
}
