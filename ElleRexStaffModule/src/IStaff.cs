using System;
using CalbeRio;

namespace ElleRex.StaffModule.Bll
{
	/// <summary>
	/// 员工的Business层接口。
	/// </summary>
	public interface IStaff : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 放入回收站
		/// </summary>
		void Recycle( int id );

		/// <summary>
		/// 从回收站恢复
		/// </summary>
		void Recover( int id );

		/// <summary>
		/// 上传头像
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadHead( string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 上传简历
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadResume( string fieldName, ref string uploadFile, bool isLast );
	}
}
