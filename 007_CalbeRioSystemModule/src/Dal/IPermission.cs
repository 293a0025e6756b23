using System;

namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 IPermission 接口类
	/// </summary>
	public partial interface IPermission : IDalBase
	{
	}
}
