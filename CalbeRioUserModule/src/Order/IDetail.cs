using System;
using System.Collections.Generic;

namespace CalbeRio.UserModule.Order
{
	/// <summary>
	/// 订单明细类型的Business层接口。
	/// </summary>
	public partial interface IDetail : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 按订单和产品修改明细
		/// </summary>
		void Modify( Guid orderID, Guid productID, Dictionary<string, object> changes );

		/// <summary>
		/// 按订单和产品删除明细
		/// </summary>
		void Delete( Guid orderID, Guid productID );
	}
}
