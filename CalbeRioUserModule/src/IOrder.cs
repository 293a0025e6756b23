using System;
using System.Collections.Generic;

namespace CalbeRio.UserModule.Bll
{
	/// <summary>
	/// 订单类型的Business层接口。
	/// </summary>
	public partial interface IOrder : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 受理
		/// </summary>
		void Accept( int id );

		/// <summary>
		/// 付款
		/// </summary>
		void Pay( int id, Dictionary<string, object> data );

		/// <summary>
		/// 退款
		/// </summary>
		void Refund( int id, Dictionary<string, object> data );

		/// <summary>
		/// 发货
		/// </summary>
		void Deliver( int id, Dictionary<string, object> data );

		/// <summary>
		/// 退货
		/// </summary>
		void Return( int id, Dictionary<string, object> data );

		/// <summary>
		/// 完成
		/// </summary>
		void Finish( int id, DateTime? startTime );

		/// <summary>
		/// 取消
		/// </summary>
		void Cancel( int id );

		/// <summary>
		/// 归档
		/// </summary>
		void Archive( int id );

		/// <summary>
		/// 续费
		/// </summary>
		void Renew( int id, Dictionary<string, object> data );
	}
}
