using System;
using System.Collections.Generic;

namespace CalbeRio.UserModule.Bll
{
	/// <summary>
	/// 会员模块实例设置的Business层接口。
	/// </summary>
	public partial interface IInstanceConfig : IObject, IDisposable
	{
		/// <summary>
		/// 取基本设置
		/// </summary>
		Dictionary<string, string> GetBasicSettings();

		/// <summary>
		/// 修改基本设置
		/// </summary>
		void SetBasicSettings( Dictionary<string, string> value );

		/// <summary>
		/// 判断是否有权限
		/// </summary>
		bool HasRight( object userData, int instanceInnerID, Guid? subInstanceID, string lang, object objectIDOrName, object operationIDOrName, Guid recordID );

		/// <summary>
		/// 保存设置
		/// </summary>
		void Save();
	}
}
