namespace CalbeRio.AdModule.Dal
{
	/// <summary>
	/// 数据访问层 IIncome 接口类
	/// </summary>
	public partial interface IIncome : IDalBase
	{
	}
}
