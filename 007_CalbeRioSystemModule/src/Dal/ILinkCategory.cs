namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 ILinkCategory 接口类
	/// </summary>
	public partial interface ILinkCategory : IDalBase
	{
		#region proto

		/// <summary>
		/// 移动一个分类的位置
		/// </summary>
		/// <param name="from">要移动分类的ID</param>
		/// <param name="to">目标位置的前一个分类ID</param>
		void Move( int from, int to );
		
		/// <summary>
		/// 移动一个推荐分类的位置
		/// </summary>
		/// <param name="from">要移动分类的ID</param>
		/// <param name="to">目标位置的前一个分类ID</param>
		void MoveRecommend( int from, int to );
		
		/// <summary>
		/// 移动一个优先分类的位置
		/// </summary>
		/// <param name="from">要移动分类的ID</param>
		/// <param name="to">目标位置的前一个分类ID</param>
		void MoveHold( int from, int to );

		#endregion
	}
}
