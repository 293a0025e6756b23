using CalbeRio;

namespace ElleRex.StaffModule.Dal
{
	/// <summary>
	/// 数据访问层 IStaff 接口类
	/// </summary>
	public interface IStaff : IDalBase
	{
	}
}
