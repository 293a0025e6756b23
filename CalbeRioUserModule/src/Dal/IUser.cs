using System.Collections.Generic;

namespace CalbeRio.UserModule.Dal
{
	/// <summary>
	/// 数据访问层 IUser 接口类
	/// </summary>
	public partial interface IUser : IDalBase
	{
		#region proto

		/// <summary>
		/// 按会员名和加密后的密码取会员，没有时返回null
		/// </summary>
		Dictionary<string, object> Login( string name, string password );

		#endregion
	}
}
