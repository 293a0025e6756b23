/*
 * Exposes staff records from a data-access object to HTTP requests: ExecuteService reads the
 * Operation query value, maps form field names onto the P1848_5_* keys the data layer expects and
 * routes to Add, Modify, Recycle, Recover, Delete, List or the Guid/inner-ID lookups. When
 * CheckRight is set, each of those routed operations calls ValidateRight before touching data; Add
 * and Modify then turn Guid-typed values from strings into Guid, turn empty values into DBNull and
 * stamp the current user and times before calling the Dal. File uploads arrive through AliUpload,
 * which is called with isLast false to choose the stored path and again with isLast true to save
 * that path on the record and remove the file it replaces. Delete and the upload steps remove
 * files only after IsStoredUploadFile confirms the path resolves inside the instance's head/ or
 * resume/ data folder.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.IO;
using CalbeRio;

namespace ElleRex.StaffModule.Bll
{
    /// <summary>
    /// Business-layer wrapper for staff records; the data work is done by the staff Dal obtained
    /// from the base class, and rights are checked here before each routed operation when
    /// CheckRight is true.
    /// </summary>
    public class Staff : DbObjectBase, IStaff
    {
        /// <summary>
        /// All arguments go unchanged to DbObjectBase, which holds InstanceID, Lang, CheckRight and
        /// the Dal used by every method below.
        /// </summary>
        public Staff(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        /// <summary>
        /// Dispatches one HTTP request by its Operation query value; only Add, List and the two ID
        /// lookups set a result, so Modify, Recycle, Recover and Delete return null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            // An Operation that matches no branch, including a missing one, reaches the final else
            // and throws.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only form fields actually posted are added, so Add sees just the keys the client
                // sent; an empty posted value is still added and is turned into a new Guid or
                // DBNull inside Add.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string fieldValue = null;
                fieldValue = context.Request.Form["ID"];
                // A posted ID becomes the record's Guid key; when it is absent or empty, Add
                // generates a new Guid instead.
                if (fieldValue != null) item.Add("P1848_5_24", fieldValue);
                fieldValue = context.Request.Form["DepartmentID"];
                if (fieldValue != null) item.Add("P1848_5_26", fieldValue);
                fieldValue = context.Request.Form["Name"];
                if (fieldValue != null) item.Add("P1848_5_27", fieldValue);
                fieldValue = context.Request.Form["Head"];
                if (fieldValue != null) item.Add("P1848_5_59", fieldValue);
                fieldValue = context.Request.Form["IDCardNo"];
                if (fieldValue != null) item.Add("P1848_5_28", fieldValue);
                fieldValue = context.Request.Form["Sex"];
                if (fieldValue != null) item.Add("P1848_5_29", fieldValue);
                fieldValue = context.Request.Form["Birthday"];
                if (fieldValue != null) item.Add("P1848_5_30", fieldValue);
                fieldValue = context.Request.Form["NationID"];
                if (fieldValue != null) item.Add("P1848_5_31", fieldValue);
                fieldValue = context.Request.Form["Origin"];
                if (fieldValue != null) item.Add("P1848_5_32", fieldValue);
                fieldValue = context.Request.Form["IsMarried"];
                if (fieldValue != null) item.Add("P1848_5_33", fieldValue);
                fieldValue = context.Request.Form["PartyID"];
                if (fieldValue != null) item.Add("P1848_5_34", fieldValue);
                fieldValue = context.Request.Form["DegreeID"];
                if (fieldValue != null) item.Add("P1848_5_35", fieldValue);
                fieldValue = context.Request.Form["School"];
                if (fieldValue != null) item.Add("P1848_5_36", fieldValue);
                fieldValue = context.Request.Form["Major"];
                if (fieldValue != null) item.Add("P1848_5_37", fieldValue);
                fieldValue = context.Request.Form["GraduationDate"];
                if (fieldValue != null) item.Add("P1848_5_38", fieldValue);
                fieldValue = context.Request.Form["JoinDate"];
                if (fieldValue != null) item.Add("P1848_5_39", fieldValue);
                fieldValue = context.Request.Form["ContractDate"];
                if (fieldValue != null) item.Add("P1848_5_40", fieldValue);
                fieldValue = context.Request.Form["DimissionDate"];
                if (fieldValue != null) item.Add("P1848_5_41", fieldValue);
                fieldValue = context.Request.Form["IsActive"];
                if (fieldValue != null) item.Add("P1848_5_42", fieldValue);
                fieldValue = context.Request.Form["Address"];
                if (fieldValue != null) item.Add("P1848_5_43", fieldValue);
                fieldValue = context.Request.Form["Mobile"];
                if (fieldValue != null) item.Add("P1848_5_44", fieldValue);
                fieldValue = context.Request.Form["QQ"];
                if (fieldValue != null) item.Add("P1848_5_45", fieldValue);
                fieldValue = context.Request.Form["Email"];
                if (fieldValue != null) item.Add("P1848_5_46", fieldValue);
                fieldValue = context.Request.Form["Profile"];
                if (fieldValue != null) item.Add("P1848_5_47", fieldValue);
                fieldValue = context.Request.Form["Resume"];
                if (fieldValue != null) item.Add("P1848_5_48", fieldValue);
                fieldValue = context.Request.Form["UserName"];
                if (fieldValue != null) item.Add("P1848_5_49", fieldValue);
                fieldValue = context.Request.Form["UserID"];
                if (fieldValue != null) item.Add("P1848_5_50", fieldValue);
                fieldValue = context.Request.Form["IsDeleted"];
                if (fieldValue != null) item.Add("P1848_5_57", fieldValue);
                // Add returns the record's Guid, which becomes the service result.
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // The record to change comes from the query string, while a posted ID form field
                // is separate and is put into changes as a new value for P1848_5_24.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // As with Add, only posted fields become keys, so unposted columns are left out of
                // the update.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string fieldValue = null;
                fieldValue = context.Request.Form["ID"];
                if (fieldValue != null) changes.Add("P1848_5_24", fieldValue);
                fieldValue = context.Request.Form["DepartmentID"];
                if (fieldValue != null) changes.Add("P1848_5_26", fieldValue);
                fieldValue = context.Request.Form["Name"];
                if (fieldValue != null) changes.Add("P1848_5_27", fieldValue);
                fieldValue = context.Request.Form["Head"];
                if (fieldValue != null) changes.Add("P1848_5_59", fieldValue);
                fieldValue = context.Request.Form["IDCardNo"];
                if (fieldValue != null) changes.Add("P1848_5_28", fieldValue);
                fieldValue = context.Request.Form["Sex"];
                if (fieldValue != null) changes.Add("P1848_5_29", fieldValue);
                fieldValue = context.Request.Form["Birthday"];
                if (fieldValue != null) changes.Add("P1848_5_30", fieldValue);
                fieldValue = context.Request.Form["NationID"];
                if (fieldValue != null) changes.Add("P1848_5_31", fieldValue);
                fieldValue = context.Request.Form["Origin"];
                if (fieldValue != null) changes.Add("P1848_5_32", fieldValue);
                fieldValue = context.Request.Form["IsMarried"];
                if (fieldValue != null) changes.Add("P1848_5_33", fieldValue);
                fieldValue = context.Request.Form["PartyID"];
                if (fieldValue != null) changes.Add("P1848_5_34", fieldValue);
                fieldValue = context.Request.Form["DegreeID"];
                if (fieldValue != null) changes.Add("P1848_5_35", fieldValue);
                fieldValue = context.Request.Form["School"];
                if (fieldValue != null) changes.Add("P1848_5_36", fieldValue);
                fieldValue = context.Request.Form["Major"];
                if (fieldValue != null) changes.Add("P1848_5_37", fieldValue);
                fieldValue = context.Request.Form["GraduationDate"];
                if (fieldValue != null) changes.Add("P1848_5_38", fieldValue);
                fieldValue = context.Request.Form["JoinDate"];
                if (fieldValue != null) changes.Add("P1848_5_39", fieldValue);
                fieldValue = context.Request.Form["ContractDate"];
                if (fieldValue != null) changes.Add("P1848_5_40", fieldValue);
                fieldValue = context.Request.Form["DimissionDate"];
                if (fieldValue != null) changes.Add("P1848_5_41", fieldValue);
                fieldValue = context.Request.Form["IsActive"];
                if (fieldValue != null) changes.Add("P1848_5_42", fieldValue);
                fieldValue = context.Request.Form["Address"];
                if (fieldValue != null) changes.Add("P1848_5_43", fieldValue);
                fieldValue = context.Request.Form["Mobile"];
                if (fieldValue != null) changes.Add("P1848_5_44", fieldValue);
                fieldValue = context.Request.Form["QQ"];
                if (fieldValue != null) changes.Add("P1848_5_45", fieldValue);
                fieldValue = context.Request.Form["Email"];
                if (fieldValue != null) changes.Add("P1848_5_46", fieldValue);
                fieldValue = context.Request.Form["Profile"];
                if (fieldValue != null) changes.Add("P1848_5_47", fieldValue);
                fieldValue = context.Request.Form["Resume"];
                if (fieldValue != null) changes.Add("P1848_5_48", fieldValue);
                fieldValue = context.Request.Form["UserName"];
                if (fieldValue != null) changes.Add("P1848_5_49", fieldValue);
                fieldValue = context.Request.Form["UserID"];
                if (fieldValue != null) changes.Add("P1848_5_50", fieldValue);
                fieldValue = context.Request.Form["IsDeleted"];
                if (fieldValue != null) changes.Add("P1848_5_57", fieldValue);
                // Modify returns nothing, so result stays null for this operation.
                this.Modify(id, changes);
            }
            else if (operation == "Recycle")
            {
                // ID holds one or more inner IDs joined by '|'; for example "3|5|" splits into
                // "3", "5" and "", the empty piece is skipped and Recycle runs for 3 and then 5.
                string val = context.Request.QueryString["ID"];
                // Each ID is converted with Convert.ToInt32, which throws FormatException on a
                // non-numeric piece and leaves earlier IDs already processed.
                string[] items = val.Split('|');
                for (int i = 0; i < items.Length; i++)
                {
                    if (String.IsNullOrEmpty(items[i])) continue;
                    this.Recycle(Convert.ToInt32(items[i]));
                }
            }
            else if (operation == "Recover")
            {
                // Same '|'-separated format as Recycle; each non-empty piece is recovered in
                // order.
                string val = context.Request.QueryString["ID"];
                string[] items = val.Split('|');
                for (int i = 0; i < items.Length; i++)
                {
                    if (String.IsNullOrEmpty(items[i])) continue;
                    this.Recover(Convert.ToInt32(items[i]));
                }
            }
            else if (operation == "Delete")
            {
                // IDs are '|'-separated like Recycle; each non-empty piece is deleted in turn.
                string val = context.Request.QueryString["ID"];
                string[] items = val.Split('|');
                for (int i = 0; i < items.Length; i++)
                {
                    if (String.IsNullOrEmpty(items[i])) continue;
                    // From the second position on, the current Dal unit of work is ended and a new
                    // one is begun before the next delete, so each later ID runs in its own unit
                    // of work; an empty piece skips this too because the continue comes first.
                    if (i > 0)
                    {
                        this.Dal.EndWork();
                        // The new unit of work reuses this object's InstanceID, Lang and
                        // CheckRight, with an empty string as the last argument.
                        this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, string.Empty);
                    }
                    this.Delete(Convert.ToInt32(items[i]));
                }
            }
            else if (operation == "List")
            {
                string fieldValue = null;
                // Page and PageSize stay -1 when absent; a present but non-numeric value makes
                // Convert.ToInt32 throw.
                int page = -1;
                fieldValue = context.Request.QueryString["Page"];
                if (fieldValue != null) page = Convert.ToInt32(fieldValue);
                int pageSize = -1;
                fieldValue = context.Request.QueryString["PageSize"];
                if (fieldValue != null) pageSize = Convert.ToInt32(fieldValue);
                // Condition and Sort are passed as given (null when absent) to List.
                string condition = context.Request.QueryString["Condition"];
                string orderBy = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, orderBy);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws FormatException for a malformed ID and
                // ArgumentNullException when ID is missing.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(guid);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                // Convert.ToInt32 yields 0 for a missing ID and throws FormatException for
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = this.GetGuidFromInnerID(id);
            }
            else
            {
                // The thrown message is a resource key, used for every unknown operation here and
                // in AliUpload.
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// Routes an upload step by the current request's Operation value; the same fieldName,
        /// uploadFile reference and isLast flag go to UploadHead or UploadResume.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadHead")
                UploadHead(fieldName, ref uploadFile, isLast);
            else if (operation == "UploadResume")
                UploadResume(fieldName, ref uploadFile, isLast);
            else
                throw new Exception("lang_header_param");
        }

        /// <summary>
        /// Casts the base DalBase to the staff Dal interface; if the base holds another DAL type,
        /// each access throws InvalidCastException.
        /// </summary>
        private ElleRex.StaffModule.Dal.IStaff Dal
        {
            get { return (ElleRex.StaffModule.Dal.IStaff)this.DalBase; }
        }

        #region IStaff 成员

        /// <summary>
        /// Maps a record Guid to its integer inner ID through the Dal with no rights check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Maps an inner ID to its Guid through the Dal with no rights check; Get and the right
        /// checks use it to get the Guid that ValidateRight needs.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Accepts either a Guid or an inner ID; the check only needs the Guid, so an inner ID is
        /// first mapped to its Guid, while the fetch itself passes id unchanged to the Dal.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid;
                if (id is Guid)
                    guid = (Guid)id;
                else
                    guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        /// <summary>
        /// Normalizes a new record in place and returns its Guid; the caller's dictionary is
        /// changed, since keys are overwritten and added on the same instance.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // Add has no existing record yet, so rights are checked against Guid.Empty.
                this.ValidateRight("Add", Guid.Empty);
            }
            // A non-empty P1848_5_24 string is parsed as a Guid (FormatException if malformed); a
            // value that is already a Guid is kept; a missing or empty one gets Guid.NewGuid(), so
            // the return at the end always has a Guid to cast.
            if (item.ContainsKey("P1848_5_24") && item["P1848_5_24"].ToString() != string.Empty)
            {
                if (!(item["P1848_5_24"] is Guid))
                    item["P1848_5_24"] = new Guid(item["P1848_5_24"].ToString());
            }
            else
                item["P1848_5_24"] = Guid.NewGuid();
            // An empty string or the all-zero Guid text is stored as DBNull; any other value is
            // parsed into a Guid. The same rule repeats for P1848_5_31, P1848_5_34 and P1848_5_35.
            if (item.ContainsKey("P1848_5_26"))
            {
                string id = item["P1848_5_26"].ToString();
                if (id == string.Empty || id == Guid.Empty.ToString())
                    item["P1848_5_26"] = DBNull.Value;
                else
                    item["P1848_5_26"] = new Guid(id);
            }
            // Empty or null values become DBNull; a non-empty value stays as the given string and
            // is left for the Dal to convert. P1848_5_38 to P1848_5_41 follow the same rule.
            if (item.ContainsKey("P1848_5_30"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(item["P1848_5_30"])))
                    item["P1848_5_30"] = DBNull.Value;
            }
            if (item.ContainsKey("P1848_5_31"))
            {
                string id = item["P1848_5_31"].ToString();
                if (id == string.Empty || id == Guid.Empty.ToString())
                    item["P1848_5_31"] = DBNull.Value;
                else
                    item["P1848_5_31"] = new Guid(id);
            }
            if (item.ContainsKey("P1848_5_34"))
            {
                string id = item["P1848_5_34"].ToString();
                if (id == string.Empty || id == Guid.Empty.ToString())
                    item["P1848_5_34"] = DBNull.Value;
                else
                    item["P1848_5_34"] = new Guid(id);
            }
            if (item.ContainsKey("P1848_5_35"))
            {
                string id = item["P1848_5_35"].ToString();
                if (id == string.Empty || id == Guid.Empty.ToString())
                    item["P1848_5_35"] = DBNull.Value;
                else
                    item["P1848_5_35"] = new Guid(id);
            }
            if (item.ContainsKey("P1848_5_38"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(item["P1848_5_38"])))
                    item["P1848_5_38"] = DBNull.Value;
            }
            if (item.ContainsKey("P1848_5_39"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(item["P1848_5_39"])))
                    item["P1848_5_39"] = DBNull.Value;
            }
            if (item.ContainsKey("P1848_5_40"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(item["P1848_5_40"])))
                    item["P1848_5_40"] = DBNull.Value;
            }
            if (item.ContainsKey("P1848_5_41"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(item["P1848_5_41"])))
                    item["P1848_5_41"] = DBNull.Value;
            }
            // When the manager has a current user, its Name and ID go into P1848_5_51 and
            // P1848_5_52; the ID is parsed as a Guid, so a malformed value throws before anything
            // is saved.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                item["P1848_5_51"] = user["Name"];
                item["P1848_5_52"] = new Guid(user["ID"]);
            }
            // A supplied P1848_5_53 is converted with Convert.ToDateTime (which throws on
            // unparseable text); otherwise the current time is used.
            if (item.ContainsKey("P1848_5_53"))
                item["P1848_5_53"] = Convert.ToDateTime(item["P1848_5_53"]);
            else
                item["P1848_5_53"] = DateTime.Now;
            // P1848_5_56 is set to the current time on every add, overwriting any value sent in.
            item["P1848_5_56"] = DateTime.Now;
            this.Dal.Add(item);
            // Safe to cast because P1848_5_24 was set to a Guid above in every branch.
            return (Guid)item["P1848_5_24"];
        }

        /// <summary>
        /// Applies a partial update to the record with the given inner ID, normalizing the supplied
        /// keys in the same way Add does before handing them to the Dal.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                // Rights are checked against the record's Guid, which needs one Dal lookup per
                // call when CheckRight is on.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            // Unlike Add, an empty P1848_5_24 is not replaced: it reaches the Guid constructor and
            // throws FormatException.
            if (changes.ContainsKey("P1848_5_24") && !(changes["P1848_5_24"] is Guid))
                changes["P1848_5_24"] = new Guid(changes["P1848_5_24"].ToString());
            // Empty or all-zero Guid text becomes DBNull and other text is parsed as a Guid;
            // P1848_5_31, P1848_5_34 and P1848_5_35 below use the same rule.
            if (changes.ContainsKey("P1848_5_26"))
            {
                string groupID = changes["P1848_5_26"].ToString();
                if (groupID == string.Empty || groupID == Guid.Empty.ToString())
                    changes["P1848_5_26"] = DBNull.Value;
                else
                    changes["P1848_5_26"] = new Guid(groupID);
            }
            // Empty values become DBNull, and non-empty ones pass through as given; the same
            // applies to P1848_5_38 through P1848_5_41.
            if (changes.ContainsKey("P1848_5_30"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(changes["P1848_5_30"])))
                    changes["P1848_5_30"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1848_5_31"))
            {
                string nationID = changes["P1848_5_31"].ToString();
                if (nationID == string.Empty || nationID == Guid.Empty.ToString())
                    changes["P1848_5_31"] = DBNull.Value;
                else
                    changes["P1848_5_31"] = new Guid(nationID);
            }
            if (changes.ContainsKey("P1848_5_34"))
            {
                string partyID = changes["P1848_5_34"].ToString();
                if (partyID == string.Empty || partyID == Guid.Empty.ToString())
                    changes["P1848_5_34"] = DBNull.Value;
                else
                    changes["P1848_5_34"] = new Guid(partyID);
            }
            if (changes.ContainsKey("P1848_5_35"))
            {
                string degreeID = changes["P1848_5_35"].ToString();
                if (degreeID == string.Empty || degreeID == Guid.Empty.ToString())
                    changes["P1848_5_35"] = DBNull.Value;
                else
                    changes["P1848_5_35"] = new Guid(degreeID);
            }
            if (changes.ContainsKey("P1848_5_38"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(changes["P1848_5_38"])))
                    changes["P1848_5_38"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1848_5_39"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(changes["P1848_5_39"])))
                    changes["P1848_5_39"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1848_5_40"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(changes["P1848_5_40"])))
                    changes["P1848_5_40"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1848_5_41"))
            {
                if (string.IsNullOrEmpty(Convert.ToString(changes["P1848_5_41"])))
                    changes["P1848_5_41"] = DBNull.Value;
            }
            // On modify the current user's Name and ID go to P1848_5_54 and P1848_5_55, leaving
            // the values written by Add in P1848_5_51 and P1848_5_52 untouched.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                changes["P1848_5_54"] = user["Name"];
                changes["P1848_5_55"] = new Guid(user["ID"]);
            }
            // Unlike Add, P1848_5_56 is only converted when the caller supplied it; it is not set
            // to the current time here.
            if (changes.ContainsKey("P1848_5_56"))
                changes["P1848_5_56"] = Convert.ToDateTime(changes["P1848_5_56"]);
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Sets the P1848_5_57 flag (the key ExecuteService fills from the IsDeleted form field) to
        /// true; the row itself stays in the table.
        /// </summary>
        public void Recycle(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recycle", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1848_5_57"] = true;
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Reverses Recycle by setting P1848_5_57 back to false through a one-key Modify on the
        /// Dal.
        /// </summary>
        public void Recover(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recover", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1848_5_57"] = false;
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Removes the record and its stored head and resume files; the record is read first
        /// because the file paths live on it.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            Dictionary<string, object> item = this.Dal.Get(id);
            // A file is deleted only when IsStoredUploadFile confirms it is inside the head/
            // folder and exists; any other value, such as an external URL, is left alone.
            string path = item["P1848_5_59"].ToString();
            if (IsStoredUploadFile(path, "head/"))
            {
                File.Delete(this.Manager.MapPath(path));
            }
            path = item["P1848_5_48"].ToString();
            if (IsStoredUploadFile(path, "resume/"))
            {
                File.Delete(this.Manager.MapPath(path));
            }
            // The row is deleted after the files, so an exception from File.Delete leaves the
            // record in place.
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Returns true only for a site-rooted path (starting with "/") that, after mapping and
        /// full-path resolution, lies under the instance's data folder plus the given subfolder and
        /// names an existing file.
        /// </summary>
        private bool IsStoredUploadFile(string path, string folder)
        {
            if (!path.StartsWith("/"))
                return false;
            // GetFullPath resolves segments such as "..", so a path like
            // "/data/head/../../other.jpg" resolves outside baseDir and the prefix test below
            // fails.
            string baseDir = Path.GetFullPath(this.Manager.MapPath(this.Manager.GetDataPath(this.InstanceID, this.Lang) + folder));
            // The trailing separator keeps a sibling folder whose name only begins with "head"
            // from passing the prefix test.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(this.Manager.MapPath(path));
            // The prefix comparison ignores case.
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) && File.Exists(fullPath);
        }

        /// <summary>
        /// Returns a page of records; page and pageSize arrive as -1 from ExecuteService when the
        /// request omits them, and that value goes to the Dal unchanged.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Counts matching records through the Dal; unlike List, it calls no ValidateRight.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Handles one of two upload steps for a record's head file, using the inner ID from the
        /// query string: with isLast false it rewrites uploadFile to the target path, and with
        /// isLast true it saves that path on the record.
        /// </summary>
        public void UploadHead(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                // Rights are checked against Guid.Empty rather than the record's Guid.
                this.ValidateRight("UploadHead", Guid.Empty);
            }
            HttpRequest Request = HttpContext.Current.Request;
            int id = Convert.ToInt32(Request.QueryString["ID"]);
            if (!isLast)
            {
                string path = this.Manager.GetDataPath(this.InstanceID, this.Lang);
                path = path + "head/";
                // The head/ folder under the instance data path is created if needed before the
                // upload is written.
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(path));
                // With UploadFileNameBySystem true, the name becomes the ID, an underscore, a
                // 14-digit yyyyMMddHHmmss time and the original extension, so ID 7 and "photo.jpg"
                // give "7_" plus 14 digits plus ".jpg"; otherwise the client's name is appended to
                // the folder path. A missing flag counts as false.
                if (Convert.ToBoolean(Request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = path + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else
                    uploadFile = path + uploadFile;
            }
            else
            {
                // Reads the current head path so the replaced file can be removed once the new
                // path is stored.
                Dictionary<string, object> item = this.Dal.Get(id);
                string oldLogoPath = item["P1848_5_59"].ToString();
                // The old file is kept when it is the same path as the new one (case-insensitive),
                // because deleting it would remove the file just uploaded.
                if (!oldLogoPath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && IsStoredUploadFile(oldLogoPath, "head/"))
                    File.Delete(this.Manager.MapPath(oldLogoPath));
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes.Add("P1848_5_59", uploadFile);
                // Only the head key is written, so no audit user or time fields are updated here.
                this.Dal.Modify(id, changes);
            }
        }

        /// <summary>
        /// Same two-step upload as UploadHead, but for the resume file: the target folder is
        /// resume/ and the path is stored in P1848_5_48.
        /// </summary>
        public void UploadResume(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadResume", Guid.Empty);
            }
            HttpRequest Request = HttpContext.Current.Request;
            int id = Convert.ToInt32(Request.QueryString["ID"]);
            if (!isLast)
            {
                string path = this.Manager.GetDataPath(this.InstanceID, this.Lang);
                path = path + "resume/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(path));
                // Names follow the same rule as head uploads: system naming uses the ID and a
                // 14-digit time stamp, otherwise the client's name is kept.
                if (Convert.ToBoolean(Request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = path + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else
                    uploadFile = path + uploadFile;
            }
            else
            {
                Dictionary<string, object> item = this.Dal.Get(id);
                string oldLogoPath = item["P1848_5_48"].ToString();
                // The replaced resume file is deleted only when it differs from the new path and
                // lies inside the resume/ folder.
                if (!oldLogoPath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && IsStoredUploadFile(oldLogoPath, "resume/"))
                    File.Delete(this.Manager.MapPath(oldLogoPath));
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes.Add("P1848_5_48", uploadFile);
                this.Dal.Modify(id, changes);
            }
        }

        #endregion

        #region IObject 成员

        /// <summary>
        /// Explicit IObject implementation that reads and writes the same Manager property the
        /// class uses for paths and the current user.
        /// </summary>
        IManager IObject.Manager
        {
            get
            {
                return this.Manager;
            }
            set
            {
                this.Manager = value;
            }
        }
        #endregion
    }
}
