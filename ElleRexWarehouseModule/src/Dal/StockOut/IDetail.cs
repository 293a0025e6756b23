using CalbeRio;

namespace ElleRex.WarehouseModule.Dal.StockOut
{
	/// <summary>
	/// 数据访问层 IDetail 接口类
	/// </summary>
	public partial interface IDetail : IDalBase
	{
	}
}
