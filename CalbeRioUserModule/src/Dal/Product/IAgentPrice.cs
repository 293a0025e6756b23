using System;
using System.Collections.Generic;

namespace CalbeRio.UserModule.Dal.Product
{
	/// <summary>
	/// 数据访问层 IAgentPrice 接口类
	/// </summary>
	public partial interface IAgentPrice : IDalBase
	{
		#region proto

		/// <summary>
		/// 按产品和代理级别修改
		/// </summary>
		void Modify( Guid ProductID, Guid levelID, Dictionary<string, object> changes );

		/// <summary>
		/// 按产品和代理级别删除
		/// </summary>
		void Delete( Guid ProductID, Guid levelID );

		#endregion
	}
}
