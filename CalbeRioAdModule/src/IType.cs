using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.AdModule.Bll
{
	/// <summary>
	/// 广告类型的Business层接口。
	/// </summary>
	public partial interface IType : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 列出广告类型
		/// </summary>
		/// <param name="page">页码，为 -1 时列出全部</param>
		/// <param name="pageSize">页大小，为 -1 时列出全部</param>
		/// <param name="condition">条件</param>
		/// <param name="sort">排序</param>
		DataTable List( int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort );

		/// <summary>
		/// 获取广告类型的数量
		/// </summary>
		/// <param name="condition">条件</param>
		int GetRecordCount( Dictionary<string, object> condition );

		/// <summary>
		/// 上传模板
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadTemplate( string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 找出目录下的全部文件
		/// </summary>
		/// <param name="files">文件列表</param>
		/// <param name="path">目录</param>
		void FindAllFile( List<string> files, string path );
	}
}
