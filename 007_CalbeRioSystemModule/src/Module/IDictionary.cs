/*
 * Business-layer contract for module dictionary entries keyed by namespace and name. An entry is
 * read, added or changed as a field-to-value map. Paged listing and counting take the condition
 * and sort either as maps or as strings.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule.Module
{
	/// <summary>
	/// 模块字典类型的Business层接口。
	/// </summary>
	public partial interface IDictionary : CalbeRio.IObject, IDisposable
	{
		Dictionary<string, object> Get(string ns, string name);

		void Add(string ns, Dictionary<string, object> item);

		void Modify(string ns, string name, Dictionary<string, object> changes);

		void Delete(string ns, string name);

		DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort);

		DataTable List(int page, int pageSize, string condition, string sort);

		int GetRecordCount(Dictionary<string, object> condition);

		int GetRecordCount(string condition);
	}
}
