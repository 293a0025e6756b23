using System;
using System.Collections.Generic;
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
		/// Template表的表字段定义。
		/// </summary>
		public partial struct Template
		{
			/// <summary>
			/// 模板ID
			/// </summary>
			public const string ID = "P1810_11_185";

			/// <summary>
			/// 路径
			/// </summary>
			public const string Path = "P1810_11_186";

			/// <summary>
			/// 模板名称
			/// </summary>
			public const string Name = "P1810_11_187";

			/// <summary>
			/// 描述
			/// </summary>
			public const string Description = "P1810_11_188";

			/// <summary>
			/// 创建时间
			/// </summary>
			public const string CreateTime = "P1810_11_189";

			/// <summary>
			/// 更新时间
			/// </summary>
			public const string UpdateTime = "P1810_11_190";

			/// <summary>
			/// 作者
			/// </summary>
			public const string AuthorName = "P1810_11_191";

			/// <summary>
			/// 作者ID
			/// </summary>
			public const string AuthorID = "P1810_11_192";

			/// <summary>
			/// 作者工作组织
			/// </summary>
			public const string Organization = "P1810_11_193";

			/// <summary>
			/// 版本
			/// </summary>
			public const string Version = "P1810_11_194";

			/// <summary>
			/// 适合使用的系统版本
			/// </summary>
			public const string SystemVersion = "P1810_11_195";

			/// <summary>
			/// 语言
			/// </summary>
			public const string Language = "P1810_11_196";

			/// <summary>
			/// 模块ID
			/// </summary>
			public const string ModuleID = "P1810_11_378";

			/// <summary>
			/// 仅用于后台管理
			/// </summary>
			public const string IsAdmin = "P1810_11_418";

			/// <summary>
			/// 模板定义为网站
			/// </summary>
			public const string IsWebsite = "P1810_11_373";

			/// <summary>
			/// 允许可见化编辑
			/// </summary>
			public const string IsVisualEdit = "P1810_11_453";
			/// <summary>
			/// Dictionary表的表字段定义。
			/// </summary>
			public partial struct Dictionary
			{
				/// <summary>
				/// 字典ID
				/// </summary>
				public const string ID = "P1810_16_179";

				/// <summary>
				/// 路径
				/// </summary>
				public const string TemplatePath = "P1810_16_180";

				/// <summary>
				/// 词条名称
				/// </summary>
				public const string Name = "P1810_16_181";

				/// <summary>
				/// 词条原文
				/// </summary>
				public const string From = "P1810_16_182";

				/// <summary>
				/// 词条译文
				/// </summary>
				public const string To = "P1810_16_183";

				/// <summary>
				/// 语言
				/// </summary>
				public const string Language = "P1810_16_184";
			}

			/// <summary>
			/// Menu表的表字段定义。
			/// </summary>
			public partial struct Menu
			{
				/// <summary>
				/// 菜单ID
				/// </summary>
				public const string ID = "P1810_48_404";

				/// <summary>
				/// 编号
				/// </summary>
				public const string InnerID = "P1810_48_405";

				/// <summary>
				/// 父菜单
				/// </summary>
				public const string ParentID = "P1810_48_406";

				/// <summary>
				/// 菜单名称
				/// </summary>
				public const string Name = "P1810_48_407";

				/// <summary>
				/// 所属模板
				/// </summary>
				public const string TemplatePath = "P1810_48_417";

				/// <summary>
				/// 命名空间(根菜单的所属模块用)
				/// </summary>
				public const string Namespace = "P1810_48_416";

				/// <summary>
				/// 所属模块(根菜单有效，子菜单为NULL)
				/// </summary>
				public const string ModuleID = "P1810_48_408";

				/// <summary>
				/// 对象(根菜单有效，子菜单为NULL)
				/// </summary>
				public const string ObjectID = "P1810_48_409";

				/// <summary>
				/// 操作(管理菜单时使用，子菜单为NULL)
				/// </summary>
				public const string OperationID = "P1810_48_410";

				/// <summary>
				/// 模板内路径
				/// </summary>
				public const string PathInTemplate = "P1810_48_411";

				/// <summary>
				/// 链接地址
				/// </summary>
				public const string URL = "P1810_48_412";

				/// <summary>
				/// 打开目标
				/// </summary>
				public const string Target = "P1810_48_413";

				/// <summary>
				/// 是否默认菜单(是的话先取其父菜单)
				/// </summary>
				public const string IsDefault = "P1810_48_414";

				/// <summary>
				/// 显示该菜单
				/// </summary>
				public const string IsDisplay = "P1810_48_415";
			}

			/// <summary>
			/// Module表的表字段定义。
			/// </summary>
			public partial struct Module
			{
				/// <summary>
				/// 路径
				/// </summary>
				public const string TemplatePath = "P1810_15_175";

				/// <summary>
				/// 模块
				/// </summary>
				public const string ModuleID = "P1810_15_176";

				/// <summary>
				/// 标识
				/// </summary>
				public const string Mark = "P1810_15_177";

				/// <summary>
				/// 仅数据
				/// </summary>
				public const string JustData = "P1810_15_178";
			}

			/// <summary>
			/// Page表的表字段定义。
			/// </summary>
			public partial struct Page
			{
				/// <summary>
				/// 模板路径
				/// </summary>
				public const string TemplatePath = "P1810_12_165";

				/// <summary>
				/// 模板内路径
				/// </summary>
				public const string PathInTemplate = "P1810_12_166";

				/// <summary>
				/// 栏目内路径
				/// </summary>
				public const string PathInChannel = "P1810_12_167";

				/// <summary>
				/// 内容
				/// </summary>
				public const string Content = "P1810_12_168";

				/// <summary>
				/// 语言
				/// </summary>
				public const string LanguageID = "P1810_12_169";

				/// <summary>
				/// 动态型模板对象
				/// </summary>
				public const string Object = "P1810_12_170";

				/// <summary>
				/// DIV表示
				/// </summary>
				public const string Mark = "P1810_12_171";

				/// <summary>
				/// 本地运行
				/// </summary>
				public const string RunAt = "P1810_12_388";
				
				/// <summary>
				/// 命名空间
				/// </summary>
				public const string Namespace = "P1810_12_481";
			}

			/// <summary>
			/// Script表的表字段定义。
			/// </summary>
			public partial struct Script
			{
				/// <summary>
				/// 模板路径
				/// </summary>
				public const string TemplatePath = "P1810_13_172";

				/// <summary>
				/// 脚本名称
				/// </summary>
				public const string Name = "P1810_13_173";

				/// <summary>
				/// 脚本内容
				/// </summary>
				public const string Content = "P1810_13_174";
			}
		}
	}
}
