namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 IMenuCategory 接口类
	/// </summary>
	public partial interface IMenuCategory : IDalBase
	{
		#region proto

		/// <summary>
		/// 移动一个菜单分类的位置
		/// </summary>
		/// <param name="from">要移动菜单分类的ID</param>
		/// <param name="to">目标位置的前一个菜单分类ID</param>
		void Move( int from, int to );

		#endregion
	}
}
