using System;
using CalbeRio;

namespace ElleRex.PurchaseModule.Bll
{
	/// <summary>
	/// 合同类型的Business层接口。
	/// </summary>
	public partial interface IContract : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 上传合同文件
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadFile( string fieldName, ref string uploadFile, bool isLast );
	}
}
