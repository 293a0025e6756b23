using System;

namespace CalbeRio.UserModule.Bll
{
	/// <summary>
	/// 产品类型的Business层接口。
	/// </summary>
	public partial interface IProduct : IDbObject, IObject, IDisposable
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
		/// 编号是否不存在
		/// </summary>
		/// <param name="no">编号</param>
		bool IsNoExist( string no );

		/// <summary>
		/// 上传文件
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadFile( string fieldName, ref string uploadFile, bool isLast );
	}
}
