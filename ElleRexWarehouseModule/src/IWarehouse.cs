using System;
using CalbeRio;

namespace ElleRex.WarehouseModule.Bll
{
	/// <summary>
	/// 仓库类型的Business层接口。
	/// </summary>
	public partial interface IWarehouse : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 放入回收站
		/// </summary>
		/// <param name="id">编号</param>
		void Recycle( int id );

		/// <summary>
		/// 从回收站恢复
		/// </summary>
		/// <param name="id">编号</param>
		void Recover( int id );
	}
}
