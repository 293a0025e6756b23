/*
 * Site maintenance operations exposed as a service. ExecuteService maps the Operation query
 * parameter to methods for site and database backup, restore, compaction, cache refresh,
 * configuration reload, patching calberio.eot, and upgrades. AliUpload sends upload calls to
 * UploadUpgrade. Most operations first call ValidateRight when CheckRight is set, then work
 * through the utility Dal or the Manager's path and folder helpers. Database backups are
 * subfolders of the data path's backup folder, which GetDbBackupList lists and DeleteDbBackup
 * removes from. The upgrade path runs CheckUpgrade, then UploadUpgrade to store and unpack
 * upgrade.zip, then Upgrade to load upgrade.dll from that folder.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using CalbeRio;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.Bll
{
    public class Utility : DbObjectBase, IUtility
    {
        public Utility(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        private CalbeRio.SystemModule.Dal.IUtility Dal
        {
            get { return (CalbeRio.SystemModule.Dal.IUtility)this.DalBase; }
        }

        IManager IObject.Manager
        {
            get { return base.Manager; }
            set { base.Manager = value; }
        }

        public override object ExecuteService(HttpContext context)
        {
            object obj = null;
            string operation = context.Request.QueryString["Operation"];
            // Each recognised Operation maps to one method; only GetDbBackupList and CheckUpgrade
            // return data. An unknown or missing Operation throws with the "lang_header_param"
            // key.
            if (operation == "BackupSite") //备份网站
            {
                this.BackupSite();

            }
            else if (operation == "BackupDb") //备份数据库
            {
                string name = context.Request.QueryString["Name"];
                this.BackupDb(name);
            }
            else if (operation == "RestoreDb") //恢复访问数据库
            {
                string name = context.Request.QueryString["Name"];
                this.RestoreDb(name);
            }
            else if (operation == "CompactDb") //压缩数据库
            {
                this.CompactDb();
            }
            else if (operation == "DeleteDbBackup")
            {
                string name = context.Request.QueryString["Name"];
                this.DeleteDbBackup(name);
            }
            else if (operation == "GetDbBackupList") //获取数据库备份列表
            {
                obj = this.GetDbBackupList();
            }
            else if (operation == "ClearCache") //清除所有实例缓存
            {
                this.ClearCache();
            }
            else if (operation == "UpdateTemplateCache") //生成模板缓存
            {
                this.UpdateTemplateCache();
            }
            else if (operation == "InitSystem") //重新加载web.config文件
            {
                this.InitSystem();
            }
            else if (operation == "ReplaceEotRootString")
            {
                // RootString is read from the posted form, while the Name values above come from
                // the query string.
                string rootString = context.Request.Form["RootString"];
                this.ReplaceEotRootString(rootString);
            }
            else if (operation == "CheckUpgrade") //检查升级
            {
                obj = this.CheckUpgrade();
            }
            else if (operation == "Upgrade")//更新系统
            {
                this.Upgrade();
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return obj;
        }


        /// <summary>
        /// Accepts only Operation=UploadUpgrade. uploadFile is passed by reference so UploadUpgrade
        /// can give the caller a target path.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadUpgrade")
            {
                this.UploadUpgrade(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        //备份网站
        public void BackupSite()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("BackupSite", Guid.Empty);
            }

            // 3600 * 24 seconds lets the request run for up to a day while the whole web folder is
            // zipped.
            HttpContext.Current.Server.ScriptTimeout = 3600 * 24;
            // Length of the mapped web root, used to turn each absolute path into a relative entry
            // name: root + "css\a.css" becomes the entry "css\a.css".
            int prifixlength = this.Manager.MapPath(this.Manager.GetWebPath()).Length;

            string destFile = this.Manager.MapPath(this.Manager.GetWebPath() + "backup.zip");
            // The old backup.zip is deleted and the file list is taken before the new archive is
            // created, so the archive being written is never among the files read.
            if (File.Exists(destFile))
            {
                File.Delete(destFile);
            }

            byte[] buffer = new byte[2048];

            string[] files = Directory.GetFiles(this.Manager.MapPath(this.Manager.GetWebPath()), "*", SearchOption.AllDirectories);
            FileStream fs = File.Create(destFile);
            ZipOutputStream zos = new ZipOutputStream(fs);
            foreach (string file in files)
            {
                FileStream srcStream = new FileStream(file, FileMode.Open, FileAccess.Read);
                ZipEntry entry = new ZipEntry(file.Substring(prifixlength));
                zos.PutNextEntry(entry);
                int size;
                // Copies each file in 2048-byte chunks and stops after the first read that returns
                // fewer bytes than the buffer holds.
                do
                {
                    size = srcStream.Read(buffer, 0, buffer.Length);
                    if (size != 0)
                    {
                        zos.Write(buffer, 0, size);
                    }
                }
                while (size >= buffer.Length);
                srcStream.Close();
            }
            zos.Finish();
            zos.Close();
        }

        public void BackupDb(string name)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("BackupDb", Guid.Empty);
            }
            // A missing name defaults to the current date as yyyy-MM-dd, so two unnamed backups on
            // the same day get the same name.
            if (String.IsNullOrEmpty(name))
                name = DateTime.Now.ToString("yyyy-MM-dd");
            this.Dal.BackupDb(name);
        }

        public void RestoreDb(string name)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("RestoreDb", Guid.Empty);
            }
            this.Dal.RestoreDb(name);
        }

        public void CompactDb()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("CompactDb", Guid.Empty);
            }
            this.Dal.CompactDb();
        }

        public void DeleteDbBackup(string name)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("DeleteBackupDb", Guid.Empty);
            }
            // Both paths are made absolute, so relative segments in name are resolved before the
            // comparison. The backup root keeps exactly one trailing separator.
            string backupPath = Path.GetFullPath(this.Manager.MapPath(this.Manager.GetDataPath(null, null) + "backup"))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string dataPath = Path.GetFullPath(this.Manager.MapPath(this.Manager.GetDataPath(null, null) + "backup/" + name))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Only folders strictly inside the backup root are deleted. "../x" resolves outside
            // it, and an empty name resolves to the root without its trailing separator, so both
            // return without deleting.
            if (!dataPath.StartsWith(backupPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            if (Directory.Exists(dataPath))
            {
                this.Manager.DeleteFolder(dataPath, true);
            }
        }

        public DataTable GetDbBackupList()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("GetBackupDbList", Guid.Empty);
            }
            DataTable dtSource = new DataTable();
            // One string column holds each backup folder's name; if the backup folder does not
            // exist, the empty table is returned.
            dtSource.Columns.Add("P1810_47_402", typeof(string));

            string dataPath = this.Manager.MapPath(this.Manager.GetDataPath(null, null) + "backup");
            if (!Directory.Exists(dataPath))
            {
                return dtSource;
            }
            string[] files = Directory.GetDirectories(dataPath, "*", SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                string fileName = file.Substring(dataPath.Length + 1);
                DataRow row = dtSource.NewRow();
                row["P1810_47_402"] = fileName;
                dtSource.Rows.Add(row);
            }
            return dtSource;
        }

        public void ClearCache()
        {
            this.Manager.ClearAllCache();
        }

        public void UpdateTemplateCache()
        {
            this.Manager.UpdatePages();
        }

        public void InitSystem()
        {
            // Touching web.config's last-write time triggers ASP.NET's configuration change
            // detection, which restarts the application and rereads the file.
            FileInfo f = new FileInfo(this.Manager.MapPath("~/web.config"));
            f.LastWriteTime = DateTime.Now;
        }

        /// <summary>
        /// Rewrites the root string stored in calberio.eot under the web path. It locates the old
        /// string, splices in the new one as UTF-16, and patches three values: a length field just
        /// before the string, a checksum after it, and the total size at the start of the file.
        /// </summary>
        public void ReplaceEotRootString(string rootString)
        {
            int magic = 0x50475342;
            int nPos = -1;
            int nEndPos = -1;
            // Semicolons become NUL characters, so "a;b" is encoded as 'a', a zero character, 'b'.
            rootString = rootString.Replace(';', '\0');
            string destFile = this.Manager.MapPath(this.Manager.GetWebPath() + "calberio.eot");
            if (!File.Exists(destFile))
            {
                return;
            }
            byte[] srcBuffer = File.ReadAllBytes(destFile);
            int i;
            // The start is the first "http", "ftp" or "file" whose letters sit on alternate bytes,
            // as in little-endian UTF-16. If none is found, the file is not changed.
            for (i = 0; i < srcBuffer.Length; i++)
            {
                if (srcBuffer[i] == 'h' && srcBuffer[i + 2] == 't' && srcBuffer[i + 4] == 't' && srcBuffer[i + 6] == 'p')
                {
                    nPos = i;
                    break;
                }
                else if (srcBuffer[i] == 'f' && srcBuffer[i + 2] == 't' && srcBuffer[i + 4] == 'p')
                {
                    nPos = i;
                    break;
                }
                else if (srcBuffer[i] == 'f' && srcBuffer[i + 2] == 'i' && srcBuffer[i + 4] == 'l' && srcBuffer[i + 6] == 'e')
                {
                    nPos = i;
                    break;
                }
            }
            if (nPos == -1)
            {
                return;
            }
            // The end is the first run of four zero bytes at or after the start; without one, the
            // file is left untouched.
            for (i = nPos; i < srcBuffer.Length; i++)
            {
                if (srcBuffer[i] == 0 && srcBuffer[i + 1] == 0 && srcBuffer[i + 2] == 0 && srcBuffer[i + 3] == 0)
                {
                    nEndPos = i;
                    break;
                }
            }
            if (nEndPos == -1)
            {
                return;
            }
            // Splits the file into three parts: the bytes before the string, the string up to and
            // including the first zero byte, and the remaining bytes. The middle part is then
            // replaced by the encoded new string.
            byte[] preBuffer = new byte[nPos];
            for (i = 0; i < preBuffer.Length; i++)
            {
                preBuffer[i] = srcBuffer[i];
            }
            byte[] rootBuffer = new byte[nEndPos - nPos + 1];
            for (i = 0; i < rootBuffer.Length; i++)
            {
                rootBuffer[i] = srcBuffer[nPos + i];
            }
            byte[] followBuffer = new byte[srcBuffer.Length - nEndPos - 1];
            for (i = 0; i < followBuffer.Length; i++)
            {
                followBuffer[i] = srcBuffer[nEndPos + i + 1];
            }
            rootBuffer = Encoding.GetEncoding("utf-16").GetBytes(rootString);
            //更新rootString长度以及校验值
            byte[] newBuffer = BitConverter.GetBytes(Convert.ToInt16(rootBuffer.Length + 4));
            for (i = preBuffer.Length - 2; i < preBuffer.Length; i++)
            {
                preBuffer[i] = newBuffer[i - (preBuffer.Length - 2)];
            }
            // The checksum is the sum of the character codes after the ';' replacement, XORed with
            // the constant. For "a;b" the sum is 97 + 0 + 98 = 195, and the result fills bytes 4
            // to 7 of the trailing part.
            int checkSum = 0;
            for (i = 0; i < rootString.Length; i++)
            {
                checkSum = checkSum + rootString[i];
            }
            checkSum ^= magic;
            newBuffer = BitConverter.GetBytes(checkSum);
            for (i = 0; i < newBuffer.Length; i++)
            {
                followBuffer[4 + i] = newBuffer[i];
            }

            // The first four bytes of the file receive the new total length of all three parts.
            newBuffer = BitConverter.GetBytes(preBuffer.Length + rootBuffer.Length + followBuffer.Length);
            for (i = 0; i < newBuffer.Length; i++)
            {
                preBuffer[i] = newBuffer[i];
            }

            // The old file is deleted and recreated with CreateNew, then the three parts are
            // written in order.
            File.Delete(destFile);
            FileStream hFile = new FileStream(destFile, FileMode.CreateNew, FileAccess.Write);
            for (int j = 0; j < preBuffer.Length; j++)
            {
                hFile.WriteByte(preBuffer[j]);
            }
            for (int j = 0; j < rootBuffer.Length; j++)
            {
                hFile.WriteByte(rootBuffer[j]);
            }
            for (int j = 0; j < followBuffer.Length; j++)
            {
                hFile.WriteByte(followBuffer[j]);
            }
            hFile.Close();
            hFile = null;
        }

        /// <summary>
        /// Settings come from a new InstanceConfig for this instance and language, disposed right
        /// after reading. P1810_1_17 picks the transport ("jmail" or "dotnet", ignoring case); any
        /// other value returns false without sending.
        /// </summary>
        public bool SendEmail(string toMail, string toName, string subject, string body)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("SendEmail", Guid.Empty);
            }
            Dictionary<string, string> emailSettings = null;
            using (IInstanceConfig instanceConfig = (IInstanceConfig)this.Manager.CreateObject("InstanceConfig", this.InstanceID, this.Lang, false))
            {
                emailSettings = instanceConfig.GetEmailSettings();
            }

            if (emailSettings["P1810_1_17"].ToLower() == "jmail")
            {
                return this.SendEmailByJMail(emailSettings, toMail, toName, subject, body);
            }
            else if (emailSettings["P1810_1_17"].ToLower() == "dotnet")
            {
                MailMessage msg = new MailMessage();
                // The sender is P1810_1_19 with display name P1810_1_18, and the body is sent as
                // UTF-8 HTML.
                msg.From = new MailAddress(emailSettings["P1810_1_19"], emailSettings["P1810_1_18"]);
                msg.To.Add(toMail);
                msg.Subject = subject;
                msg.IsBodyHtml = true;
                msg.BodyEncoding = Encoding.UTF8;
                msg.Body = body.ToString();
                SmtpClient sc = new SmtpClient();
                // When P1810_1_23 is true, host P1810_1_22 and credentials P1810_1_20 and
                // P1810_1_21 are used. Otherwise SmtpClient keeps the application's configured
                // mail settings.
                if (Convert.ToBoolean(emailSettings["P1810_1_23"]))
                {
                    sc.Host = emailSettings["P1810_1_22"];
                    sc.UseDefaultCredentials = false;
                    sc.Credentials = new NetworkCredential(emailSettings["P1810_1_20"], emailSettings["P1810_1_21"]);
                    sc.DeliveryMethod = SmtpDeliveryMethod.Network;
                }
                sc.Send(msg);
                return true;
            }
            return false;
        }

        public bool SendEmailByJMail(Dictionary<string, string> emailSettings, string toMail, string toName, string subject, string body)
        {
            // Late-binds to a COM component by ProgID; if it is not registered, GetTypeFromProgID
            // returns null and CreateInstance throws.
            Type type = Type.GetTypeFromProgID("jmail.message");
            object msg = Activator.CreateInstance(type);
            type.InvokeMember("From", BindingFlags.SetProperty, null, msg, new object[] { emailSettings["P1810_1_19"] });
            type.InvokeMember("FromName", BindingFlags.SetProperty, null, msg, new object[] { emailSettings["P1810_1_18"] });
            type.InvokeMember("Logging", BindingFlags.SetProperty, null, msg, new object[] { true });
            type.InvokeMember("Silent", BindingFlags.SetProperty, null, msg, new object[] { true });
            type.InvokeMember("AddRecipient", BindingFlags.InvokeMethod, null, msg, new object[] { toMail, toName, null });
            type.InvokeMember("Subject", BindingFlags.SetProperty, null, msg, new object[] { subject });
            type.InvokeMember("HTMLBody", BindingFlags.SetProperty, null, msg, new object[] { body });
            type.InvokeMember("ContentType", BindingFlags.SetProperty, null, msg, new object[] { "text/html" });
            type.InvokeMember("Charset", BindingFlags.SetProperty, null, msg, new object[] { "65001" });

            if (Convert.ToBoolean(emailSettings["P1810_1_23"]))
            {
                type.InvokeMember("MailServerUserName", BindingFlags.SetProperty, null, msg, new object[] { emailSettings["P1810_1_20"] });
                type.InvokeMember("MailServerPassWord", BindingFlags.SetProperty, null, msg, new object[] { emailSettings["P1810_1_21"] });
                // Send gets the server name from P1810_1_22 when P1810_1_23 is true and null
                // otherwise; its Boolean result is returned directly.
                return (Boolean)type.InvokeMember("Send", BindingFlags.InvokeMethod, null, msg, new object[] { emailSettings["P1810_1_22"], false });
            }
            else
            {
                return (Boolean)type.InvokeMember("Send", BindingFlags.InvokeMethod, null, msg, new object[] { null, false });
            }
        }

        public string CheckUpgrade()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("CheckUpgrade", Guid.Empty);
            }
            XmlDocument doc = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            using (XmlReader reader = XmlReader.Create("http://www.update-server.example/external/upgrade.xml", settings))
            {
                doc.Load(reader);
            }
            // Selects the Upgrade element whose From attribute equals the site's P1810_1_29 value;
            // with no match, null is returned.
            XmlNode node = doc.SelectSingleNode("//Upgrade[@From='" + this.Manager.Site["P1810_1_29"] + "']");
            if (node == null)
            {
                return null;
            }
            // The five attributes are joined into a parenthesised object literal such as
            // ({From:"x",To:"y",...}); a missing attribute throws NullReferenceException.
            return "({From:\"" + node.Attributes["From"].Value + "\",To:\"" + node.Attributes["To"].Value + "\",Url:\"" + node.Attributes["Url"].Value + "\",ReadMe:\"" + node.Attributes["ReadMe"].Value + "\",Time:\"" + node.Attributes["Time"].Value + "\"})";
        }

        public void UploadUpgrade(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadUpgrade", Guid.Empty);
            }
            HttpRequest request = System.Web.HttpContext.Current.Request;
            string destFolder = this.Manager.GetWebPath() + "upgrade/";
            this.Manager.MakeSureFolderExist(this.Manager.MapPath(destFolder));
            // For every call before the last, uploadFile points at upgrade/upgrade.zip under the
            // web path so the upload is stored there. The folder is ensured on every call.
            if (!isLast)
            {
                uploadFile = destFolder + "upgrade.zip";
            }
            else
            {
                // On the last call, everything in the upgrade folder except upgrade.zip is
                // deleted. FastZip then extracts the archive into the directory part of the mapped
                // folder path.
                destFolder = this.Manager.MapPath(destFolder);
                string[] folders = Directory.GetDirectories(destFolder, "*", SearchOption.TopDirectoryOnly);
                foreach (string folder in folders)
                {
                    this.Manager.DeleteFolder(folder, true);
                }
                string[] files = Directory.GetFiles(destFolder, "*", SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    if (Path.GetFileName(file) != "upgrade.zip")
                    {
                        File.Delete(file);
                    }
                }
                FastZip ex = new FastZip();
                ex.ExtractZip(Path.Combine(destFolder, "upgrade.zip"), Path.GetDirectoryName(destFolder), String.Empty);
            }

        }

        public void Upgrade()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Upgrade", Guid.Empty);
            }
            HttpContext.Current.Server.ScriptTimeout = 3600 * 24;
            // Expects upgrade.dll in the folder UploadUpgrade extracts into; without it, the
            // "_lang_upgrade_file_not_exist" key is thrown.
            string fileName = this.Manager.MapPath(this.Manager.GetWebPath() + "upgrade/upgrade.dll");
            if (!File.Exists(fileName))
            {
                throw new Exception("_lang_upgrade_file_not_exist");
            }
            // Loads the assembly, creates CalbeRio.Upgrade with its public parameterless
            // constructor and calls Run with no arguments. If the type is missing, CreateInstance
            // returns null and the next line throws; exceptions from Run arrive wrapped in
            // TargetInvocationException.
            Assembly assembly = Assembly.LoadFile(fileName);
            Object obj = assembly.CreateInstance("CalbeRio.Upgrade");
            MethodInfo method = obj.GetType().GetMethod("Run");
            method.Invoke(obj, null);
        }
    }
}
