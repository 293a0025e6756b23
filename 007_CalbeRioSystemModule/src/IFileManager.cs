using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 文件夹类型的Business层接口。
	/// </summary>
	public partial interface IFileManager : IObject, IDisposable
	{
		/// <summary>
		/// 创建文件夹
		/// </summary>
		void CreateFolder( string path );

		/// <summary>
		/// 删除文件夹或文件
		/// </summary>
		void Delete( string path );

		/// <summary>
		/// 重命名文件或文件夹
		/// </summary>
		void Rename( string from, string to );

		/// <summary>
		/// 移动文件夹或文件
		/// </summary>
		void Move( string from, string to );

		/// <summary>
		/// 复制文件夹或文件
		/// </summary>
		void Copy( string from, string to );

		/// <summary>
		/// 压缩文件夹
		/// </summary>
		void Zip( string from, string to );

		/// <summary>
		/// 解压文件
		/// </summary>
		void UnZip( string from, string to );

		/// <summary>
		/// 列表
		/// </summary>
		/// <param name="page">页数</param>
		/// <param name="pageSize">每页大小</param>
		/// <param name="condition">查询条件</param>
		/// <param name="sort">排序表达式</param>
		/// <returns>返回文件列表</returns>
		DataTable List( int page, int pageSize, string condition, string sort );

		/// <summary>
		/// 检索总记录数。
		/// </summary>
		/// <param name="condition">查询条件，Where子句字符串</param>
		/// <returns>返回记录总数</returns>
		int GetRecordCount( string condition );
		
		/// <summary>
		/// 上传文件
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void Upload( string fieldName, ref string uploadFile, bool isLast );
	}
}
