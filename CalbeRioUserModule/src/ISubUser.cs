using System;

namespace CalbeRio.UserModule.Bll
{
	/// <summary>
	/// 子帐号类型的Business层接口。
	/// </summary>
	public partial interface ISubUser : IDbObject, IObject, IDisposable
	{
	}
}
