using System.Collections.Generic;

namespace CalbeRio.SystemModule.Dal
{
	/// <summary>
	/// 数据访问层 IAdmin 接口类
	/// </summary>
	public partial interface IAdmin : IDalBase
	{
		#region proto

		/// <summary>
		/// Looks up an admin by name and password and returns that record as field/value pairs.
		/// </summary>
		Dictionary<string, object> Login( string name, string password );

		#endregion
	}
}
