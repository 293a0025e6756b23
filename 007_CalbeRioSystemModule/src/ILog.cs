using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 日志类型的Business层接口。
	/// </summary>
	public partial interface ILog : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 清除日志
		/// </summary>
		void DeleteAll();
	}
}
