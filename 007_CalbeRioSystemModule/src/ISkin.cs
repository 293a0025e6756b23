using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 皮肤类型的Business层接口。
	/// </summary>
	public partial interface ISkin : IObject, IDisposable
	{
		/// <summary>
		/// 取皮肤的详细信息
		/// </summary>
		/// <param name="path">被取皮肤的路径</param>
		/// <returns>
		/// 详细信息的Hash(Key/Value)数据,
		/// 可索引单个皮肤信息的关键字参照 Alias.Skin
		/// </returns>
		Dictionary<string, object> Get( string path );

		/// <summary>
		/// 增加一个皮肤
		/// </summary>
		/// <param name="item">在 Alias.Skin 中定义的表达式的数据集合，
		/// 参阅 Database Alias（该选项不允许为空）
		/// </param>
		/// <returns>
		/// 新增加皮肤的 ID
		/// </returns>
		Guid Add( Dictionary<string, object> item );

		/// <summary>
		/// 改写某一个皮肤的信息
		/// </summary>
		/// <param name="path">要修改的皮肤的路径</param>
		/// <param name="changes">要修改的数据，该数据在
		/// Alias.Skin 中定义的相应表达式(允许为空，该情况下，不执行任何操作)
		/// </param>
		void Modify( string path, Dictionary<string, object> changes );

		/// <summary>
		/// 删除一个皮肤
		/// </summary>
		/// <param name="path">被删除皮肤的路径</param>
		void Delete( string path );

		/// <summary>
		/// 列表
		/// </summary>
		/// <param name="page">页数</param>
		/// <param name="pageSize">每页大小</param>
		/// <param name="condition">在
		/// Alias.Skin 中 
		/// 定义的表达式的数据的Key,Value集合，
		/// </param>
		/// <param name="sort">在
		/// Alias.Skin 中
		/// 定义的表达式的数据的Key,Value代表排序表达式及排序顺序
		/// </param>
		DataTable List( int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort );

		/// <summary>
		/// 列表
		/// </summary>
		/// <param name="page">页数</param>
		/// <param name="pageSize">每页大小</param>
		/// <param name="condition">皮肤查询条件，Where子句字符串</param>
		/// <param name="sort">皮肤排序表达式</param>
		DataTable List( int page, int pageSize, string condition, string sort );

		/// <summary>
		/// 检索总记录数。
		/// </summary>
		/// <param name="condition">
		/// 在
		/// Alias.Skin 中
		/// 定义的表达式的数据的Key,Value集合，
		/// </param>
		/// <returns>返回记录总数</returns>
		int GetRecordCount( Dictionary<string, object> condition );
		
		/// <summary>
		/// 检索总记录数。
		/// </summary>
		/// <param name="condition">皮肤查询条件，Where子句字符串</param>
		/// <returns>返回记录总数</returns>
		int GetRecordCount( string condition );

		/// <summary>
		/// 列表翻译
		/// </summary>
		/// <param name="path">皮肤路径</param>
		/// <param name="to">语言</param>
		/// <param name="moveImage">移动文件 0/1</param>
		void Translate( string path, string to, bool moveImage );

		/// <summary>
		/// 上传放大图
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadPicture(  string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 上传缩略图
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadThumbnail(  string fieldName, ref string uploadFile, bool isLast );
	}
}
