using System;

namespace CalbeRio.AdModule.Type
{
	/// <summary>
	/// 广告类型的Business层接口。
	/// </summary>
	public partial interface IType : CalbeRio.AdModule.Bll.IType, IObject, IDisposable
	{
	}
}
