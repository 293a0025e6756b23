using System;
using System.Collections.Generic;
using CalbeRio;

namespace ElleRex.WarehouseModule.Bll
{
	/// <summary>
	/// 出库单类型的Business层接口。
	/// </summary>
	public partial interface IStockOut : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 已审核，通知配送
		/// </summary>
		/// <param name="id">编号</param>
		/// <param name="data">配送信息</param>
		void Deliver( int id, Dictionary<string, object> data );

		/// <summary>
		/// 确认收货
		/// </summary>
		/// <param name="id">编号</param>
		/// <param name="data">收货信息</param>
		void ConfirmReceive( int id, Dictionary<string, object> data );

		/// <summary>
		/// 上传运单
		/// </summary>
		/// <param name="fieldName">上传字段名</param>
		/// <param name="uploadFile">上传文件路径</param>
		/// <param name="isLast">是否保存之后的调用</param>
		void UploadWaybill( string fieldName, ref string uploadFile, bool isLast );
	}
}
