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
		/// Admin表的表字段定义。
		/// </summary>
		public partial struct Admin
		{
			/// <summary>
			/// 管理员ID
			/// </summary>
			public const string ID = "P1810_27_281";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_27_282";

			/// <summary>
			/// 管理角色
			/// </summary>
			public const string RoleID = "P1810_27_294";

			/// <summary>
			/// 管理员 名称
			/// </summary>
			public const string Name = "P1810_27_283";

			/// <summary>
			/// 管理员 密码
			/// </summary>
			public const string Password = "P1810_27_284";

			/// <summary>
			/// 管理员 真实姓名
			/// </summary>
			public const string RealName = "P1810_27_285";

			/// <summary>
			/// 管理员 QQ 账号
			/// </summary>
			public const string QQ = "P1810_27_286";

			/// <summary>
			/// 管理员 Windows Live 账号
			/// </summary>
			public const string MSN = "P1810_27_287";

			/// <summary>
			/// 管理员 电子邮箱
			/// </summary>
			public const string Email = "P1810_27_288";

			/// <summary>
			/// 创建时间
			/// </summary>
			public const string CreateTime = "P1810_27_289";

			/// <summary>
			/// 自身只读
			/// </summary>
			public const string HasSelfLimitation = "P1810_27_293";
			
			/// <summary>
			/// 管理员是否已删除 0/1
			/// </summary>
			public const string IsDeleted = "P1810_27_290";
			
			/// <summary>
			/// 绑定用户账号
			/// </summary>
			public const string BindingUserName = "P1810_27_291";

			/// <summary>
			/// 绑定用户密码
			/// </summary>
			public const string BindingUserPassword = "P1810_27_292";
		}
	}
}
