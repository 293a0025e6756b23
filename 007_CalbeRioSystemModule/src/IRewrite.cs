using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 重写规则类型的Business层接口。
	/// </summary>
	public partial interface IRewrite : IDbObject, IObject, IDisposable
	{
	}
}
