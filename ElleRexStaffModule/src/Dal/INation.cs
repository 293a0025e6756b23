using CalbeRio;

namespace ElleRex.StaffModule.Dal
{
	/// <summary>
	/// 数据访问层 INation 接口类
	/// </summary>
	public interface INation : IDalBase
	{
		/// <summary>
		/// 移动一个民族的位置
		/// </summary>
		/// <param name="from">要移动民族的ID</param>
		/// <param name="to">目标位置的民族ID</param>
		void Move( int from, int to );
	}
}
