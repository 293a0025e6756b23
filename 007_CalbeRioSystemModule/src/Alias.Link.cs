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
		/// Link表的表字段定义。
		/// </summary>
		public partial struct Link
		{
			/// <summary>
			/// 链接ID
			/// </summary>
			public const string ID = "P1810_46_389";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_46_390";

			/// <summary>
			/// 链接分类
			/// </summary>
			public const string CategoryID = "P1810_46_365";

			/// <summary>
			/// 链接名称
			/// </summary>
			public const string Name = "P1810_46_391";

			/// <summary>
			/// 链接样式
			/// </summary>
			public const string Style = "P1810_46_400";

			/// <summary>
			/// 链接
			/// </summary>
			public const string URL = "P1810_46_392";

			/// <summary>
			/// 标志
			/// </summary>
			public const string Logo = "P1810_46_393";

			/// <summary>
			/// 负责人Email
			/// </summary>
			public const string Email = "P1810_46_394";

			/// <summary>
			/// 负责人QQ
			/// </summary>
			public const string QQ = "P1810_46_395";

			/// <summary>
			/// 负责人电话
			/// </summary>
			public const string Phone = "P1810_46_396";

			/// <summary>
			/// 链接描述
			/// </summary>
			public const string Description = "P1810_46_397";

			/// <summary>
			/// 已审核
			/// </summary>
			public const string IsChecked = "P1810_46_402";

			/// <summary>
			/// 排序
			/// </summary>
			public const string Sort = "P1810_46_399";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_46_398";

			/// <summary>
			/// 包含子分类
			/// </summary>
			public const string IncludeSubCategory = "P1810_46_368";
		}
	}
}
