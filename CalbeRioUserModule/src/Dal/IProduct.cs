namespace CalbeRio.UserModule.Dal
{
	/// <summary>
	/// 数据访问层 IProduct 接口类
	/// </summary>
	public partial interface IProduct : IDalBase
	{
	}
}
