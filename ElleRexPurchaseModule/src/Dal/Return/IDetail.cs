using CalbeRio;

namespace ElleRex.PurchaseModule.Dal.Return
{
	/// <summary>
	/// 数据访问层 IDetail 接口类
	/// </summary>
	public partial interface IDetail : IDalBase
	{
	}
}
