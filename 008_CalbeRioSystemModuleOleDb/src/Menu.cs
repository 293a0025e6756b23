/*
 * Reads and writes rows of one table, mapped through OleDbBase as O1810_24, that form a tree. Each
 * row has a GUID value (P1810_24_261), an integer value (P1810_24_262), a parent reference holding
 * the parent's GUID (P1810_24_263), a dotted ancestor path (P1810_24_271), a table-wide sort value
 * (P1810_24_270) and a "|"-delimited language list (P1810_24_273). Methods share the inherited
 * Command and DataReader, replacing parameters and command text between statements. OleDb binds
 * "?" placeholders by position, so Parameters.Add order must follow the "?" order. Add, Modify and
 * Move rebuild paths by walking parent links upward, and Modify and Move rewrite descendant paths
 * by prefix.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Text.RegularExpressions;

namespace CalbeRio.SystemModule.OleDb
{
    /// <summary>
    /// 数据访问类:Menu
    /// </summary>
    public class Menu : OleDbBase, Dal.IMenu
    {	
		#region  基本方法

		/// <summary>
		/// Looks up the integer P1810_24_262 of the row whose P1810_24_261 equals guid.
		/// ExecuteScalar yields null when no row matches, and that case is returned as 0.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
            base.Command.Parameters.Clear();
            // The parameter name only labels the value; OleDb binds it by position to the single
            // "?" in the text.
            base.Command.Parameters.Add("@P1810_24_261", base.MapType("P1810_24_261")).Value = guid;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1810_24_262") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_261") + "=?";
            object dataObj = base.Command.ExecuteScalar();
            if (dataObj == null) return 0;
            return (int)dataObj;
		}

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: returns the P1810_24_261 GUID of the row whose
        /// P1810_24_262 equals id, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1810_24_261") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_262") + "=?";
            object dataObj = base.Command.ExecuteScalar();
            if (dataObj == null) return Guid.Empty;
            return (Guid)dataObj;
        }

		/// <summary>
		/// 获得数据实体
		/// </summary>
		public Dictionary<string,object> Get(object id)
		{
            // Returns one row as a dictionary keyed by the unmapped column names, or null when
            // nothing matches. A string id is matched against P1810_24_384, a Guid against
            // P1810_24_261, and anything else against P1810_24_262.
            Dictionary<string, object> item = new Dictionary<string,object>();
            // The order of this select list is fixed and must stay in step with the index-based
            // reads further down, where field counts up from 0 through all 22 columns.
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + base.MapColumn("P1810_24_261"));
            sql.Append("," + base.MapColumn("P1810_24_262"));
            sql.Append("," + base.MapColumn("P1810_24_263"));
            sql.Append("," + base.MapColumn("P1810_24_265", Lang));
            sql.Append("," + base.MapColumn("P1810_24_401"));
            sql.Append("," + base.MapColumn("P1810_24_488"));
            sql.Append("," + base.MapColumn("P1810_24_266"));
            sql.Append("," + base.MapColumn("P1810_24_267"));
            sql.Append("," + base.MapColumn("P1810_24_403"));
            sql.Append("," + base.MapColumn("P1810_24_475"));
            sql.Append("," + base.MapColumn("P1810_24_476"));
            sql.Append("," + base.MapColumn("P1810_24_477"));
            sql.Append("," + base.MapColumn("P1810_24_478"));
            sql.Append("," + base.MapColumn("P1810_24_264"));
            sql.Append("," + base.MapColumn("P1810_24_269", Lang));
            sql.Append("," + base.MapColumn("P1810_24_272"));
            sql.Append("," + base.MapColumn("P1810_24_382"));
            sql.Append("," + base.MapColumn("P1810_24_383"));
            sql.Append("," + base.MapColumn("P1810_24_384"));
            sql.Append("," + base.MapColumn("P1810_24_385"));
            sql.Append("," + base.MapColumn("P1810_24_479"));
            sql.Append("," + base.MapColumn("P1810_24_480"));
            sql.Append(" FROM " + base.MapTable("O1810_24"));
            bool found = false;
            // A string is first tried as a P1810_24_384 value. On a hit, the reader is left open
            // and goes straight to the Read further down, skipping the fallback lookup.
            if (id is string)
            {
                base.Command.CommandText = sql.ToString() + " WHERE " + base.MapColumn("P1810_24_384") + "=?";
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1810_24_384", base.MapType("P1810_24_384")).Value = id;

                base.DataReader = base.Command.ExecuteReader();
                found = base.DataReader.HasRows;
                if (!found)
                {
                    // The reader is closed before the shared command runs another query. A string
                    // containing a GUID-shaped run, with optional braces and hyphens, becomes a
                    // Guid. A string with no digit at all returns null. Any other string, such as
                    // "42", stays a string and is later matched against P1810_24_262.
                    base.DataReader.Close();
                    if (Regex.IsMatch(id.ToString(), @"\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!Regex.IsMatch(id.ToString(), @"\d+"))
                    {
                        return null;
                    }
                }
            }
            // Reached for non-string ids and for strings that missed on P1810_24_384. A miss here
            // also closes the reader and returns null.
            if (!found)
            {
                // Only a Guid is matched on P1810_24_261; every other value, including a string
                // that passed the digit test, becomes the P1810_24_262 parameter.
                if (id is Guid)
                {
                    base.Command.CommandText = sql.ToString() + " WHERE " + base.MapColumn("P1810_24_261") + "=?";
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1810_24_261", base.MapType("P1810_24_261")).Value = id;
                }
                else
                {
                    base.Command.CommandText = sql.ToString() + " WHERE " + base.MapColumn("P1810_24_262") + "=?";
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = id;
                }
                base.DataReader = base.Command.ExecuteReader();
                if (!base.DataReader.HasRows)
                {
                    base.DataReader.Close();
                    return null;
                }
            }
            // Exactly one row is read, because of TOP 1. Columns 263, 478, 264 and 272 replace
            // DBNull with Guid.Empty; the others are stored as read, DBNull included.
            base.DataReader.Read();
            int field = 0;
            item["P1810_24_261"] = base.DataReader[field++];
            item["P1810_24_262"] = base.DataReader[field++];
            item["P1810_24_263"] = base.DataReader[field] == DBNull.Value ? Guid.Empty : base.DataReader[field]; field++;
            item["P1810_24_265"] = base.DataReader[field++];
            item["P1810_24_401"] = base.DataReader[field++];
            item["P1810_24_488"] = base.DataReader[field++];
            item["P1810_24_266"] = base.DataReader[field++];
            item["P1810_24_267"] = base.DataReader[field++];
            item["P1810_24_403"] = base.DataReader[field++];
            item["P1810_24_475"] = base.DataReader[field++];
            item["P1810_24_476"] = base.DataReader[field++];
            item["P1810_24_477"] = base.DataReader[field++];
            item["P1810_24_478"] = base.DataReader[field] == DBNull.Value ? Guid.Empty : base.DataReader[field]; field++;
            item["P1810_24_264"] = base.DataReader[field] == DBNull.Value ? Guid.Empty : base.DataReader[field]; field++;
            item["P1810_24_269"] = base.DataReader[field++];
            item["P1810_24_272"] = base.DataReader[field] == DBNull.Value ? Guid.Empty : base.DataReader[field]; field++;
            item["P1810_24_382"] = base.DataReader[field++];
            item["P1810_24_383"] = base.DataReader[field++];
            // When P1810_24_384 is empty, the lookup id is stored instead. After the conversion
            // further up, that id may be a Guid, the original string or the original value.
            item["P1810_24_384"] = base.DataReader[field] == DBNull.Value ? id : base.DataReader[field]; field++;
            item["P1810_24_385"] = base.DataReader[field++];
            item["P1810_24_479"] = base.DataReader[field++];
            item["P1810_24_480"] = base.DataReader[field++];       
            base.DataReader.Close();
            return item;
		}

		public void Add(Dictionary<string, object> item)
		{
            // The new row's sort value P1810_24_270 is one past the current maximum, so a maximum
            // of 12 gives 13. On an empty table MAX yields NULL, which arrives as DBNull, so the
            // first row gets 1.
            base.Command.CommandText = "SELECT MAX(" + base.MapColumn("P1810_24_270") + ") + 1 FROM " + base.MapTable("O1810_24");
            object insertID = base.Command.ExecuteScalar();
            if (insertID == DBNull.Value) { item.Add("P1810_24_270", 1); }
            else { item.Add("P1810_24_270", insertID); }

            // The row starts with only the current language, written as "|" + Lang + "|" so LIKE
            // '%|lang|%' tests match whole entries. These Add calls throw if item already holds
            // P1810_24_270 or P1810_24_273, and the caller's dictionary is changed in place.
            item.Add("P1810_24_273", "|" + Lang + "|");

            // P1810_24_271 holds the dotted P1810_24_262 values of all ancestors after a leading
            // "0". A DBNull or absent parent gives just "0".
            if (item.ContainsKey("P1810_24_263"))
            {
                if (item["P1810_24_263"] == DBNull.Value)
                {
                    item["P1810_24_271"] = "0";
                }
                else
                {
                    // The parent chain is walked upward with one query per level. Each step
                    // prepends the ancestor's P1810_24_262 and moves on to that ancestor's own
                    // parent. A DBNull parent or a missing row ends the walk. Example: parent 7,
                    // whose parent 3 has no parent, gives ".7" and then ".3.7", so the path is
                    // "0.3.7".
                    base.Command.Parameters.Clear();
                    // The parameter is added once without a value; each loop iteration only
                    // replaces its value.
                    base.Command.Parameters.Add("@P1810_24_261", base.MapType("P1810_24_261"));
                    StringBuilder treePositionBuilder = new StringBuilder();
                    object tempPID = item["P1810_24_263"];
                    while (!Convert.IsDBNull(tempPID))
                    {
                        base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1810_24_263") + "," + base.MapColumn("P1810_24_262") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_261") + "=?";
                        base.Command.Parameters["@P1810_24_261"].Value = tempPID;
                        base.DataReader = base.Command.ExecuteReader();
                        if (!base.DataReader.HasRows)
                        {
                            base.DataReader.Close();
                            break;
                        }
                        base.DataReader.Read();
                        tempPID = base.DataReader[0];
                        object tt = base.DataReader[1];
                        base.DataReader.Close();
                        treePositionBuilder.Insert(0, "." + tt);
                    }
                    item["P1810_24_271"] = "0" + treePositionBuilder.ToString();
                }
            }
            else
            {
                // With no parent key supplied, the row is stored at the root, and the key is added
                // so the INSERT writes a DBNull parent.
                item["P1810_24_263"] = DBNull.Value;
                item["P1810_24_271"] = "0";
            }

            // The two builders become the column list and the VALUES list of the INSERT. Every
            // computed key (270, 273, 263, 271) must therefore be in item before PrepareParameters
            // runs.
            StringBuilder maps = new StringBuilder();
            StringBuilder values = new StringBuilder();
            base.Command.Parameters.Clear();
            base.PrepareParameters(maps, values, item);
            base.Command.CommandText = "INSERT INTO " + base.MapTable("O1810_24") + "(" + maps + ") VALUES(" + values + ")";
            base.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Applies changes to the row whose P1810_24_262 is id. It first vets a parent change and
		/// adds the current language to the row's list. When the parent changes, it rebuilds the
		/// paths of the row and of all its descendants.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
            if (changes.ContainsKey("P1810_24_263") && !Convert.IsDBNull( changes["P1810_24_263"]))
            {
                base.Command.Parameters.Clear();
                base.Command.CommandText = "SELECT COUNT(*) FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_261") + "=? AND (" + base.MapColumn("P1810_24_262") + "=" + id + " OR " + base.MapColumn("P1810_24_271") + " LIKE '%." + id + "' OR " + base.MapColumn("P1810_24_271") + " LIKE '%." + id + ".%')";
                base.Command.Parameters.Add("@P1810_24_261", base.MapType("P1810_24_261")).Value = changes["P1810_24_263"];
                if (Convert.ToInt32(base.Command.ExecuteScalar()) > 0)
                {
                    changes.Remove("P1810_24_263");
                }
            }

            // The row must exist: ExecuteScalar returns null for no match, and calling ToString on
            // that null throws.
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1810_24_273") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_262") + "=?";
            string tempLang = base.Command.ExecuteScalar().ToString();

            // The current language is appended only if it is not already listed, so "|a|" with
            // Lang "b" becomes "|a|b|". changes.Add throws if the caller already put P1810_24_273
            // in changes.
            if (!tempLang.Contains("|" + base.Lang + "|")) { changes.Add("P1810_24_273", tempLang + base.Lang + "|"); }

            if (changes.ContainsKey("P1810_24_263"))
            {
                // The P1810_24_262 parameter set earlier still holds id, so this query reads the
                // row's current path before it is recomputed.
                base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1810_24_271") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_262") + "=?";
                object formerTreePosition = base.Command.ExecuteScalar();

                // A DBNull parent moves the row to the root. Otherwise the new path is built with
                // the same upward parent walk as Add.
                if (changes["P1810_24_263"] == DBNull.Value)
                {
                    changes["P1810_24_271"] = "0";
                }
                else
                {
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1810_24_261", base.MapType("P1810_24_261"));
                    StringBuilder treePositionBuilder = new StringBuilder();
                    object tempPID = changes["P1810_24_263"];
                    while (!Convert.IsDBNull(tempPID))
                    {
                        base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1810_24_263") + "," + base.MapColumn("P1810_24_262") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_261") + "=?";
                        base.Command.Parameters["@P1810_24_261"].Value = tempPID;
                        base.DataReader = base.Command.ExecuteReader();
                        if (!base.DataReader.HasRows)
                        {
                            base.DataReader.Close();
                            break;
                        }
                        base.DataReader.Read();
                        tempPID = base.DataReader[0];
                        object tt = base.DataReader[1];
                        base.DataReader.Close();
                        treePositionBuilder.Insert(0, "." + tt);
                    }
                    changes["P1810_24_271"] = "0" + treePositionBuilder.ToString();
                }
                string formerPosition = formerTreePosition + "." + id;
                string newPosition = changes["P1810_24_271"] + "." + id;
                base.Command.CommandText = "UPDATE " + base.MapTable("O1810_24") + " SET " + base.MapColumn("P1810_24_271") + "='" + newPosition + "' + Right(" + base.MapColumn("P1810_24_271") + ",Len(" + base.MapColumn("P1810_24_271") + ") - " + formerPosition.Length + ") WHERE " + base.MapColumn("P1810_24_271") + " LIKE '" + formerPosition + "%'";
                base.Command.ExecuteNonQuery();
            }

            // PrepareParameters adds the SET items and their parameters first, so @P1810_24_262
            // for the trailing WHERE "?" must be added last.
            StringBuilder maps = new StringBuilder("UPDATE " + base.MapTable("O1810_24") + " SET ");
            base.Command.Parameters.Clear();
            base.PrepareParameters(maps, changes);
            base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = id;
            base.Command.CommandText = maps + " WHERE " + base.MapColumn("P1810_24_262") + "=?";

            base.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Removes the row whose P1810_24_262 is id together with every row whose path ends in
		/// ".id" or contains ".id.", which covers all of its descendants. Only the first "?" is a
		/// parameter; id is written into the LIKE patterns as text.
		/// </summary>
		public void Delete(int id)
		{
            base.Command.CommandText = "DELETE FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_262") + "=? OR " + base.MapColumn("P1810_24_271") + " LIKE '%." + id + "' OR " + base.MapColumn("P1810_24_271") + " LIKE '%." + id + ".%'";
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = id;
            base.Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Puts row from in the slot of row to. From takes to's parent and to's sort value, the
		/// paths in from's subtree are rewritten, and sort values in between shift by one. Both
		/// rows must exist, because the reads further down index the reader without checking Read's
		/// result.
		/// </summary>
		public void Move(int from, int to)
		{
            if(from == to) { return; }

            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262"));
            // Nothing happens when to lies inside from's subtree, since from would then become its
            // own ancestor. The parameter is added empty, filled with to, and reused by the next
            // query.
            base.Command.CommandText = "SELECT COUNT(*) FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_262") + "=? AND (" + base.MapColumn("P1810_24_271") + " LIKE '%." + from + "' OR " + base.MapColumn("P1810_24_271") + " LIKE '%." + from + ".%')";
            base.Command.Parameters["@P1810_24_262"].Value = to;
            if (Convert.ToInt32(base.Command.ExecuteScalar()) > 0) { return; }

            // The parameter still holds to, so this reads the destination parent and the
            // destination sort value.
            base.Command.CommandText = "SELECT " + base.MapColumn("P1810_24_263") + "," + base.MapColumn("P1810_24_270") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_262") + "=?";
            base.DataReader = base.Command.ExecuteReader();
            base.DataReader.Read();
            object newPID = base.DataReader[0];
            int newSortID = Convert.ToInt32(base.DataReader[1]);
            base.DataReader.Close();

            // Switching the parameter to from reads the moving row's P1810_24_262 and sort value.
            // The following query keeps from and reads its current path.
            base.Command.CommandText = "SELECT " + base.MapColumn("P1810_24_262") + "," + base.MapColumn("P1810_24_270") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_262") + "=?";
            base.Command.Parameters["@P1810_24_262"].Value = from;
            base.DataReader = base.Command.ExecuteReader();
            base.DataReader.Read();
            object ShiftedId = base.DataReader[0];
            int shiftedSortID = Convert.ToInt32(base.DataReader[1]);
            base.DataReader.Close();

            base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1810_24_271") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_262") + "=?";
            object formerTreePosition = base.Command.ExecuteScalar();

            object newTreePosition;
            // To's parent becomes the new parent. A DBNull parent gives the root path "0";
            // otherwise the path comes from the same upward walk used in Add.
            if (newPID == DBNull.Value)
            {
                newTreePosition = "0";
            }
            else
            {
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1810_24_261", base.MapType("P1810_24_261"));
                StringBuilder treePositionBuilder = new StringBuilder();
                object tempPID = newPID;
                while (!Convert.IsDBNull(tempPID))
                {
                    base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1810_24_263") + "," + base.MapColumn("P1810_24_262") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_261") + "=?";
                    base.Command.Parameters["@P1810_24_261"].Value = tempPID;
                    base.DataReader = base.Command.ExecuteReader();
                    if (!base.DataReader.HasRows)
                    {
                        base.DataReader.Close();
                        break;
                    }
                    base.DataReader.Read();
                    tempPID = base.DataReader[0];
                    object tt = base.DataReader[1];
                    base.DataReader.Close();
                    treePositionBuilder.Insert(0, "." + tt);
                }
                newTreePosition = "0" + treePositionBuilder.ToString();
            }
            // Descendant paths are rewritten by prefix, as in Modify, from old path + ".from" to
            // new path + ".from".
            string formerPosition = formerTreePosition + "." + ShiftedId;
            string newPosition = newTreePosition + "." + ShiftedId;
            base.Command.CommandText = "UPDATE " + base.MapTable("O1810_24") + " SET " + base.MapColumn("P1810_24_271") + "='" + newPosition + "' + Right(" + base.MapColumn("P1810_24_271") + ",Len(" + base.MapColumn("P1810_24_271") + ") - " + formerPosition.Length + ") WHERE " + base.MapColumn("P1810_24_271") + " LIKE '" + formerPosition + "%'";
            base.Command.ExecuteNonQuery();

            // 更新被修改记录的父ID和树形位置
            base.Command.CommandText = "UPDATE " + base.MapTable("O1810_24") + " SET " + base.MapColumn("P1810_24_263") + "=?," + base.MapColumn("P1810_24_271") + "='" + newTreePosition + "' WHERE " + base.MapColumn("P1810_24_262") + "=?";
            base.Command.Parameters.Clear();
            // Parameters follow the order of the two "?" in the text: parent first, then the key.
            base.Command.Parameters.Add("@P1810_24_263", base.MapType("P1810_24_263")).Value = newPID;
            base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = from;
            base.Command.ExecuteNonQuery();
            
            // Sort values shift across the whole table, not only among siblings. Moving up, with
            // from at 8 and target at 3: rows 3 to 7 become 4 to 8 and from takes 3, just before
            // to. Moving down, with from at 3 and target at 8: rows 4 to 8 become 3 to 7 and from
            // takes 8, just after to.
            if (shiftedSortID > newSortID)
            {
                base.Command.CommandText = "UPDATE " + base.MapTable("O1810_24") + " SET " + base.MapColumn("P1810_24_270") + "=" + base.MapColumn("P1810_24_270") + "+1 WHERE " +
                                           base.MapColumn("P1810_24_270") + ">=" + newSortID + " AND " + base.MapColumn("P1810_24_270") + " < " + shiftedSortID;
                base.Command.ExecuteNonQuery();

                base.Command.CommandText = "UPDATE " + base.MapTable("O1810_24") + " SET " + base.MapColumn("P1810_24_270") + "=" + newSortID + " WHERE " + base.MapColumn("P1810_24_262") + "=?";
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = from;
                base.Command.ExecuteNonQuery();
            }
            else if (shiftedSortID == newSortID)
            {
                // When both rows share a sort value, every row at or above it is raised by one,
                // both rows included. From and to therefore still share a value afterwards.
                base.Command.CommandText = "UPDATE " + base.MapTable("O1810_24") + " SET " + base.MapColumn("P1810_24_270") + "=" + base.MapColumn("P1810_24_270") + "+1 WHERE " +
                                           base.MapColumn("P1810_24_270") + ">=" + newSortID;
                base.Command.ExecuteNonQuery();
            }
            else
            {
                base.Command.CommandText = "UPDATE " + base.MapTable("O1810_24") + " SET " + base.MapColumn("P1810_24_270") + "=" + base.MapColumn("P1810_24_270") + "-1 WHERE " +
                                           base.MapColumn("P1810_24_270") + "<=" + newSortID + " AND " + base.MapColumn("P1810_24_270") + " > " + shiftedSortID;
                base.Command.ExecuteNonQuery();

                base.Command.CommandText = "UPDATE " + base.MapTable("O1810_24") + " SET " + base.MapColumn("P1810_24_270") + "=" + newSortID + " WHERE " + base.MapColumn("P1810_24_262") + "=?";
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = from;
                base.Command.ExecuteNonQuery();
            }
		}

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Columns are filled by name, so their order here is free. The reader indexes in the
            // loop must follow the select list further down, where 264 comes before 263 and 272
            // before 269.
            DataTable item = new DataTable();
            item.Columns.Add("P1810_24_261", base.MapCSType("P1810_24_261"));
            item.Columns.Add("P1810_24_262", base.MapCSType("P1810_24_262"));
            item.Columns.Add("P1810_24_264", base.MapCSType("P1810_24_264"));
            item.Columns.Add("P1810_24_263", base.MapCSType("P1810_24_263"));
            item.Columns.Add("P1810_24_265", base.MapCSType("P1810_24_265"));
            item.Columns.Add("P1810_24_401", base.MapCSType("P1810_24_401"));
            item.Columns.Add("P1810_24_488", base.MapCSType("P1810_24_488"));
            item.Columns.Add("P1810_24_266", base.MapCSType("P1810_24_266"));
            item.Columns.Add("P1810_24_267", base.MapCSType("P1810_24_267"));
            item.Columns.Add("P1810_24_403", base.MapCSType("P1810_24_403"));
            item.Columns.Add("P1810_24_475", base.MapCSType("P1810_24_475"));
            item.Columns.Add("P1810_24_476", base.MapCSType("P1810_24_476"));
            item.Columns.Add("P1810_24_477", base.MapCSType("P1810_24_477"));
            item.Columns.Add("P1810_24_478", base.MapCSType("P1810_24_478"));
            item.Columns.Add("P1810_24_272", base.MapCSType("P1810_24_272"));
            item.Columns.Add("P1810_24_269", base.MapCSType("P1810_24_269"));
            item.Columns.Add("P1810_24_382", base.MapCSType("P1810_24_382"));
            item.Columns.Add("P1810_24_383", base.MapCSType("P1810_24_383"));
            item.Columns.Add("P1810_24_384", base.MapCSType("P1810_24_384"));
            item.Columns.Add("P1810_24_385", base.MapCSType("P1810_24_385"));
            item.Columns.Add("P1810_24_479", base.MapCSType("P1810_24_479"));
            item.Columns.Add("P1810_24_480", base.MapCSType("P1810_24_480"));

            base.Command.Parameters.Clear();
            StringBuilder sql = new StringBuilder();
            // Only rows whose P1810_24_273 list contains "|" + Lang + "|" are returned. A caller
            // condition is ANDed in parentheses and the whole clause then goes to ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                sql.Append(" WHERE P1810_24_273 LIKE '%|" + Lang + "|%' AND ");
                sql.Append("(" + condition + ")");
                base.ParseCondition(sql, "");
            }
            else
            {
                sql.Append(" WHERE " + base.MapColumn("P1810_24_273") + " LIKE '%|" + Lang + "|%'");
            }

            // Without a sort argument, rows come back in ascending P1810_24_270 order.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + base.ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + base.MapColumn("P1810_24_270") + " ASC";
            }

            StringBuilder selStr = new StringBuilder(@"SELECT");
            // TOP fetches every row up to the end of the requested page, and the loop skips the
            // rows before startRecord. Example: page 3 with pageSize 10 gives TOP 30, skips 20 and
            // keeps 10.
            if (page > 0 && pageSize > 0)
            {
                selStr.Append(" TOP " + (page * pageSize));
            }

            selStr.Append(" " + base.MapColumn("P1810_24_261"));
            selStr.Append("," + base.MapColumn("P1810_24_262"));
            selStr.Append("," + base.MapColumn("P1810_24_264"));
            selStr.Append("," + base.MapColumn("P1810_24_263"));
            selStr.Append("," + base.MapColumn("P1810_24_265", Lang));
            selStr.Append("," + base.MapColumn("P1810_24_401"));
            selStr.Append("," + base.MapColumn("P1810_24_488"));
            selStr.Append("," + base.MapColumn("P1810_24_266"));
            selStr.Append("," + base.MapColumn("P1810_24_267"));
            selStr.Append("," + base.MapColumn("P1810_24_403"));
            selStr.Append("," + base.MapColumn("P1810_24_475"));
            selStr.Append("," + base.MapColumn("P1810_24_476"));
            selStr.Append("," + base.MapColumn("P1810_24_477"));
            selStr.Append("," + base.MapColumn("P1810_24_478"));
            selStr.Append("," + base.MapColumn("P1810_24_272"));
            selStr.Append("," + base.MapColumn("P1810_24_269", Lang));
            selStr.Append("," + base.MapColumn("P1810_24_382"));
            selStr.Append("," + base.MapColumn("P1810_24_383"));
            selStr.Append("," + base.MapColumn("P1810_24_384"));
            selStr.Append("," + base.MapColumn("P1810_24_385"));
            selStr.Append("," + base.MapColumn("P1810_24_479"));
            selStr.Append("," + base.MapColumn("P1810_24_480"));
            selStr.Append(" FROM " + base.MapTable("O1810_24"));
            selStr.Append(sql + sort);

            base.Command.CommandText = selStr.ToString();

            int iterated = 0, taken = 0;
            // With pageSize -1 there is no TOP and no skipping, so every matching row is returned.
            // Page 0 with pageSize 10 has a negative startRecord and yields the first 10 rows.
            // pageSize 0 breaks on the first row and returns an empty table.
            int startRecord = (page - 1) * pageSize;

            base.DataReader = Command.ExecuteReader();
            while (base.DataReader.Read())
            {
                // 读取
                if (pageSize != -1)
                {
                    if (iterated < startRecord)
                    {
                        iterated++;
                        continue;
                    }
                    else if (taken == pageSize)
                    {
                        break;
                    }
                }

                DataRow row = item.NewRow();
                int field = 0;
                row["P1810_24_261"] = base.DataReader[field++];
                row["P1810_24_262"] = base.DataReader[field++];
                // DBNull in 264, 263, 478 and 272 is replaced with Guid.Empty, as in Get.
                row["P1810_24_264"] = base.DataReader[field] == DBNull.Value ? Guid.Empty : base.DataReader[field]; field++;
                row["P1810_24_263"] = base.DataReader[field] == DBNull.Value ? Guid.Empty : base.DataReader[field]; field++;
                row["P1810_24_265"] = base.DataReader[field++];
                row["P1810_24_401"] = base.DataReader[field++];
                row["P1810_24_488"] = base.DataReader[field++];
                row["P1810_24_266"] = base.DataReader[field++];
                row["P1810_24_267"] = base.DataReader[field++];
                row["P1810_24_403"] = base.DataReader[field++];
                row["P1810_24_475"] = base.DataReader[field++];
                row["P1810_24_476"] = base.DataReader[field++];
                row["P1810_24_477"] = base.DataReader[field++];
                row["P1810_24_478"] = base.DataReader[field] == DBNull.Value ? Guid.Empty : base.DataReader[field]; field++;
                row["P1810_24_272"] = base.DataReader[field] == DBNull.Value ? Guid.Empty : base.DataReader[field]; field++;
                row["P1810_24_269"] = base.DataReader[field++];
                row["P1810_24_382"] = base.DataReader[field++];
                row["P1810_24_383"] = base.DataReader[field++];
                // An empty P1810_24_384 falls back to reader column 1, which holds the row's
                // P1810_24_262.
                row["P1810_24_384"] = base.DataReader[field] == DBNull.Value ? base.DataReader[1] : base.DataReader[field]; field++;
                row["P1810_24_385"] = base.DataReader[field++];
                row["P1810_24_479"] = base.DataReader[field++];
                row["P1810_24_480"] = base.DataReader[field++];
                item.Rows.Add(row);
                taken++;
            }
            base.DataReader.Close();
            return item;
        }

		/// <summary>
		/// 获取记录总数
		/// </summary>
		public int GetRecordCount(string condition)
		{
            // Uses the same language filter and condition handling as List, so the count agrees
            // with the rows List pages through.
            base.Command.Parameters.Clear();
            StringBuilder sql = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sql.Append(" WHERE P1810_24_273 LIKE '%|" + Lang + "|%' AND ");
                sql.Append("(" + condition + ")");
                base.ParseCondition(sql, "");
            }
            else
            {
                sql.Append(" WHERE " + base.MapColumn("P1810_24_273") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = @"SELECT COUNT(*) FROM " + base.MapTable("O1810_24") + sql;
			
			return Convert.ToInt32(Command.ExecuteScalar());
		}

        /// <summary>
        /// Adds one to P1810_24_479 for the row whose P1810_24_262 is id. If no row matches,
        /// nothing changes and no error is raised.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = id;
            base.Command.CommandText = "UPDATE " + base.MapTable("O1810_24") + " SET " + base.MapColumn("P1810_24_479") + "=" + base.MapColumn("P1810_24_479") + "+1 WHERE " + base.MapColumn("P1810_24_262") + "=?";
            base.Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Same as IncrementHitCount, but for P1810_24_480.
        /// </summary>
        public void IncrementDownCount(int id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = id;
            base.Command.CommandText = "UPDATE " + base.MapTable("O1810_24") + " SET " + base.MapColumn("P1810_24_480") + "=" + base.MapColumn("P1810_24_480") + "+1 WHERE " + base.MapColumn("P1810_24_262") + "=?";
            base.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns P1810_24_479 for the row. A missing row gives a null scalar, which
        /// Convert.ToInt32 turns into 0.
        /// </summary>
        public int GetHitCount(int id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1810_24_479") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_262") + "=?";
            return Convert.ToInt32(base.Command.ExecuteScalar());
        }
        /// <summary>
        /// Reads P1810_24_480 in the same way as GetHitCount, with the same result of 0 for a
        /// missing row.
        /// </summary>
        public int GetDownCount(int id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1810_24_262", base.MapType("P1810_24_262")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1810_24_480") + " FROM " + base.MapTable("O1810_24") + " WHERE " + base.MapColumn("P1810_24_262") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

		#endregion

    }
}
