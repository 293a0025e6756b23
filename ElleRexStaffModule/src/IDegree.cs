using System;
using CalbeRio;

namespace ElleRex.StaffModule.Bll
{
	/// <summary>
	/// 学历的Business层接口。
	/// </summary>
	public interface IDegree : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个学历的位置
		/// </summary>
		/// <param name="from">要移动学历的ID</param>
		/// <param name="to">目标位置的学历ID</param>
		void Move( int from, int to );
	}
}
