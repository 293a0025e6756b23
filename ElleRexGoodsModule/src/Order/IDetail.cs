using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Order
{
	/// <summary>
	/// 订单详情的Business层接口。
	/// </summary>
	public partial interface IDetail : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 删除订单中的某个商品
		/// </summary>
		/// <param name="orderID">订单ID</param>
		/// <param name="goodsID">商品ID</param>
		void Delete( Guid orderID, Guid goodsID );

		/// <summary>
		/// 设置订单商品的文件
		/// </summary>
		/// <param name="id">实体ID</param>
		/// <param name="auto">是否自动复制商品文件</param>
		/// <param name="file">文件路径</param>
		void SetFile( int id, bool auto, string file );
	}
}
