using System;

namespace CalbeRio.SystemModule.Dal.Delivery
{
	/// <summary>
	/// 数据访问层 IRegion 接口类
	/// </summary>
	public partial interface IRegion : IDalBase
	{
		#region proto

		/// <summary>
		/// 删除一个快递公司可配送的地区
		/// </summary>
		/// <param name="deliveryID">快递公司编号</param>
		/// <param name="regionID">地区编号</param>
		void Delete( Guid deliveryID, Guid regionID );

		#endregion
	}
}
