using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 链接类型的Business层接口。
	/// </summary>
	public partial interface ILink : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 审核通过
		/// </summary>
		void Check( int id );

		/// <summary>
		/// 取消审核
		/// </summary>
		void UnCheck( int id );

		/// <summary>
		/// 移动一个链接的位置
		/// </summary>
		/// <param name="from">要移动链接的ID</param>
		/// <param name="to">目标位置的前一个链接ID</param>
		void Move( int from, int to );

		/// <summary>
		/// 上传Logo
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadLogo(  string fieldName, ref string uploadFile, bool isLast );
	}
}
