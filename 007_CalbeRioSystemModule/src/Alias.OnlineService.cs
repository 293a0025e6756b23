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
		/// OnlineService表的表字段定义。
		/// </summary>
		public partial struct OnlineService
		{
			/// <summary>
			/// 在线客服帐户ID
			/// </summary>
			public const string ID = "P1810_53_441";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_53_442";

			/// <summary>
			/// 客服类型
			/// </summary>
			public const string Type = "P1810_53_443";

			/// <summary>
			/// 账户名称
			/// </summary>
			public const string Name = "P1810_53_444";

			/// <summary>
			/// 账户
			/// </summary>
			public const string Account = "P1810_53_445";

			/// <summary>
			/// 排序
			/// </summary>
			public const string Sort = "P1810_53_446";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_53_447";
		}
	}
}
