using System;
using CalbeRio;

namespace ElleRex.ShopModule.Bll
{
	/// <summary>
	/// 门店类型的Business层接口。
	/// </summary>
	public partial interface IShop : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 删除时，仅进行标记
		/// </summary>
		void Recycle(int id);

		/// <summary>
		/// 恢复回收站中的门店
		/// </summary>
		void Recover(int id);
	}
}
