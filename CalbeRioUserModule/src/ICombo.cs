using System;

namespace CalbeRio.UserModule.Bll
{
	/// <summary>
	/// 套餐类型的Business层接口。
	/// </summary>
	public partial interface ICombo : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 放入回收站
		/// </summary>
		void Recycle( int id );

		/// <summary>
		/// 从回收站还原
		/// </summary>
		void Recover( int id );

		/// <summary>
		/// 编号是否不存在
		/// </summary>
		/// <param name="no">编号</param>
		bool IsNoExist( string no );
	}
}
