using CalbeRio;

namespace ElleRex.WarehouseModule.Dal
{
	/// <summary>
	/// 数据访问层 IStock 接口类
	/// </summary>
	public partial interface IStock : IDalBase
	{
	}
}
