using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// 采购单类型的Business层接口。
	/// </summary>
	public partial interface IPurchase : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 验收采购单
		/// </summary>
		/// <param name="id">采购单ID</param>
		/// <param name="data">要记录的属性</param>
		void Accept( int id, System.Collections.Generic.Dictionary<string, object> data );

		/// <summary>
		/// 向供应商绑定的会员付款
		/// </summary>
		/// <param name="id">采购单ID</param>
		/// <param name="data">要记录的属性</param>
		void Pay( int id, System.Collections.Generic.Dictionary<string, object> data );

		/// <summary>
		/// 供应商退款
		/// </summary>
		/// <param name="id">采购单ID</param>
		/// <param name="data">要记录的属性</param>
		void Refund( int id, System.Collections.Generic.Dictionary<string, object> data );

		/// <summary>
		/// 发货
		/// </summary>
		/// <param name="id">采购单ID</param>
		/// <param name="data">要记录的属性</param>
		void Deliver( int id, System.Collections.Generic.Dictionary<string, object> data );

		/// <summary>
		/// 确认收货
		/// </summary>
		/// <param name="id">采购单ID</param>
		/// <param name="data">要记录的属性</param>
		void ConfirmReceive( int id, System.Collections.Generic.Dictionary<string, object> data );

		/// <summary>
		/// 上传验收单
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadAcceptbill( string fieldName, ref string uploadFile, bool isLast );
	}
}
