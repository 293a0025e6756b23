using System;

namespace CalbeRio.SystemModule.Channel
{
	/// <summary>
	/// 栏目关联实例类型的Business层接口。
	/// </summary>
	public partial interface IExtraInstance : IDbObject, IObject, IDisposable
	{
	}
}
