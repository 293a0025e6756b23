using System;
using System.Data;

namespace CalbeRio.AdModule.Bll
{
	/// <summary>
	/// 广告类型的Business层接口。
	/// </summary>
	public partial interface IAd : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 回收广告
		/// </summary>
		/// <param name="id">广告编号</param>
		void Recycle( int id );

		/// <summary>
		/// 还原广告
		/// </summary>
		/// <param name="id">广告编号</param>
		void Recover( int id );

		/// <summary>
		/// 审核广告
		/// </summary>
		/// <param name="id">广告编号</param>
		void Check( int id );

		/// <summary>
		/// 移动一个广告的位置
		/// </summary>
		/// <param name="from">要移动广告的ID</param>
		/// <param name="to">目标位置的广告ID</param>
		void Move( int from, int to );

		/// <summary>
		/// 列出按时间计费的广告
		/// </summary>
		/// <param name="page">页码，为 -1 时列出全部</param>
		/// <param name="pageSize">页大小，为 -1 时列出全部</param>
		/// <param name="condition">条件</param>
		/// <param name="sort">排序表达式</param>
		DataTable ListCpt( int page, int pageSize, string condition, string sort );

		/// <summary>
		/// 获取按时间计费的广告的数量
		/// </summary>
		/// <param name="condition">条件</param>
		int GetCptRecordCount( string condition );

		/// <summary>
		/// 上传广告图片
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadImage( string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 按点击结算
		/// </summary>
		/// <param name="id">广告编号</param>
		void SettleCpc( int id );

		/// <summary>
		/// 按时间结算
		/// </summary>
		/// <param name="id">广告编号</param>
		/// <param name="startTime">开始时间</param>
		/// <param name="endTime">结束时间</param>
		void SettleCpt( int id, DateTime startTime, DateTime endTime );
	}
}
