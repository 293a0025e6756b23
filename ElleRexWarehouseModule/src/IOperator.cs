using System;
using CalbeRio;

namespace ElleRex.WarehouseModule.Bll
{
	/// <summary>
	/// 仓储人员类型的Business层接口。
	/// </summary>
	public partial interface IOperator : IDbObject, IObject, IDisposable
	{
	}
}
