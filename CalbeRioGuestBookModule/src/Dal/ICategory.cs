namespace CalbeRio.GuestBookModule.Dal
{
	/// <summary>
	/// 数据访问层 ICategory 接口类
	/// </summary>
	public partial interface ICategory : IDalBase
	{
		/// <summary>
		/// 移动一个分类的位置
		/// </summary>
		/// <param name="from">要移动分类的ID</param>
		/// <param name="to">目标位置的分类ID</param>
		void Move( int from, int to );
	}
}
