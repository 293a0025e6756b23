/*
 * Business-layer contract for template pages addressed by template path plus a path inside the
 * template. Pages are read and changed as field-to-value maps. Folders within a template can be
 * added, deleted and listed, and List and GetRecordCount take the condition and sort as maps or as
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule.Template
{
	/// <summary>
	/// 模板页面类型的Business层接口。
	/// </summary>
	public partial interface IPage : CalbeRio.IObject, IDisposable
	{
		Dictionary<string, object> Get(string templatePath, string pathInTemplate);

		void Add(string templatePath, Dictionary<string, object> item);

		void Modify(string templatePath, string pathInTemplate, Dictionary<string, object> changes);

		void Delete(string templatePath, string pathInTemplate);

		DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort);

		DataTable List(int page, int pageSize, string condition, string sort);

		int GetRecordCount(Dictionary<string, object> condition);

		int GetRecordCount(string condition);

		void AddFolder(string templatePath, string folder);

		void DeleteFolder(string templatePath, string folder);

		DataTable ListFolder(string templatePath);

		/// <summary>
		/// Encrypt and Decrypt act on a stored page found by its path. EncryptContent and
		/// DecryptContent instead take a key and a source string and return a string.
		/// </summary>
		void Encrypt(string templatePath, string pathInTemplate);

		void Decrypt(string templatePath, string pathInTemplate);

		string EncryptContent(string key, string src);

		string DecryptContent(string key, string src);
	}
}
