using System;
using System.Data;

namespace CalbeRio.AdModule.Bll
{
	/// <summary>
	/// 广告点击类型的Business层接口。
	/// </summary>
	public partial interface IClick : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 列出有效点击数
		/// </summary>
		/// <param name="page">页码，为 -1 时列出全部</param>
		/// <param name="pageSize">页大小，为 -1 时列出全部</param>
		/// <param name="condition">条件</param>
		/// <param name="sort">排序表达式</param>
		DataTable ListCpc( int page, int pageSize, string condition, string sort );

		/// <summary>
		/// 获取有效点击数的数量
		/// </summary>
		/// <param name="condition">条件</param>
		int GetCpcRecordCount( string condition );

		/// <summary>
		/// 点击广告
		/// </summary>
		/// <param name="adID">广告编号</param>
		void ClickAd( int adID );
	}
}
