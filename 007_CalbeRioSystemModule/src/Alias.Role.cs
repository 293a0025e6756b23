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
		/// Role表的表字段定义。
		/// </summary>
		public partial struct Role
		{
			/// <summary>
			/// 管理角色ID
			/// </summary>
			public const string ID = "P1810_29_295";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_29_296";

			/// <summary>
			/// 角色名称
			/// </summary>
			public const string Name = "P1810_29_297";

			/// <summary>
			/// 描述
			/// </summary>
			public const string Description = "P1810_29_298";

			/// <summary>
			/// 默认拥有其它角色权限
			/// </summary>
			public const string HasPrivilegeByDefault = "P1810_29_299";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_29_300";
		}
	}
}
