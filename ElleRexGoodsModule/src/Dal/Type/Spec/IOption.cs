using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Dal.Type.Spec
{
	/// <summary>
	/// 数据访问层 IOption 接口类
	/// </summary>
	public partial interface IOption : IDalBase
	{
	}
}
