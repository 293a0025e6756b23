using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Dal.Order
{
	/// <summary>
	/// 数据访问层 IDelivery 接口类
	/// </summary>
	public partial interface IDelivery : IDalBase
	{
	}
}
