using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 菜单类型的Business层接口。
	/// </summary>
	public partial interface IMenu : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个菜单的位置
		/// </summary>
		/// <param name="from">要移动菜单的ID</param>
		/// <param name="to">目标位置的前一个菜单ID</param>
		void Move( int from, int to );

		/// <summary>
		/// 上传缩略图
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadThumbnail(  string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 上传媒体文件
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadFile(  string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 增加点击数
		/// </summary>
		/// <param name="id">菜单编号</param>
		void IncrementHitCount( int id );

		/// <summary>
		/// 增加下载数
		/// </summary>
		/// <param name="id">菜单编号</param>
		void IncrementDownCount( int id );

		/// <summary>
		/// 取点击数
		/// </summary>
		/// <param name="id">菜单编号</param>
		int GetHitCount( int id );

		/// <summary>
		/// 取下载数
		/// </summary>
		/// <param name="id">菜单编号</param>
		int GetDownCount( int id );
	}
}
