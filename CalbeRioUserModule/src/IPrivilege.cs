using System;

namespace CalbeRio.UserModule.Bll
{
	/// <summary>
	/// 会员权限类型的Business层接口。
	/// </summary>
	public partial interface IPrivilege : IDbObject, IObject, IDisposable
	{
	}
}
