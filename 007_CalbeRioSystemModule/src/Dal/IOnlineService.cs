namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 IOnlineService 接口类
	/// </summary>
	public partial interface IOnlineService : IDalBase
	{
		#region proto

		/// <summary>
		/// 移动一个在线客服账户的位置
		/// </summary>
		/// <param name="from">要移动在线客服账户的ID</param>
		/// <param name="to">目标位置的前一个在线客服账户ID</param>
		void Move( int from, int to );

		#endregion
	}
}
