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
		/// Payment表的表字段定义。
		/// </summary>
		public partial struct Payment
		{
			/// <summary>
			/// 支付方式ID
			/// </summary>
			public const string ID = "P1810_20_224";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_20_225";

			/// <summary>
			/// 支付方式类型
			/// </summary>
			public const string Type = "P1810_20_227";

			/// <summary>
			/// 支付方式名称
			/// </summary>
			public const string Name = "P1810_20_226";

			/// <summary>
			/// 支付方式Logo
			/// </summary>
			public const string Logo = "P1810_20_228";

			/// <summary>
			/// 支付方式描述
			/// </summary>
			public const string Description = "P1810_20_229";

			/// <summary>
			/// 账户名称
			/// </summary>
			public const string AccountName = "P1810_20_230";

			/// <summary>
			/// 支付账号
			/// </summary>
			public const string Account = "P1810_20_231";

			/// <summary>
			/// 安全码
			/// </summary>
			public const string Key = "P1810_20_232";

			/// <summary>
			/// 合作者的ID
			/// </summary>
			public const string PartnerID = "P1810_20_233";

			/// <summary>
			/// 默认汇率
			/// </summary>
			public const string Rate = "P1810_20_234";

			/// <summary>
			/// 启用在线支付
			/// </summary>
			public const string IsOnline = "P1810_20_420";

			/// <summary>
			/// 支付服务
			/// </summary>
			public const string Service = "P1810_20_449";

			/// <summary>
			/// 排序
			/// </summary>
			public const string Sort = "P1810_20_235";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_20_236";
		}
	}
}
