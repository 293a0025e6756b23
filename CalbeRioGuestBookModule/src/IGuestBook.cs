using System;

namespace CalbeRio.GuestBookModule.Interface
{
	/// <summary>
	/// 留言类型的Business层接口。
	/// </summary>
	public partial interface IGuestBook : IDbObject, IObject, IDisposable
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
		/// 对所有留言内容进行HTML编码
		/// </summary>
		void HtmlEncode();
	}
}
