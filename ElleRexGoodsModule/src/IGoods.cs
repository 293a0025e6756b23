using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 商品的Business层接口。
	/// </summary>
	public partial interface IGoods : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 放入回收站
		/// </summary>
		/// <param name="id">记录ID</param>
		void Recycle( int id );

		/// <summary>
		/// 从回收站还原
		/// </summary>
		/// <param name="id">记录ID</param>
		void Recover( int id );

		/// <summary>
		/// 发布
		/// </summary>
		/// <param name="id">记录ID</param>
		void Release( int id );

		/// <summary>
		/// 取消发布
		/// </summary>
		/// <param name="id">记录ID</param>
		void UnRelease( int id );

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
		/// 上传商品图片
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadPicture( string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 上传商品缩略图
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadThumbnail( string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 点击数加1
		/// </summary>
		/// <param name="id">记录ID</param>
		void IncrementHitCount( int id );

		/// <summary>
		/// 顶一下
		/// </summary>
		/// <param name="id">记录ID</param>
		void IncrementUp( int id );

		/// <summary>
		/// 踩一下
		/// </summary>
		/// <param name="id">记录ID</param>
		void IncrementDown( int id );

		/// <summary>
		/// 取点击数
		/// </summary>
		/// <param name="id">记录ID</param>
		int GetHitCount( int id );

		/// <summary>
		/// 取顶数
		/// </summary>
		/// <param name="id">记录ID</param>
		int GetUp( int id );

		/// <summary>
		/// 取踩数
		/// </summary>
		/// <param name="id">记录ID</param>
		int GetDown( int id );

		/// <summary>
		/// 替换字段内容
		/// </summary>
		/// <param name="property">字段名</param>
		/// <param name="from">原内容</param>
		/// <param name="to">新内容</param>
		void Replace( string property, string from, string to );

		/// <summary>
		/// 重新生成全部商品缩略图
		/// </summary>
		void CreateAllThumbnail();

		/// <summary>
		/// 检查商品编号是否存在
		/// </summary>
		/// <param name="no">商品编号</param>
		bool IsNoExist( string no );
	}
}
