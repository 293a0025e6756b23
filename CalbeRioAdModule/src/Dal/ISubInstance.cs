namespace CalbeRio.AdModule.Dal
{
	/// <summary>
	/// 数据访问层 ISubInstance 接口类
	/// </summary>
	public partial interface ISubInstance : IDalBase
	{
	}
}
