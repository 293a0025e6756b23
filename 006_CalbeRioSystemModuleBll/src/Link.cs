/*
 * Exposes link records over HTTP. ExecuteService reads the Operation query value, copies posted
 * form fields or query values into dictionaries keyed by P1810_46_* strings, and dispatches to
 * Add, Modify, Delete, Check, UnCheck, Move, List or GetInnerIDFromGuid. Each of those runs
 * ValidateRight first when CheckRight is set, then reaches the data layer through the Dal cast of
 * DalBase. Every write path clears the manager's whole cache. Logo files take two calls through
 * AliUpload and UploadLogo: a first call picks the stored path, and a final call removes a
 * replaced logo file and records the new path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;

namespace CalbeRio.SystemModule.Bll
{
    /// <summary>
    /// Business-layer object for link records; its state is the instance ID, language, right-check
    /// flag and data layer held by DbObjectBase.
    /// </summary>
    public class Link : DbObjectBase, ILink
    {
        public Link(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        /// <summary>
        /// Returns the new record's Guid for Add, a DataTable for List, an int for
        /// GetInnerIDFromGuid, and null for every other handled operation; an unknown or missing
        /// Operation throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;

            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                // Only fields present in the post are copied, so an absent field leaves its key
                // out entirely. A field posted empty stays an empty string, and Add turns it into
                // DBNull.Value for the keys it normalises.
                string temp = null;
                temp = context.Request.Form["CategoryID"];
                if (temp != null)
                {
                    item["P1810_46_365"] = temp;
                }
                temp = context.Request.Form["Name"];
                if (temp != null)
                {
                    item["P1810_46_391"] = temp;
                }
                temp = context.Request.Form["Style"];
                if (temp != null)
                {
                    item["P1810_46_400"] = temp;
                }
                temp = context.Request.Form["URL"];
                if (temp != null)
                {
                    item["P1810_46_392"] = temp;
                }
                temp = context.Request.Form["Logo"];
                if (temp != null)
                {
                    item["P1810_46_393"] = temp;
                }
                temp = context.Request.Form["Email"];
                if (temp != null)
                {
                    item["P1810_46_394"] = temp;
                }
                temp = context.Request.Form["QQ"];
                if (temp != null)
                {
                    item["P1810_46_395"] = temp;
                }
                temp = context.Request.Form["Phone"];
                if (temp != null)
                {
                    item["P1810_46_396"] = temp;
                }
                temp = context.Request.Form["Description"];
                if (temp != null)
                {
                    item["P1810_46_397"] = temp;
                }
                temp = context.Request.Form["IsChecked"];
                if (temp != null)
                {
                    item["P1810_46_402"] = temp;
                }

                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 on a missing ID yields 0, which is passed on to Modify as is.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                // Same field-to-key mapping as Add; keys for fields not posted are never handed to
                // Modify.
                string temp = null;
                temp = context.Request.Form["CategoryID"];
                if (temp != null)
                {
                    changes["P1810_46_365"] = temp;
                }
                temp = context.Request.Form["Name"];
                if (temp != null)
                {
                    changes["P1810_46_391"] = temp;
                }
                temp = context.Request.Form["Style"];
                if (temp != null)
                {
                    changes["P1810_46_400"] = temp;
                }
                temp = context.Request.Form["URL"];
                if (temp != null)
                {
                    changes["P1810_46_392"] = temp;
                }
                temp = context.Request.Form["Logo"];
                if (temp != null)
                {
                    changes["P1810_46_393"] = temp;
                }
                temp = context.Request.Form["Email"];
                if (temp != null)
                {
                    changes["P1810_46_394"] = temp;
                }
                temp = context.Request.Form["QQ"];
                if (temp != null)
                {
                    changes["P1810_46_395"] = temp;
                }
                temp = context.Request.Form["Phone"];
                if (temp != null)
                {
                    changes["P1810_46_396"] = temp;
                }
                temp = context.Request.Form["Description"];
                if (temp != null)
                {
                    changes["P1810_46_397"] = temp;
                }
                temp = context.Request.Form["IsChecked"];
                if (temp != null)
                {
                    changes["P1810_46_402"] = temp;
                }

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string idlist = context.Request.QueryString["ID"];
                // ID holds inner IDs separated by '|'. For example, "3|7|" splits into "3", "7"
                // and "", and the empty piece is skipped. A missing ID parameter makes Split
                // throw.
                string[] idArray = idlist.Split('|');

                for (int i = 0; i < idArray.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(idArray[i]))
                    {
                        // From the second position on, the current unit of work is ended and a new
                        // one is begun with the same instance, language and right-check flag. For
                        // "3|7", 3 is deleted in the existing unit and 7 in a fresh one. The test
                        // uses the position, not a count of deletes, so ";|5" also restarts before
                        // deleting 5.
                        if (i > 0)
                        {
                            this.Dal.EndWork();
                            this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, string.Empty);
                        }

                        this.Delete(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "Check")
            {
                string idlist = context.Request.QueryString["ID"];
                string[] idArray = idlist.Split('|');

                // Unlike Delete, every Check runs inside the same unit of work with no restart
                // between IDs.
                for (int i = 0; i < idArray.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(idArray[i]))
                    {
                        this.Check(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "UnCheck")
            {
                string idlist = context.Request.QueryString["ID"];
                string[] idArray = idlist.Split('|');

                for (int i = 0; i < idArray.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(idArray[i]))
                    {
                        this.UnCheck(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "Move")
            {
                // Missing From or To parameters become 0 before reaching Dal.Move.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.Move(from, to);
            }
            else if (operation == "List")
            {
                string temp = null;
                // Page and PageSize stay -1 when not supplied and are passed unchanged to
                // Dal.List, along with Condition and Sort, which may be null.
                int page = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null)
                {
                    page = Convert.ToInt32(temp);
                }
                int pageSize = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null)
                {
                    pageSize = Convert.ToInt32(temp);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on a null or badly formatted ID before any lookup
                // happens.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(id);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// Only the UploadLogo operation is accepted; any other Operation value throws the same
        /// exception as ExecuteService.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];

            if (operation == "UploadLogo")
            {
                this.UploadLogo(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// The right check is made against the record's Guid, which is looked up from the inner ID
        /// first.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid insID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", insID);
            }

            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty P1810_46_389 gets a new Guid. A string value is parsed into a
            // Guid, so the cast in the return statement succeeds; an unparsable string throws
            // before anything is written.
            if (!item.ContainsKey("P1810_46_389") || item["P1810_46_389"].ToString() == string.Empty)
            {
                item["P1810_46_389"] = Guid.NewGuid();
            }
            else
            {
                if (!(item["P1810_46_389"] is Guid))
                {
                    item["P1810_46_389"] = new Guid(item["P1810_46_389"].ToString());
                }
            }

            // P1810_46_365 becomes DBNull.Value when empty and is otherwise parsed into a Guid, so
            // a non-Guid CategoryID throws FormatException here.
            if (item.ContainsKey("P1810_46_365"))
            {
                string val = Convert.ToString(item["P1810_46_365"]);
                if (string.IsNullOrEmpty(val))
                {
                    item["P1810_46_365"] = DBNull.Value;
                }
                else
                {
                    item["P1810_46_365"] = new Guid(val);
                }
            }
            // For the remaining keys only the empty case is rewritten, to DBNull.Value; non-empty
            // values pass through as given. P1810_46_391, P1810_46_395 and P1810_46_402 are not
            // normalised at all.
            if (item.ContainsKey("P1810_46_400"))
            {
                string val = Convert.ToString(item["P1810_46_400"]);
                if (string.IsNullOrEmpty(val))
                {
                    item["P1810_46_400"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1810_46_392"))
            {
                string val = Convert.ToString(item["P1810_46_392"]);
                if (string.IsNullOrEmpty(val))
                {
                    item["P1810_46_392"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1810_46_393"))
            {
                string val = Convert.ToString(item["P1810_46_393"]);
                if (string.IsNullOrEmpty(val))
                {
                    item["P1810_46_393"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1810_46_394"))
            {
                string val = Convert.ToString(item["P1810_46_394"]);
                if (string.IsNullOrEmpty(val))
                {
                    item["P1810_46_394"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1810_46_396"))
            {
                string val = Convert.ToString(item["P1810_46_396"]);
                if (string.IsNullOrEmpty(val))
                {
                    item["P1810_46_396"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1810_46_397"))
            {
                string val = Convert.ToString(item["P1810_46_397"]);
                if (string.IsNullOrEmpty(val))
                {
                    item["P1810_46_397"] = DBNull.Value;
                }
            }

            this.Dal.Add(item);

            // Cache is cleared only after the data layer accepted the row; if Dal.Add throws, the
            // cache is left as it was.
            Manager.ClearAllCache();

            return (Guid)item["P1810_46_389"];
        }

        /// <summary>
        /// Applies the same normalisation as Add to just the keys present in changes, but generates
        /// no Guid. The right check uses the Guid of the existing record.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1810_46_365"))
            {
                string val = Convert.ToString(changes["P1810_46_365"]);
                if (string.IsNullOrEmpty(val))
                {
                    changes["P1810_46_365"] = DBNull.Value;
                }
                else
                {
                    changes["P1810_46_365"] = new Guid(val);
                }
            }
            if (changes.ContainsKey("P1810_46_400"))
            {
                string val = Convert.ToString(changes["P1810_46_400"]);
                if (string.IsNullOrEmpty(val))
                {
                    changes["P1810_46_400"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1810_46_392"))
            {
                string val = Convert.ToString(changes["P1810_46_392"]);
                if (string.IsNullOrEmpty(val))
                {
                    changes["P1810_46_392"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1810_46_393"))
            {
                string val = Convert.ToString(changes["P1810_46_393"]);
                if (string.IsNullOrEmpty(val))
                {
                    changes["P1810_46_393"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1810_46_394"))
            {
                string val = Convert.ToString(changes["P1810_46_394"]);
                if (string.IsNullOrEmpty(val))
                {
                    changes["P1810_46_394"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1810_46_396"))
            {
                string val = Convert.ToString(changes["P1810_46_396"]);
                if (string.IsNullOrEmpty(val))
                {
                    changes["P1810_46_396"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1810_46_397"))
            {
                string val = Convert.ToString(changes["P1810_46_397"]);
                if (string.IsNullOrEmpty(val))
                {
                    changes["P1810_46_397"] = DBNull.Value;
                }
            }

            this.Dal.Modify(id, changes);

            Manager.ClearAllCache();
        }

        /// <summary>
        /// When CheckRight is set, Get below runs a second right check, for "Get", in addition to
        /// the "Delete" check.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            Dictionary<string, object> thisItem = Get(id);
            // A DBNull logo stringifies to "", so StartsWith("/") is false and no file is touched.
            // Only site-rooted paths that exist after MapPath are removed from disk.
            string relativeLogo = thisItem["P1810_46_393"].ToString();
            if (relativeLogo.StartsWith("/") && File.Exists(Manager.MapPath(relativeLogo)))
            {
                File.Delete(Manager.MapPath(relativeLogo));
            }
            Manager.ClearAllCache();

            // The file removal and cache clear happen before the row is deleted, so a failing
            // Dal.Delete still leaves the logo file gone.
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Writes P1810_46_402 = true straight through Dal.Modify, so only the "Check" right is
        /// validated, not "Modify".
        /// </summary>
        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();

            changes["P1810_46_402"] = true;

            this.Dal.Modify(id, changes);
            Manager.ClearAllCache();
        }

        /// <summary>
        /// Mirror of Check that stores false; it is validated against the "UnCheck" right.
        /// </summary>
        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();

            changes["P1810_46_402"] = false;

            this.Dal.Modify(id, changes);
            Manager.ClearAllCache();
        }

        /// <summary>
        /// The right check uses Guid.Empty rather than a record Guid, because the move is expressed
        /// by the two positions passed to Dal.Move.
        /// </summary>
        public void Move(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }

            this.Dal.Move(from, to);
            Manager.ClearAllCache();
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Called twice per upload. With isLast false it only decides the target path by rewriting
        /// uploadFile. With isLast true it takes that path as final and stores it on record ID.
        /// </summary>
        public void UploadLogo(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadLogo", Guid.Empty);
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);

            if (!isLast)
            {
                // Logo files live in a "logo/" folder under the instance's data path, created on
                // demand.
                string relativePath = this.Manager.GetDataPath(this.InstanceID, this.Lang) + "logo/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(relativePath));

                // A missing flag reads as false. When it is true, the name becomes ID, underscore,
                // local time as yyyyMMddHHmmss, plus the original extension; for ID 12 and "a.png"
                // that is relativePath + "12_" + 14 digits + ".png". Otherwise the client's file
                // name is appended unchanged.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = relativePath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = relativePath + uploadFile;
                }
            }
            else
            {
                // Reads through Dal.Get rather than Get, so no extra "Get" right check is made
                // here.
                Dictionary<string, object> thisItem = this.Dal.Get(id);
                string oldLogo = thisItem["P1810_46_393"].ToString();
                // The old file is kept when it has the same path as the new one, compared without
                // case, so re-uploading to the same name doesn't delete the fresh file.
                if (!oldLogo.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && oldLogo.StartsWith("/") && File.Exists(Manager.MapPath(oldLogo)))
                {

                    File.Delete(Manager.MapPath(oldLogo));
                }

                // Stored directly through Dal.Modify, bypassing Modify's right check and
                // empty-to-DBNull normalisation.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1810_46_393"] = uploadFile;

                this.Dal.Modify(id, changes);
                Manager.ClearAllCache();
            }
        }

        /// <summary>
        /// Typed view of the base class's data layer; the cast throws if DalBase holds another
        /// type.
        /// </summary>
        private CalbeRio.SystemModule.Dal.ILink Dal
        {
            get { return (CalbeRio.SystemModule.Dal.ILink)DalBase; }
        }

        #region IObject Members

        /// <summary>
        /// Explicit interface implementation that forwards to the Manager property inherited from
        /// the base class.
        /// </summary>
        IManager IObject.Manager
        {
            get
            {
                return Manager;
            }
            set
            {
                Manager = value;
            }
        }

        #endregion

    }
}
