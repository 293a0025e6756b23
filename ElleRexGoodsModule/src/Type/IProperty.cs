using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Type
{
	/// <summary>
	/// 商品类型属性的Business层接口。
	/// </summary>
	public partial interface IProperty : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动记录的位置
		/// </summary>
		/// <param name="from">要移动记录的ID</param>
		/// <param name="to">目标位置的前一个记录ID</param>
		void Move( int from, int to );
	}
}
