/*
 * Business-layer contract for skin images held in folders under a skin path. Folders and files are
 * listed as tables, and folders can be added and deleted. Upload takes uploadFile by ref, so the
 * implementation may change the caller's string.
 */
using System;
using System.Data;

namespace CalbeRio.SystemModule.Skin
{
	/// <summary>
	/// 皮肤图片类型的Business层接口。
	/// </summary>
	public partial interface IImage : CalbeRio.IObject, IDisposable
	{
		DataTable ListFile(string skinPath, string folderName);

		DataTable ListFolder(string skinPath);

		void DeleteFile(string skinPath, string folderName, string fileName);

		void DeleteFolder(string skinPath, string folderName);

		void AddFolder(string skinPath, string folderName);

		void Upload(string fieldName, ref string uploadFile, bool isLast);
	}
}
