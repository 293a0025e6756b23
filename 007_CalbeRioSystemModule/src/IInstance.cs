using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 实例类型的Business层接口。
	/// </summary>
	public partial interface IInstance : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个实例的位置
		/// </summary>
		/// <param name="from">要移动实例的ID</param>
		/// <param name="to">目标位置的前一个实例ID</param>
		void Move( int from, int to );
	}
}
