using System;

namespace CalbeRio.SystemModule.Bll
{
	/// <summary>
	/// 权限验证类型的Business层接口。
	/// </summary>
	public partial interface IPermission : IDbObject, IObject, IDisposable
	{
	}
}
