using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 订单的Business层接口。
	/// </summary>
	public partial interface IOrder : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 确认接单
		/// </summary>
		/// <param name="id">记录ID</param>
		void Accept( int id );

		/// <summary>
		/// 付款
		/// </summary>
		/// <param name="id">实体ID</param>
		/// <param name="data">付款信息（付款额、付款时间、备注）</param>
		void Pay( int id, Dictionary<string, object> data );

		/// <summary>
		/// 退款
		/// </summary>
		/// <param name="id">实体ID</param>
		/// <param name="data">退款信息（退款额、退款时间、备注）</param>
		void Refund( int id, Dictionary<string, object> data );

		/// <summary>
		/// 发货
		/// </summary>
		/// <param name="id">实体ID</param>
		/// <param name="data">发货信息（发货时间、备注）</param>
		void Deliver( int id, Dictionary<string, object> data );

		/// <summary>
		/// 退货
		/// </summary>
		/// <param name="id">实体ID</param>
		/// <param name="data">退货信息（退货时间、备注）</param>
		void Return( int id, Dictionary<string, object> data );

		/// <summary>
		/// 完成交易
		/// </summary>
		/// <param name="id">实体ID</param>
		/// <param name="startTime">开始时间</param>
		void Finish( int id, DateTime? startTime );

		/// <summary>
		/// 取消订单
		/// </summary>
		/// <param name="id">记录ID</param>
		void Cancel( int id );

		/// <summary>
		/// 归档订单
		/// </summary>
		/// <param name="id">记录ID</param>
		void Archive( int id );

		/// <summary>
		/// 确认收货
		/// </summary>
		/// <param name="id">实体ID</param>
		/// <param name="data">确认收货时间</param>
		void ConfirmReceive( int id, Dictionary<string, object> data );
	}
}
