using CalbeRio;

namespace ElleRex.PurchaseModule.Dal
{
	/// <summary>
	/// 数据访问层 IOperator 接口类
	/// </summary>
	public partial interface IOperator : IDalBase
	{
	}
}
