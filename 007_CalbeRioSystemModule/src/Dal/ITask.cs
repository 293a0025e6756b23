using System;

namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 ITask 接口类
	/// </summary>
	public partial interface ITask : IDalBase
	{
	}
}
