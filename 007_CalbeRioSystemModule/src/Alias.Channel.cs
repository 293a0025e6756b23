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
		/// Channel表的表字段定义。
		/// </summary>
		public partial struct Channel
		{
			/// <summary>
			/// 栏目ID
			/// </summary>
			public const string ID = "P1810_9_140";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_9_141";

			/// <summary>
			/// 父栏目
			/// </summary>
			public const string ParentID = "P1810_9_148";

			/// <summary>
			/// 栏目名称
			/// </summary>
			public const string Name = "P1810_9_151";

			/// <summary>
			/// 实例
			/// </summary>
			public const string InstanceID = "P1810_9_142";

			/// <summary>
			/// 模板
			/// </summary>
			public const string TemplatePath = "P1810_9_143";

			/// <summary>
			/// 皮肤
			/// </summary>
			public const string SkinPath = "P1810_9_144";

			/// <summary>
			/// 当前语言
			/// </summary>
			public const string Lang = "P1810_9_145";

			/// <summary>
			/// 可跳转
			/// </summary>
			public const string TranslateLang = "P1810_9_163";

			/// <summary>
			/// 可使用多语模板
			/// </summary>
			public const string TemplateLang = "P1810_9_164";

			/// <summary>
			/// 目录名
			/// </summary>
			public const string Path = "P1810_9_146";

			/// <summary>
			/// 所属域名
			/// </summary>
			public const string Domain = "P1810_9_147";

			/// <summary>
			/// 动态型模板
			/// </summary>
			public const string IsDynamicTemplate = "P1810_9_369";

			/// <summary>
			/// 生成
			/// </summary>
			public const string Generate = "P1810_9_155";

			/// <summary>
			/// 自动匹配文档
			/// </summary>
			public const string DefaultDocument = "P1810_9_156";

			/// <summary>
			/// 本地默认后缀
			/// </summary>
			public const string Extension = "P1810_9_381";

			/// <summary>
			/// 公告
			/// </summary>
			public const string Notice = "P1810_9_157";

			/// <summary>
			/// ICP备案号
			/// </summary>
			public const string ICP = "P1810_9_158";

			/// <summary>
			/// 统计代码
			/// </summary>
			public const string StatisticsCode = "P1810_9_159";

			/// <summary>
			/// 页脚
			/// </summary>
			public const string Footer = "P1810_9_160";

			/// <summary>
			/// 标志
			/// </summary>
			public const string Logo = "P1810_9_161";

			/// <summary>
			/// 链接
			/// </summary>
			public const string Link = "P1810_9_162";

			/// <summary>
			/// 允许可见化编辑
			/// </summary>
			public const string VisualEdit = "P1810_9_448";

			/// <summary>
			/// 启用菜单
			/// </summary>
			public const string EnableMenu = "P1810_9_482";

			/// <summary>
			/// 默认菜单位置
			/// </summary>
			public const string NavPosition = "P1810_9_483";

			/// <summary>
			/// 侧边导航显示样式
			/// </summary>
			public const string SideNavStyle = "P1810_9_484";

			/// <summary>
			/// 后台管理角色
			/// </summary>
			public const string AdminRole = "P1810_9_485";

			/// <summary>
			/// 后台登录页
			/// </summary>
			public const string LoginPath = "P1810_9_487";

			/// <summary>
			/// Keywords
			/// </summary>
			public const string MetaKeywords = "P1810_9_153";

			/// <summary>
			/// Description
			/// </summary>
			public const string MetaDescription = "P1810_9_154";

			/// <summary>
			/// 排序
			/// </summary>
			public const string Sort = "P1810_9_149";

			/// <summary>
			/// 父系链
			/// </summary>
			public const string ParentChain = "P1810_9_150";

			/// <summary>
			/// 记录语言
			/// </summary>
			public const string RowLang = "P1810_9_152";
			/// <summary>
			/// ExtraInstance表的表字段定义。
			/// </summary>
			public partial struct ExtraInstance
			{
				/// <summary>
				/// ID
				/// </summary>
				public const string ID = "P1810_10_134";

				/// <summary>
				/// 编号
				/// </summary>
				public const string InnerID = "P1810_10_135";

				/// <summary>
				/// 栏目
				/// </summary>
				public const string ChannelID = "P1810_10_136";

				/// <summary>
				/// 被关联实例
				/// </summary>
				public const string BindingInstanceID = "P1810_10_137";

				/// <summary>
				/// 被关联栏目
				/// </summary>
				public const string BindingChannelID = "P1810_10_138";

				/// <summary>
				/// 标记
				/// </summary>
				public const string Mark = "P1810_10_139";
			}

			/// <summary>
			/// Menu表的表字段定义。
			/// </summary>
			public partial struct Menu
			{
				/// <summary>
				/// 菜单ID
				/// </summary>
				public const string ID = "P1810_54_457";

				/// <summary>
				/// 编号
				/// </summary>
				public const string InnerID = "P1810_54_458";

				/// <summary>
				/// 栏目
				/// </summary>
				public const string ChannelID = "P1810_54_459";

				/// <summary>
				/// 父菜单
				/// </summary>
				public const string ParentID = "P1810_54_460";

				/// <summary>
				/// 菜单名称
				/// </summary>
				public const string Name = "P1810_54_461";

				/// <summary>
				/// 所属导航
				/// </summary>
				public const string Nav = "P1810_54_472";

				/// <summary>
				/// 模板
				/// </summary>
				public const string TemplatePath = "P1810_54_486";

				/// <summary>
				/// 模板内路径
				/// </summary>
				public const string PathInTemplate = "P1810_54_462";

				/// <summary>
				/// 链接地址
				/// </summary>
				public const string URL = "P1810_54_463";

				/// <summary>
				/// 打开目标
				/// </summary>
				public const string Target = "P1810_54_464";

				/// <summary>
				/// 实例
				/// </summary>
				public const string InstanceID = "P1810_54_465";

				/// <summary>
				/// 对象
				/// </summary>
				public const string ObjectID = "P1810_54_466";

				/// <summary>
				/// 操作
				/// </summary>
				public const string OperationID = "P1810_54_467";

				/// <summary>
				/// 排序
				/// </summary>
				public const string Sort = "P1810_54_468";

				/// <summary>
				/// 父系链
				/// </summary>
				public const string ParentChain = "P1810_54_469";

				/// <summary>
				/// 记录语言
				/// </summary>
				public const string RowLang = "P1810_54_470";
			}
		}
	}
}
