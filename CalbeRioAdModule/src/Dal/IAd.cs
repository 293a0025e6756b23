using System.Data;

namespace CalbeRio.AdModule.Dal
{
	/// <summary>
	/// 数据访问层 IAd 接口类
	/// </summary>
	public partial interface IAd : IDalBase
	{
		#region proto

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

		#endregion
	}
}
