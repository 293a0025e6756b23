using System;

namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 ILanguage 接口类
	/// </summary>
	public partial interface ILanguage : IDalBase
	{
	}
}
