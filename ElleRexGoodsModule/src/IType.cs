using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule
{
	/// <summary>
	/// 商品类型的Business层接口。
	/// </summary>
	public partial interface IType : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 检查类型编号是否存在
		/// </summary>
		/// <param name="no">类型编号</param>
		bool IsNoExist( string no );
	}
}
