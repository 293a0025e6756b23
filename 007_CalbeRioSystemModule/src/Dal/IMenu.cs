namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 IMenu 接口类
	/// </summary>
	public partial interface IMenu : IDalBase
	{
		#region proto

		/// <summary>
		/// 移动一个菜单的位置
		/// </summary>
		/// <param name="from">要移动菜单的ID</param>
		/// <param name="to">目标位置的前一个菜单ID</param>
		void Move( int from, int to );

		/// <summary>
		/// 增加点击数
		/// </summary>
		/// <param name="id">菜单编号</param>
		void IncrementHitCount( int id );

		/// <summary>
		/// 增加下载数
		/// </summary>
		/// <param name="id">菜单编号</param>
		void IncrementDownCount( int id );

		/// <summary>
		/// 取点击数
		/// </summary>
		/// <param name="id">菜单编号</param>
		int GetHitCount( int id );

		/// <summary>
		/// 取下载数
		/// </summary>
		/// <param name="id">菜单编号</param>
		int GetDownCount( int id );
		
		#endregion
	}
}
