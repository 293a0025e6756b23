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
		/// Instance表的表字段定义。
		/// </summary>
		public partial struct Instance
		{
			/// <summary>
			/// 实例ID
			/// </summary>
			public const string ID = "P1810_3_55";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_3_56";

			/// <summary>
			/// 架构
			/// </summary>
			public const string ModuleID = "P1810_3_57";

			/// <summary>
			/// 实例名称
			/// </summary>
			public const string Name = "P1810_3_58";

			/// <summary>
			/// 数据库提供者
			/// </summary>
			public const string DatabaseProvider = "P1810_3_60";

			/// <summary>
			/// 数据库连接字符串
			/// </summary>
			public const string ConnectionString = "P1810_3_61";

			/// <summary>
			/// 允许多会员
			/// </summary>
			public const string IsMultiUser = "P1810_3_452";

			/// <summary>
			/// 排序
			/// </summary>
			public const string Sort = "P1810_3_62";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_3_59";
		}
	}
}
