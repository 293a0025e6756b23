/*
 * Lists the sub-instances a signed-in admin user may work with, and keeps that list and a default
 * choice in the user dictionary held by Manager. The SubInstances property builds the list on
 * first use through getSubInstances, including rows owned by the user's sub users. It stores the
 * list as one delimited string, then rebuilds a table from that string on later calls.
 * SetDefaultSubInstance replaces the stored default. AllSubInstances walks every instance flagged
 * for sub-instances and collects only rows owned by the user, with no sub-user or privilege
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Reflection;

namespace CalbeRio.Lib
{
    public class MultiUserAdminPageBase : AdminPageBase
    {
        public MultiUserAdminPageBase(string pathInTemplate)
            : base(pathInTemplate)
        {
        }

        /// <summary>
        /// Writes only the two default keys for this instance through Manager.AddToUser; the cached
        /// list under SubInstancesOf is left as it is.
        /// </summary>
        protected void SetDefaultSubInstance(string instanceID, string id, string innerID)
        {
            Dictionary<string, string> user = new Dictionary<string, string>();
            user["DefaultSubInstanceIDOf" + instanceID] = id;
            user["DefaultSubInstanceInnerIDOf" + instanceID] = innerID;

            Manager.AddToUser(user);
        }

        /// <summary>
        /// Returns rows with ID, InnerID, Name and UserID for one instance. Column names are looked
        /// up at run time in Manager.Properties rather than fixed in code. Each Select(...)[0]
        /// assumes a matching row exists, and throws if there is none.
        /// </summary>
        private DataTable getSubInstances(int instanceID, Dictionary<string, string> user, bool hasSubUser)
        {
            DataTable SubInstances = new DataTable();
            SubInstances.Columns.Add("ID", typeof(Guid));
            SubInstances.Columns.Add("InnerID", typeof(int));
            SubInstances.Columns.Add("Name", typeof(string));
            SubInstances.Columns.Add("UserID", typeof(Guid));

            // The using block disposes obj on every path, including both early returns below.
            using (IObject obj = Manager.CreateObject("SubInstance", instanceID, ContentLang, false))
            {
                DataRow rowInstance = Manager.Instances.Select("P1810_3_56=" + instanceID)[0];
                DataRow[] rowObjectSet = Manager.Objects.Select("P1810_6_105='" + rowInstance["P1810_5_116"] + "' and P1810_6_106='SubInstance'");
                // Returns an empty table if no SubInstance object set exists for the instance's
                // namespace.
                if (rowObjectSet.Length == 0)
                {
                    return SubInstances;
                }

                string userPropName = Manager.Properties.Select("P1810_7_73='" + rowObjectSet[0]["P1810_6_102"] + "' and P1810_7_75='UserID'")[0]["P1810_7_94"].ToString();

                // Values go into the filter unquoted. For example, user ID u and SubUser
                // "s1|3;s2|5" give "P=u OR P=s1 OR P=s2", where P is the resolved UserID column.
                string filter = userPropName + "=" + user["ID"];
                string[] subUserArr = null;
                if (hasSubUser)
                {
                    subUserArr = user["SubUser"].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s in subUserArr)
                    {
                        filter += " OR " + userPropName + "=" + s.Split(new char[] { '|' })[0];
                    }
                }

                // Calls the object's List method by reflection, with the filter as the third
                // argument.
                DataTable si = (DataTable)obj.GetType().InvokeMember("List", BindingFlags.InvokeMethod, null, obj, new object[] { -1, -1, filter, null });
                // Stops before the ID, InnerID and Name column lookups when nothing matched.
                if (si.Rows.Count == 0)
                {
                    return SubInstances;
                }

                string idPropName = Manager.Properties.Select("P1810_7_73='" + rowObjectSet[0]["P1810_6_102"] + "' and P1810_7_75='ID'")[0]["P1810_7_94"].ToString();
                string innerIDPropName = Manager.Properties.Select("P1810_7_73='" + rowObjectSet[0]["P1810_6_102"] + "' and P1810_7_75='InnerID'")[0]["P1810_7_94"].ToString();
                string namePropName = Manager.Properties.Select("P1810_7_73='" + rowObjectSet[0]["P1810_6_102"] + "' and P1810_7_75='Name'")[0]["P1810_7_94"].ToString();

                IObject auto = null;
                string roleNoPropName = null;
                string subInstanceIDPropName = null;

                foreach (DataRow dr in si.Rows)
                {
                    bool hit = true;
                    // Rows owned by the user are kept without a check. A row owned by a sub user
                    // is kept only if a Privilege row matches that sub user's role for this
                    // sub-instance.
                    if (hasSubUser && dr[userPropName].ToString() != user["ID"])
                    {
                        // Creates the Privilege object and its column names once, on the first
                        // sub-user row. Reusing rowObjectSet here is fine because the ID, InnerID
                        // and Name columns were already resolved from it.
                        if (auto == null)
                        {
                            DataRow rowAuto = Manager.Instances.Select("P1810_5_116='CalbeRio.UserModule'")[0];
                            auto = Manager.CreateObject("Privilege", (int)rowAuto["P1810_3_56"], PageLang, false);

                            rowObjectSet = Manager.Objects.Select("P1810_6_105='CalbeRio.UserModule' and P1810_6_106='Privilege'");
                            roleNoPropName = Manager.Properties.Select("P1810_7_73='" + rowObjectSet[0]["P1810_6_102"] + "' and P1810_7_75='RoleNo'")[0]["P1810_7_94"].ToString();
                            subInstanceIDPropName = Manager.Properties.Select("P1810_7_73='" + rowObjectSet[0]["P1810_6_102"] + "' and P1810_7_75='SubInstanceID'")[0]["P1810_7_94"].ToString();
                        }

                        filter = null;
                        foreach (string s in subUserArr)
                        {
                            // Each entry is "userID|role" (as 009 User.cs writes SubUser), so arr[1]
                            // is the role number.
                            string[] arr = s.Split(new char[] { '|' });
                            if (dr[userPropName].ToString() == arr[0])
                            {
                                if (filter != null)
                                {
                                    filter += " OR ";
                                }
                                // Example: a row owned by s1 with ID g, and the entry "s1|3",
                                // gives "(R=3 AND S=g)". Several matching entries are joined with
                                // OR.
                                filter += "(" + roleNoPropName + "=" + arr[1] + " AND " + subInstanceIDPropName + "=" + dr[idPropName] + ")";
                                
                            }
                        }
                        DataTable privilege = (DataTable)auto.GetType().InvokeMember("List", BindingFlags.InvokeMethod, null, auto, new object[] { -1, -1, filter, null });
                        // If no privilege row is found, the row is left out of the result.
                        if (privilege.Rows.Count ==	0)
                        {
                            hit = false;
                        }
                    }

                    if (hit)
                    {
                        DataRow row = SubInstances.NewRow();
                        row["ID"] = dr[idPropName];
                        row["InnerID"] = dr[innerIDPropName];
                        row["Name"] = dr[namePropName];
                        row["UserID"] = dr[userPropName];
                        SubInstances.Rows.Add(row);
                    }
                }

                // auto is not covered by the using block, so it is disposed here when it was
                // created.
                if ( auto != null)
                {
                    auto.Dispose();
                }
            }

            return SubInstances;
        }

        /// <summary>
        /// Returns the cached list with an IsDefault column added. The first call builds the list
        /// from getSubInstances, stores it, and makes the first row the default.
        /// </summary>
        protected DataTable SubInstances
        {
            get
            {
                string innerID = null;
                string[] siArr = null;
                Dictionary<string, string> user = Manager.User;
                // Only the default-ID key is tested. When it is present, the default InnerID and
                // the SubInstancesOf list are both read from the user dictionary.
                if (!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID))
                {
                    DataTable subInstances = getSubInstances(InstanceID, user, true);
                    Dictionary<string, string> u = new Dictionary<string, string>();
                    string si = string.Empty;
                    foreach (DataRow dr in subInstances.Rows)
                    {
                        // An empty si marks the first row, which becomes the default. For example,
                        // rows (a,1,X,u1) and (b,2,Y,u2) store "a|1|X|u1;b|2|Y|u2" with default a
                        // and 1.
                        if (si == string.Empty)
                        {
                            innerID = dr["InnerID"].ToString();
                            u["DefaultSubInstanceIDOf" + InstanceID] = dr["ID"].ToString();
                            u["DefaultSubInstanceInnerIDOf" + InstanceID] = dr["InnerID"].ToString();
                        }
                        else
                        {
                            si += ";";
                        }

                        si += dr["ID"] + "|" + dr["InnerID"] + "|" + dr["Name"] + "|" + dr["UserID"];
                    }
                    // The list is stored even when empty. With no rows, no default keys are
                    // written, so this branch runs again on the next call.
                    u["SubInstancesOf" + InstanceID] = si;

                    Manager.AddToUser(u);
                    siArr = si.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    innerID = user["DefaultSubInstanceInnerIDOf" + InstanceID];
                    siArr = user["SubInstancesOf" + InstanceID].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                }

                DataTable dt = new DataTable();
                dt.Columns.Add("ID", typeof(string));
                dt.Columns.Add("InnerID", typeof(string));
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("UserID", typeof(string));
                dt.Columns.Add("IsDefault", typeof(bool));

                foreach (string s in siArr)
                {
                    string[] sArr = s.Split(new char[] { '|' });
                    DataRow dr = dt.NewRow();
                    dr["ID"] = sArr[0];
                    dr["InnerID"] = sArr[1];
                    dr["Name"] = sArr[2];
                    // Entries with only three fields use the Name field as UserID.
                    dr["UserID"] = sArr.Length > 3 ? sArr[3] : sArr[2];
                    // The default is matched on InnerID text. With default "7", the entry
                    // "g|7|Main|u" is marked true. If innerID is null, every row is false.
                    if (sArr[1] == innerID)
                    {
                        dr["IsDefault"] = true;
                    }
                    else
                    {
                        dr["IsDefault"] = false;
                    }
                    dt.Rows.Add(dr);
                }

                return dt;
            }
        }

        /// <summary>
        /// Lists sub-instances across all instances, paired with each instance's ID, localized name
        /// and namespace.
        /// </summary>
        protected DataTable AllSubInstances
        {
            get
            {
                DataTable SubInstances = new DataTable();
                SubInstances.Columns.Add("InstanceID", typeof(Guid));
                SubInstances.Columns.Add("InstanceName", typeof(string));
                SubInstances.Columns.Add("Namespace", typeof(string));
                SubInstances.Columns.Add("SubInstanceID", typeof(Guid));
                SubInstances.Columns.Add("SubInstanceName", typeof(string));

                Dictionary<string, string> user = Manager.User;

                foreach (DataRow row in Manager.Instances.Rows)
                {
                    // The cast requires this column to hold a non-null bool for every instance
                    // row.
                    bool hasSubInstance = (bool)row["P1810_3_452"];
                    if (hasSubInstance)
                    {
                        // Passing false skips the SubUser split and the privilege checks, so only
                        // rows owned by the user are returned.
                        DataTable SubInstances0 = getSubInstances((int)row["P1810_3_56"], user, false);

                        foreach (DataRow dr in SubInstances0.Rows)
                        {
                            DataRow newRow = SubInstances.NewRow();
                            newRow["InstanceID"] = row["P1810_3_55"];
                            // The instance name column is chosen by appending PageLang to the base
                            // column name.
                            newRow["InstanceName"] = row["P1810_3_58" + PageLang];
                            newRow["Namespace"] = row["P1810_5_116"];
                            newRow["SubInstanceID"] = dr["ID"];
                            newRow["SubInstanceName"] = dr["Name"];
                            SubInstances.Rows.Add(newRow);
                        }
                    }
                }

                return SubInstances;
            }
        }
    }
}
