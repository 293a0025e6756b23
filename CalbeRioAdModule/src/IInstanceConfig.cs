using System;
using System.Collections.Generic;

namespace CalbeRio.AdModule.Bll
{
	/// <summary>
	/// 广告实例配置类型的Business层接口。
	/// </summary>
	public partial interface IInstanceConfig : IObject, IDisposable
	{
		/// <summary>
		/// 获取基本设置
		/// </summary>
		Dictionary<string, string> GetBasicSettings();

		/// <summary>
		/// 设置基本设置
		/// </summary>
		/// <param name="value">基本设置</param>
		void SetBasicSettings( Dictionary<string, string> value );

		/// <summary>
		/// 保存配置
		/// </summary>
		void Save();

		/// <summary>
		/// 根据模板重建广告位
		/// </summary>
		void Rebuild();

		/// <summary>
		/// 生成广告缓存文件
		/// </summary>
		void GenerateCacheFile();
	}
}
