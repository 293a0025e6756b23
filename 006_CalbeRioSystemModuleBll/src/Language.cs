/*
 * Business-layer handler for language records: it turns HTTP service calls into add, modify,
 * delete and list operations, wraps the data layer with optional rights checks, and keeps each
 * instance database's per-language columns in step with the language list. Each language has an
 * abbreviation that is appended to multi-language field names as a column suffix. Adding a
 * language therefore runs ALTER TABLE ADD for each such field, and deleting one strips the
 * language from row-language markers and drops or nulls those columns. Instance databases are
 * grouped by resolved connection string, so each database is opened once per group. DDL is written
 * in SQL Server syntax when the provider is SQLOLEDB and in Access/Jet syntax otherwise.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;

using CalbeRio;
using CalbeRio.SystemModule.Dal;
using CalbeRio.SystemModule.Bll;
using CalbeRio.SystemModule.Module;
using CalbeRio.SystemModule.Module.Object;

namespace CalbeRio.SystemModule.Bll
{
    /// <summary>
    /// The constructor passes the instance ID, language, rights flag and database name to
    /// DbObjectBase. base.Lang is used in two ways: it picks the per-language Name column, and it
    /// marks the language whose columns and record Delete keeps.
    /// </summary>
    public class Language : DbObjectBase, ILanguage
    {
        //构造函数
        public Language(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) { }

        /// <summary>
        /// Dispatches on the Operation query value. It returns the new Guid for Add, the DataTable
        /// for List, and null for Modify and Delete. Any other value, including a missing one,
        /// throws an exception with the message key lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object ret = null;

            string operation = context.Request.QueryString["Operation"];
             if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                                
                // Name goes only into the name column for the current language, because base.Lang
                // is appended to the key; with Lang "en" the key becomes P1810_4_66en.
                value = context.Request.Form["Name"];
                if (value != null) { item["P1810_4_66" + base.Lang] = value; }
                
                // Ab and Direction are always set, even to null when the form lacks them. Ab is
                // then checked by CheckLanguageAb in Add and becomes the column suffix in
                // AddLanguage.
                item["P1810_4_65"] = context.Request.Form["Ab"];
                
                item["P1810_4_67"] = context.Request.Form["Direction"];
                
                // FontFamily and Eot are set only when posted; Add turns an empty string into
                // DBNull.
                value = context.Request.Form["FontFamily"];
                if (value != null) { item["P1810_4_69"] = value; }
                
                value = context.Request.Form["Eot"];
                if (value != null) { item["P1810_4_70"] = value; }
                
                    

                // Add also creates the language's columns in every instance database before it
                // returns the Guid.
                ret = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 yields 0 for a missing ID and throws on a non-numeric one.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;

                                                
                // Modify takes only Name, FontFamily and Eot. The abbreviation, and with it the
                // column suffixes already created, is never changed through this path.
                value = context.Request.Form["Name"];
                if (value != null) { changes["P1810_4_66" + base.Lang] = value; }
                
                value = context.Request.Form["FontFamily"];
                if (value != null) { changes["P1810_4_69"] = value; }
                
                value = context.Request.Form["Eot"];
                if (value != null) { changes["P1810_4_70"] = value; }
                
                    

                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID holds one or more inner IDs separated by '|'. For example, "3|5|" deletes 3
                // and then 5, and the empty piece after the last bar is skipped.
                string ids = context.Request.QueryString["ID"];
                bool all = false;
                if (!string.IsNullOrEmpty(context.Request.QueryString["All"]))
                {
                    // Convert.ToBoolean accepts "true" or "false" in any case and throws on other
                    // text. When true, Delete also removes the language's folders and dictionary
                    // files.
                    all = Convert.ToBoolean(context.Request.QueryString["All"]);
                }

                string[] iarr = ids.Split('|');
                for (int i = 0; i < iarr.Length; i++)
                {
                    if (!string.IsNullOrEmpty(iarr[i]))
                    {
                        // Each ID is deleted in its own call, which ends with its own EndWork and
                        // InitSystem. Deletions already finished stay in effect if a later ID
                        // throws.
                        Delete(Convert.ToInt32(iarr[i]), all);
                    }
                }
            }
            else if (operation == "List")
            {
                string pstr = null;
                // Page and PageSize stay -1 when absent and are passed to Dal.List unchanged, as
                // are Condition and Sort.
                int page = -1;
                pstr = context.Request.QueryString["Page"];
                if (pstr != null) { page = Convert.ToInt32(pstr); }

                int pageSize = -1;
                pstr = context.Request.QueryString["PageSize"];
                if (pstr != null) { pageSize = Convert.ToInt32(pstr); }

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                ret = List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return ret;
        }

        /// <summary>
        /// Converts between the integer inner ID and the record Guid through the data layer. Get,
        /// Modify and Delete use the Guid form to call ValidateRight.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// When rights are checked, the inner ID is first turned into its Guid because
        /// ValidateRight works on Guids. The record is then read from the data layer as a
        /// name/value dictionary.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid myID = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", myID);
            }
            return Dal.Get(id);
        }

        /// <summary>
        /// Runs these steps in order: rights check, Guid key, abbreviation check, empty
        /// FontFamily/Eot to DBNull, row insert, schema changes, EndWork, then UpdateLanguages.
        /// EndWork comes only after AddLanguage returns, so a failure while altering tables leaves
        /// it uncalled.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            // Checked against Guid.Empty because no record exists yet.
            if (CheckRight)
                this.ValidateRight("Add", Guid.Empty);

            //生成guid唯一标识
            if (!item.ContainsKey("P1810_4_63") || item["P1810_4_63"].ToString() == string.Empty)
            {
                // A missing or empty P1810_4_63 gets a fresh Guid, and a non-Guid value is parsed
                // from its text. The cast in the return statement therefore gets a Guid unless
                // that parse throws first.
                item["P1810_4_63"] = Guid.NewGuid();
            }
            else if (!(item["P1810_4_63"] is Guid))
            {
                item["P1810_4_63"] = new Guid(item["P1810_4_63"].ToString());
            }

            // The abbreviation is validated before anything is written, so a bad suffix throws
            // before a row is inserted. A missing key passes null, which the check accepts.
            CheckLanguageAb(item.ContainsKey("P1810_4_65") ? item["P1810_4_65"] : null);
                        
            // Empty strings for FontFamily and Eot are stored as DBNull rather than as empty text.
            if (item.ContainsKey("P1810_4_69") && string.IsNullOrEmpty(Convert.ToString(item["P1810_4_69"])))
            {
                item["P1810_4_69"] = System.DBNull.Value;
            }
            if (item.ContainsKey("P1810_4_70") && string.IsNullOrEmpty(Convert.ToString(item["P1810_4_70"])))
            {
                item["P1810_4_70"] = System.DBNull.Value;
            }

            Dal.Add(item);

            // Runs after the row insert and reads the same item, using P1810_4_65 as the suffix
            // for the new columns.
            AddLanguage(item);

            Dal.EndWork();

            this.Manager.UpdateLanguages();

            return (Guid)item["P1810_4_63"];
        }

        /// <summary>
        /// Modify only rewrites the record row. Unlike Add and Delete it runs no schema changes, so
        /// the language's existing columns are left as they are.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid myID = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", myID);
        }
                       
            // Same empty-to-DBNull rule as Add, applied only to keys present in changes.
            if (changes.ContainsKey("P1810_4_69") && string.IsNullOrEmpty(Convert.ToString(changes["P1810_4_69"])))
            {
                changes["P1810_4_69"] = System.DBNull.Value;
            }
            if (changes.ContainsKey("P1810_4_70") && string.IsNullOrEmpty(Convert.ToString(changes["P1810_4_70"])))
            {
                changes["P1810_4_70"] = System.DBNull.Value;
            }

            Dal.Modify(id, changes);
            Dal.EndWork();

            this.Manager.UpdateLanguages();
        }

        /// <summary>
        /// Deletes without removing any folders or dictionary files.
        /// </summary>
        public void Delete(int id)
        {
            Delete(id, false);
        }

        /// <summary>
        /// Works in three stages. First, for each instance database, it clears the language from
        /// row-language markers and drops or nulls its columns. Then, if all is true, it deletes
        /// folders and dictionary files. Finally it deletes the record, but only when the language
        /// is not base.Lang. For base.Lang, columns and record are kept and only data is cleared.
        /// </summary>
        public void Delete(int id, bool all)
        {
            if (CheckRight)
            {
                Guid myID = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", myID);
            }
            // The abbreviation is read from Manager.Languages by inner ID (P1810_4_64). Indexing
            // [0] throws if no row matches, before any database is touched.
            string lang = this.Manager.Languages.Select("P1810_4_64=" + id)[0]["P1810_4_65"].ToString();

            //删除除系统数据库外的所有实例数据库中字段
            
            //取所有实例表
            System.Data.DataTable dtInstances = null;
            // Lists every instance and adds a Deleted marker column. A row counts as pending while
            // its Deleted cell is DBNull, and is set to true once grouped.
            using (IInstance instance = (IInstance)(Manager.CreateObject("Instance", 0, null, false)))
            {
                dtInstances = instance.List(-1, -1, null, null);
                //为每一行增加一个标志，该实例库是否已经处理过了
                dtInstances.Columns.Add("Deleted", typeof(bool)).DefaultValue = false;
            }


            // Used for instances whose own connection string (P1810_3_61) is empty.
            string defaultConnectionString = this.Manager.GetConnectionString(0, null);

            //按实例数据库连接分组
            System.Collections.Generic.List<DataRow> rows = new List<DataRow>();
            string curConnectionString = null;
            System.Data.OleDb.OleDbConnection conn = null;
            System.Data.OleDb.OleDbCommand cmd = null;

            try
            {
                conn = new System.Data.OleDb.OleDbConnection();
                cmd = new System.Data.OleDb.OleDbCommand();
                cmd.Connection = conn;

                // Rows are only marked, never removed, so this loop ends through the break once a
                // pass finds no pending row.
                while (dtInstances.Rows.Count > 0)
                {
                    rows.Clear();
                    curConnectionString = null;

                    // Each pass scans from the last row. The first pending row fixes
                    // curConnectionString, every pending row with the same resolved string joins
                    // the group, and the others wait for a later pass. For example, rows A(X),
                    // B(Y), C(X) give C and A in pass one, B in pass two, and nothing in pass
                    // three.
                    for (int i = dtInstances.Rows.Count - 1; i >= 0; i--)
                    {
                        if (!Convert.IsDBNull(dtInstances.Rows[i]["Deleted"]))
                            continue;

                        // The {#WebPath#} and {#DataPath#} placeholders are replaced with mapped
                        // physical paths before comparing. Instances that resolve to the same
                        // string are therefore handled in one group.
                        string connstr = dtInstances.Rows[i]["P1810_3_61"].ToString();

                        if (string.IsNullOrEmpty(connstr))
                        {
                            connstr = defaultConnectionString;
                        }
                        else
                        {
                            //替换参数
                            connstr = connstr.Replace("{#WebPath#}", this.Manager.MapPath(this.Manager.GetWebPath()))
                                    .Replace("{#DataPath#}", this.Manager.MapPath(this.Manager.GetDataPath(null, null)));
                        }

                        //上一轮未删除
                        if (!string.IsNullOrEmpty(curConnectionString) && curConnectionString != connstr)
                        {
                            continue;
                        }

                        if (string.IsNullOrEmpty(curConnectionString))
                        {
                            curConnectionString = connstr;
                        }


                        rows.Add(dtInstances.Rows[i]);

                        dtInstances.Rows[i]["Deleted"] = true;
                    }

                    //没有要处理剩下的实例库了
                    if (string.IsNullOrEmpty(curConnectionString) || rows.Count == 0)
                    {
                        break;
                    }


                    // Only an open connection to a different database is closed; the same
                    // connection and command objects are reused for every group.
                    if (conn.State != System.Data.ConnectionState.Closed && conn.ConnectionString != curConnectionString)
                    {
                        conn.Close();
                    }

                    conn.ConnectionString = curConnectionString;
                    conn.Open();

                    // The text SQLOLEDB anywhere in the string, in any case, selects SQL Server
                    // syntax. Any other provider gets Access/Jet forms such as Left/InStr, TEXT
                    // and MEMO.
                    bool isMssql = curConnectionString.IndexOf("SQLOLEDB", StringComparison.InvariantCultureIgnoreCase) != -1;
                    //处理该实例库中的表
                    foreach (DataRow drInstance in rows)
                    {
                        // The instance's template ID comes from the manager's cached Instances
                        // table, matched on P1810_3_57. Indexing [0] throws if the instance is
                        // missing from that cache.
                        object templateId = base.Manager.Instances.Select("P1810_3_57='" + drInstance["P1810_3_57"] + "'")[0]["P1810_5_116"];

                        //取实例中所有模型
                        System.Data.DataTable dtTemplates = null;
                        // Loads all object models of the template; an instance whose template has
                        // none is skipped.
                        using (CalbeRio.SystemModule.Module.IObject template = (CalbeRio.SystemModule.Module.IObject)(Manager.CreateObject("Module.Object", 0, base.Lang, false)))
                        {
                            Dictionary<string, object> conds = new Dictionary<string, object>();
                            conds["P1810_6_105"] = templateId;
                            dtTemplates = template.List(-1, -1, conds, null);
                        }
                        if (dtTemplates.Rows.Count == 0)
                            continue;

                        System.Data.DataTable dtProps = null;
                        // Loads properties for every model of the template; they are filtered per
                        // model below by P1810_7_73.
                        using (IProperty prop = (IProperty)(Manager.CreateObject("Module.Object.Property", 0, base.Lang, false)))
                        {
                            Dictionary<string, object> conds = new Dictionary<string, object>();
                            conds["P1810_7_76"] = templateId;
                            dtProps = prop.List(-1, -1, conds, null);
                        }
                        //外键
                        System.Data.DataTable dtConstraints = conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Foreign_Keys, null);
                        //删除外键约束
                        foreach (DataRow dr in dtConstraints.Rows)
                        {
                            if (dr["DELETE_RULE"].ToString() == "CASCADE") continue;

                            cmd.CommandText = "ALTER TABLE [" + dr["FK_TABLE_NAME"] 
                                    + "] DROP CONSTRAINT [" + dr["FK_NAME"] + "]";
                            cmd.ExecuteNonQuery();
                        }
                        //更新字段
                        foreach (DataRow dr in dtTemplates.Rows)
                        {
                            // Models with no table name have no table to change.
                            if (dr["P1810_6_107"].ToString().Equals(""))
                                continue;
                            // The system models Language, Instance, Role and Player of module
                            // CalbeRio.SystemModule keep their columns.
                            if (dr["P1810_6_105"].ToString() == "CalbeRio.SystemModule" 
                                && (dr["P1810_6_106"].ToString() == "Language" || dr["P1810_6_106"].ToString() == "Instance" || dr["P1810_6_106"].ToString() == "Role" || dr["P1810_6_106"].ToString() == "Player")
                                )
                                continue;

                            Guid tempID = (Guid)dr["P1810_6_102"];
                            // Tables are named _<instance number>_<model table>; for example,
                            // instance 3 and table Article give _3_Article.
                            string tableName = "_" + drInstance["P1810_3_56"] + "_" + dr["P1810_6_107"];


                            // The model's RowLang property, if present, names the column listing
                            // the languages a row belongs to, written as bar-wrapped
                            // abbreviations.
                            DataRow[] csarr = dtProps.Select("P1810_7_73='" + tempID + "' and P1810_7_75='RowLang'");
                            string langCondition = null;
                            string langWhere = null;

                            // Applies when removing base.Lang from the Channel model of instance
                            // 1. Channels in instance 1 with P1810_9_140 set are excluded by their
                            // IDs (P1810_9_141): langCondition extends existing WHERE clauses,
                            // while langWhere starts a new one. For example, IDs 7 and 9 on column
                            // ID give " AND ID<>7 AND ID<>9" and " WHERE ID<>7 AND ID<>9".
                            if (lang == base.Lang && (int)drInstance["P1810_3_56"] == 1
                                    && dr["P1810_6_106"].ToString() == "Channel")
                            {
                                //非默认栏目模型
                                string channelIdColName = dtProps.Select("P1810_7_73='" + tempID + "' and P1810_7_75='InnerID'")[0]["P1810_7_74"].ToString();
                                DataRow[] drarr = this.Manager.Channels.Select("P1810_9_140 IS NOT NULL AND P1810_3_56=1");
                                foreach (DataRow drTmp in drarr)
                                {
                                    langCondition += " AND " + channelIdColName + "<>" + drTmp["P1810_9_141"];
                                    if (langWhere == null)
                                    {
                                        langWhere = " WHERE ";
                                    }
                                    else
                                    {
                                        langWhere += " AND ";
                                    }
                                    langWhere += channelIdColName + "<>" + drTmp["P1810_9_141"];
                                }

                            }

                            //删除信息
                            if (csarr.Length > 0)
                            {
                                //多语言组
                                string csName = csarr[0]["P1810_7_74"].ToString();
                                // Deletes rows that belong only to this language, meaning their
                                // marker is exactly |lang|.
                                cmd.CommandText = "DELETE FROM " + tableName + " WHERE " + csName + "='|" + lang + "|'" + langCondition;
                                cmd.ExecuteNonQuery();

                                if (isMssql)
                                {
                                    // On SQL Server, REPLACE cuts the abbreviation out of longer
                                    // markers; removing en turns |zh|en|fr| into |zh|fr|.
                                    cmd.CommandText = "UPDATE " + tableName
                                    + " SET " + csName + "=REPLACE(" + csName + ", '|" + lang + "|', '|')"
                                    + " WHERE " + csName + " LIKE '%|" + lang + "|%'" + langCondition;
                                    cmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    // Here the marker is rebuilt with Left and Right around the
                                    // match. For |zh|en|fr| (length 10) and en, InStr gives 4,
                                    // Left(…,4) is |zh| and Right(…,10-4-3) is fr|, which gives
                                    // |zh|fr|.
                                    cmd.CommandText = "UPDATE " + tableName
                                    + " SET " + csName + "=Left(" + csName + ", InStr(1, " + csName + ", '|" + lang + "|'))"
                                    + " + Right(" + csName + ", Len(" + csName + ") - InStr(1, " + csName + ", '|" + lang + "|') - " + (lang.Length + 1) + ")"
                                    + " WHERE " + csName + " LIKE '%|" + lang + "|%'" + langCondition;
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            //更新字段
                            //2、更新数据库中字段
                            //2.1、判断字段类型，为默认语言时不删，其余删除

                            csarr = dtProps.Select("P1810_7_73='" + tempID + "' and P1810_7_74<>'' and P1810_7_87=true", "P1810_7_72 ASC");

                            // These properties are the per-language fields (column name set,
                            // P1810_7_87 true). Each physical column is the field name plus the
                            // abbreviation, as AddLanguage creates it.
                            foreach (DataRow cr in csarr)
                            {
                                string colName = cr["P1810_7_74"].ToString();

                                //为默认语言时如果允许为空则设为空
                                if (lang == base.Lang)
                                {
                                    // For base.Lang the columns stay. Nullable ones (P1810_7_78,
                                    // the flag AddLanguage uses for NULL/NOT NULL) are emptied,
                                    // limited by langWhere in the Channel case, and NOT NULL ones
                                    // are left alone.
                                    if (Convert.ToBoolean(cr["P1810_7_78"]))
                                    {
                                        cmd.CommandText = "UPDATE " + tableName
                                        + " SET " + colName + lang + "=NULL"
                                        + langWhere;
                                        cmd.ExecuteNonQuery();
                                    }
                                    continue;
                                }
                                else
                                {
                                    //删除检查约束
                                    if (isMssql)
                                    {
                                        cmd.CommandText = "ALTER TABLE " + tableName
                                                + " DROP CONSTRAINT " + colName;
                                    }

                                    //删除字段
                                    cmd.CommandText = "ALTER TABLE " + tableName
                                        + " DROP COLUMN " + colName + lang;
                                    // For any other language the field-plus-abbreviation column is
                                    // dropped; for example, field Title with en drops Titleen.
                                    cmd.ExecuteNonQuery();

                                }

                            }
                        }
                        //更新外键约束
                        foreach (DataRow dr in dtConstraints.Rows)
                        {
                            // Re-creates the same keys dropped above, again skipping
                            // cascade-delete ones, from the table, column and name values in the
                            // schema rows.
                            if (dr["DELETE_RULE"].ToString() == "CASCADE") continue;

                            string update = dr["UPDATE_RULE"].ToString() == "CASCADE" ? " ON UPDATE CASCADE" : "";
                            cmd.CommandText =
                                "ALTER TABLE [" + dr["FK_TABLE_NAME"] + "] ADD CONSTRAINT [" + dr["FK_NAME"]
                                + "] FOREIGN KEY ([" + dr["FK_COLUMN_NAME"] + "]) REFERENCES ["
                                + dr["PK_TABLE_NAME"] + "]([" + dr["PK_COLUMN_NAME"] + "])" + update;
                            cmd.ExecuteNonQuery();
                        }

                    }
                }
            }
            finally
            {
                // Closes the connection even when a statement fails. The statements run without a
                // transaction here, so those already executed are not undone.
                if (conn != null)
                {
                    if (conn.State != System.Data.ConnectionState.Closed)
                        conn.Close();
                    conn = null;
                }
                cmd = null;

            }

            // Removes the language's files: folders named exactly like the abbreviation anywhere
            // under the web path, lang.config files inside dictionary folders under the template
            // path, and the module's own dictionary file.
            if (all)//删除模板和数据
            {
                //删除网站中相应的栏目模板
                string tempPath = base.Manager.MapPath(base.Manager.GetTemplatePath("System"));

                string[] dirs = System.IO.Directory.GetDirectories(base.Manager.MapPath(base.Manager.GetWebPath()), lang, System.IO.SearchOption.AllDirectories);

                // When removing base.Lang, folders under the System template path are kept and
                // only the others are deleted.
                foreach (string dir in dirs)
                {
                    //管理后台模板忽略
                    if (lang == base.Lang && dir.StartsWith(tempPath))
                        continue;

                    base.Manager.DeleteFolder(dir, true);
                }
                //删除页面语言包
                string[] cfgs = System.IO.Directory.GetFiles(base.Manager.MapPath(base.Manager.GetTemplatePath(null)), lang + ".config", System.IO.SearchOption.AllDirectories);
                foreach (string cfg in cfgs)
                {
                    // Only language packs inside a \dictionary\ folder are deleted; other files
                    // with the same name are left.
                    if (!cfg.Contains("\\dictionary\\"))
                        continue;

                    System.IO.File.Delete(cfg);
                }
                //删除管理系统语言包
                string deleteFile = System.IO.Path.Combine(this.Manager.MapPath(this.Manager.GetModulePath(null)),
                    "dictionary\\" + lang + ".config");
                if (System.IO.File.Exists(deleteFile))
                {
                    System.IO.File.Delete(deleteFile);
                }
            }
            //删除语言表中的数据
            if (lang != base.Lang)
            {
                // The record is removed only for a language other than base.Lang, in line with the
                // schema step that keeps its columns.
                this.Dal.Delete(id);
            }

            this.Dal.EndWork();

            // Runs after EndWork, once for each deleted ID.
            base.Manager.InitSystem();

        }

        /// <summary>
        /// Checked against Guid.Empty because a list concerns no single record.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
                this.ValidateRight("List", Guid.Empty);

            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Counts records with no rights check, unlike List.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        //语言缩写用作字段名后缀，只能由字母、数字和下划线组成
        private static void CheckLanguageAb(object ab)
        {
            // Convert.ToString turns null into an empty string, which has no characters and
            // passes. char.IsLetterOrDigit also accepts non-ASCII letters and digits. Any other
            // character except '_' throws lang_header_param.
            string s = Convert.ToString(ab);
            foreach (char c in s)
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                    throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// Adds one column per multi-language field to every model table of every instance,
        /// grouping databases by connection string the same way Delete does. It validates the
        /// abbreviation itself too, and throws KeyNotFoundException if item has no P1810_4_65.
        /// </summary>
        public void AddLanguage(Dictionary<string, object> item)
        {
            CheckLanguageAb(item["P1810_4_65"]);

            //添加新字段
            //取所有实例表
            System.Data.DataTable dtInstances = null;
            // Uses the same DBNull-means-pending marker as Delete.
            using (IInstance instance = (IInstance)(Manager.CreateObject("Instance", 0, null, false)))
            {
                dtInstances = instance.List(-1, -1, null, null);
                //为每一行增加一个标志，该实例库是否已经处理过了
                dtInstances.Columns.Add("Deleted", typeof(bool)).DefaultValue = false;
            }


            string defaultConnectionString = this.Manager.GetConnectionString(0, null);

            //按实例数据库连接分组
            System.Collections.Generic.List<DataRow> rows = new List<DataRow>();
            string curConnectionString = null;
            System.Data.OleDb.OleDbConnection conn = null;
            System.Data.OleDb.OleDbCommand cmd = null;
            System.Text.StringBuilder strBlder = new StringBuilder();

            try
            {
                conn = new System.Data.OleDb.OleDbConnection();
                cmd = new System.Data.OleDb.OleDbCommand();
                cmd.Connection = conn;

                while (dtInstances.Rows.Count > 0)
                {
                    rows.Clear();
                    curConnectionString = null;

                    // Same grouping as in Delete: one connection per distinct resolved string per
                    // pass, scanning from the last row.
                    for (int i = dtInstances.Rows.Count - 1; i >= 0; i--)
                    {
                        if (!Convert.IsDBNull(dtInstances.Rows[i]["Deleted"]))
                            continue;

                        string connstr = dtInstances.Rows[i]["P1810_3_61"].ToString();

                        if (string.IsNullOrEmpty(connstr))
                        {
                            connstr = defaultConnectionString;
                        }
                        else
                        {
                            //替换参数
                            connstr = connstr.Replace("{#WebPath#}", this.Manager.MapPath(this.Manager.GetWebPath()))
                                    .Replace("{#DataPath#}", this.Manager.MapPath(this.Manager.GetDataPath(null, null)));
                        }

                        //上一轮未删除
                        if (!string.IsNullOrEmpty(curConnectionString) && curConnectionString != connstr)
                        {
                            continue;
                        }

                        if (string.IsNullOrEmpty(curConnectionString))
                        {
                            curConnectionString = connstr;
                        }


                        rows.Add(dtInstances.Rows[i]);

                        dtInstances.Rows[i]["Deleted"] = true;
                    }

                    //没有要处理剩下的实例库了
                    if (string.IsNullOrEmpty(curConnectionString) || rows.Count == 0)
                    {
                        break;
                    }


                    if (conn.State != System.Data.ConnectionState.Closed && conn.ConnectionString != curConnectionString)
                    {
                        conn.Close();
                    }

                    conn.ConnectionString = curConnectionString;
                    conn.Open();

                    bool isMssql = curConnectionString.IndexOf("SQLOLEDB", StringComparison.InvariantCultureIgnoreCase) != -1;
                    //处理该实例库中的表
                    foreach (DataRow drInstance in rows)
                    {
                        // Same template lookup as Delete; indexing [0] throws if the instance is
                        // not cached.
                        object templateId = base.Manager.Instances.Select("P1810_3_57='" + drInstance["P1810_3_57"] + "'")[0]["P1810_5_116"];

                        //取实例中所有模型
                        System.Data.DataTable dtTemplates = null;
                        using (CalbeRio.SystemModule.Module.IObject template = (CalbeRio.SystemModule.Module.IObject)Manager.CreateObject("Module.Object", 0, base.Lang, false))
                        {
                            Dictionary<string, object> dicCond = new Dictionary<string, object>();
                            dicCond["P1810_6_105"] = templateId;
                            dtTemplates = template.List(-1, -1, dicCond, null);
                        }
                        if (dtTemplates.Rows.Count == 0)
                            continue;

                        System.Data.DataTable dtProps = null;
                        using (IProperty prop = (IProperty)Manager.CreateObject("Module.Object.Property", 0, base.Lang, false))
                        {
                            Dictionary<string, object> dicCond = new Dictionary<string, object>();
                            dicCond["P1810_7_76"] = templateId;
                            dtProps = prop.List(-1, -1, dicCond, null);
                        }

                        foreach (DataRow dr in dtTemplates.Rows)
                        {
                            // Unlike Delete, system models are not skipped, so every model that
                            // has a table name gets the new columns.
                            if (dr["P1810_6_107"].ToString().Equals(""))
                                continue;
                            Guid tempID = (Guid)dr["P1810_6_102"];
                            string tableName = "_" + drInstance["P1810_3_56"] + "_" + dr["P1810_6_107"];

                            // Same per-language field selection as Delete, ordered by P1810_7_72
                            // so columns are added in that order.
                            DataRow[] csarr = dtProps.Select("P1810_7_73='" + tempID + "' and P1810_7_74<>'' and P1810_7_87=true", "P1810_7_72 ASC");
                            foreach (DataRow cr in csarr)
                            {
                                //添加字段
                                string name = cr["P1810_7_74"].ToString();

                                // The column definition is read from the property row: OleDbType
                                // code, size, identity, nullability, scale, precision and default
                                // text.
                                System.Data.OleDb.OleDbType odbt = (System.Data.OleDb.OleDbType)Convert.ToByte(cr["P1810_7_82"]);
                                int size = (int)cr["P1810_7_83"];
                                bool autoIncrement = (bool)cr["P1810_7_86"];
                                bool isNull = (bool)cr["P1810_7_78"];
                                byte scale = Convert.ToByte(cr["P1810_7_85"]);
                                int precision = (int)cr["P1810_7_84"];
                                string defaultValue = cr["P1810_7_80"].ToString();


                                // Char and VarChar are widened to VarWChar so the new column holds
                                // Unicode text.
                                if (odbt == System.Data.OleDb.OleDbType.Char)
                                {
                                    odbt = System.Data.OleDb.OleDbType.VarWChar;
                                }
                                else if (odbt == System.Data.OleDb.OleDbType.VarChar)
                                {
                                    odbt = System.Data.OleDb.OleDbType.VarWChar;
                                }

                                // The builder is cleared and reused for each column. For field
                                // Title and abbreviation en in table _3_Article, the statement
                                // starts as ALTER TABLE [_3_Article] ADD Titleen.
                                strBlder.Remove(0, strBlder.Length);
                                strBlder.Append("ALTER TABLE [" + tableName + "] ADD " + name + item["P1810_4_65"]);

                                //类型
                                if (isMssql)
                                {
                                    // SQL Server type names. A WChar of size 0 becomes ntext; size
                                    // 50 gives nvarchar(50).
                                    switch (odbt)
                                    {
                                        case System.Data.OleDb.OleDbType.Integer:
                                            strBlder.Append(" int");
                                            break;
                                        case System.Data.OleDb.OleDbType.Date:
                                            strBlder.Append(" datetime");
                                            break;
                                        case System.Data.OleDb.OleDbType.Boolean:
                                            strBlder.Append(" bit");
                                            break;
                                        case System.Data.OleDb.OleDbType.Decimal:
                                            strBlder.Append(" decimal(" + precision + "," + scale + ")");
                                            break;

                                        case System.Data.OleDb.OleDbType.Guid:
                                            strBlder.Append(" uniqueidentifier");
                                            break;
                                        case System.Data.OleDb.OleDbType.Currency:
                                            strBlder.Append(" money");
                                            break;
                                        case System.Data.OleDb.OleDbType.Single:
                                            strBlder.Append(" real");
                                            break;

                                        case System.Data.OleDb.OleDbType.WChar:
                                            if (size == 0)
                                                strBlder.Append(" ntext");
                                            else
                                                strBlder.Append(" nvarchar(" + size + ")");
                                            break;
                                        case System.Data.OleDb.OleDbType.LongVarWChar:
                                            strBlder.Append(" ntext");
                                            break;
                                        case System.Data.OleDb.OleDbType.VarWChar:
                                            strBlder.Append(" nvarchar(" + size + ")");
                                            break;
                                        case System.Data.OleDb.OleDbType.VarChar:
                                            strBlder.Append(" varchar(" + size + ")");
                                            break;

                                        case System.Data.OleDb.OleDbType.Numeric:
                                            strBlder.Append(" numeric(" + precision + "," + scale + ")");
                                            break;
                                    }
                                }
                                else
                                {
                                    // Access/Jet type names: text kinds become TEXT(size), long
                                    // text becomes MEMO, and Numeric becomes
                                    // DECIMAL(precision,scale).
                                    switch (odbt)
                                    {
                                        case System.Data.OleDb.OleDbType.Integer:
                                            strBlder.Append(" INTEGER");
                                            break;
                                        case System.Data.OleDb.OleDbType.Date:
                                            strBlder.Append(" DATETIME");
                                            break;
                                        case System.Data.OleDb.OleDbType.Boolean:
                                            strBlder.Append(" BIT");
                                            break;

                                        case System.Data.OleDb.OleDbType.Guid:
                                            strBlder.Append(" GUID");
                                            break;
                                        case System.Data.OleDb.OleDbType.Currency:
                                            strBlder.Append(" CURRENCY");
                                            break;

                                        case System.Data.OleDb.OleDbType.WChar:
                                        case System.Data.OleDb.OleDbType.VarWChar:
                                        case System.Data.OleDb.OleDbType.VarChar:
                                            strBlder.Append(" TEXT(" + size + ")");
                                            break;
                                        case System.Data.OleDb.OleDbType.LongVarWChar:
                                            strBlder.Append(" MEMO");
                                            break;

                                        case System.Data.OleDb.OleDbType.Numeric:
                                            strBlder.Append(" DECIMAL(" + precision + "," + scale + ")");
                                            break;
                                    }
                                }

                                // IDENTITY (1,1) is appended for either provider when the property
                                // is auto-increment.
                                if (autoIncrement)
                                {
                                    strBlder.Append(" IDENTITY (1,1)");
                                }

                                // P1810_7_78 decides between NULL and NOT NULL.
                                if (isNull)
                                {
                                    strBlder.Append(" NULL");
                                }
                                else
                                {
                                    strBlder.Append(" NOT NULL");
                                }

                                //默认值
                                if (!string.IsNullOrEmpty(defaultValue))
                                {
                                    // On SQL Server the stored default is rewritten: now() becomes
                                    // getdate() and true/false become 1/0. A date wrapped in # is
                                    // re-quoted with single quotes. Text loses surrounding
                                    // parentheses and is put in single quotes, and any remaining
                                    // double quotes become single ones. For example, ("abc")
                                    // becomes 'abc', giving DEFAULT('abc').
                                    if (isMssql)
                                    {
                                        if (defaultValue == "now()")
                                        {
                                            defaultValue = " getdate()";
                                        }
                                        else if (defaultValue == "true")
                                        {
                                            defaultValue = " 1";
                                        }
                                        else if (defaultValue == "false")
                                        {
                                            defaultValue = " 0";
                                        }
                                        else if (odbt == System.Data.OleDb.OleDbType.Date)
                                        {
                                            if (defaultValue.StartsWith("#") && defaultValue.EndsWith("#"))
                                            {
                                                defaultValue = " '" + defaultValue.Substring(1, defaultValue.Length - 2) + "'";
                                            }
                                            else
                                            {
                                                defaultValue = " '" + defaultValue + "'";
                                            }
                                        }
                                        else if (odbt == System.Data.OleDb.OleDbType.VarChar || odbt == System.Data.OleDb.OleDbType.VarWChar || odbt == System.Data.OleDb.OleDbType.WChar)
                                        {
                                            if (defaultValue.StartsWith("(") && defaultValue.EndsWith(")"))
                                            {
                                                defaultValue = defaultValue.Substring(1, defaultValue.Length - 2);
                                            }

                                            if (defaultValue.StartsWith("\"") && defaultValue.EndsWith("\""))
                                            {
                                                defaultValue = "'" + defaultValue.Substring(1, defaultValue.Length - 2) + "'";
                                            }
                                            else if (!defaultValue.StartsWith("'"))
                                            {
                                                defaultValue = "'" + defaultValue + "'";
                                            }
                                        }

                                        defaultValue = defaultValue.Replace("\"", "'");
                                        strBlder.Append(" DEFAULT(" + defaultValue + ")");
                                    }
                                    else
                                    {
                                        // Other providers take the stored default text as it is.
                                        strBlder.Append(" DEFAULT " + defaultValue);
                                    }
                                }

                                // Runs one ALTER TABLE per column. A failing statement ends the
                                // method and leaves columns added earlier in place.
                                cmd.CommandText = strBlder.ToString();
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            finally
            {
                // Closes the connection whether or not a statement failed.
                if (conn != null)
                {
                    if (conn.State != System.Data.ConnectionState.Closed)
                        conn.Close();
                    conn = null;
                }
                cmd = null;
            }
        }

        #region 属性


        /// <summary>
        /// Typed view of DalBase; the cast throws InvalidCastException if the base holds some other
        /// data object.
        /// </summary>
        private CalbeRio.SystemModule.Dal.ILanguage Dal
        {
            get
            {
                return (CalbeRio.SystemModule.Dal.ILanguage)base.DalBase;
            }
        }

        /// <summary>
        /// Explicit interface member that forwards get and set to base.Manager, so the interface
        /// and the base class share one manager.
        /// </summary>
        IManager IObject.Manager
        {
            get
            {
                return base.Manager;
            }
            set
            {
                base.Manager = value;
            }
        }
        #endregion
    }
}
