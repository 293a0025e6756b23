/*
 * Gives an ASP.NET page the same members as UserControl by wrapping a private UserControl subclass
 * created with the template path. Each property and BuildUrl forwards to that inner object, which
 * republishes UserControl's protected members through public Part-prefixed properties.
 */
using System;
using System.Data;

namespace CalbeRio
{
	/// <summary>
	/// 模板页面的基类：与UserControl相同的成员，由页面上的一个UserControl提供
	/// </summary>
	public abstract class Page : System.Web.UI.Page
	{
		private readonly Part _part;

		public Page(string pathInTemplate)
		{
			_part = new Part(pathInTemplate);
			// The inner control is never added to a control collection here, so this assignment is
			// what links it to this page.
			_part.Page = this;
		}

		public virtual string BuildUrl(DataRow channel, string pathInTemplate, string header)
		{
			// Virtual so that a derived page can change URL building; by default it uses the inner
			// control's logic.
			return _part.BuildUrl(channel, pathInTemplate, header);
		}

		protected IManager Manager { get { return _part.PartManager; } }
		protected DataRow SystemChannel { get { return _part.PartSystemChannel; } }
		protected int SystemInstanceID { get { return _part.PartSystemInstanceID; } }
		protected DataRow Channel { get { return _part.PartChannel; } }
		protected int InstanceID { get { return _part.PartInstanceID; } }
		public string PageLang { get { return _part.PageLang; } }
		protected string TranslateLang { get { return _part.PartTranslateLang; } }
		protected string PathInTemplate { get { return _part.PartPathInTemplate; } }
		protected string WebPath { get { return _part.PartWebPath; } }
		protected string CommonPath { get { return _part.PartCommonPath; } }
		protected string CssPath { get { return _part.PartCssPath; } }
		protected string ImagePath { get { return _part.PartImagePath; } }
		protected string JsPath { get { return _part.PartJsPath; } }
		public int PageNumber { get { return _part.PageNumber; } }

		/// <summary>
		/// A nested subclass can reach UserControl's protected members, which Page itself cannot,
		/// and its Part-prefixed properties pass them out.
		/// </summary>
		private class Part : UserControl
		{
			public Part(string pathInTemplate) : base(pathInTemplate) { }

			public IManager PartManager { get { return Manager; } }
			public DataRow PartSystemChannel { get { return SystemChannel; } }
			public int PartSystemInstanceID { get { return SystemInstanceID; } }
			public DataRow PartChannel { get { return Channel; } }
			public int PartInstanceID { get { return InstanceID; } }
			public string PartTranslateLang { get { return TranslateLang; } }
			public string PartPathInTemplate { get { return PathInTemplate; } }
			public string PartWebPath { get { return WebPath; } }
			public string PartCommonPath { get { return CommonPath; } }
			public string PartCssPath { get { return CssPath; } }
			public string PartImagePath { get { return ImagePath; } }
			public string PartJsPath { get { return JsPath; } }
		}
	}
}
