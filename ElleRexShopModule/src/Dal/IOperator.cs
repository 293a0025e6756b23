using CalbeRio;

namespace ElleRex.ShopModule.Dal
{
	/// <summary>
	/// 数据访问层 IOperator 接口类
	/// </summary>
	public partial interface IOperator : IDalBase
	{
	}
}
