using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Dal.Order
{
	/// <summary>
	/// 数据访问层 IDetail 接口类
	/// </summary>
	public partial interface IDetail : IDalBase
	{
		#region proto

		/// <summary>
		/// 删除订单中的某个商品
		/// </summary>
		/// <param name="orderID">订单ID</param>
		/// <param name="goodsID">商品ID</param>
		void Delete( Guid orderID, Guid goodsID );

		#endregion
	}
}
