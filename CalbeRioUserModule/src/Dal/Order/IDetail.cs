using System;
using System.Collections.Generic;

namespace CalbeRio.UserModule.Dal.Order
{
	/// <summary>
	/// 数据访问层 IDetail 接口类
	/// </summary>
	public partial interface IDetail : IDalBase
	{
		#region proto

		/// <summary>
		/// 按订单和产品修改明细
		/// </summary>
		void Modify( Guid orderID, Guid productID, Dictionary<string, object> changes );

		/// <summary>
		/// 按订单和产品删除明细
		/// </summary>
		void Delete( Guid orderID, Guid productID );

		#endregion
	}
}
