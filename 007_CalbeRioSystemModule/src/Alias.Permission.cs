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
		/// Permission表的表字段定义。
		/// </summary>
		public partial struct Permission
		{
			/// <summary>
			/// 权限验证ID
			/// </summary>
			public const string ID = "P1810_31_310";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_31_311";

			/// <summary>
			/// 实例
			/// </summary>
			public const string InstanceID = "P1810_31_312";

			/// <summary>
			/// 对象
			/// </summary>
			public const string ObjectID = "P1810_31_313";

			/// <summary>
			/// 操作
			/// </summary>
			public const string OperationID = "P1810_31_314";

			/// <summary>
			/// 角色
			/// </summary>
			public const string RoleID = "P1810_31_315";

			/// <summary>
			/// 语言
			/// </summary>
			public const string Lang = "P1810_31_316";

			/// <summary>
			/// 记录编号
			/// </summary>
			public const string RecordID = "P1810_31_317";

			/// <summary>
			/// 允许操作
			/// </summary>
			public const string IsAllowed = "P1810_31_318";

			/// <summary>
			/// 对象名称
			/// </summary>
			public const string ObjectName = "P1810_31_319";

			/// <summary>
			/// 操作名称
			/// </summary>
			public const string OperationName = "P1810_31_320";
		}
	}
}
