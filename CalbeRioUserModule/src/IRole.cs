using System;

namespace CalbeRio.UserModule.Bll
{
	/// <summary>
	/// 会员角色定义类型的Business层接口。
	/// </summary>
	public partial interface IRole : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 编号是否不存在
		/// </summary>
		/// <param name="no">编号</param>
		bool IsNoExist( string no );
	}
}
