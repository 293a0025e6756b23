using System;
using System.Collections.Generic;

namespace CalbeRio.UserModule.Product
{
	/// <summary>
	/// 产品代理价类型的Business层接口。
	/// </summary>
	public partial interface IAgentPrice : IDbObject, IObject, IDisposable
	{
		/// <summary>
		/// 按产品和代理级别修改
		/// </summary>
		void Modify( Guid ProductID, Guid levelID, Dictionary<string, object> changes );

		/// <summary>
		/// 按产品和代理级别删除
		/// </summary>
		void Delete( Guid ProductID, Guid levelID );
	}
}
