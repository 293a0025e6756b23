using System;
using System.Collections.Generic;
using System.Data;

namespace CalbeRio.SystemModule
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
		/// 获取邮件设置
		/// </summary>
		Dictionary<string, string> GetEmailSettings();

		/// <summary>
		/// 设置邮件设置
		/// </summary>
		/// <param name="value">要设置的新值</param>
		void SetEmailSettings( Dictionary<string, string> value );

		/// <summary>
		/// 获取水印设置
		/// </summary>
		Dictionary<string, string> GetWaterMarkSettings();

		/// <summary>
		/// 设置水印设置
		/// </summary>
		/// <param name="value">要设置的新值</param>
		void SetWaterMarkSettings( Dictionary<string, string> value );

		/// <summary>
		/// 获取全局设置
		/// </summary>
		Dictionary<string, string> GetGlobalSettings();

		/// <summary>
		/// 设置全局设置
		/// </summary>
		/// <param name="value">要设置的新值</param>
		void SetGlobalSettings( Dictionary<string, string> value );
		
		/// <summary>
		/// 取多国语言设置
		/// </summary>
		DataTable GetLanguageSettings();

		/// <summary>
		/// 上传Logo
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadLogo( string fieldName, ref string uploadFile, bool isLast );
	
		/// <summary>
		/// 上传Link
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadLink( string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 上传水印图片
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadWaterMarkImage(  string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 保存修改
		/// </summary>
		/// <remarks>
		/// 上传文件一定要保存,否则重启系统后，上传文件将不会生效。
		/// </remarks>
		void Save();
	}
}
