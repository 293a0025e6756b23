using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Dal
{
	/// <summary>
	/// 数据访问层 IGoodsCategory 接口类
	/// </summary>
	public partial interface IGoodsCategory : IDalBase
	{
		#region proto

		/// <summary>
		/// 移动记录的位置
		/// </summary>
		/// <param name="from">要移动记录的ID</param>
		/// <param name="to">目标位置的前一个记录ID</param>
		void Move( int from, int to );

		/// <summary>
		/// 移动推荐记录的位置
		/// </summary>
		/// <param name="from">要移动记录的ID</param>
		/// <param name="to">目标位置的前一个记录ID</param>
		void MoveRecommend( int from, int to );

		/// <summary>
		/// 移动置顶记录的位置
		/// </summary>
		/// <param name="from">要移动记录的ID</param>
		/// <param name="to">目标位置的前一个记录ID</param>
		void MoveHold( int from, int to );

		#endregion
	}
}
