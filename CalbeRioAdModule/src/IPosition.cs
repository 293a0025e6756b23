using System;

namespace CalbeRio.AdModule.Bll
{
	/// <summary>
	/// 广告位类型的Business层接口。
	/// </summary>
	public partial interface IPosition : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 回收广告位
		/// </summary>
		/// <param name="id">广告位编号</param>
		void Recycle( int id );

		/// <summary>
		/// 还原广告位
		/// </summary>
		/// <param name="id">广告位编号</param>
		void Recover( int id );
	}
}
