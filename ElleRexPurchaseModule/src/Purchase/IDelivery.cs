using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Purchase
{
	/// <summary>
	/// 采购单发货单类型的Business层接口。
	/// </summary>
	public partial interface IDelivery : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 上传运单
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadWaybill( string fieldName, ref string uploadFile, bool isLast );
	}
}
