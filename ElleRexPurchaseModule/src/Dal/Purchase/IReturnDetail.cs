using CalbeRio;

namespace ElleRex.PurchaseModule.Dal.Purchase
{
	/// <summary>
	/// 数据访问层 IReturnDetail 接口类
	/// </summary>
	public partial interface IReturnDetail : IDalBase
	{
	}
}
