/*
 * Builds the data for a privilege list page. OnLoad loads the objects whose P1810_6_105 matches
 * the target instance's P1810_5_116 and adds a dotted FullName to each by walking parent links. It
 * then loads the privilege rows for the chosen instance, language and role, or the role-less rows
 * when no role is given. HasPrivilege and GetPrivilegeID search that privilege table, so they need
 * OnLoad to have run first. Instance, role and language come from query-string values with
 * fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CalbeRio.SystemModule.Module;

namespace CalbeRio.Lib.SystemModule.Privilege {
    public class List : AdminPageBase {
        private DataTable _objectTable;
        private DataTable _privilegeTable;

        public List(String pathInTemplate)
            : base(pathInTemplate) {
        }

        protected override void OnLoad(EventArgs e) {
            // The instance row is found by its P1810_3_55 value; its P1810_5_116 becomes the
            // object filter below.
            DataRow instanceRow = Manager.Instances.Select("P1810_3_55='" + CurrentInstanceID + "'")[0];

            using (CalbeRio.SystemModule.Module.IObject obj = (CalbeRio.SystemModule.Module.IObject)Manager.CreateObject("Module.Object", 0, ContentLang, false)) {
                Dictionary<String, Object> condition1 = new Dictionary<String, Object>() {
                { "P1810_6_105", instanceRow["P1810_5_116"] }
            };
                _objectTable = obj.List(-1, -1, condition1, null);
            }

            // FullName runs from root to leaf. For example, object B whose parent A has a
            // Guid.Empty parent starts as "B", steps to A and becomes "A.B", then stops.
            _objectTable.Columns.Add("FullName", typeof(String));
            foreach (DataRow row in _objectTable.Rows) {
                String fullName = row["P1810_6_106"].ToString();
                DataRow tempRow = row;
                // The walk ends at a row whose parent column equals Guid.Empty; each step finds
                // the parent in the same table by P1810_6_102.
                while (!Object.Equals(tempRow["P1810_6_104"], Guid.Empty)) {
                    tempRow = _objectTable.Select("P1810_6_102='" + tempRow["P1810_6_104"] + "'")[0];
                    fullName = tempRow["P1810_6_106"] + "." + fullName;
                }
                row["FullName"] = fullName;
            }

            using (IDbObject obj = (IDbObject)Manager.CreateObject("Privilege", InstanceID, ContentLang)) {
                StringBuilder filter = new StringBuilder();
                filter.Append("P1810_30_304=" + CurrentInstanceID);
                // Single quotes in the language are doubled so the value stays one literal inside
                // the filter expression.
                filter.Append(" AND P1810_30_307='" + (CurrentLang ?? String.Empty).Replace("'", "''") + "'");
                // Guid.Empty means no RoleID was given, and it selects the privilege rows whose
                // role column is null.
                if (CurrentRoleID == Guid.Empty)
                    filter.Append(" AND P1810_30_303 IS NULL");
                else
                    filter.Append(" AND P1810_30_303=" + CurrentRoleID);
                _privilegeTable = obj.List(-1, -1, filter.ToString(), null);
            }
        }

        protected Boolean HasPrivilege(DataRow record) {
            // A record matches when its P1810_8_99 equals P1810_30_305 and its P1810_8_96 equals
            // P1810_30_306.
            DataRow[] rows = _privilegeTable.Select("P1810_30_305='" + record["P1810_8_99"] + "' AND P1810_30_306='" + record["P1810_8_96"] + "'");
            if (rows.Length == 0)
                return false;
            else
                return true;
        }

        protected String GetPrivilegeID(DataRow record) {
            DataRow[] rows = _privilegeTable.Select("P1810_30_305='" + record["P1810_8_99"] + "' AND P1810_30_306='" + record["P1810_8_96"] + "'");
            // With no match it gives an empty string rather than null; with several matches it
            // uses the first row's P1810_30_302.
            if (rows.Length == 0)
                return String.Empty;
            else
                return rows[0]["P1810_30_302"].ToString();
        }

        protected DataTable ObjectTable {
            get {
                return _objectTable;
            }
        }

        protected Guid CurrentRoleID {
            get {
                // A non-empty RoleID must parse as a Guid; otherwise the Guid constructor throws
                // FormatException.
                if (String.IsNullOrEmpty(Request.QueryString["RoleID"]))
                    return Guid.Empty;
                else
                    return new Guid(Request.QueryString["RoleID"]);
            }
        }

        protected Guid CurrentInstanceID {
            get {
                // Without an InstanceID parameter, the system channel's instance is used.
                if (String.IsNullOrEmpty(Request.QueryString["InstanceID"]))
                    return (Guid)SystemChannel["P1810_3_55"];
                else
                    return new Guid(Request.QueryString["InstanceID"]);
            }
        }

        protected String CurrentLang {
            get {
                // Falls back to ContentLang, so the privilege filter follows the content language
                // unless CurrentLang is given.
                if (String.IsNullOrEmpty(Request.QueryString["CurrentLang"]))
                    return ContentLang;
                else
                    return Request.QueryString["CurrentLang"];
            }
        }
    }
}
