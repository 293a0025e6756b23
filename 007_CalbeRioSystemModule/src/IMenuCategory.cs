using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 菜单分类类型的Business层接口。
	/// </summary>
	public partial interface IMenuCategory : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个菜单分类的位置
		/// </summary>
		/// <param name="from">要移动菜单分类的ID</param>
		/// <param name="to">目标位置的前一个菜单分类ID</param>
		void Move( int from, int to );
	}
}
