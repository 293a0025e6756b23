using System;

namespace CalbeRio.UserModule.Bll
{
	/// <summary>
	/// 地区类型的Business层接口。
	/// </summary>
	public partial interface IRegion : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 移动一个地区的位置
		/// </summary>
		/// <param name="from">要移动地区的ID</param>
		/// <param name="to">目标位置的前一个地区ID</param>
		void Move( int from, int to );
	}
}
