using System;
using System.IO;
using System.Security.Cryptography;
using System.Web;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 系统常量定义。
	/// </summary>
	public partial struct Alias
	{
		/// <summary>
		/// Skin表的表字段定义。
		/// </summary>
		public partial struct Skin
		{
			/// <summary>
			/// 皮肤ID
			/// </summary>
			public const string ID = "P1810_21_244";

			/// <summary>
			/// 路径
			/// </summary>
			public const string Path = "P1810_21_245";

			/// <summary>
			/// 语言
			/// </summary>
			public const string Language = "P1810_21_246";

			/// <summary>
			/// 描述
			/// </summary>
			public const string Description = "P1810_21_247";

			/// <summary>
			/// 创建时间
			/// </summary>
			public const string CreateTime = "P1810_21_248";

			/// <summary>
			/// 名称
			/// </summary>
			public const string Name = "P1810_21_250";

			/// <summary>
			/// 作者
			/// </summary>
			public const string AuthorName = "P1810_21_251";

			/// <summary>
			/// 作者ID
			/// </summary>
			public const string AuthorID = "P1810_21_252";

			/// <summary>
			/// 作者工作组织
			/// </summary>
			public const string Organization = "P1810_21_253";

			/// <summary>
			/// 更新时间
			/// </summary>
			public const string UpdateTime = "P1810_21_254";

			/// <summary>
			/// 缩略图
			/// </summary>
			public const string Thumbnail = "P1810_21_255";

			/// <summary>
			/// 模块
			/// </summary>
			public const string ModuleID = "P1810_21_257";

			/// <summary>
			/// 版本
			/// </summary>
			public const string Version = "P1810_21_258";

			/// <summary>
			/// 放大图
			/// </summary>
			public const string Picture = "P1810_21_260";
			
			/// <summary>
			/// 模板路径
			/// </summary>
			public const string TemplatePath = "P1810_21_376";

			/// <summary>
			/// 模板ID
			/// </summary>
			public const string TemplateID = "P1810_21_377";
			/// <summary>
			/// Css表的表字段定义。
			/// </summary>
			public partial struct Css
			{
				/// <summary>
				/// 名称
				/// </summary>
				public const string Name = "P1810_23_239";

				/// <summary>
				/// 内容
				/// </summary>
				public const string Content = "P1810_23_240";

				/// <summary>
				/// 皮肤路径
				/// </summary>
				public const string SkinPath = "P1810_23_241";

				/// <summary>
				/// 语言
				/// </summary>
				public const string Language = "P1810_23_376";
			}

			/// <summary>
			/// Image表的表字段定义。
			/// </summary>
			public partial struct Image
			{
				/// <summary>
				/// 文件名
				/// </summary>
				public const string FileName = "P1810_22_237";

				/// <summary>
				/// 文件夹名
				/// </summary>
				public const string FolderName = "P1810_22_238";
			}
		}
	}
}
