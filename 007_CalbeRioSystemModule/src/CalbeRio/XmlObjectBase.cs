/*
 * Gives derived objects one lazily created XmlDocument and declares two delegate types for custom
 * rendering of rows and tree nodes.
 */
using System.Xml;
using System.Data;

namespace CalbeRio
{
	#region CalbeRio.XmlObjectBase
	public delegate string CustomBuild(DataRow row, int index);
	public delegate string CustomBuildTree(TreeNode treeNode, int index);
	public abstract class XmlObjectBase : ObjectBase    
	{
		private XmlDocument _xmlDoc;

		public XmlObjectBase(int instanceID, string lang, bool checkRight): base(instanceID, lang, checkRight)
		{}

		/// <summary>
		/// Drops the reference, so the next read of XmlDoc starts a new, empty document.
		/// </summary>
		public override void Dispose()
		{
			_xmlDoc = null;
		}

	    protected virtual XmlDocument XmlDoc
		{
			get
			{
				if(_xmlDoc == null)
				{
					_xmlDoc = new XmlDocument();
				}
				return _xmlDoc;
			}
		}

	}
	#endregion
}
