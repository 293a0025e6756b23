using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Dal.Type
{
	/// <summary>
	/// 数据访问层 ISpec 接口类
	/// </summary>
	public partial interface ISpec : IDalBase
	{
		#region proto

		/// <summary>
		/// 移动记录的位置
		/// </summary>
		/// <param name="from">要移动记录的ID</param>
		/// <param name="to">目标位置的前一个记录ID</param>
		void Move( int from, int to );

		#endregion
	}
}
