/*
 * Business-layer contract for operations of a module object. Each operation is addressed by
 * namespace, the owning object's ID and its own ID. Items travel as field-to-value maps and Add
 * returns a Guid. Listing and counting accept the condition and sort as maps or as strings.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule.Module.Object
{
	/// <summary>
	/// 模块对象操作类型的Business层接口。
	/// </summary>
	public partial interface IOperation : CalbeRio.IObject, IDisposable
	{
		Dictionary<string, object> Get(string ns, int objectID, int id);

		Guid Add(string ns, int objectID, Dictionary<string, object> item);

		void Modify(string ns, int objectID, int id, Dictionary<string, object> changes);

		void Delete(string ns, int objectID, int id);

		DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort);

		DataTable List(int page, int pageSize, string condition, string sort);

		int GetRecordCount(Dictionary<string, object> condition);

		int GetRecordCount(string condition);
	}
}
