/*
 * Business-layer contract for template dictionary entries addressed by template path, language and
 * integer ID. Entries are handled as field-to-value maps, with paged listing and counting by map
 * or string condition and sort. GetString takes a template path and a language and returns
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule.Template
{
	/// <summary>
	/// 模板字典类型的Business层接口。
	/// </summary>
	public partial interface IDictionary : CalbeRio.IObject, IDisposable
	{
		Dictionary<string, object> Get(string templatePath, string language, int id);

		void Add(string templatePath, string language, Dictionary<string, object> item);

		void Modify(string templatePath, string language, int id, Dictionary<string, object> changes);

		void Delete(string templatePath, string language, int id);

		DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort);

		DataTable List(int page, int pageSize, string condition, string sort);

		int GetRecordCount(Dictionary<string, object> condition);

		int GetRecordCount(string condition);

		void GetString(string templatePath, string lang);
	}
}
