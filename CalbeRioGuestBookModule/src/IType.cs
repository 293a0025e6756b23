using System;

namespace CalbeRio.GuestBookModule.Interface
{
	/// <summary>
	/// 留言类型的Business层接口。
	/// </summary>
	public partial interface IType : IDbObject, IObject, IDisposable
	{
	}
}
