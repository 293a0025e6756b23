using System;
using System.Collections.Generic;
using System.Data;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 商品模块实例配置的Business层接口。
	/// </summary>
	public partial interface IInstanceConfig : IObject, IDisposable
	{
		/// <summary>
		/// 获取基本设置
		/// </summary>
		Dictionary<string, string> GetBasicSettings();

		/// <summary>
		/// 保存基本设置
		/// </summary>
		/// <param name="value">设置值</param>
		void SetBasicSettings( Dictionary<string, string> value );

		/// <summary>
		/// 上传商品默认缩略图
		/// </summary>
		/// <param name="fieldName">Form字段名</param>
		/// <param name="uploadFile">上传文件数据存储文件，存储值将保存在返回数据中</param>
		/// <param name="isLast">是否最后一块数据</param>
		void UploadGoodsDefaultThumbnail( string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 保存配置文件
		/// </summary>
		void Save();
	}
}
