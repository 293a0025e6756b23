/*
 * Business-layer contract for template scripts addressed by template path and name. Scripts are
 * read and changed as field-to-value maps. Paged listing and counting accept the condition and
 * sort as maps or as strings.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule.Template
{
	/// <summary>
	/// 模板脚本类型的Business层接口。
	/// </summary>
	public partial interface IScript : CalbeRio.IObject, IDisposable
	{
		Dictionary<string, object> Get(string templatePath, string name);

		void Add(string templatePath, Dictionary<string, object> item);

		void Modify(string templatePath, string name, Dictionary<string, object> changes);

		void Delete(string templatePath, string name);

		DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort);

		DataTable List(int page, int pageSize, string condition, string sort);

		int GetRecordCount(Dictionary<string, object> condition);

		int GetRecordCount(string condition);
	}
}
