using System.Collections.Generic;
using CalbeRio;

namespace ElleRex.WarehouseModule.Dal
{
	/// <summary>
	/// 数据访问层 IStockOut 接口类
	/// </summary>
	public partial interface IStockOut : IDalBase
	{
		#region proto

		/// <summary>
		/// 已审核，通知配送：记下配送信息，按出库单明细减少库存
		/// </summary>
		/// <param name="id">编号</param>
		/// <param name="data">配送信息</param>
		void Deliver( int id, Dictionary<string, object> data );

		#endregion
	}
}
