using System;

namespace CalbeRio.UserModule.User
{
	/// <summary>
	/// 会员资金类型的Business层接口。
	/// </summary>
	public partial interface IMoney : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 取会员可用余额
		/// </summary>
		decimal GetBalance( Guid UserID );

		/// <summary>
		/// 取会员全部余额
		/// </summary>
		decimal GetAllBalance( Guid UserID );

		/// <summary>
		/// 在线充值，返回提交到支付网关的表单
		/// </summary>
		string OnlineRecharge();
	}
}
