using System;
using CalbeRio;

namespace ElleRex.StaffModule.Bll
{
	/// <summary>
	/// 部门的Business层接口。
	/// </summary>
	public interface IDepartment : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个部门的位置
		/// </summary>
		/// <param name="from">要移动部门的ID</param>
		/// <param name="to">目标位置的部门ID</param>
		void Move( int from, int to );
	}
}
