using System;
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
		/// Generate表的表字段定义。
		/// </summary>
		public partial struct Generate
		{
			/// <summary>
			/// 计划ID
			/// </summary>
			public const string ID = "P1810_52_430";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_52_431";

			/// <summary>
			/// 实例
			/// </summary>
			public const string InstanceID = "P1810_52_432";

			/// <summary>
			/// 对象
			/// </summary>
			public const string Object = "P1810_52_433";

			/// <summary>
			/// 语言
			/// </summary>
			public const string Lang = "P1810_52_434";

			/// <summary>
			/// 生成的页面
			/// </summary>
			public const string PageGenerate = "P1810_52_435";

			/// <summary>
			/// 页面模板
			/// </summary>
			public const string PageTemplate = "P1810_52_436";

			/// <summary>
			/// 页面ID
			/// </summary>
			public const string PageID = "P1810_52_437";

			/// <summary>
			/// 页面后缀
			/// </summary>
			public const string PageExtension = "P1810_52_438";
		}
	}
}
