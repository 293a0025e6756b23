using CalbeRio;

namespace ElleRex.WarehouseModule.Dal
{
	/// <summary>
	/// 数据访问层 IWarehouse 接口类
	/// </summary>
	public partial interface IWarehouse : IDalBase
	{
	}
}
