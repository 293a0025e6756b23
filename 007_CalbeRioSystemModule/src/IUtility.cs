using System;
using System.Data;

namespace CalbeRio.SystemModule
{
	/// <summary>
	/// 系统工具类型的Business层接口。
	/// </summary>
	public partial interface IUtility : IObject, IDisposable
	{
		/// <summary>
		/// 备份网站
		/// </summary>
		void BackupSite();

		/// <summary>
		/// 备份数据库
		/// </summary>
		/// <param name="name">备份到的名字</param>
		void BackupDb( string name );

		/// <summary>
		/// 数据库恢复
		/// </summary>
		/// <param name="name">备份文件名</param>
		void RestoreDb( string name );

		/// <summary>
		/// 压缩数据库
		/// </summary>
		void CompactDb( );

		/// <summary>
		/// 删除备份文件
		/// </summary>
		/// <param name="name">备份文件名</param>
		void DeleteDbBackup( string name );

		/// <summary>
		/// 列出当前实例的备份文件夹下所有目录
		/// </summary>
		DataTable GetDbBackupList( );

		/// <summary>
		/// 更新缓存，删除使用DataCache或DataCacheWithAutoUpdate的Key
		/// </summary>
		void ClearCache();

		/// <summary>
		/// 更新模版缓存，删除使用DataCache或DataCacheWithAutoUpdate的Key
		/// </summary>
		void UpdateTemplateCache();

		/// <summary>
		/// 初始化系统数据
		/// </summary>
		/// <remarks>
		/// 将系统恢复到初始状态，这一方法会删除现有系统中的所有数据！
		/// </remarks>
		void InitSystem();

		/// <summary>
		/// 替换eot字体中的网站根路径
		/// </summary>
		/// <param name="rootString">网站根目录网络相对路径</param>
		void ReplaceEotRootString(string rootString);
		
		/// <summary>
		/// 发送邮件
		/// </summary>
		/// <param name="toMail">收件人邮箱</param>
		/// <param name="toName">收件人姓名</param>
		/// <param name="subject">邮件主题</param>
		/// <param name="body">邮件正文</param>
		bool SendEmail( string toMail, string toName, string subject, string body );

		/// <summary>
		/// 检查升级
		/// </summary>
		string CheckUpgrade();

		/// <summary>
		/// 分批上传升级包
		/// </summary>
		void UploadUpgrade(  string fieldName, ref string uploadFile, bool isLast );

		/// <summary>
		/// 更新到最新版本
		/// </summary>
		void Upgrade();
	}
}
