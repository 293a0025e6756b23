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
		/// Language表的表字段定义。
		/// </summary>
		public partial struct Language
		{
			/// <summary>
			/// 语言
			/// </summary>
			public const string ID = "P1810_4_63";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_4_64";

			/// <summary>
			/// 语言缩写
			/// </summary>
			public const string Ab = "P1810_4_65";

			/// <summary>
			/// 语言名称
			/// </summary>
			public const string Name = "P1810_4_66";

			/// <summary>
			/// 文字从右到左
			/// </summary>
			public const string Direction = "P1810_4_67";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_4_68";

			/// <summary>
			/// 字体
			/// </summary>
			public const string FontFamily = "P1810_4_69";

			/// <summary>
			/// Font Face Rule
			/// </summary>
			public const string Eot = "P1810_4_70";
		}
	}
}
