using System;

namespace CalbeRio.UserModule.Dal.User
{
	/// <summary>
	/// 数据访问层 IMoney 接口类
	/// </summary>
	public partial interface IMoney : IDalBase
	{
		#region proto

		/// <summary>
		/// 取会员余额
		/// </summary>
		decimal GetBalance( Guid UserID );

		#endregion
	}
}
