using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Dal.Order.Delivery
{
	/// <summary>
	/// 数据访问层 IDetail 接口类
	/// </summary>
	public partial interface IDetail : IDalBase
	{
	}
}
