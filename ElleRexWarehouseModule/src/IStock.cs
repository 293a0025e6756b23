using System;
using CalbeRio;

namespace ElleRex.WarehouseModule.Bll
{
	/// <summary>
	/// 库存类型的Business层接口。
	/// </summary>
	public partial interface IStock : IDbObject, IObject, IDisposable
	{
	}
}
