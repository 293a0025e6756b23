using CalbeRio;

namespace ElleRex.StaffModule.Dal
{
	/// <summary>
	/// 数据访问层 IDepartment 接口类
	/// </summary>
	public interface IDepartment : IDalBase
	{
		/// <summary>
		/// 移动一个部门的位置
		/// </summary>
		/// <param name="from">要移动部门的ID</param>
		/// <param name="to">目标位置的部门ID</param>
		void Move( int from, int to );
	}
}
