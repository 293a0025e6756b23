namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 ILink 接口类
	/// </summary>
	public partial interface ILink : IDalBase
	{
		#region proto

		/// <summary>
		/// 移动一个链接的位置
		/// </summary>
		/// <param name="from">要移动链接的ID</param>
		/// <param name="to">目标位置的前一个链接ID</param>
		void Move( int from, int to );

		#endregion
	}
}
