using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 在线客服类型的Business层接口。
	/// </summary>
	public partial interface IOnlineService : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个客服账户的位置
		/// </summary>
		/// <param name="from">要移动客服账户的ID</param>
		/// <param name="to">目标位置的前一个客服账户ID</param>
		void Move( int from, int to );
	}
}
