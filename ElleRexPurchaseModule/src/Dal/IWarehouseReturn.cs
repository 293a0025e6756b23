using CalbeRio;

namespace ElleRex.PurchaseModule.Dal
{
	/// <summary>
	/// 数据访问层 IWarehouseReturn 接口类
	/// </summary>
	public partial interface IWarehouseReturn : IDalBase
	{
	}
}
