namespace CalbeRio.AdModule.Dal
{
	/// <summary>
	/// 数据访问层 IPosition 接口类
	/// </summary>
	public partial interface IPosition : IDalBase
	{
	}
}
