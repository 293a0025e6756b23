using System;

namespace CalbeRio.AdModule.Bll
{
	/// <summary>
	/// 广告子实例类型的Business层接口。
	/// </summary>
	public partial interface ISubInstance : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 回收子实例
		/// </summary>
		/// <param name="id">子实例编号</param>
		void Recycle( int id );

		/// <summary>
		/// 还原子实例
		/// </summary>
		/// <param name="id">子实例编号</param>
		void Recover( int id );
	}
}
