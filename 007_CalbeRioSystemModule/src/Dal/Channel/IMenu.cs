namespace CalbeRio.SystemModule.Dal.Channel
{
	/// <summary>
	/// 数据访问层 IMenu 接口类
	/// </summary>
	public partial interface IMenu : IDalBase
	{
		#region proto

		/// <summary>
		/// to is the ID of the menu just before the target position.
		/// </summary>
		void Move( int from, int to );

		#endregion
	}
}
