using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 品牌的Business层接口。
	/// </summary>
	public partial interface IBrand : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 上传Logo
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadLogo( string fieldName, ref string uploadFile, bool isLast );
	}
}
