using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 商品评论的Business层接口。
	/// </summary>
	public partial interface IComment : IObject, IDisposable
	{
		/// <summary>
		/// 根据实体Guid获取实体ID
		/// </summary>
		/// <param name="guid">实体Guid</param>
		int GetInnerIDFromGuid( Guid guid );

		/// <summary>
		/// 根据实体ID获取相关Guid
		/// </summary>
		/// <param name="id">实体ID</param>
		Guid GetGuidFromInnerID( object id );

		/// <summary>
		/// 根据实体ID获取实体
		/// </summary>
		/// <param name="id">实体ID或Guid</param>
		Dictionary<string, object> Get( object id );

		/// <summary>
		/// 添加评论
		/// </summary>
		/// <param name="item">字段值字典</param>
		Guid Add( Dictionary<string, object> item );

		/// <summary>
		/// 删除评论
		/// </summary>
		/// <param name="id">实体ID</param>
		void Delete( int id );

		/// <summary>
		/// 回复评论
		/// </summary>
		/// <param name="id">实体ID</param>
		/// <param name="reply">回复内容</param>
		void Reply( int id, string reply );

		/// <summary>
		/// 获取评论列表
		/// </summary>
		/// <param name="page">页码</param>
		/// <param name="pageSize">每页记录数</param>
		/// <param name="condition">查询条件</param>
		/// <param name="sort">排序条件</param>
		DataTable List( int page, int pageSize, string condition, string sort );

		/// <summary>
		/// 统计记录个数
		/// </summary>
		/// <param name="condition">查询条件</param>
		int GetRecordCount( string condition );
	}
}
