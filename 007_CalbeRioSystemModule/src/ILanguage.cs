using System;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 语言类型的Business层接口。
	/// </summary>
	public partial interface ILanguage : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 删除一个语言相关的所有数据
		/// </summary>
		/// <param name="id">语言ID</param>
		/// <param name="all">是否删除语言下的所有数据</param>
		void Delete( int id, bool all );
	}
}
