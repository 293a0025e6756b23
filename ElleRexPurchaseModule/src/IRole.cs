using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// 采购角色类型的Business层接口。
	/// </summary>
	public partial interface IRole : IDbObject, IObject, IDisposable
	{
	}
}
