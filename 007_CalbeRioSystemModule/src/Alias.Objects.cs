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
		/// 所有对象命名空间定义。
		/// </summary>
		public partial struct Objects
		{
			/// <summary>
			/// 系统实例配置
			/// </summary>
			public const string InstanceConfig = "O1810_1";

			/// <summary>
			/// 系统实例
			/// </summary>
			public const string Instance = "O1810_3";

			/// <summary>
			/// 语言
			/// </summary>
			public const string Language = "O1810_4";

			/// <summary>
			/// 系统模块
			/// </summary>
			public const string Module = "O1810_5";

			/// <summary>
			/// 模块对象
			/// </summary>
			public const string Module_Object = "O1810_6";

			/// <summary>
			/// 模块对象属性
			/// </summary>
			public const string Module_Object_Property = "O1810_7";

			/// <summary>
			/// 模块对象操作
			/// </summary>
			public const string Module_Object_Operation = "O1810_8";

			/// <summary>
			/// 字典
			/// </summary>
			public const string Module_Dictionary = "O1810_40";

			/// <summary>
			/// 栏目
			/// </summary>
			public const string Channel = "O1810_9";

			/// <summary>
			/// 额外实例
			/// </summary>
			public const string Channel_ExtraInstance = "O1810_10";

			/// <summary>
			/// 栏目菜单
			/// </summary>
			public const string Channel_Menu = "O1810_54";

			/// <summary>
			/// 模板
			/// </summary>
			public const string Template = "O1810_11";

			/// <summary>
			/// 模板页面
			/// </summary>
			public const string Template_Page = "O1810_12";

			/// <summary>
			/// 模板脚本
			/// </summary>
			public const string Template_Script = "O1810_13";

			/// <summary>
			/// 模板调用模块
			/// </summary>
			public const string Template_Module = "O1810_15";

			/// <summary>
			/// 模板字典
			/// </summary>
			public const string Template_Dictionary = "O1810_16";

			/// <summary>
			/// 模板菜单
			/// </summary>
			public const string Template_Menu = "O1810_48";

			/// <summary>
			/// 支付方式
			/// </summary>
			public const string Payment = "O1810_20";

			/// <summary>
			/// 皮肤
			/// </summary>
			public const string Skin = "O1810_21";

			/// <summary>
			/// 皮肤图片
			/// </summary>
			public const string Skin_Image = "O1810_22";

			/// <summary>
			/// 皮肤CSS
			/// </summary>
			public const string Skin_Css = "O1810_23";

			/// <summary>
			/// 菜单
			/// </summary>
			public const string Menu = "O1810_24";

			/// <summary>
			/// 菜单分类
			/// </summary>
			public const string MenuCategory = "O1810_25";

			/// <summary>
			/// 管理员
			/// </summary>
			public const string Admin = "O1810_27";

			/// <summary>
			/// 角色
			/// </summary>
			public const string Role = "O1810_29";

			/// <summary>
			/// 权限
			/// </summary>
			public const string Privilege = "O1810_30";

			/// <summary>
			/// 权限验证
			/// </summary>
			public const string Permission = "O1810_31";

			/// <summary>
			/// 日志
			/// </summary>
			public const string Log = "O1810_32";

			/// <summary>
			/// 播放器
			/// </summary>
			public const string Player = "O1810_35";

			/// <summary>
			/// 文件管理器
			/// </summary>
			public const string FileManager = "O1810_41";

			/// <summary>
			/// URL重写
			/// </summary>
			public const string Rewrite = "O1810_45";

			/// <summary>
			/// 链接
			/// </summary>
			public const string Link = "O1810_46";

			/// <summary>
			/// 链接分类
			/// </summary>
			public const string LinkCategory = "O1810_49";

			/// <summary>
			/// 系统工具
			/// </summary>
			public const string Utility = "O1810_47";

			/// <summary>
			/// 计划任务
			/// </summary>
			public const string Task = "O1810_50";

			/// <summary>
			/// 自动生成的页面记录
			/// </summary>
			public const string Generate = "O1810_52";

			/// <summary>
			/// 在线服务
			/// </summary>
			public const string OnlineService = "O1810_53";
		}
	}
}
