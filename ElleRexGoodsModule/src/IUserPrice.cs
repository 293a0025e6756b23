using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 会员价格的Business层接口。
	/// </summary>
	public partial interface IUserPrice : IDbObject, IObject, IDisposable
	{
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
	}
}
