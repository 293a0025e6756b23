using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Dal
{
	/// <summary>
	/// 数据访问层 IUserPrice 接口类
	/// </summary>
	public partial interface IUserPrice : IDalBase
	{
		#region proto

		/// <summary>
		/// 设置会员价格
		/// </summary>
		/// <param name="goodsID">商品ID</param>
		/// <param name="roleID">会员角色ID</param>
		/// <param name="price">价格</param>
		void Set( Guid goodsID, Guid roleID, decimal price );

		/// <summary>
		/// 删除会员价格
		/// </summary>
		/// <param name="goodsID">商品ID</param>
		/// <param name="roleID">会员角色ID</param>
		void Delete( Guid goodsID, Guid roleID );

		#endregion
	}
}
