using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 权限类型的Business层接口。
	/// </summary>
	public partial interface IPrivilege : IDbObject, IObject, IDisposable
	{
	}
}
