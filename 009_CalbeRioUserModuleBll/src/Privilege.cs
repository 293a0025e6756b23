/*
 * Exposes create, update, delete and paged listing of privilege records to HTTP callers.
 * ExecuteService reads the "Operation" query parameter, copies named form fields into a dictionary
 * keyed by column names such as P1580_10_98, and calls Add, Modify, Delete, List or
 * GetInnerIDFromGuid. When CheckRight is set, each of those methods except GetInnerIDFromGuid
 * first calls ValidateRight. Add and Modify then turn textual identifiers into Guid values, or
 * DBNull.Value for empty optional ones, and pass the dictionary to the Dal object. Records are
 * addressed both by an int inner ID and by a Guid, and the Dal converts between the two.
 */
using System;
using System.Data;
using System.Collections.Generic;
using CalbeRio.UserModule.Dal;
using CalbeRio;
using System.Web;

namespace CalbeRio.UserModule.Bll
{
    public class Privilege : DbObjectBase, IPrivilege
    {
        public Privilege(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Hides the base Dal member and casts DalBase to the privilege-specific interface on each
        /// access, so an InvalidCastException results if DalBase holds another type.
        /// </summary>
        private new CalbeRio.UserModule.Dal.IPrivilege Dal
        {
            get
            {
                return (CalbeRio.UserModule.Dal.IPrivilege)DalBase;
            }
        }

        /// <summary>
        /// Returns the Guid of the new record for Add, the int inner ID for GetInnerIDFromGuid, the
        /// DataTable for List, and null for Modify and Delete; any other Operation value throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object ret = null;
             string operation = context.Request.QueryString["Operation"];
             if (operation == "Add")
             {
                // Optional fields are copied only when posted, so Add sees the key as absent
                // rather than null; the six fields assigned unconditionally below are stored even
                // when they were not posted.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form[ "UserID"];
                if (value != null)
                item[ "P1580_10_240"] = value;
                value = context.Request.Form[ "RoleID"];
                if (value != null)
                item[ "P1580_10_98"] = value;
                value = context.Request.Form[ "RoleNo"];
                if (value != null)
                item[ "P1580_10_99"] = value;
                value = context.Request.Form[ "ProductID"];
                if (value != null)
                item[ "P1580_10_100"] = value;
                value = context.Request.Form[ "ProductNo"];
                if (value != null)
                item[ "P1580_10_101"] = value;
                // InstanceID, ObjectID and OperationID must be posted as Guid text, because Add
                // calls ToString and new Guid on them without checking for presence.
                item[ "P1580_10_102"] = context.Request.Form[ "InstanceID"];
                value = context.Request.Form[ "SubInstanceID"];
                if (value != null)
                item[ "P1580_10_241"] = value;
                item[ "P1580_10_103"] = context.Request.Form[ "Lang"];
                item[ "P1580_10_104"] = context.Request.Form[ "ObjectID"];
                item[ "P1580_10_105"] = context.Request.Form[ "OperationID"];
                item[ "P1580_10_106"] = context.Request.Form[ "ObjectName"];
                item[ "P1580_10_107"] = context.Request.Form[ "OperationName"];
                ret = Add(item);
            }
            else
            if (operation == "Modify")
            {
                // Convert.ToInt32 yields 0 when ID is missing and throws FormatException on
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Only posted fields become changes, so Modify touches just those columns; UserID
                // and SubInstanceID are not read here.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form[ "RoleID"];
                if (value != null)
                changes[ "P1580_10_98"] = value;
                value = context.Request.Form[ "RoleNo"];
                if (value != null)
                changes[ "P1580_10_99"] = value;
                value = context.Request.Form[ "ProductID"];
                if (value != null)
                changes[ "P1580_10_100"] = value;
                value = context.Request.Form[ "ProductNo"];
                if (value != null)
                changes[ "P1580_10_101"] = value;
                value = context.Request.Form[ "InstanceID"];
                if (value != null)
                changes[ "P1580_10_102"] = value;
                value = context.Request.Form[ "Lang"];
                if (value != null)
                changes[ "P1580_10_103"] = value;
                value = context.Request.Form[ "ObjectID"];
                if (value != null)
                changes[ "P1580_10_104"] = value;
                value = context.Request.Form[ "OperationID"];
                if (value != null)
                changes[ "P1580_10_105"] = value;
                value = context.Request.Form[ "ObjectName"];
                if (value != null)
                changes[ "P1580_10_106"] = value;
                value = context.Request.Form[ "OperationName"];
                if (value != null)
                changes[ "P1580_10_107"] = value;
                Modify(id,changes);
            }
            else
            if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else
            if (operation == "GetInnerIDFromGuid")
            {
                // new Guid throws when ID is missing or is not Guid text.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                ret = GetInnerIDFromGuid(id);
            }
            else
            if (operation == "List")
            {
                string value = null;
                // When Page or PageSize is absent, -1 is passed through to List unchanged.
                int page=-1;
                value = context.Request.QueryString["Page"];
                if (value!=null)
                {
                     page = Convert.ToInt32(value);
                }
                int pageSize=-1;
                value = context.Request.QueryString["PageSize"];
                if (value!=null)
                {
                     pageSize = Convert.ToInt32(value);
                }
                string condition=context.Request.QueryString["Condition"];
                string sort=context.Request.QueryString["Sort"];
                
            ret = List(page,pageSize,condition,sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return ret;

        }
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// The right check needs a Guid, so an inner ID is first resolved through the Dal, while
        /// Dal.Get still receives the id exactly as given.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid;
                if (id is Guid)
                    guid = (Guid)id;
                else
                    guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }

        /// <summary>
        /// Normalises the dictionary in place before Dal.Add, so the caller's dictionary ends up
        /// holding Guid and DBNull.Value values.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }


            
            // A missing or empty P1580_10_96 gets a fresh Guid; ExecuteService never sets this
            // key, so HTTP adds always take this branch. Any other value must be a Guid or Guid
            // text.
            if (!item.ContainsKey("P1580_10_96") || item["P1580_10_96"].ToString() == string.Empty)
            {
                item["P1580_10_96"] = Guid.NewGuid();
            }
            else
            if (!(item["P1580_10_96"] is Guid))
            {
                item["P1580_10_96"] = new Guid(item["P1580_10_96"].ToString());
            }
            // For the optional keys P1580_10_240, 98, 100 and 241, null or empty text becomes
            // DBNull.Value and anything else must parse as a Guid; for example "" becomes
            // DBNull.Value while "not-a-guid" throws FormatException before anything is inserted.
            if (item.ContainsKey("P1580_10_240"))
            {
                string key = Convert.ToString(item["P1580_10_240"]);
                if (string.IsNullOrEmpty(key))
                {
                    item["P1580_10_240"] = DBNull.Value;
                }
                else
                {
                    item["P1580_10_240"] = new Guid(key);
                }
            }
            if (item.ContainsKey("P1580_10_98"))
            {
                string key = Convert.ToString(item["P1580_10_98"]);
                if (string.IsNullOrEmpty(key))
                {
                    item["P1580_10_98"] = DBNull.Value;
                }
                else
                {
                    item["P1580_10_98"] = new Guid(key);
                }
            }
            if (item.ContainsKey("P1580_10_100"))
            {
                string key = Convert.ToString(item["P1580_10_100"]);
                if (string.IsNullOrEmpty(key))
                {
                    item["P1580_10_100"] = DBNull.Value;
                }
                else
                {
                    item["P1580_10_100"] = new Guid(key);
                }
            }
            // P1580_10_102, 104 and 105 are required: a missing key throws KeyNotFoundException
            // and a null value throws on ToString.
            if (!(item["P1580_10_102"] is Guid))
            {
                item["P1580_10_102"] = new Guid(item["P1580_10_102"].ToString());
            }
            if (item.ContainsKey("P1580_10_241"))
            {
                string key = Convert.ToString(item["P1580_10_241"]);
                if (string.IsNullOrEmpty(key))
                {
                    item["P1580_10_241"] = DBNull.Value;
                }
                else
                {
                    item["P1580_10_241"] = new Guid(key);
                }
            }
            if (!(item["P1580_10_104"] is Guid))
            {
                item["P1580_10_104"] = new Guid(item["P1580_10_104"].ToString());
            }
            if (!(item["P1580_10_105"] is Guid))
            {
                item["P1580_10_105"] = new Guid(item["P1580_10_105"].ToString());
            }


            
            Dal.Add(item);
            // The returned Guid is the one written into the item, whether generated above or
            // supplied by the caller.
            return (Guid)item["P1580_10_96"];
        }

        /// <summary>
        /// The right check resolves the int id to its Guid first, which adds a Dal lookup when
        /// CheckRight is set.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            // Same empty-to-DBNull.Value rule as in Add, applied to P1580_10_98 and P1580_10_100.
            if (changes.ContainsKey("P1580_10_98"))
            {
                string key = Convert.ToString(changes["P1580_10_98"]);
                if (string.IsNullOrEmpty(key))
                {
                    changes["P1580_10_98"] = DBNull.Value;
                }
                else
                {
                    changes["P1580_10_98"] = new Guid(key);
                }
            }
            if (changes.ContainsKey("P1580_10_100"))
            {
                string key = Convert.ToString(changes["P1580_10_100"]);
                if (string.IsNullOrEmpty(key))
                {
                    changes["P1580_10_100"] = DBNull.Value;
                }
                else
                {
                    changes["P1580_10_100"] = new Guid(key);
                }
            }
            // Unlike in Add, these keys are optional here, but when present an empty string is not
            // mapped to DBNull.Value and new Guid throws.
            if (changes.ContainsKey("P1580_10_102") && !(changes["P1580_10_102"] is Guid))
            {
                changes["P1580_10_102"] = new Guid(changes["P1580_10_102"].ToString());
            }
            if (changes.ContainsKey("P1580_10_104") && !(changes["P1580_10_104"] is Guid))
            {
                changes["P1580_10_104"] = new Guid(changes["P1580_10_104"].ToString());
            }
            if (changes.ContainsKey("P1580_10_105") && !(changes["P1580_10_105"] is Guid))
            {
                changes["P1580_10_105"] = new Guid(changes["P1580_10_105"].ToString());
            }


            
            // Dal.Modify receives the int inner ID, not the Guid used for the right check.
            Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            Dal.Delete(id);
        }

        /// <summary>
        /// Checked against Guid.Empty because no single record is involved; condition and sort go
        /// to the Dal untouched.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Explicit IObject.Manager implementation that forwards both get and set to the base
        /// Manager.
        /// </summary>
        IManager CalbeRio.IObject.Manager { get => base.Manager; set => base.Manager = value; }
    }
}
