using System;

namespace CalbeRio.UserModule.Dal.User
{
	/// <summary>
	/// 数据访问层 IRole 接口类
	/// </summary>
	public partial interface IRole : IDalBase
	{
		#region proto

		/// <summary>
		/// 删除会员的一个角色
		/// </summary>
		void Delete( Guid UserID, Guid RoleID );

		#endregion
	}
}
