using System;
using CalbeRio;

namespace ElleRex.WarehouseModule.Bll
{
	/// <summary>
	/// 仓储角色类型的Business层接口。
	/// </summary>
	public partial interface IRole : IDbObject, IObject, IDisposable
	{
	}
}
