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
		/// Utility表的表字段定义。
		/// </summary>
		public partial struct Utility
		{
			/// <summary>
			/// 名称
			/// </summary>
			public const string Name = "P1810_47_402";
		}
	}
}
