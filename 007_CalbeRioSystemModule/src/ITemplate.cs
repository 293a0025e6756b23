using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 模板类型的Business层接口。
	/// </summary>
	public partial interface ITemplate : IObject, IDisposable
	{
		/// <summary>
		/// 取模板的详细信息
		/// </summary>
		/// <param name="path">被取模板的路径</param>
		/// <returns>
		/// 详细信息的Hash(Key/Value)数据,
		/// 可索引单个模板信息的关键字参照 Alias.Template
		/// </returns>
		Dictionary<string, object> Get( string path );

		/// <summary>
		/// 增加一个模板
		/// </summary>
		/// <param name="item">在 Alias.Template 中定义的表达式的数据集合，
		/// 参阅 Database Alias（该选项不允许为空）
		/// </param>
		/// <returns>
		/// 新增加模板的 ID
		/// </returns>
		Guid Add( Dictionary<string, object> item );

		/// <summary>
		/// 改写某一个模板的信息
		/// </summary>
		/// <param name="path">要修改的模板的路径</param>
		/// <param name="changes">要修改的数据，该数据在
		/// Alias.Template 中定义的相应表达式(允许为空，该情况下，不执行任何操作)
		/// </param>
		void Modify( string path, Dictionary<string, object> changes );

		/// <summary>
		/// 删除一个模板
		/// </summary>
		/// <param name="path">被删除模板的路径</param>
		void Delete( string path );

		/// <summary>
		/// 列表
		/// </summary>
		/// <param name="page">页数</param>
		/// <param name="pageSize">每页大小</param>
		/// <param name="condition">在
		/// Alias.Template 中 
		/// 定义的表达式的数据的Key,Value集合，
		/// </param>
		/// <param name="sort">在
		/// Alias.Template 中
		/// 定义的表达式的数据的Key,Value代表排序表达式及排序顺序
		/// </param>
		DataTable List( int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort );

		/// <summary>
		/// 列表
		/// </summary>
		/// <param name="page">页数</param>
		/// <param name="pageSize">每页大小</param>
		/// <param name="condition">模板查询条件，Where子句字符串</param>
		/// <param name="sort">模板排序表达式</param>
		DataTable List( int page, int pageSize, string condition, string sort );

		/// <summary>
		/// 检索总记录数。
		/// </summary>
		/// <param name="condition">
		/// 在
		/// Alias.Template 中
		/// 定义的表达式的数据的Key,Value集合，
		/// </param>
		/// <returns>返回记录总数</returns>
		int GetRecordCount( Dictionary<string, object> condition );
		
		/// <summary>
		/// 检索总记录数。
		/// </summary>
		/// <param name="condition">模板查询条件，Where子句字符串</param>
		/// <returns>返回记录总数</returns>
		int GetRecordCount( string condition );
	
		/// <summary>
		/// 清除缓存
		/// </summary>
		/// <param name="templatePath">模板路径</param>
		void ClearCache(string templatePath);

		/// <summary>
		/// 加密模板
		/// </summary>
		/// <param name="templatePath">模板路径</param>
		void Encrypt(string templatePath);

		/// <summary>
		/// 解密模板
		/// </summary>
		/// <param name="templatePath">模板路径</param>
		void Decrypt(string templatePath);

		/// <summary>
		/// 安装一个新模板
		/// </summary>
		/// <param name="path">模板文件的路径</param>
		void Install(string path);

		/// <summary>
		/// 安装一个新模板
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void Install(  string fieldName, ref string uploadFile, bool isLast );
	}
}
