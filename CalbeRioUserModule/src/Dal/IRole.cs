namespace CalbeRio.UserModule.Dal
{
	/// <summary>
	/// 数据访问层 IRole 接口类
	/// </summary>
	public partial interface IRole : IDalBase
	{
	}
}
