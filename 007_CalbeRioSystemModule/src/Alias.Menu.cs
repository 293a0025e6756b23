using System;
using System.IO;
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
		/// Menu表的表字段定义。
		/// </summary>
		public partial struct Menu
		{
			/// <summary>
			/// 菜单ID
			/// </summary>
			public const string ID = "P1810_24_261";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_24_262";

			/// <summary>
			/// 父菜单
			/// </summary>
			public const string ParentID = "P1810_24_263";

			/// <summary>
			/// 菜单分类
			/// </summary>
			public const string CategoryID = "P1810_24_264";

			/// <summary>
			/// 菜单名称
			/// </summary>
			public const string Name = "P1810_24_265";

			/// <summary>
			/// 菜单样式
			/// </summary>
			public const string Style = "P1810_24_401";
			
			/// <summary>
			/// 菜单链接类型
			/// </summary>
			public const string LinkType = "P1810_24_488";

			/// <summary>
			/// 链接地址
			/// </summary>
			public const string Path = "P1810_24_266";

			/// <summary>
			/// 打开目标
			/// </summary>
			public const string Target = "P1810_24_267";

			/// <summary>
			/// 菜单类型
			/// </summary>
			public const string Type = "P1810_24_475";

			/// <summary>
			/// 缩略图
			/// </summary>
			public const string Thumbnail = "P1810_24_476";

			/// <summary>
			/// 媒体文件
			/// </summary>
			public const string File = "P1810_24_477";

			/// <summary>
			/// 播放器
			/// </summary>
			public const string PlayerID = "P1810_24_478";

			/// <summary>
			/// 菜单内容
			/// </summary>
			public const string Content = "P1810_24_269";

			/// <summary>
			/// 生成的页面
			/// </summary>
			public const string PageGenerate = "P1810_24_382";

			/// <summary>
			/// 页面模板
			/// </summary>
			public const string PageTemplate = "P1810_24_383";

			/// <summary>
			/// 页面ID
			/// </summary>
			public const string PageID = "P1810_24_384";

			/// <summary>
			/// 页面后缀
			/// </summary>
			public const string PageExtension = "P1810_24_385";
			
			/// <summary>
			/// 点击数
			/// </summary>
			public const string HitCount = "P1810_24_479";
			
			/// <summary>
			/// 下载数
			/// </summary>
			public const string DownCount = "P1810_24_480";

			/// <summary>
			/// 所属栏目
			/// </summary>
			public const string ChannelID = "P1810_24_272";

			/// <summary>
			/// 显示
			/// </summary>
			public const string IsDisplay = "P1810_24_403";

			/// <summary>
			/// 排序
			/// </summary>
			public const string Sort = "P1810_24_270";

			/// <summary>
			/// 父系链
			/// </summary>
			public const string ParentChain = "P1810_24_271";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_24_273";
		}
	}
}
