using CalbeRio;

namespace ElleRex.PurchaseModule.Dal.Supplier
{
	/// <summary>
	/// 数据访问层 IAddresses 接口类
	/// </summary>
	public partial interface IAddresses : IDalBase
	{
	}
}
