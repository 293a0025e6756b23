using System;

namespace CalbeRio.SystemModule.Dal.Channel
{
	/// <summary>
	/// 数据访问层 IExtraInstance 接口类
	/// </summary>
	public partial interface IExtraInstance : IDalBase
	{
	}
}
