/*
 * Business-layer contract for template menus addressed by template path, namespace and integer ID.
 * Items are read and changed as field-to-value maps, Add returns a Guid, and Move takes from and
 * to positions. List and GetRecordCount take the condition and sort as maps or as strings.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule.Template
{
	/// <summary>
	/// 模板菜单类型的Business层接口。
	/// </summary>
	public partial interface IMenu : CalbeRio.IObject, IDisposable
	{
		Dictionary<string, object> Get(string templatePath, string ns, int id);

		Guid Add(string templatePath, string ns, Dictionary<string, object> item);

		void Modify(string templatePath, string ns, int id, Dictionary<string, object> changes);

		void Delete(string templatePath, string ns, int id);

		void Move(string templatePath, string ns, int from, int to);

		DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort);

		DataTable List(int page, int pageSize, string condition, string sort);

		int GetRecordCount(Dictionary<string, object> condition);

		int GetRecordCount(string condition);

		/// <summary>
		/// Three overloads for a template path and instance ID: one without a multi-user flag, one
		/// with the flag as a bool, and one with it as an int.
		/// </summary>
		DataTable AuthorizedList(string templatePath, int instanceID);

		DataTable AuthorizedList(string templatePath, int instanceID, bool isMultiUser);

		DataTable AuthorizedList(string templatePath, int instanceID, int isMultiUser);
	}
}
