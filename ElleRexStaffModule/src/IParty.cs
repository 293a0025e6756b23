using System;
using CalbeRio;

namespace ElleRex.StaffModule.Bll
{
	/// <summary>
	/// 政治面貌的Business层接口。
	/// </summary>
	public interface IParty : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个政治面貌的位置
		/// </summary>
		/// <param name="from">要移动政治面貌的ID</param>
		/// <param name="to">目标位置的政治面貌ID</param>
		void Move( int from, int to );
	}
}
