/*
 * Manages player records and the script files generated from them. ExecuteService maps Operation
 * from the query string onto Add, Modify, Delete, Move, List, GetInnerIDFromGuid,
 * CreateAllCodeFile or Parse, reading record fields from the posted form, and AliUpload routes the
 * UploadFile operation. CreateCodeFile expands each record's code template into a cache file named
 * player/<innerID>.js. Add, Modify and UploadFile regenerate that file, Get does so when it is
 * missing, and Delete removes it. Parse matches a video address against each record's rule text to
 * pick a player and resolve the address, fetching pages over HTTP when needed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using CalbeRio.SystemModule.Dal;
using CalbeRio;

namespace CalbeRio.SystemModule.Bll
{
    public class Player : DbObjectBase, IPlayer
    {
        public Player(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Returns the new Guid for Add, the DataTable for List, the inner ID for
        /// GetInnerIDFromGuid and a JSON string for Parse, and null for the rest. An unknown
        /// Operation throws with lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string,object>();
                string tmp = null;
                // Only fields present in the form are put into the item, so an omitted field is
                // left out of the insert entirely. The Name and Description keys get the current
                // Lang appended, which stores that text per language.
                tmp = context.Request.Form["Name"];
                if (tmp != null)
                {
                    item["P1810_35_329" + this.Lang] = tmp;
                }
                tmp = context.Request.Form["Code"];
                if (tmp != null)
                {
                    item["P1810_35_330"] = tmp;
                }
                tmp = context.Request.Form["PackExtention"];
                if (tmp != null)
                {
                    item["P1810_35_332"] = tmp;
                }
                tmp = context.Request.Form["Pack"];
                if (tmp != null)
                {
                    item["P1810_35_331"] = tmp;
                }
                tmp = context.Request.Form["File"];
                if (tmp != null)
                {
                    item["P1810_35_333"] = tmp;
                }
                tmp = context.Request.Form["Rule"];
                if (tmp != null)
                {
                    item["P1810_35_439"] = tmp;
                }
                tmp = context.Request.Form["Description"];
                if (tmp != null)
                {
                    item["P1810_35_334" + this.Lang] = tmp;
                }
                tmp = context.Request.Form["Type"];
                if (tmp != null)
                {
                    item["P1810_35_473"] = tmp;
                }
                tmp = context.Request.Form["Sort"];
                if (tmp != null)
                {
                    item["P1810_35_474"] = tmp;
                }
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Uses the same form-to-key mapping as Add, but collects into a changes
                // dictionary, so fields the form omits stay unchanged on the record.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string tmp = null;
                tmp = context.Request.Form["Name"];
                if (tmp != null)
                {
                    changes["P1810_35_329" + this.Lang] = tmp;
                }
                tmp = context.Request.Form["Code"];
                if (tmp != null)
                {
                    changes["P1810_35_330"] = tmp;
                }
                tmp = context.Request.Form["PackExtention"];
                if (tmp != null)
                {
                    changes["P1810_35_332"] = tmp;
                }
                tmp = context.Request.Form["Pack"];
                if (tmp != null)
                {
                    changes["P1810_35_331"] = tmp;
                }
                tmp = context.Request.Form["File"];
                if (tmp != null)
                {
                    changes["P1810_35_333"] = tmp;
                }
                tmp = context.Request.Form["Rule"];
                if (tmp != null)
                {
                    changes["P1810_35_439"] = tmp;
                }
                tmp = context.Request.Form["Description"];
                if (tmp != null)
                {
                    changes["P1810_35_334" + this.Lang] = tmp;
                }
                tmp = context.Request.Form["Type"];
                if (tmp != null)
                {
                    changes["P1810_35_473"] = tmp;
                }
                tmp = context.Request.Form["Sort"];
                if (tmp != null)
                {
                    changes["P1810_35_474"] = tmp;
                }
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID is a '|'-joined list of inner IDs and empty pieces are skipped. Each piece
                // goes through Delete, which also removes that record's cache script.
                string id = context.Request.QueryString["ID"];
                string[] arrID = id.Split('|');
                for (int i = 0; i < arrID.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrID[i]))
                    {
                        this.Delete(Convert.ToInt32(arrID[i]));
                    }
                }
            }
            else if (operation == "Move")
            {
                // From and To are inner IDs. A missing value converts to 0 because Convert.ToInt32
                // returns 0 for a null string.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.Move(from, to);
            }
            else if (operation == "List")
            {
                string tmp = null;
                int page = -1;
                tmp = context.Request.QueryString["Page"];
                if (tmp != null)
                {
                    page = Convert.ToInt32(tmp);
                }
                int pageSize = -1;
                tmp = context.Request.QueryString["PageSize"];
                if (tmp != null)
                {
                    pageSize = Convert.ToInt32(tmp);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws when ID is missing or not in a Guid format.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(id);
            }
            else if (operation == "CreateAllCodeFile")
            {
                this.CreateAllCodeFile();
            }
            else if (operation == "Parse")
            {
                string url = context.Request.QueryString["Url"];
                string type = context.Request.QueryString["Type"];
                // Convert.ToBoolean returns false for a null string, so an absent FindSource skips
                // the external lookup in Parse.
                bool findSource = Convert.ToBoolean(context.Request.QueryString["FindSource"]);
                result = this.Parse(url, type, findSource);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// Only the UploadFile operation is accepted here. The isLast flag tells UploadFile whether
        /// to choose the target path or to finish by updating the record.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadFile")
            {
                this.UploadFile(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        #region IPlayer Members

        /// <summary>
        /// 获取记录DalID
        /// </summary>
        /// <param name="guid">记录的Guid</param>
        /// <returns>记录DalID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return (this.Dal as IDalBase).GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 获取记录Guid
        /// </summary>
        /// <param name="id">记录的DalID</param>
        /// <returns>记录Guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return (this.Dal as IDalBase).GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="id">记录DalID或Guid</param>
        /// <returns>信息</returns>
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight == true)
            {
                // Callers may pass either a Guid or an inner ID. Only the inner ID needs a lookup
                // to obtain the Guid that ValidateRight expects.
                if (id is Guid)
                {
                    this.ValidateRight("Get", (Guid)id);
                }
                else
                {
                    this.ValidateRight("Get", (this.Dal as IDalBase).GetGuidFromInnerID(id));
                }
            }

            Dictionary<string, object> item = (this.Dal as IDalBase).Get(id);
            // The path is built from P1810_35_328, the inner ID, so it matches the name
            // CreateCodeFile writes. A missing file is regenerated first, and the path is then
            // returned to the caller in P1810_35_336.
            string file = this.Manager.GetCachePath() + "player/" + item["P1810_35_328"] + ".js";
            if (!File.Exists(Manager.MapPath(file)))
            {
                this.CreateCodeFile(item);
            }
            item["P1810_35_336"] = file;
            return item;
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="item">信息</param>
        /// <returns>添加后的Guid</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight == true)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            // A missing or empty Guid under P1810_35_327 gets a new one, and a non-Guid value is
            // parsed from its string, which throws if the string is malformed.
            if (!item.ContainsKey("P1810_35_327") || item["P1810_35_327"].ToString() == string.Empty)
            {
                item["P1810_35_327"] = Guid.NewGuid();
            }
            else if (!(item["P1810_35_327"] is Guid))
            {
                item["P1810_35_327"] = new Guid(item["P1810_35_327"].ToString());
            }
            // Empty or null template, P1810_35_331 and rule values are stored as DBNull rather
            // than as empty strings. Parse relies on this through its IS NOT NULL filter on
            // P1810_35_439.
            if (item.ContainsKey("P1810_35_330") && string.IsNullOrEmpty(Convert.ToString(item["P1810_35_330"])))
            {
                item["P1810_35_330"] = DBNull.Value;
            }
            if (item.ContainsKey("P1810_35_331") && string.IsNullOrEmpty(Convert.ToString(item["P1810_35_331"])))
            {
                item["P1810_35_331"] = DBNull.Value;
            }
            if (item.ContainsKey("P1810_35_439") && string.IsNullOrEmpty(Convert.ToString(item["P1810_35_439"])))
            {
                item["P1810_35_439"] = DBNull.Value;
            }
            (this.Dal as IDalBase).Add(item);
            // A script is generated only when a template key was supplied. The inner ID is read
            // back after the insert because CreateCodeFile names the file by it. A template set to
            // DBNull above converts to an empty string, which produces an empty script file.
            if (item.ContainsKey("P1810_35_330"))
            {
                item["P1810_35_328"] = (this.Dal as IDalBase).GetInnerIDFromGuid((Guid)item["P1810_35_327"]);
                this.CreateCodeFile(item);
            }

            return (Guid)item["P1810_35_327"];
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="id">记录的DalID</param>
        /// <param name="changes">修改部分</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight == true)
            {
                Guid guid = (this.Dal as IDalBase).GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            // Applies the same empty-to-DBNull rule as Add, but only to the keys actually being
            // changed.
            if (changes.ContainsKey("P1810_35_330") && string.IsNullOrEmpty(Convert.ToString(changes["P1810_35_330"])))
            {
                changes["P1810_35_330"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1810_35_331") && string.IsNullOrEmpty(Convert.ToString(changes["P1810_35_331"])))
            {
                changes["P1810_35_331"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1810_35_439") && string.IsNullOrEmpty(Convert.ToString(changes["P1810_35_439"])))
            {
                changes["P1810_35_439"] = DBNull.Value;
            }
            (this.Dal as IDalBase).Modify(id, changes);
            // Changes hold only the edited fields, so when P1810_35_333 is absent CreateCodeFile
            // puts an empty string in place of {#File#} for this rebuild.
            if (changes.ContainsKey("P1810_35_330"))
            {
                changes["P1810_35_328"] = id;
                this.CreateCodeFile(changes);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">记录的DalID</param>
        public void Delete(int id)
        {
            if (this.CheckRight == true)
            {
                Guid guid = (this.Dal as IDalBase).GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            (this.Dal as IDalBase).Delete(id);

            // Removes the generated script named after the inner ID once the record is gone.
            // Nothing happens if the file was never created.
            string codeFile = this.Manager.MapPath(this.Manager.GetCachePath() + "player/" + id + ".js");
            if (File.Exists(codeFile))
            {
                File.Delete(codeFile);
            }
        }

        /// <summary>
        /// 移动记录
        /// </summary>
        /// <param name="from">记录DalID</param>
        /// <param name="to">记录DalID</param>
        public void Move(int from, int to)
        {
            if (this.CheckRight == true)
            {
                this.ValidateRight("Move", Guid.Empty);
            }
            // Rights for Move are checked with Guid.Empty, not with either record's Guid.
            this.Dal.Move(from, to);
        }

        /// <summary>
        /// 获取信息列表
        /// </summary>
        /// <param name="page">当前页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="condition">条件</param>
        /// <param name="sort">排序</param>
        /// <returns>请求结果</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight == true)
            {
                this.ValidateRight("List", Guid.Empty);
            }

            return (this.Dal as IDalBase).List(page, pageSize, condition, sort);
        }
        
        /// <summary>
        /// 获取记录条数
        /// </summary>
        /// <param name="condition">条件</param>
        /// <returns>记录条数</returns>
        public int GetRecordCount(string condition)
        {
            // Counts without a ValidateRight call.
            return (this.Dal as IDalBase).GetRecordCount(condition);
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="fieldName">字段名</param>
        /// <param name="uploadFile">待上传的文件/上传后的文件</param>
        /// <param name="isLast">是否上传完成</param>
        public void UploadFile(string fieldName, ref string uploadFile, bool isLast)
        {
            // Runs in two phases. With isLast false it only chooses the target path by rewriting
            // uploadFile. With isLast true it saves that path on the record, replaces the old file
            // and rebuilds the script.
            if (this.CheckRight == true)
            {
                this.ValidateRight("UploadFile", Guid.Empty);
            }
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                InstanceConfig instanceConfig = new InstanceConfig(base.InstanceID, base.Lang, false, null);
                using (instanceConfig)
                {
                    instanceConfig.GetBasicSettings();
                }
                string folder = Manager.GetDataPath(base.InstanceID, null) + "player/";
                Manager.MakeSureFolderExist(this.Manager.MapPath(folder));
                bool uploadFileNameBySystem = Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]);
                // With UploadFileNameBySystem true, the name becomes the record ID, an underscore,
                // a 14-digit timestamp and the original extension; for example, record 12
                // uploading a.mp4 gets a name like 12_ plus digits plus .mp4. Otherwise the
                // client's file name is kept under the data folder's player/ subfolder.
                if (uploadFileNameBySystem)
                {
                    uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = folder + uploadFile;
                }
            }
            else
            {
                Dictionary<string, object> item = (this.Dal as IDalBase).Get(id);
                string file = item["P1810_35_333"].ToString();
                // The previous file is deleted only when its path differs from the new one
                // (ignoring case), starts with '/', and exists on disk. Values not starting with
                // '/', such as full URLs, are never touched.
                if (!file.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && file.StartsWith("/") && File.Exists(this.Manager.MapPath(file)))
                {
                    File.Delete(this.Manager.MapPath(file));
                }

                //修改记录
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1810_35_333"] = uploadFile;
                (this.Dal as IDalBase).Modify(id, changes);

                item["P1810_35_328"] = id;
                item["P1810_35_333"] = uploadFile;
                this.CreateCodeFile(item);
            }
        }

        /// <summary>
        /// 创建所有代码文件
        /// </summary>
        public void CreateAllCodeFile()
        {
            if (this.CheckRight == true)
            {
                this.ValidateRight("CreateAllCodeFile", Guid.Empty);
            }
            // Uses -1 for page and page size with no condition or sort, the same values
            // ExecuteService passes when paging arguments are absent.
            DataTable items = (this.Dal as IDalBase).List(-1, -1, null, null);
            foreach (DataRow item in items.Rows)
            {
                this.CreateCodeFile(item);
            }
        }

        /// <summary>
        /// 创建代码文件
        /// </summary>
        /// <param name="player">播放器</param>
        public void CreateCodeFile(object player)
        {
            // Takes either a DataRow from a list or a dictionary from Add, Modify or UploadFile.
            // Both forms must hold the inner ID and the template, but only the dictionary may lack
            // the file key.
            string innerID, file, code;
            if (player is DataRow)
            {
                innerID = (player as DataRow)["P1810_35_328"].ToString();
                file = (player as DataRow)["P1810_35_333"].ToString();
                code = (player as DataRow)["P1810_35_330"].ToString();
            }
            else
            {
                innerID = (player as Dictionary<string, object>)["P1810_35_328"].ToString();
                if ((player as Dictionary<string, object>).ContainsKey("P1810_35_333"))
                {
                    file = (player as Dictionary<string, object>)["P1810_35_333"].ToString();
                }
                else
                {
                    file = string.Empty;
                }
                code = (player as Dictionary<string, object>)["P1810_35_330"].ToString();
            }
            // Placeholders are replaced with the inner ID, the file path and the manager's paths.
            // For example, a template play('{#ID#}','{#File#}') for inner ID 5 and file /a.flv
            // becomes play('5','/a.flv').
            code = code.Replace("{#ID#}", innerID);
            code = code.Replace("{#File#}", file);
            code = code.Replace("{#WebPath#}", this.Manager.GetWebPath());
            code = code.Replace("{#DataPath#}", this.Manager.GetDataPath(null, null));
            code = code.Replace("{#CachePath#}", this.Manager.GetCachePath());
            code = code.Replace("{#CommonPath#}", this.Manager.GetCommonPath());
            code = code.Replace("{#ModulePath#}", this.Manager.GetModulePath(null));

            code = Regex.Replace(code, "(/\\*(.|\\s)*?\\*/)|((?<!(:|(%3A)))//.*)", "");   //去掉注释
            code = Regex.Replace(code, "\\s{2,}", " ");     //把两次以上的空白转换成1个空格

            // The folder is created when needed, and the file is overwritten (append false) in
            // UTF-8 under the name <innerID>.js, the same name Get, Delete and Parse build.
            string path = this.Manager.MapPath(this.Manager.GetCachePath() + "player/");
            this.Manager.MakeSureFolderExist(path);
            StreamWriter writer = new StreamWriter(path + innerID + ".js", false, Encoding.UTF8);
            writer.Write(code);
            writer.Close();
            writer = null;
        }

        /// <summary>
        /// 解析真实播放地址
        /// </summary>
        /// <param name="url">视频播放地址</param>
        /// <param name="type">要寻找的播放器类型</param>
        /// <param name="findSource">是否要寻找资源url</param>
        /// <returns>真实播放地址</returns>
        public string Parse(string url, string type, bool findSource)
        {
            //视频地址为空
            if (string.IsNullOrEmpty(url))
            {
                // An empty JSON object tells the caller no player matched. It is the same value
                // returned when the loop finds nothing.
                return "{}";
            }

            //检测是否可以需要寻找真实播放地址
            if (findSource)
            {
                // With findSource set, the address is first sent to an external parsing service,
                // and its reply is read using code page 936.
                string format = "super";
                HttpWebRequest request = WebRequest.Create("http://www.flvcd.com/parse.php?kw=" + HttpUtility.UrlEncode(url) + "&flag=one&format=" + format) as HttpWebRequest;
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0";
                request.Timeout = 30000;
                WebResponse response = request.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(936));
                string res = reader.ReadToEnd();
                reader.Close();
                reader = null;
                request = null;
                response = null;

                string newUrl = string.Empty;
                // Every href between the first marker and the last occurrence of the second marker
                // is collected and joined with '|'; for example, links a and b give "a|b". If no
                // link is found, the original url is kept.
                int index = res.IndexOf("下载地址：");
                if (index != -1)
                {
                    int lastIndex = res.LastIndexOf("花费时间：");
                    MatchCollection matches = Regex.Matches(res.Substring(index, lastIndex - index), "href=\"(?<v>.*?)\"", RegexOptions.IgnoreCase);
                    foreach (Match match in matches)
                    {
                        if (newUrl != string.Empty)
                        {
                            newUrl += "|";
                        }
                        newUrl += match.Groups["v"].Value;
                    }
                    if (newUrl != string.Empty)
                    {
                        url = newUrl;
                    }
                }
            }
            
            // Only records with a rule are considered, optionally narrowed to the requested type.
            // Single quotes in type are doubled before it is placed in the condition.
            string where = "P1810_35_439 IS NOT NULL";
            if (!string.IsNullOrEmpty(type))
            {
                where += " AND P1810_35_473='" + type.Replace("'", "''") + "'";
            }
            DataTable items = (this.Dal as IDalBase).List(-1, -1, where, null);
            foreach (DataRow item in items.Rows)
            {
                //寻找播放器真实播放地址
                string vUrl = null;
                string rule = item["P1810_35_439"].ToString().Trim();
                if (rule == string.Empty)
                {
                    continue;
                }
                // The rule is split into lines and blank lines are dropped. Line one is matched
                // against the address, and when there are more lines the last one is matched
                // against the fetched page. With exactly three lines, the middle one names the
                // page encoding.
                string[] arrRule = rule.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                Match match = Regex.Match(url, arrRule[0], RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    #region Success
                    // A non-empty named group v supplies the address; otherwise the whole input
                    // url is used.
                    if (match.Groups["v"].Success && match.Groups["v"].Value != string.Empty)
                    {
                        vUrl = match.Groups["v"].Value;
                    }
                    else
                    {
                        vUrl = url;
                    }
                    string codeFile = this.Manager.GetCachePath() + "player/" + item["P1810_35_328"] + ".js";

                    if (arrRule.Length == 1 || !vUrl.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return "{\"id\":\"" + item["P1810_35_327"] + "\",\"innerId\":\"" + item["P1810_35_328"] + "\",\"codeFile\":\"" + codeFile + "\",\"url\":\"" + vUrl + "\"}";
                    }

                    //请求页面
                    Encoding encoding = Encoding.UTF8;
                    // The encoding defaults to UTF-8. The middle rule line can select it by the
                    // names or numbers tested below, or by any purely numeric code page.
                    if (arrRule.Length == 3)
                    {
                        if (Regex.IsMatch(arrRule[1], "GB2312|936", RegexOptions.IgnoreCase))
                        {
                            encoding = Encoding.GetEncoding(936);
                        }
                        else if (Regex.IsMatch(arrRule[1], "BIG5|950", RegexOptions.IgnoreCase))
                        {
                            encoding = Encoding.GetEncoding(950);
                        }
                        else if (Regex.IsMatch(arrRule[1], @"^\d+$"))
                        {
                            encoding = Encoding.GetEncoding(Convert.ToInt32(arrRule[1]));
                        }
                    }
                    HttpWebRequest request = WebRequest.Create(vUrl) as HttpWebRequest;
                    request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0";
                    request.Timeout = 30000;
                    WebResponse response = request.GetResponse();
                    StreamReader reader = new StreamReader(response.GetResponseStream(), encoding);
                    string res = reader.ReadToEnd();
                    reader.Close();
                    reader = null;
                    request = null;
                    response = null;

                    // The last rule line is applied to the fetched page. If it does not match, the
                    // loop moves on to the next record instead of returning.
                    match = Regex.Match(res, arrRule[arrRule.Length - 1], RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        // Returns the named group v when it matched, and the whole match
                        // otherwise.
                        return "{\"id\":\"" + item["P1810_35_327"] + "\",\"innerId\":\"" + item["P1810_35_328"] + "\",\"codeFile\":\"" + codeFile + "\",\"url\":\"" + (match.Groups["v"].Success ? match.Groups["v"].Value : match.Value) + "\"}";
                    }
                    #endregion
                }
            }

            return "{}";
        }

        #endregion

        /// <summary>
        /// Casts DalBase to the data layer's IPlayer. Every storage call in this class goes through
        /// this property.
        /// </summary>
        private CalbeRio.SystemModule.Dal.IPlayer Dal
        {
            get { return this.DalBase as CalbeRio.SystemModule.Dal.IPlayer; }
        }
    }
}
