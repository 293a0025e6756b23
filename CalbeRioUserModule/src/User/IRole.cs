using System;

namespace CalbeRio.UserModule.User
{
	/// <summary>
	/// 会员角色类型的Business层接口。
	/// </summary>
	public partial interface IRole : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 删除会员的一个角色
		/// </summary>
		void Delete( Guid UserID, Guid RoleID );
	}
}
