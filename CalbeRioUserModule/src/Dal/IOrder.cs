namespace CalbeRio.UserModule.Dal
{
	/// <summary>
	/// 数据访问层 IOrder 接口类
	/// </summary>
	public partial interface IOrder : IDalBase
	{
	}
}
