using CalbeRio;

namespace ElleRex.ShopModule.Dal
{
	/// <summary>
	/// 数据访问层 IShop 接口类
	/// </summary>
	public partial interface IShop : IDalBase
	{
	}
}
