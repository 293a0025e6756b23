namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 IPlayer 接口类
	/// </summary>
	public partial interface IPlayer : IDalBase
	{
		#region proto

		/// <summary>
		/// 移动一个播放器的位置
		/// </summary>
		/// <param name="from">要移动播放器的ID</param>
		/// <param name="to">目标位置的前一个播放器ID</param>
		void Move( int from, int to );
	
		#endregion
	}
}
