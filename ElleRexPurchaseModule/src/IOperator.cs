using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// 采购员类型的Business层接口。
	/// </summary>
	public partial interface IOperator : IDbObject, IObject, IDisposable
	{
	}
}
