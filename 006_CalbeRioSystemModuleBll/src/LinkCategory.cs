/*
 * Serves link-category records for the web layer. ExecuteService reads the query-string Operation,
 * builds a field dictionary or an ID list from the request, and calls the matching public method.
 * Each method calls ValidateRight with a named right when CheckRight is set, turns string values
 * into Guid or DBNull where needed, and then calls the data layer through the Dal property.
 * Picture uploads come through AliUpload in two calls: the first, with isLast false, picks the
 * stored path under the instance data folder. The last removes the previous file, can add a
 * watermark to the new one, and saves its path on the record.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.Bll
{
	/// <summary>
	/// Builds on DbObjectBase, which provides the Manager, Lang, InstanceID, CheckRight, DalBase
	/// and ValidateRight members used throughout.
	/// </summary>
	public class LinkCategory : CalbeRio.DbObjectBase, ILinkCategory
	{
		/// <summary>
		/// All four arguments go unchanged to DbObjectBase; the constructor adds no state of its
		/// own.
		/// </summary>
		public LinkCategory(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {
            
        }
		
		/// <summary>
		/// Returns the Guid from Add, the DataTable from List, or the result of an ID conversion;
		/// every other operation returns null. Form values are copied only when present, so a field
		/// left out of the form never appears in the dictionary, while an empty value is still
		/// passed on.
		/// </summary>
		public override object ExecuteService(HttpContext context)
        {
            object ret = null;
            // Operation names are compared exactly and case-sensitively; an unknown or missing
            // Operation falls through to the final else and throws.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string strVal = null;
                strVal = context.Request.Form["ID"];
                if (strVal != null)
                    item["P1810_49_354"] = strVal;
                strVal = context.Request.Form["Name"];
                // The Name and Picture keys carry the current Lang as a suffix, so with Lang "en"
                // the Name key becomes P1810_49_357en.
                if (strVal != null)
                    item["P1810_49_357" + Lang] = strVal;
                strVal = context.Request.Form["ParentID"];
                if (strVal != null)
                    item["P1810_49_356"] = strVal;
                strVal = context.Request.Form["Picture"];
                if (strVal != null)
                    item["P1810_49_358" + Lang] = strVal;
                strVal = context.Request.Form["IsRecommended"];
                if (strVal != null)
                    item["P1810_49_363"] = strVal;
                strVal = context.Request.Form["IsHeld"];
                if (strVal != null)
                    item["P1810_49_364"] = strVal;
                strVal = context.Request.Form["IsDisplay"];
                if (strVal != null)
                    item["P1810_49_361"] = strVal;
                ret = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // The record to change is the inner integer ID from the query string; the ID form
                // field is the record's Guid value, which Modify converts.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
                string strVal = null;
                strVal = context.Request.Form["ID"];
                if (strVal != null)
                    item["P1810_49_354"] = strVal;
                strVal = context.Request.Form["Name"];
                if (strVal != null)
                    item["P1810_49_357" + Lang] = strVal;
                strVal = context.Request.Form["ParentID"];
                if (strVal != null)
                    item["P1810_49_356"] = strVal;
                strVal = context.Request.Form["Picture"];
                if (strVal != null)
                    item["P1810_49_358" + Lang] = strVal;
                strVal = context.Request.Form["IsRecommended"];
                if (strVal != null)
                    item["P1810_49_363"] = strVal;
                strVal = context.Request.Form["IsHeld"];
                if (strVal != null)
                    item["P1810_49_364"] = strVal;
                strVal = context.Request.Form["IsDisplay"];
                if (strVal != null)
                    item["P1810_49_361"] = strVal;
                this.Modify(id, item);
            }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.Delete(id);
            }
            else if (operation == "Move")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.Move(from, to);
            }
            else if (operation == "Display")
            {
                string allID = context.Request.QueryString["ID"];
                // ID lists are separated by '|' and empty pieces are skipped, so "3|7|" acts on
                // records 3 and 7; a missing ID parameter leaves allID null and Split throws.
                string[] selectedIDs = allID.Split('|');
                for (int i = 0; i < selectedIDs.Length; i++)
                {
                    if (!String.IsNullOrEmpty(selectedIDs[i]))
                        this.Display(Convert.ToInt32(selectedIDs[i]));
                }
            }
            else if (operation == "UnDisplay")
            {
                string allID = context.Request.QueryString["ID"];
                string[] selectedIDs = allID.Split('|');
                for (int i = 0; i < selectedIDs.Length; i++)
                {
                    if (!String.IsNullOrEmpty(selectedIDs[i]))
                        this.UnDisplay(Convert.ToInt32(selectedIDs[i]));
                }
            }
            else if (operation == "Recommend")
            {
                string allID = context.Request.QueryString["ID"];
                string[] selectedIDs = allID.Split('|');
                for (int i = 0; i < selectedIDs.Length; i++)
                {
                    if (!String.IsNullOrEmpty(selectedIDs[i]))
                        this.Recommend(Convert.ToInt32(selectedIDs[i]));
                }
            }
            else if (operation == "UnRecommend")
            {
                string allID = context.Request.QueryString["ID"];
                string[] selectedIDs = allID.Split('|');
                for (int i = 0; i < selectedIDs.Length; i++)
                {
                    if (!String.IsNullOrEmpty(selectedIDs[i]))
                        this.UnRecommend(Convert.ToInt32(selectedIDs[i]));
                }
            }
            else if (operation == "Hold")
            {
                string allID = context.Request.QueryString["ID"];
                string[] selectedIDs = allID.Split('|');
                for (int i = 0; i < selectedIDs.Length; i++)
                {
                    if (!String.IsNullOrEmpty(selectedIDs[i]))
                        this.Hold(Convert.ToInt32(selectedIDs[i]));
                }
            }
            else if (operation == "UnHold")
            {
                string allID = context.Request.QueryString["ID"];
                string[] selectedIDs = allID.Split('|');
                for (int i = 0; i < selectedIDs.Length; i++)
                {
                    if (!String.IsNullOrEmpty(selectedIDs[i]))
                        this.UnHold(Convert.ToInt32(selectedIDs[i]));
                }
            }
            else if (operation == "MoveRecommend")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveRecommend(from, to);
            }
            else if (operation == "MoveHold")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveHold(from, to);
            }
            else if (operation == "List")
            {
                string strVal = null;
                // -1 marks an absent Page or PageSize and is passed to the data layer as is.
                int page = -1;
                strVal = context.Request.QueryString["Page"];
                if (strVal != null)
                    page = Convert.ToInt32(strVal);
                int pageSize = -1;
                strVal = context.Request.QueryString["PageSize"];
                if (strVal != null)
                    pageSize = Convert.ToInt32(strVal);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                ret = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // new Guid throws FormatException for text that is not a Guid and
                // ArgumentNullException when ID is missing.
                System.Guid guid = new Guid(context.Request.QueryString["ID"]);
                ret = GetInnerIDFromGuid(guid);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                int innerID = Convert.ToInt32(context.Request.QueryString["ID"]);
                ret = GetGuidFromInnerID(innerID);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return ret;
        }

        /// <summary>
        /// Only UploadPicture is routed. fieldName, the by-reference path and isLast pass through
        /// unchanged, so any path UploadPicture writes into uploadFile is what the caller sees.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = System.Web.HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
            {
                UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        public void SmartUpdate(object id)
        {
            
        }

        #region ILinkCategory Members

        /// <summary>
        /// Typed view of the inherited DalBase. Generic calls go through IDalBase, while Move,
        /// MoveRecommend and MoveHold need this interface; a DalBase of another type throws
        /// InvalidCastException here.
        /// </summary>
        private CalbeRio.SystemModule.Dal.ILinkCategory Dal
        {
            get { return (CalbeRio.SystemModule.Dal.ILinkCategory)this.DalBase; }
        }


        #endregion

        #region IDalProvider Members

        public int GetInnerIDFromGuid(System.Guid guid)
        {
            return ((CalbeRio.IDalBase)this.Dal).GetInnerIDFromGuid(guid);
        }

        public System.Guid GetGuidFromInnerID(object id)
        {
            return ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
        }

        #endregion

        #region IDalBase members

        /// <summary>
        /// Explicit IObject.Manager that reads and writes the inherited Manager, so callers holding
        /// this object as IObject see the same manager.
        /// </summary>
        CalbeRio.IManager CalbeRio.IObject.Manager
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

        /// <summary>
        /// When rights are checked, the inner ID is first mapped to the record's Guid so
        /// ValidateRight can judge that particular record.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> Get(object id)
        {

            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);  
            }

            return ((CalbeRio.IDalBase)this.Dal).Get(id);
        }

        /// <summary>
        /// Add checks its right with Guid.Empty, since no existing record is named.
        /// </summary>
        public Guid Add(System.Collections.Generic.Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);  
            }

            // A missing or empty ID gets a new Guid, a string ID is parsed (FormatException if
            // malformed), and a Guid is kept as is. The dictionary is changed in place, so the
            // caller's item holds the final Guid afterwards.
            if (!item.ContainsKey("P1810_49_354") || item["P1810_49_354"].ToString() == string.Empty)
            {
                item["P1810_49_354"] = System.Guid.NewGuid();
            }
            else if (!(item["P1810_49_354"] is System.Guid))
            {
                item["P1810_49_354"] = new Guid(item["P1810_49_354"].ToString());
            }
            // An empty ParentID becomes DBNull, and any other value must parse as a Guid; if the
            // key is absent, nothing is added.
            if (item.ContainsKey("P1810_49_356"))
            {
                string strVal = System.Convert.ToString(item["P1810_49_356"]);
                if (String.IsNullOrEmpty(strVal))
                {
                    item["P1810_49_356"] = System.DBNull.Value;
                }
                else
                {
                    item["P1810_49_356"] = new Guid(strVal);
                }
            }
            ((CalbeRio.IDalBase)this.Dal).Add(item);
            // The cast cannot fail because the branches above always leave a Guid under this key.
            return ((System.Guid)item["P1810_49_354"]);
        }

        public void Modify(int id, System.Collections.Generic.Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);  
            }
            // Unlike Add, Modify generates no Guid when the ID key is absent; it only converts a
            // supplied non-Guid value, and an empty string here throws FormatException.
            if (changes.ContainsKey("P1810_49_354") && !(changes["P1810_49_354"] is System.Guid))
            {
                changes["P1810_49_354"] = new Guid(changes["P1810_49_354"].ToString());
            }
            if (changes.ContainsKey("P1810_49_356"))
            {
                string strVal = System.Convert.ToString(changes["P1810_49_356"]);
                if (String.IsNullOrEmpty(strVal))
                {
                    changes["P1810_49_356"] = System.DBNull.Value;
                }
                else
                {
                    changes["P1810_49_356"] = new Guid(strVal);
                }
            }
            ((CalbeRio.IDalBase)this.Dal).Modify(id, changes);
            // SmartUpdate receives the inner ID after the data-layer change.
            this.SmartUpdate(id);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            // The record is read before the data-layer delete so its picture path is still
            // available; this.Get repeats a Get right check when CheckRight is set.
            var dic = this.Get(id);
            string picturePath = dic["P1810_49_358"].ToString();
            // Only paths starting with '/' are mapped through Manager.MapPath and deleted if the
            // file exists; other values, such as an empty string, leave the file system alone.
            if (picturePath.StartsWith("/") && System.IO.File.Exists(this.Manager.MapPath(picturePath)))
            {
                System.IO.File.Delete(this.Manager.MapPath(picturePath));
            }
            this.SmartUpdate(id);
            ((CalbeRio.IDalBase)this.Dal).Delete(id);
            
        }

        #endregion

        /// <summary>
        /// Each of the six flag methods sends a one-key change set straight to the data layer,
        /// bypassing this.Modify and its conversions: Display/UnDisplay write P1810_49_361,
        /// Recommend/UnRecommend P1810_49_363, and Hold/UnHold P1810_49_364.
        /// </summary>
        public void Display(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Display", guid);  
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1810_49_361"] = true;
            ((CalbeRio.IDalBase)this.Dal).Modify(id, changes);
            this.SmartUpdate(id);
        }

        public void UnDisplay(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("UnDisplay", guid);  
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1810_49_361"] = false;
            ((CalbeRio.IDalBase)this.Dal).Modify(id, changes);
            this.SmartUpdate(id);
        }

        public void Recommend(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Recommend", guid);  
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1810_49_363"] = true;
            ((CalbeRio.IDalBase)this.Dal).Modify(id, changes);
            this.SmartUpdate(id);
        }

        public void UnRecommend(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("UnRecommend", guid);  
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1810_49_363"] = false;
            ((CalbeRio.IDalBase)this.Dal).Modify(id, changes);
            this.SmartUpdate(id);
        }

        public void Hold(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Hold", guid);  
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1810_49_364"] = true;
            ((CalbeRio.IDalBase)this.Dal).Modify(id, changes);
            this.SmartUpdate(id);
        }

        public void UnHold(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((CalbeRio.IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("UnHold", guid);  
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1810_49_364"] = false;
            ((CalbeRio.IDalBase)this.Dal).Modify(id, changes);
            this.SmartUpdate(id);
        }

        /// <summary>
        /// from and to go straight to the data layer, which gives them meaning. The right check
        /// uses Guid.Empty because no record Guid is resolved, and SmartUpdate receives from.
        /// </summary>
        public void Move(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Move", Guid.Empty);  
            }
            this.Dal.Move(from, to);
            this.SmartUpdate(from);
        }

        /// <summary>
        /// Same steps as Move, through the data layer's MoveRecommend; MoveHold below does the same
        /// with MoveHold.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("MoveRecommend", Guid.Empty);  
            }
            this.Dal.MoveRecommend(from, to);
            this.SmartUpdate(from);
        }

        public void MoveHold(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("MoveHold", Guid.Empty);  
            }
            this.Dal.MoveHold(from, to);
            this.SmartUpdate(from);
        }

        /// <summary>
        /// condition and sort are passed through unchanged, and the rows come back as a DataTable.
        /// </summary>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);  
            }
            return ((CalbeRio.IDalBase)this.Dal).List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// GetRecordCount calls the data layer without the right check that List performs.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return ((CalbeRio.IDalBase)this.Dal).GetRecordCount(condition);
        }

        /// <summary>
        /// Runs twice per upload: with isLast false it picks the target path and writes it into
        /// uploadFile, and with isLast true it cleans up and records that path. Both calls take the
        /// record's inner ID from the query string.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadPicture", Guid.Empty);
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            // On the first pass the client's file name is replaced by a path under the data
            // folder.
            if (!isLast)
            {
                // Files go in an article_category folder under the data path for this instance and
                // language, created if absent.
                string relFolder = Manager.GetDataPath(this.InstanceID, this.Lang) + "article_category/";
                Manager.MakeSureFolderExist(Manager.MapPath(relFolder));
                // Convert.ToBoolean returns false for a missing parameter, so the client's own
                // file name is used unless UploadFileNameBySystem is "true".
                bool fileNameAutoGenerate = Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]);
                if (fileNameAutoGenerate)
                {
                    // System names join the ID, the local time to the second and the original
                    // extension, so ID 12 and photo.png give relFolder + "12_" + fourteen digits +
                    // ".png".
                    uploadFile = relFolder + id + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                }
                else
                {
                    // Only the last segment of the client path is kept. Empty, "." and ".." names
                    // are rejected, so the file lands directly in relFolder.
                    string fileName = System.IO.Path.GetFileName(uploadFile);
                    if (String.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                    {
                        throw new Exception("lang_header_param");
                    }
                    uploadFile = relFolder + fileName;
                }
            }
            else
            {
                //delete old file
                var dic = ((CalbeRio.IDalBase)this.Dal).Get(id);
                // The stored path is read through the data layer directly, without the Get right
                // check, using the picture key without a language suffix.
                string oldFilePath = dic["P1810_49_358"].ToString();
                // The old file is deleted only if its path differs from the new one (ignoring
                // case), starts with '/', and exists. Uploading again under the same name
                // therefore keeps the file that was just written.
                if (!oldFilePath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && oldFilePath.StartsWith("/") && System.IO.File.Exists(Manager.MapPath(oldFilePath)))
                {
                    System.IO.File.Delete(Manager.MapPath(oldFilePath));
                }
                // A missing AddWaterMark parameter converts to false, so no watermark is added;
                // otherwise the mapped physical file is marked for this Lang.
                if (System.Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), this.Lang);
                }
                var item = new Dictionary<string, object>();
                // The path is saved under the language-suffixed picture key directly through the
                // data layer, so Modify's right check and conversions are not repeated.
                item["P1810_49_358" + this.Lang] = uploadFile;
                ((CalbeRio.IDalBase)this.Dal).Modify(id, item);
                this.SmartUpdate(id);
            }
            
        }

    }
}
