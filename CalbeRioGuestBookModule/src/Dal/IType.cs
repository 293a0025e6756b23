namespace CalbeRio.GuestBookModule.Dal
{
	/// <summary>
	/// 数据访问层 IType 接口类
	/// </summary>
	public partial interface IType : IDalBase
	{
	}
}
