namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 IChannel 接口类
	/// </summary>
	public partial interface IChannel : IDalBase
	{
		#region proto

		/// <summary>
		/// 移动一个栏目的位置
		/// </summary>
		/// <param name="from">要移动栏目的ID</param>
		/// <param name="to">目标位置的前一个栏目ID</param>
		void Move( int from, int to );

		#endregion
	}
}
