using CalbeRio;

namespace ElleRex.StaffModule.Dal
{
	/// <summary>
	/// 数据访问层 IParty 接口类
	/// </summary>
	public interface IParty : IDalBase
	{
		/// <summary>
		/// 移动一个政治面貌的位置
		/// </summary>
		/// <param name="from">要移动政治面貌的ID</param>
		/// <param name="to">目标位置的政治面貌ID</param>
		void Move( int from, int to );
	}
}
