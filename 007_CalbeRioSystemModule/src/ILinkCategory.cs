using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 链接分类类型的Business层接口。
	/// </summary>
	public partial interface ILinkCategory : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 显示
		/// </summary>
		void Display( int id );

		/// <summary>
		/// 不显示
		/// </summary>
		void UnDisplay( int id );

		/// <summary>
		/// 推荐
		/// </summary>
		void Recommend( int id );

		/// <summary>
		/// 取消推荐
		/// </summary>
		void UnRecommend( int id );

		/// <summary>
		/// 优先
		/// </summary>
		void Hold( int id );

		/// <summary>
		/// 不优先
		/// </summary>
		void UnHold( int id );

		/// <summary>
		/// 移动一个分类的位置
		/// </summary>
		void Move( int from, int to );

		/// <summary>
		/// 移动一个推荐分类的位置
		/// </summary>
		void MoveRecommend( int from, int to );

		/// <summary>
		/// 移动一个优先分类的位置
		/// </summary>
		void MoveHold( int from, int to );

		/// <summary>
		/// 上传图片
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadPicture(  string fieldName, ref string uploadFile, bool isLast );
	}
}
