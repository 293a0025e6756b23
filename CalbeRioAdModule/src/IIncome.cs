using System;

namespace CalbeRio.AdModule.Bll
{
	/// <summary>
	/// 广告收入类型的Business层接口。
	/// </summary>
	public partial interface IIncome : IDbObject, IObject, IDisposable
	{
	}
}
