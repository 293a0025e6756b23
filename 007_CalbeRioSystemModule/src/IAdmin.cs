using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 管理员类型的Business层接口。
	/// </summary>
	public partial interface IAdmin : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 删除时，仅进行标记
		/// </summary>
		void Recycle(int id);

		/// <summary>
		/// 恢复回收站中的管理员
		/// </summary>
		void Recover(int id);

		/// <summary>
		/// 登录
		/// </summary>
		/// <param name="name">账户</param>
		/// <param name="password">登录密码</param>
		/// <param name="minutes">登录持久时间 0 代表当次浏览器会话</param>
		/// <param name="checkCode">验证码</param>
		void Login( string name, string password, int minutes, string checkCode );
	}
}
