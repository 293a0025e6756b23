using CalbeRio;

namespace ElleRex.ShopModule.Dal
{
	/// <summary>
	/// 数据访问层 IStockIn 接口类
	/// </summary>
	public partial interface IStockIn : IDalBase
	{
	}
}
