using System;
using System.IO;
using System.Data;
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
		/// Player表的表字段定义。
		/// </summary>
		public partial struct Player
		{
			/// <summary>
			/// 播放器ID
			/// </summary>
			public const string ID = "P1810_35_327";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_35_328";

			/// <summary>
			/// 播放器名称
			/// </summary>
			public const string Name = "P1810_35_329";

			/// <summary>
			/// CODE
			/// </summary>
			public const string Code = "P1810_35_330";

			/// <summary>
			/// PACK
			/// </summary>
			public const string Pack = "P1810_35_331";

			/// <summary>
			/// Pack的扩展名
			/// </summary>
			public const string PackExtention = "P1810_35_332";

			/// <summary>
			/// DLL
			/// </summary>
			public const string File = "P1810_35_333";

			/// <summary>
			/// 文件类型匹配规则
			/// </summary>
			public const string Rule = "P1810_35_439";

			/// <summary>
			/// 描述
			/// </summary>
			public const string Description = "P1810_35_334";

			/// <summary>
			/// 类型
			/// </summary>
			public const string Type = "P1810_35_473";

			/// <summary>
			/// 排序
			/// </summary>
			public const string Sort = "P1810_35_474";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_35_335";

			/// <summary>
			/// CODE文件
			/// </summary>
			public const string CodeFile = "P1810_35_336";
		}
	}
}
