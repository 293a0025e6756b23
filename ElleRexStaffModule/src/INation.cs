using System;
using CalbeRio;

namespace ElleRex.StaffModule.Bll
{
	/// <summary>
	/// 民族的Business层接口。
	/// </summary>
	public interface INation : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个民族的位置
		/// </summary>
		/// <param name="from">要移动民族的ID</param>
		/// <param name="to">目标位置的民族ID</param>
		void Move( int from, int to );
	}
}
