using CalbeRio;

namespace ElleRex.WarehouseModule.Dal
{
	/// <summary>
	/// 数据访问层 IRole 接口类
	/// </summary>
	public partial interface IRole : IDalBase
	{
	}
}
