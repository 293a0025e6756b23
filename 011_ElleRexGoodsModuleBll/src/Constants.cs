/*
 * Holds the string constants the goods module's business layer matches against: operation names,
 * coded field keys grouped by table, keyword strings and an error key. Nothing here executes;
 * every value is compared as text wherever it is used, so editing a value changes which field,
 * operation or module the code refers to without any compile-time error.
 */
namespace ElleRex.GoodsModule.Bll
{
	/// <summary>
	/// 权限操作名
	/// </summary>
	internal static class RightOperation
	{
		/// <summary>
		/// Each value is identical to its member name, and Get, Add, Modify, Delete and List are
		/// also the method names of the OleDb data classes in this program.
		/// </summary>
		public const string Get = "Get";
		public const string Add = "Add";
		public const string Modify = "Modify";
		public const string Delete = "Delete";
		public const string List = "List";
		public const string Move = "Move";
	}

	/// <summary>
	/// 字段名
	/// </summary>
	internal static class FC
	{
		public static class GoodsModule
		{
			public static class Address
			{
				/// <summary>
				/// All keys inside one nested class share the same middle segment, which makes a
				/// key copied into the wrong class easy to spot.
				/// </summary>
				public const string ID = "P1856_34_268";
				public const string Name = "P1856_34_288";
				public const string RegionID = "P1856_34_289";
				public const string SubAddress = "P1856_34_290";
				public const string Zip = "P1856_34_291";
				public const string Mobile = "P1856_34_292";
				public const string Phone = "P1856_34_293";
				public const string IsDefault = "P1856_34_294";
				public const string UserID = "P1856_34_295";
				public const string UserName = "P1856_34_296";
				public const string CreateTime = "P1856_34_297";
			}

			public static class Collect
			{
				public const string ID = "P1856_35_299";
				public const string GoodsID = "P1856_35_301";
				public const string GoodsName = "P1856_35_302";
				public const string GoodsPageID = "P1856_35_303";
				public const string SpecID = "P1856_35_304";
				public const string Thumbnail = "P1856_35_305";
				public const string UserID = "P1856_35_306";
				public const string UserName = "P1856_35_307";
				public const string CreateTime = "P1856_35_308";
			}

			public static class FreightTemplate
			{
				public const string ID = "P1856_36_314";
				public const string Name = "P1856_36_316";
				public const string RegionID = "P1856_36_347";
				public const string Bear = "P1856_36_317";
				public const string Method = "P1856_36_318";
				public const string Express = "P1856_36_319";
				public const string EMS = "P1856_36_320";
				public const string Post = "P1856_36_321";
				public const string SubInstanceID = "P1856_36_322";
			}

			public static class Logistics
			{
				public const string ID = "P1856_33_278";
				public const string Name = "P1856_33_280";
			}
		}
	}

	/// <summary>
	/// 字段名
	/// </summary>
	internal static class Lang_Columns
	{
		public static class Brand
		{
			/// <summary>
			/// These are the logical keys the Brand data class uses as dictionary and DataTable
			/// column names; that class also handles P1856_27_461 and P1856_27_471 as literals.
			/// </summary>
			public const string Guid = "P1856_27_460";
			public const string Name = "P1856_27_462";
			public const string Logo = "P1856_27_463";
			public const string URL = "P1856_27_464";
			public const string Description = "P1856_27_465";
			public const string PageGenerate = "P1856_27_466";
			public const string PageTemplate = "P1856_27_467";
			public const string PageID = "P1856_27_468";
			public const string PageExtension = "P1856_27_469";
			public const string SubInstanceID = "P1856_27_470";
		}

		public static class Card
		{
			public const string Guid = "P1856_12_255";
			public const string GoodsID = "P1856_12_257";
			public const string Name = "P1856_12_258";
			public const string Content = "P1856_12_259";
			public const string OrderDetailID = "P1856_12_260";
			public const string SubInstanceID = "P1856_12_267";
		}

		public static class Generate
		{
			public const string ModuleID = "P1810_52_432";
			public const string Module = "P1810_52_433";
			public const string Lang = "P1810_52_434";
			public const string PageGenerate = "P1810_52_435";
			public const string PageTemplate = "P1810_52_436";
			public const string PageID = "P1810_52_437";
			public const string PageExtension = "P1810_52_438";
		}

		public static class Instance
		{
			/// <summary>
			/// Both values are the same strings as C.WebSite.Instance below under other member
			/// names, so the two classes point at the same fields only while their values stay
			/// equal.
			/// </summary>
			public const string ID = "P1810_3_56";
			public const string IsSubInstance = "P1810_3_452";
		}

		public static class Site
		{
			public const string AutoGenerateWebPage = "P1810_1_371";
		}
	}

	/// <summary>
	/// 关键字
	/// </summary>
	internal static class Keyword
	{
		public static class Generate
		{
			public const string Module = "Generate";
			public const string Brand = "Brand";
		}

		public static class System
		{
			/// <summary>
			/// Dotted module name under CalbeRio, the namespace the OleDb data classes import.
			/// </summary>
			public const string Module = "CalbeRio.SystemModule";
		}
	}

	/// <summary>
	/// 站点字段名
	/// </summary>
	internal static class C
	{
		public static class WebSite
		{
			public static class Instance
			{
				public const string InstanceID = "P1810_3_56";
				public const string IsUserInstance = "P1810_3_452";
			}
		}
	}

	/// <summary>
	/// 错误信息
	/// </summary>
	internal static class Error
	{
		/// <summary>
		/// The value is a lowercase identifier with a lang_ prefix rather than readable message
		/// text.
		/// </summary>
		public const string NoDefaultSubInstance = "lang_no_default_sub_instance";
	}
}
