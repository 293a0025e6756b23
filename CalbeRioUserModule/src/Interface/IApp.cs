using System;

namespace CalbeRio.UserModule.Interface
{
	/// <summary>
	/// 应用类型的Business层接口。
	/// </summary>
	public partial interface IApp : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 放入回收站
		/// </summary>
		void Recycle( int id );

		/// <summary>
		/// 从回收站还原
		/// </summary>
		void Recover( int id );

		/// <summary>
		/// 审核通过
		/// </summary>
		void Check( int id );

		/// <summary>
		/// 取消审核
		/// </summary>
		void UnCheck( int id );

		/// <summary>
		/// 上传Logo
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadLogo( string fieldName, ref string uploadFile, bool isLast );
	}
}
