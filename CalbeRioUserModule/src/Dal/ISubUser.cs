namespace CalbeRio.UserModule.Dal
{
	/// <summary>
	/// 数据访问层 ISubUser 接口类
	/// </summary>
	public partial interface ISubUser : IDalBase
	{
	}
}
