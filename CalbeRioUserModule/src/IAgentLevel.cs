using System;

namespace CalbeRio.UserModule.Bll
{
	/// <summary>
	/// 代理级别类型的Business层接口。
	/// </summary>
	public partial interface IAgentLevel : IDbObject, IObject, IDisposable
	{
	}
}
