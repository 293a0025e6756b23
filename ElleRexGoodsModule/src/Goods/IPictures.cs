using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Goods
{
	/// <summary>
	/// 商品图片的Business层接口。
	/// </summary>
	public partial interface IPictures : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 上传图片
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadPicture( string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 上传缩略图
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadThumbnail( string fieldName, ref string uploadFile, bool isLast );
	}
}
