using CalbeRio;

namespace ElleRex.PurchaseModule.Dal
{
	/// <summary>
	/// 数据访问层 ISupplier 接口类
	/// </summary>
	public partial interface ISupplier : IDalBase
	{
	}
}
