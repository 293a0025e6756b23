/*
 * Business-layer contract for skin stylesheets addressed by a skin path and a name. They are read
 * and changed as field-to-value maps. Paged listing and counting take the condition and sort
 * either as maps or as strings.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule.Skin
{
	/// <summary>
	/// 皮肤样式表类型的Business层接口。
	/// </summary>
	public partial interface ICss : CalbeRio.IObject, IDisposable
	{
		Dictionary<string, object> Get(string skinPath, string name);

		void Add(string skinPath, Dictionary<string, object> item);

		void Modify(string skinPath, string name, Dictionary<string, object> changes);

		void Delete(string skinPath, string name);

		DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort);

		DataTable List(int page, int pageSize, string condition, string sort);

		int GetRecordCount(Dictionary<string, object> condition);

		int GetRecordCount(string condition);
	}
}
