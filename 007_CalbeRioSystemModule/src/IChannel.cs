using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 栏目类型的Business层接口。
	/// </summary>
	public partial interface IChannel : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个栏目的位置
		/// </summary>
		/// <param name="from">要移动栏目的ID</param>
		/// <param name="to">目标位置的前一个栏目ID</param>
		void Move( int from, int to );

		/// <summary>
		/// 上传Logo
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadLogo(  string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 上传Link
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadLink(  string fieldName, ref string uploadFile, bool isLast );
	}
}
