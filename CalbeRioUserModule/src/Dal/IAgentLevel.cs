namespace CalbeRio.UserModule.Dal
{
	/// <summary>
	/// 数据访问层 IAgentLevel 接口类
	/// </summary>
	public partial interface IAgentLevel : IDalBase
	{
	}
}
