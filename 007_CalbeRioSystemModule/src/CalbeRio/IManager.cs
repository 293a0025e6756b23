/*
 * Declares the site-wide service that page and control code reaches through one shared instance;
 * the UserControl base reads it from Application["Manager"]. It groups path builders for web,
 * skin, template and data folders, lookup tables of instances, channels, languages and pages,
 * rendering from XML template nodes and data rows, creation of objects by name, permission checks,
 * methods that refresh its tables, and user login state. Only signatures are fixed here, so any
 * rule about call order lies in the implementing class.
 */
using System; 
using System.Data; 
using System.Xml;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Collections.Generic;
using System.Xml.XPath;


namespace CalbeRio
{
    #region CalbeRio.IManager
	public interface IManager
	{
		string MapPath(string path);
		string GetWebPath();
		string GetCachePath();
		string GetCommonPath();
		string GetCssPath(string skinPath);
		string GetImagePath(string skinPath);
		string GetJsPath(string templatePath);
		string GetDataPath(object instanceID, string lang);
		string GetTemplatePath(string templatePath);
		string GetCachedTemplatePath(string templatePath, string langAb, bool isDebug);
        string GetSkinPath(DataRow channel);
        string GetSkinPath(string skinPath);
		string GetModulePath(string ns);
        string GetUserDataPath(object userID, object instanceID, object subInstanceID);
		DataRow GetChannel(string path);
		string GetPathInChannel(DataRow channel, string pathInTemplate);
        /// <summary>
        /// UserControl uses this overload for the current channel when its P1810_9_369 flag is set
        /// and P1810_9_142 is not Guid.Empty. It passes the skin path with its last two segments
        /// removed, so "tpl/Default/eng/" becomes "tpl/"; in every other case it uses the
        /// two-argument form.
        /// </summary>
        string GetPathInChannel(DataRow channel, string pathInTemplate, string templatePath);

		/// <summary>
		/// Each overload adds one argument to the one before it: first a right-check flag, then a
		/// database name.
		/// </summary>
		IObject CreateObject(string objectName, int instanceID, string lang);
		IObject CreateObject(string objectName, int instanceID, string lang, bool checkRight);
		IObject CreateObject(string objectName, int instanceID, string lang, bool checkRight, string database);


		DataTable Instances { get; }
        DataTable Channels { get; }
        DataTable Languages { get; }
		DataTable Pages { get; }
		StringBuilder Build(XmlNode template, DataTable data, Dictionary<string, object> replacementPair);
		/// <summary>
		/// Unlike the first overload, this one takes current and index by reference, so the caller
		/// can read their values after the build.
		/// </summary>
		StringBuilder Build(XmlNode template, DataTable data, Dictionary<string, object> replacementPair, ref object current, ref int index);
		StringBuilder Build(XmlNode template, DataRow[] data, Dictionary<string, object> replacementPair);

		StringBuilder BuildTree(XmlNode template, DataTable data, Dictionary<string, object> replacementPair, string rootID, string parentIDField, string idField, ref object current, ref int index);


		DataTable SplitToTable(params object[] list);
		Dictionary<string, object> ParseContent(object allContent, System.Web.UI.Page page);
		DataTable GetPath(DataRow channel);
		DataTable GetPath(String url, string lang);
        void InitSystem();
		string GenerateRandomPassword(int bitCount);
        DataRow GetExtraInstance(DataRow channel, string mark);
		bool HasRight(string userID, int instanceInnerID, string lang, object objectIDOrName, object operationIDOrName, Guid recordID);
        /// <summary>
        /// Adds a nullable sub-instance Guid to the first overload; both take the object and the
        /// operation as an ID or a name, typed object.
        /// </summary>
        bool HasRight(string userID, int instanceInnerID, Guid? subInstanceID, string lang, Object objectIDOrName, Object operationIDOrName, Guid recordID);
		void UpdateSite(string type, string lang);
        void UpdateExtraInstances();
		void UpdateRoles();
		void UpdatePrivileges();
		void UpdatePermissions();
        void UpdateInstances();
		void UpdateChannels();
        void UpdateLanguages();
        void UpdatePages(); 
		void UpdateRewrite();
		void UpdateTask();
		void MakeSureFolderExist(string path);
		string MakeClassName(string pathInTemplate);
		string AccessEscapeWildcard(string source);
		void ClearAllCache();
		string Escape(object text);
		bool HasUyghurText(object text);
		string Translate(string text, string from, string to);
		void DeleteFolder(string path, bool recursive);
		string HtmlToText(object html);
		string MakeValidateKey();
		string GetConnectionString(int instanceID, string db);
		Dictionary<string, string> User { get; }
		void AddToUser(string key, string value);
		void AddToUser(Dictionary<string, string> kvs);
		DataTable Objects { get; }
		DataTable Properties { get; }
		DataTable Roles { get; }
		Dictionary<string, string> Site { get; }
		void EncodeGZipToFile(string text, string path);
		string DecodeGZipToText(string path);
		void AddWaterMark(string path, string lang);
		void AddWaterMark(string path, string lang, Dictionary<string, string> config);
		void Login(Dictionary<string, string> profile, int minutes);
		void Logout();
	}
    #endregion
}
