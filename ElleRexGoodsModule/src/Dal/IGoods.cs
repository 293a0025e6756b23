using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Dal
{
	/// <summary>
	/// 数据访问层 IGoods 接口类
	/// </summary>
	public partial interface IGoods : IDalBase
	{
		#region proto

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

		/// <summary>
		/// 点击数加1
		/// </summary>
		/// <param name="id">记录ID</param>
		void IncrementHitCount( int id );

		/// <summary>
		/// 顶一下
		/// </summary>
		/// <param name="id">记录ID</param>
		void IncrementUp( int id );

		/// <summary>
		/// 踩一下
		/// </summary>
		/// <param name="id">记录ID</param>
		void IncrementDown( int id );

		/// <summary>
		/// 取点击数
		/// </summary>
		/// <param name="id">记录ID</param>
		int GetHitCount( int id );

		/// <summary>
		/// 取顶数
		/// </summary>
		/// <param name="id">记录ID</param>
		int GetUp( int id );

		/// <summary>
		/// 取踩数
		/// </summary>
		/// <param name="id">记录ID</param>
		int GetDown( int id );

		/// <summary>
		/// 替换字段内容
		/// </summary>
		/// <param name="property">字段名</param>
		/// <param name="from">原内容</param>
		/// <param name="to">新内容</param>
		void Replace( string property, string from, string to );

		#endregion
	}
}
