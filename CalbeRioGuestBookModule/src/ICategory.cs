using System;

namespace CalbeRio.GuestBookModule.Bll
{
	/// <summary>
	/// 留言分类类型的Business层接口。
	/// </summary>
	public partial interface ICategory : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个分类的位置
		/// </summary>
		/// <param name="from">要移动分类的ID</param>
		/// <param name="to">目标位置的分类ID</param>
		void Move( int from, int to );
	}
}
