/*
 * Supplies data to an editor page. Instances copies each instance row into a new four-column
 * table, writes its id as an upper-case braced Guid and takes the name column for the page
 * language. BuildList maps an object id to its class name and loads one page of that object's
 * records. It writes them as a JavaScript-style array of objects, keying each field by the
 * property row that matches the column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CalbeRio.SystemModule.Module;

namespace CalbeRio.Lib {
    public class VEditBase : Page {

        public VEditBase(String pathInTemplate) : base(pathInTemplate) { }

        protected DataTable Instances {
            get {
                DataTable dt = new DataTable();
                dt.Columns.Add("P1810_3_55", typeof(Guid));
                dt.Columns.Add("P1810_3_56", typeof(Int32));
                dt.Columns.Add("P1810_3_58", typeof(String));
                dt.Columns.Add("Namespace", typeof(String));
                foreach (DataRow insRow in Manager.Instances.Rows) {
                    DataRow newRow = dt.NewRow();
                    // Values are set by position, so the four assignments must follow the order in
                    // which the columns were added above.
                    Int32 pos = 0;
                    newRow[pos++] = ((Guid)insRow["P1810_3_55"]).ToString("B").ToUpper();
                    newRow[pos++] = insRow["P1810_3_56"];
                    newRow[pos++] = insRow["P1810_3_58" + PageLang];
                    newRow[pos++] = insRow["P1810_5_116"];
                    dt.Rows.Add(newRow);
                }
                return dt;
            }
        }

        protected String BuildList(String pageSize, String instanceInnerID, String objectID, String condition, String sort) {
            DataRow[] rows = Manager.Objects.Select("P1810_6_102='" + objectID + "'");
            String className = rows[0]["FullName"].ToString();
            StringBuilder sb = new StringBuilder("[");
            using (IObject bll = (IObject)Manager.CreateObject(className, Convert.ToInt32(instanceInnerID), PageLang, false)) {
                // The page number is fixed at 1, so only the first pageSize rows are returned.
                DataTable tb = ((IDbObject)bll).List(1, Convert.ToInt32(pageSize), condition, sort);
                Dictionary<String, String> ps = new Dictionary<String, String>();
                foreach (DataColumn col in tb.Columns) {
                    // Each column is matched to a property row of this object by name; that row's
                    // P1810_7_75 value becomes the key written for the field.
                    rows = Manager.Properties.Select("P1810_7_73='" + objectID + "' and P1810_7_94='" + col.ColumnName + "'");
                    ps[col.ColumnName] = rows[0]["P1810_7_75"].ToString();
                }
                foreach (DataRow row in tb.Rows) {
                    // Commas depend on the last character written: one goes before a new object
                    // when the previous object ended with '}'. For example, two rows with one key
                    // k give [{k:"a"},{k:"b"}].
                    if (sb[sb.Length - 1] == '}')
                        sb.Append(",");
                    sb.Append("{");
                    foreach (DataColumn col in tb.Columns) {
                        if (sb[sb.Length - 1] != '{')
                            sb.Append(",");
                        // Keys are written unquoted; values pass through Manager.Escape and are
                        // wrapped in double quotes.
                        sb.Append(ps[col.ColumnName] + ":\"" + Manager.Escape(row[col.ColumnName]) + "\"");
                    }
                    sb.Append("}");
                }
            }
            sb.Append("]");
            return sb.ToString();
        }
    }
}
