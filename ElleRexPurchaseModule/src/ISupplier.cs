using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// 供应商类型的Business层接口。
	/// </summary>
	public partial interface ISupplier : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 删除时，仅进行标记
		/// </summary>
		void Recycle( int id );

		/// <summary>
		/// 恢复回收站中的供应商
		/// </summary>
		void Recover( int id );
	}
}
