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
		/// FileManager表的表字段定义。
		/// </summary>
		public partial struct FileManager
		{
			/// <summary>
			/// 文件夹
			/// </summary>
			public const string Folder = "P1810_41_340";

			/// <summary>
			/// 名称
			/// </summary>
			public const string Name = "P1810_41_341";

			/// <summary>
			/// 文件夹
			/// </summary>
			public const string IsFolder = "P1810_41_342";

			/// <summary>
			/// 扩展名
			/// </summary>
			public const string Extension = "P1810_41_343";

			/// <summary>
			/// 文件大小
			/// </summary>
			public const string Size = "P1810_41_344";

			/// <summary>
			/// 创建时间
			/// </summary>
			public const string CreateTime = "P1810_41_345";

			/// <summary>
			/// 修改时间
			/// </summary>
			public const string UpdateTime = "P1810_41_346";

			/// <summary>
			/// 属性
			/// </summary>
			public const string Attribute = "P1810_41_347";
		}
	}
}
