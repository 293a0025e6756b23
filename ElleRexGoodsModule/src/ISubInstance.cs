using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 子实例的Business层接口。
	/// </summary>
	public partial interface ISubInstance : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 放入回收站
		/// </summary>
		/// <param name="id">记录ID</param>
		void Recycle( int id );

		/// <summary>
		/// 从回收站还原
		/// </summary>
		/// <param name="id">记录ID</param>
		void Recover( int id );
	}
}
