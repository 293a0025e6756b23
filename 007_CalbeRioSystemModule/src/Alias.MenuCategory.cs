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
		/// MenuCategory表的表字段定义。
		/// </summary>
		public partial struct MenuCategory
		{
			/// <summary>
			/// 菜单分类ID
			/// </summary>
			public const string ID = "P1810_25_274";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_25_275";

			/// <summary>
			/// 父分类
			/// </summary>
			public const string ParentID = "P1810_25_276";

			/// <summary>
			/// 名称
			/// </summary>
			public const string Name = "P1810_25_277";

			/// <summary>
			/// 排序
			/// </summary>
			public const string Sort = "P1810_25_278";

			/// <summary>
			/// 父系链
			/// </summary>
			public const string ParentChain = "P1810_25_279";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_25_280";
		}
	}
}
