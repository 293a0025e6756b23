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
		/// Task表的表字段定义。
		/// </summary>
		public partial struct Task
		{
			/// <summary>
			/// 计划ID
			/// </summary>
			public const string ID = "P1810_50_421";

			/// <summary>
			/// 编号
			/// </summary>
			public const string InnerID = "P1810_50_422";

			/// <summary>
			/// 名称
			/// </summary>
			public const string Name = "P1810_50_423";

			/// <summary>
			/// 实例
			/// </summary>
			public const string InstanceID = "P1810_50_424";

			/// <summary>
			/// 对象
			/// </summary>
			public const string Object = "P1810_50_425";

			/// <summary>
			/// 语言
			/// </summary>
			public const string Lang = "P1810_50_426";

			/// <summary>
			/// 操作
			/// </summary>
			public const string Operation = "P1810_50_427";

			/// <summary>
			/// 记录
			/// </summary>
			public const string Record = "P1810_50_440";

			/// <summary>
			/// 频率
			/// </summary>
			public const string Every = "P1810_50_428";

			/// <summary>
			/// 开始执行时间
			/// </summary>
			public const string StartTime = "P1810_50_429";
		}
	}
}
