using CalbeRio;

namespace ElleRex.StaffModule.Dal
{
	/// <summary>
	/// 数据访问层 IDegree 接口类
	/// </summary>
	public interface IDegree : IDalBase
	{
		/// <summary>
		/// 移动一个学历的位置
		/// </summary>
		/// <param name="from">要移动学历的ID</param>
		/// <param name="to">目标位置的学历ID</param>
		void Move( int from, int to );
	}
}
