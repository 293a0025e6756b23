using CalbeRio;

namespace ElleRex.PurchaseModule.Dal.Supplier
{
	/// <summary>
	/// 数据访问层 IPayment 接口类
	/// </summary>
	public partial interface IPayment : IDalBase
	{
	}
}
