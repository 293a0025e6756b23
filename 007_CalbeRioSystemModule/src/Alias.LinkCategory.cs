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
		/// LinkCategory表的表字段定义。
		/// </summary>
		public partial struct LinkCategory
		{
			/// <summary>
			/// 链接分类ID
			/// </summary>
			public const string ID = "P1810_49_354";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_49_355";

			/// <summary>
			/// 父分类
			/// </summary>
			public const string ParentID = "P1810_49_356";

			/// <summary>
			/// 名称
			/// </summary>
			public const string Name = "P1810_49_357";

			/// <summary>
			/// 图片1
			/// </summary>
			public const string Picture = "P1810_49_358";

			/// <summary>
			/// 是否推荐
			/// </summary>
			public const string Recommend = "P1810_49_359";

			/// <summary>
			/// 是否优先
			/// </summary>
			public const string Hold = "P1810_49_360";

			/// <summary>
			/// 是否显示
			/// </summary>
			public const string IsDisplay = "P1810_49_361";

			/// <summary>
			/// 排序
			/// </summary>
			public const string Sort = "P1810_49_367";

			/// <summary>
			/// 父系链
			/// </summary>
			public const string ParentChain = "P1810_49_366";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_49_362";
			
			/// <summary>
			/// 是否推荐
			/// </summary>
			public const string IsRecommended = "P1810_49_363";

			/// <summary>
			/// 是否优先
			/// </summary>
			public const string IsHeld = "P1810_49_364";
		}
	}
}
