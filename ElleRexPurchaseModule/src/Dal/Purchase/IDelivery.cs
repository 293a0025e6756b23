using CalbeRio;

namespace ElleRex.PurchaseModule.Dal.Purchase
{
	/// <summary>
	/// 数据访问层 IDelivery 接口类
	/// </summary>
	public partial interface IDelivery : IDalBase
	{
	}
}
