using System;
using CalbeRio;

namespace ElleRex.ShopModule.Bll
{
	/// <summary>
	/// 操作员类型的Business层接口。
	/// </summary>
	public partial interface IOperator : IDbObject, IObject, IDisposable
	{
	}
}
