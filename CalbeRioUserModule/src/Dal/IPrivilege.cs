namespace CalbeRio.UserModule.Dal
{
	/// <summary>
	/// 数据访问层 IPrivilege 接口类
	/// </summary>
	public partial interface IPrivilege : IDalBase
	{
	}
}
