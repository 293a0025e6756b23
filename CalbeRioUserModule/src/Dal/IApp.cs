namespace CalbeRio.UserModule.Dal
{
	/// <summary>
	/// 数据访问层 IApp 接口类
	/// </summary>
	public partial interface IApp : IDalBase
	{
	}
}
