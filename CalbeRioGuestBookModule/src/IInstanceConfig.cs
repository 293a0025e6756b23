using System;
using System.Collections.Generic;

namespace CalbeRio.GuestBookModule.Interface
{
	/// <summary>
	/// 实例配置类型的Business层接口。
	/// </summary>
	public partial interface IInstanceConfig : IObject, IDisposable
	{
		/// <summary>
		/// 获取基础设置
		/// </summary>
		Dictionary<string, string> GetBasicSettings();

		/// <summary>
		/// 设置基础设置
		/// </summary>
		/// <param name="value">要设置的新值</param>
		void SetBasicSettings( Dictionary<string, string> value );

		/// <summary>
		/// 保存修改
		/// </summary>
		void Save();
	}
}
