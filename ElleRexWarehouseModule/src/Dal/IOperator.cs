using CalbeRio;

namespace ElleRex.WarehouseModule.Dal
{
	/// <summary>
	/// 数据访问层 IOperator 接口类
	/// </summary>
	public partial interface IOperator : IDalBase
	{
	}
}
