using CalbeRio;

namespace ElleRex.PurchaseModule.Dal.Contract
{
	/// <summary>
	/// 数据访问层 IGoods 接口类
	/// </summary>
	public partial interface IGoods : IDalBase
	{
	}
}
