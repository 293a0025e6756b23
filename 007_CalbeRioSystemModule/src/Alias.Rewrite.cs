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
		/// Rewrite表的表字段定义。
		/// </summary>
		public partial struct Rewrite
		{
			/// <summary>
			/// 规则ID
			/// </summary>
			public const string ID = "P1810_45_374";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_45_375";

			/// <summary>
			/// 查找正则表达式
			/// </summary>
			public const string LookFor = "P1810_45_376";

			/// <summary>
			/// 发送到模式字符串
			/// </summary>
			public const string SendTo = "P1810_45_377";

			/// <summary>
			/// 301匹配
			/// </summary>
			public const string Is301 = "P1810_45_353";

			/// <summary>
			/// 仅在实例下启用
			/// </summary>
			public const string InstanceID = "P1810_45_378";

			/// <summary>
			/// 对象
			/// </summary>
			public const string ObjectFullName = "P1810_45_379";

			/// <summary>
			/// 操作
			/// </summary>
			public const string Operation = "P1810_45_450";

			/// <summary>
			/// 语言
			/// </summary>
			public const string Lang = "P1810_45_451";
		}
	}
}
