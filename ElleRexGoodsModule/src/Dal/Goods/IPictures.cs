using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Dal.Goods
{
	/// <summary>
	/// 数据访问层 IPictures 接口类
	/// </summary>
	public partial interface IPictures : IDalBase
	{
	}
}
