using System;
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
		/// InstanceConfig表的表字段定义。
		/// </summary>
		public partial struct InstanceConfig
		{
			/// <summary>
			/// 名称
			/// </summary>
			public const string Name = "P1810_1_1";

			/// <summary>
			/// 描述
			/// </summary>
			public const string Description = "P1810_1_2";

			/// <summary>
			/// 公告
			/// </summary>
			public const string Notice = "P1810_1_3";

			/// <summary>
			/// 页脚
			/// </summary>
			public const string Footer = "P1810_1_4";

			/// <summary>
			/// ICP备案号
			/// </summary>
			public const string ICP = "P1810_1_5";

			/// <summary>
			/// 统计代码
			/// </summary>
			public const string StatisticsCode = "P1810_1_6";

			/// <summary>
			/// Logo
			/// </summary>
			public const string Logo = "P1810_1_7";

			/// <summary>
			/// 链接
			/// </summary>
			public const string Link = "P1810_1_8";

			/// <summary>
			/// Meta Keywords
			/// </summary>
			public const string MetaKeywords = "P1810_1_9";

			/// <summary>
			/// Meta Description
			/// </summary>
			public const string MetaDescription = "P1810_1_10";

			/// <summary>
			/// 数据库提供者
			/// </summary>
			public const string DatabaseProvider = "P1810_1_11";

			/// <summary>
			/// 保护连接字符串
			/// </summary>
			public const string ProtectConnectionString = "P1810_1_12";

			/// <summary>
			/// 数据库连接字符串
			/// </summary>
			public const string ConnectionString = "P1810_1_13";

			/// <summary>
			/// GZip压缩
			/// </summary>
			public const string GZipEnabled = "P1810_1_14";

			/// <summary>
			/// 关闭系统
			/// </summary>
			public const string ShutDown = "P1810_1_15";

			/// <summary>
			/// 关闭原因
			/// </summary>
			public const string ShutDownReason = "P1810_1_16";

			/// <summary>
			/// 引擎搜索排列支持
			/// </summary>
			public const string ESTool = "P1810_1_17";

			/// <summary>
			/// 引擎名称
			/// </summary>
			public const string ESName = "P1810_1_18";

			/// <summary>
			/// 引擎地址
			/// </summary>
			public const string ESAddress = "P1810_1_19";

			/// <summary>
			/// 引擎账号
			/// </summary>
			public const string ESAccount = "P1810_1_20";

			/// <summary>
			/// 引擎密码
			/// </summary>
			public const string ESPassword = "P1810_1_21";

			/// <summary>
			/// 引擎服务器
			/// </summary>
			public const string ESServer = "P1810_1_22";

			/// <summary>
			/// 需要验证
			/// </summary>
			public const string ESNeedValidation = "P1810_1_23";

			/// <summary>
			/// 所属域名
			/// </summary>
			public const string Domain = "P1810_1_24";

			/// <summary>
			/// 用户数据目录
			/// </summary>
			public const string UserDataDirectory = "P1810_1_471";

			/// <summary>
			/// 数据目录
			/// </summary>
			public const string DataDirectory = "P1810_1_25";

			/// <summary>
			/// 模板目录
			/// </summary>
			public const string TemplateDirectory = "P1810_1_26";

			/// <summary>
			/// 缓存目录
			/// </summary>
			public const string CacheDirectory = "P1810_1_27";

			/// <summary>
			/// 程序目录
			/// </summary>
			public const string ModuleDirectory = "P1810_1_28";

			/// <summary>
			/// 版本
			/// </summary>
			public const string Version = "P1810_1_29";

			/// <summary>
			/// 清除脚本注释
			/// </summary>
			public const string ClearScriptComment = "P1810_1_30";

			/// <summary>
			/// 清除Html注释
			/// </summary>
			public const string ClearHtmlComment = "P1810_1_31";

			/// <summary>
			/// 清除空白字符
			/// </summary>
			public const string ClearWhiteSpace = "P1810_1_32";

			/// <summary>
			/// 仅管理员使用Debug
			/// </summary>
			public const string OnlyAdminCanDebug = "P1810_1_33";

			/// <summary>
			/// 调用处理跟踪
			/// </summary>
			public const string DisplayTrace = "P1810_1_34";

			/// <summary>
			/// 公共目录
			/// </summary>
			public const string CommonDirectory = "P1810_1_35";

			/// <summary>
			/// 水印样式
			/// </summary>
			public const string WMSType = "P1810_1_36";

			/// <summary>
			/// 图片
			/// </summary>
			public const string WMSImage = "P1810_1_37";

			/// <summary>
			/// 文字
			/// </summary>
			public const string WMSText = "P1810_1_38";

			/// <summary>
			/// 字体
			/// </summary>
			public const string WMSFontFamily = "P1810_1_39";

			/// <summary>
			/// 大小
			/// </summary>
			public const string WMSFontSize = "P1810_1_40";

			/// <summary>
			/// 颜色
			/// </summary>
			public const string WMSForeColor = "P1810_1_41";

			/// <summary>
			/// 背景颜色
			/// </summary>
			public const string WMSBackColor = "P1810_1_42";

			/// <summary>
			/// Bold
			/// </summary>
			public const string WMSBold = "P1810_1_43";

			/// <summary>
			/// Italic
			/// </summary>
			public const string WMSItalic = "P1810_1_44";

			/// <summary>
			/// 位置
			/// </summary>
			public const string WMSPosition = "P1810_1_45";

			/// <summary>
			/// 水平边距
			/// </summary>
			public const string WMSMarginX = "P1810_1_46";

			/// <summary>
			/// 垂直边距
			/// </summary>
			public const string WMSMarginY = "P1810_1_47";

			/// <summary>
			/// 透明度
			/// </summary>
			public const string WMSTransparency = "P1810_1_48";

			/// <summary>
			/// 404重定向页面
			/// </summary>
			public const string Error404Redirect = "P1810_1_51";

			/// <summary>
			/// 错误重定向页面
			/// </summary>
			public const string ErrorRedirect = "P1810_1_52";

			/// <summary>
			/// 上传类型
			/// </summary>
			public const string UploadType = "P1810_1_53";

			/// <summary>
			/// 模拟假404
			/// </summary>
			public const string Fake404 = "P1810_1_54";

			/// <summary>
			/// 模拟IIS404
			/// </summary>
			public const string IIS404 = "P1810_1_386";

			/// <summary>
			/// 静态页生成 IIS触发间隔
			/// </summary>
			public const string GenerateInterval = "P1810_1_389";

			/// <summary>
			/// 显示验证代码
			/// </summary>
			public const string DisplayCheckCode = "P1810_1_402";

			/// <summary>
			/// 取消智能更新
			/// </summary>
			public const string DisableSmartUpdate = "P1810_1_371";

			/// <summary>
			/// 加速数据库连接字符串
			/// </summary>
			public const string SpeedUpConnectionString = "P1810_1_372";
		}
	}
}
