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
		/// Privilege表的表字段定义。
		/// </summary>
		public partial struct Privilege
		{
			/// <summary>
			/// 权限ID
			/// </summary>
			public const string ID = "P1810_30_301";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_30_302";

			/// <summary>
			/// 角色
			/// </summary>
			public const string RoleID = "P1810_30_303";

			/// <summary>
			/// 实例
			/// </summary>
			public const string InstanceID = "P1810_30_304";

			/// <summary>
			/// 对象
			/// </summary>
			public const string ObjectID = "P1810_30_305";

			/// <summary>
			/// 操作
			/// </summary>
			public const string OperationID = "P1810_30_306";

			/// <summary>
			/// 语言
			/// </summary>
			public const string Lang = "P1810_30_307";

			/// <summary>
			/// 对象名称
			/// </summary>
			public const string ObjectName = "P1810_30_308";

			/// <summary>
			/// 操作名称
			/// </summary>
			public const string OperationName = "P1810_30_309";
		}
	}
}
