using CalbeRio;

namespace ElleRex.PurchaseModule.Dal
{
	/// <summary>
	/// 数据访问层 IShopReturn 接口类
	/// </summary>
	public partial interface IShopReturn : IDalBase
	{
	}
}
