using System;
using System.Data;

namespace CalbeRio.AdModule.Type
{
	/// <summary>
	/// 广告类型资源的Business层接口。
	/// </summary>
	public partial interface IResource : IObject, IDisposable
	{
		/// <summary>
		/// 列出文件
		/// </summary>
		/// <param name="typeID">广告类型编号</param>
		/// <param name="folderName">目录名</param>
		DataTable ListFile( int typeID, string folderName );

		/// <summary>
		/// 删除文件
		/// </summary>
		/// <param name="typeID">广告类型编号</param>
		/// <param name="folderName">目录名</param>
		/// <param name="fileName">文件名</param>
		void DeleteFile( int typeID, string folderName, string fileName );

		/// <summary>
		/// 列出目录
		/// </summary>
		/// <param name="typeID">广告类型编号</param>
		DataTable ListFolder( int typeID );

		/// <summary>
		/// 删除目录
		/// </summary>
		/// <param name="typeID">广告类型编号</param>
		/// <param name="folderName">目录名</param>
		void DeleteFolder( int typeID, string folderName );

		/// <summary>
		/// 添加目录
		/// </summary>
		/// <param name="typeID">广告类型编号</param>
		/// <param name="folderName">目录名</param>
		void AddFolder( int typeID, string folderName );

		/// <summary>
		/// 上传资源文件
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void Upload( string fieldName, ref string uploadFile, bool isLast );
	}
}
