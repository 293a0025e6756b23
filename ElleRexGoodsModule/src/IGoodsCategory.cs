using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 商品分类的Business层接口。
	/// </summary>
	public partial interface IGoodsCategory : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 显示
		/// </summary>
		/// <param name="id">记录ID</param>
		void Display( int id );

		/// <summary>
		/// 隐藏
		/// </summary>
		/// <param name="id">记录ID</param>
		void UnDisplay( int id );

		/// <summary>
		/// 推荐
		/// </summary>
		/// <param name="id">记录ID</param>
		void Recommend( int id );

		/// <summary>
		/// 取消推荐
		/// </summary>
		/// <param name="id">记录ID</param>
		void UnRecommend( int id );

		/// <summary>
		/// 置顶
		/// </summary>
		/// <param name="id">记录ID</param>
		void Hold( int id );

		/// <summary>
		/// 取消置顶
		/// </summary>
		/// <param name="id">记录ID</param>
		void UnHold( int id );

		/// <summary>
		/// 移动记录的位置
		/// </summary>
		/// <param name="from">要移动记录的ID</param>
		/// <param name="to">目标位置的前一个记录ID</param>
		void Move( int from, int to );

		/// <summary>
		/// 移动推荐记录的位置
		/// </summary>
		/// <param name="from">要移动记录的ID</param>
		/// <param name="to">目标位置的前一个记录ID</param>
		void MoveRecommend( int from, int to );

		/// <summary>
		/// 移动置顶记录的位置
		/// </summary>
		/// <param name="from">要移动记录的ID</param>
		/// <param name="to">目标位置的前一个记录ID</param>
		void MoveHold( int from, int to );

		/// <summary>
		/// 上传分类图片
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadPicture( string fieldName, ref string uploadFile, bool isLast );
	}
}
