using System;
using System.Data;

namespace CalbeRio.SystemModule.Channel
{
	/// <summary>
	/// 栏目菜单类型的Business层接口。
	/// </summary>
	public partial interface IMenu : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 按权限列出菜单
		/// </summary>
		/// <param name="channelID">栏目ID</param>
		/// <param name="parentInnerID">父菜单编号</param>
		DataTable ListByRight( Guid channelID, int? parentInnerID );
	}
}
