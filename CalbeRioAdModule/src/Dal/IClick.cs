using System.Data;

namespace CalbeRio.AdModule.Dal
{
	/// <summary>
	/// 数据访问层 IClick 接口类
	/// </summary>
	public partial interface IClick : IDalBase
	{
		#region proto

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

		#endregion
	}
}
