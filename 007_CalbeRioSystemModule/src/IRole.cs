using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 管理角色类型的Business层接口。
	/// </summary>
	public partial interface IRole : IDbObject, IObject, IDisposable
	{
	}
}
