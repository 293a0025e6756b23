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
		/// Log表的表字段定义。
		/// </summary>
		public partial struct Log
		{
			/// <summary>
			/// 日志ID
			/// </summary>
			public const string ID = "P1810_32_321";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_32_322";

			/// <summary>
			/// IP
			/// </summary>
			public const string IP = "P1810_32_324";

			/// <summary>
			/// URL
			/// </summary>
			public const string URL = "P1810_32_379";

			/// <summary>
			/// 引用地址
			/// </summary>
			public const string Referrer = "P1810_32_380";

			/// <summary>
			/// 日志内容
			/// </summary>
			public const string Message = "P1810_32_326";

			/// <summary>
			/// 日志时间
			/// </summary>
			public const string CreateTime = "P1810_32_325";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_32_323";
		}
	}
}
