namespace CalbeRio.UserModule.Dal
{
	/// <summary>
	/// 数据访问层 ICombo 接口类
	/// </summary>
	public partial interface ICombo : IDalBase
	{
	}
}
