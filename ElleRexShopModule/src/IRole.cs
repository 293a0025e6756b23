using System;
using CalbeRio;

namespace ElleRex.ShopModule.Bll
{
	/// <summary>
	/// 角色类型的Business层接口。
	/// </summary>
	public partial interface IRole : IDbObject, IObject, IDisposable
	{
	}
}
