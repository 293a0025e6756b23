/*
 * Business-layer contract for modules attached to a template. Add takes a field-to-value map and
 * Delete names a module by its mark string. List and GetRecordCount take the condition and sort as
 * maps or as strings.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule.Template
{
	/// <summary>
	/// 模板模块类型的Business层接口。
	/// </summary>
	public partial interface IModule : CalbeRio.IObject, IDisposable
	{
		void Add(string templatePath, Dictionary<string, object> item);

		void Delete(string templatePath, string mark);

		DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort);

		DataTable List(int page, int pageSize, string condition, string sort);

		int GetRecordCount(Dictionary<string, object> condition);

		int GetRecordCount(string condition);
	}
}
