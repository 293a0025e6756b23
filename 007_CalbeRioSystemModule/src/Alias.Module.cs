using System;
using System.Collections.Generic;
using System.Data;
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
		/// Module表的表字段定义。
		/// </summary>
		public partial struct Module
		{
			/// <summary>
			/// 模块ID
			/// </summary>
			public const string ID = "P1810_5_110";

			/// <summary>
			/// 唯一命名空间
			/// </summary>
			public const string Namespace = "P1810_5_116";

			/// <summary>
			/// 名称
			/// </summary>
			public const string Name = "P1810_5_111";
			
			/// <summary>
			/// 标签
			/// </summary>
			public const string Label = "P1810_5_456";

			/// <summary>
			/// 描述
			/// </summary>
			public const string Description = "P1810_5_112";

			/// <summary>
			/// 创建时间
			/// </summary>
			public const string CreateTime = "P1810_5_114";

			/// <summary>
			/// 更新时间
			/// </summary>
			public const string UpdateTime = "P1810_5_117";
			/// <summary>
			/// Dictionary表的表字段定义。
			/// </summary>
			public partial struct Dictionary
			{
				/// <summary>
				/// 名称
				/// </summary>
				public const string Name = "P1810_40_338";

				/// <summary>
				/// 内容
				/// </summary>
				public const string Content = "P1810_40_339";
				
				/// <summary>
				/// 命名空间
				/// </summary>
				public const string Namespace = "P1810_40_419";
			}

			/// <summary>
			/// Object表的表字段定义。
			/// </summary>
			public partial struct Object
			{
				/// <summary>
				/// 对象ID
				/// </summary>
				public const string ID = "P1810_6_102";

				/// <summary>
				/// 编号
				/// </summary>
				public const string InnerID = "P1810_6_103";

				/// <summary>
				/// 父对象
				/// </summary>
				public const string ParentID = "P1810_6_104";

				/// <summary>
				/// 唯一命名空间
				/// </summary>
				public const string Namespace = "P1810_6_105";

				/// <summary>
				/// 对象名称
				/// </summary>
				public const string Name = "P1810_6_106";

				/// <summary>
				/// 数据表名称
				/// </summary>
				public const string TableName = "P1810_6_107";

				/// <summary>
				/// 唯一内部编号
				/// </summary>
				public const string UniqueInnerID = "P1810_6_108";

				/// <summary>
				/// 所属模块
				/// </summary>
				public const string ModuleID = "P1810_6_109";
				
				/// <summary>
				/// 标签
				/// </summary>
				public const string Label = "P1810_6_455";
				/// <summary>
				/// Operation表的表字段定义。
				/// </summary>
				public partial struct Operation
				{
					/// <summary>
					/// 操作ID
					/// </summary>
					public const string ID = "P1810_8_96";

					/// <summary>
					/// 编号
					/// </summary>
					public const string InnerID = "P1810_8_97";

					/// <summary>
					/// 唯一命名空间
					/// </summary>
					public const string Namespace = "P1810_8_98";

					/// <summary>
					/// 对象
					/// </summary>
					public const string ObjectID = "P1810_8_99";

					/// <summary>
					/// 对象的唯一内部编号
					/// </summary>
					public const string ObjectInnerID = "P1810_8_100";

					/// <summary>
					/// 名称
					/// </summary>
					public const string Name = "P1810_8_101";
					
					/// <summary>
					/// 标签
					/// </summary>
					public const string Label = "P1810_8_454";
				}

				/// <summary>
				/// Property表的表字段定义。
				/// </summary>
				public partial struct Property
				{
					/// <summary>
					/// 对象属性ID
					/// </summary>
					public const string ID = "P1810_7_71";

					/// <summary>
					/// 编号
					/// </summary>
					public const string InnerID = "P1810_7_72";

					/// <summary>
					/// 对象
					/// </summary>
					public const string ObjectID = "P1810_7_73";

					/// <summary>
					/// 字段名
					/// </summary>
					public const string FieldName = "P1810_7_74";

					/// <summary>
					/// 属性名
					/// </summary>
					public const string Name = "P1810_7_75";

					/// <summary>
					/// 属性命名空间
					/// </summary>
					public const string Namespace = "P1810_7_76";

					/// <summary>
					/// 引用对象的唯一内部编号
					/// </summary>
					public const string ObjectInnerID = "P1810_7_77";

					/// <summary>
					/// 允许为空
					/// </summary>
					public const string IsNullable = "P1810_7_78";

					/// <summary>
					/// SqlDb默认值
					/// </summary>
					public const string SqlDbDefault = "P1810_7_79";

					/// <summary>
					/// OleDb默认值
					/// </summary>
					public const string OleDbDefault = "P1810_7_80";

					/// <summary>
					/// SqlDb字段类型
					/// </summary>
					public const string SqlDbType = "P1810_7_81";

					/// <summary>
					/// OleDb字段类型
					/// </summary>
					public const string OleDbType = "P1810_7_82";

					/// <summary>
					/// 字段长度
					/// </summary>
					public const string MaxLength = "P1810_7_83";

					/// <summary>
					/// Numeric长度
					/// </summary>
					public const string NumericPrecision = "P1810_7_84";

					/// <summary>
					/// Numeric小数位数
					/// </summary>
					public const string NumericScale = "P1810_7_85";

					/// <summary>
					/// 自增列
					/// </summary>
					public const string IsIdentity = "P1810_7_86";

					/// <summary>
					/// 多语言
					/// </summary>
					public const string MultiLanguage = "P1810_7_87";

					/// <summary>
					/// 设为关键词
					/// </summary>
					public const string PrimaryKey = "P1810_7_88";

					/// <summary>
					/// 设为唯一值
					/// </summary>
					public const string Unique = "P1810_7_89";

					/// <summary>
					/// 主表
					/// </summary>
					public const string MainTableID = "P1810_7_90";

					/// <summary>
					/// 主表字段
					/// </summary>
					public const string MainFieldID = "P1810_7_91";

					/// <summary>
					/// 联修改规则
					/// </summary>
					public const string UpdateRule = "P1810_7_92";

					/// <summary>
					/// 联删除规则
					/// </summary>
					public const string DeleteRule = "P1810_7_93";

					/// <summary>
					/// 唯一内部编号
					/// </summary>
					public const string UniqueInnerID = "P1810_7_94";

					/// <summary>
					/// 是否为元属性
					/// </summary>
					public const string IsMeta = "P1810_7_95";
				}
			}
		}
	}
}
