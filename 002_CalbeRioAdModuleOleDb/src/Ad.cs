/*
 * Reads and writes records of table O1330_5 through an inherited command object. It looks up the
 * Guid key P1330_5_28 and the int key P1330_5_29 from each other, loads one record into a
 * dictionary, and inserts, updates and deletes records. It also reorders records by the sequence
 * column P1330_5_41, builds paged lists and counts, and builds a joined list with O1330_4 that
 * computes a prorated value. Every method reuses the same inherited Command and DataReader and
 * first clears their parameters, so calls must run one at a time. Queries use unnamed ?
 * placeholders, so parameters must be added in the same order as their placeholders appear in the
 * SQL text. Get, Modify, Delete, List and GetRecordCount append the same user-rights filter when
 * CheckRight is set.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using CalbeRio.AdModule.Dal;

namespace CalbeRio.AdModule.OleDb
{
	/// <summary>
	/// Each method rebuilds Command.CommandText and its parameter list from scratch, so no query
	/// state carries over between calls except the shared Command and DataReader objects.
	/// </summary>
	public class Ad : OleDbBase, IAd
	{
		/// <summary>
		/// 根据GUID获取内部ID
		/// </summary>
		/// <param name="guid">GUID</param>
		/// <returns>内部ID</returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			// The parameter list is cleared first because the same Command was last used by
			// another method and may still hold its parameters.
			Command.Parameters.Clear();

			Command.Parameters.Add("@P1330_5_28", MapType("P1330_5_28")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1330_5_29") + " FROM " + MapTable("O1330_5") + " WHERE " + MapColumn("P1330_5_28") + "=?";
			// ExecuteScalar gives null when no row matches, and the method returns 0 for that
			// case; otherwise the value must come back boxed as Int32 for the cast to work.
			object obj = Command.ExecuteScalar();
			if (obj == null)
				return 0;
			else
				return (Int32)obj;
		}

		/// <summary>
		/// 根据内部ID获取GUID
		/// </summary>
		/// <param name="id">内部ID</param>
		/// <returns>GUID</returns>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P1330_5_29", MapType("P1330_5_29")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1330_5_28") + " FROM " + MapTable("O1330_5") + " WHERE " + MapColumn("P1330_5_29") + "=?";
			// With no matching row the result is Guid.Empty, so callers cannot tell an unknown id
			// apart from a row whose P1330_5_28 is empty.
			object obj = Command.ExecuteScalar();
			if (obj == null)
				return Guid.Empty;
			else
				return (Guid)obj;
		}

		/// <summary>
		/// 根据内部ID获取某项（id的类型为Guid或int）
		/// </summary>
		/// <param name="id">内部ID或GUID</param>
		/// <returns></returns>
		public Dictionary<string, object> Get(object id)
		{
			// Returns null when no row is found, otherwise a dictionary keyed by the raw column
			// names, not the mapped names.
			Dictionary<string, object> info = new Dictionary<string, object>();
			StringBuilder sb = new StringBuilder("SELECT TOP 1");
			sb.Append(" " + MapColumn("P1330_5_28"));
			sb.Append("," + MapColumn("P1330_5_29"));
			sb.Append("," + MapColumn("P1330_5_30"));
			sb.Append("," + MapColumn("P1330_5_31"));
			sb.Append("," + MapColumn("P1330_5_32"));
			sb.Append("," + MapColumn("P1330_5_33"));
			sb.Append("," + MapColumn("P1330_5_34"));
			sb.Append("," + MapColumn("P1330_5_35"));
			sb.Append("," + MapColumn("P1330_5_36"));
			sb.Append("," + MapColumn("P1330_5_37"));
			sb.Append("," + MapColumn("P1330_5_38"));
			sb.Append("," + MapColumn("P1330_5_43"));
			sb.Append("," + MapColumn("P1330_5_44"));
			sb.Append("," + MapColumn("P1330_5_45"));
			sb.Append("," + MapColumn("P1330_5_46"));
			sb.Append("," + MapColumn("P1330_5_47"));
			sb.Append("," + MapColumn("P1330_5_48"));
			sb.Append("," + MapColumn("P1330_5_49"));
			// P1330_5_39, P1330_5_40 and P1330_5_99 are selected after P1330_5_49; the ordinal
			// reads below depend on this exact order.
			sb.Append("," + MapColumn("P1330_5_39"));
			sb.Append("," + MapColumn("P1330_5_40"));
			sb.Append("," + MapColumn("P1330_5_99"));
			sb.Append(" FROM " + MapTable("O1330_5"));
			// A Guid argument matches on P1330_5_28; any other type, such as an int, is bound to
			// P1330_5_29 as is.
			if (id is Guid)
			{
				sb.Append(" WHERE " + MapColumn("P1330_5_28") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1330_5_28", MapType("P1330_5_28")).Value = id;
			}
			else
			{
				sb.Append(" WHERE " + MapColumn("P1330_5_29") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1330_5_29", MapType("P1330_5_29")).Value = id;
			}
			// Rights filter: a user in CalbeRio.SystemModule with HasSelfLimitation only sees rows
			// whose P1330_5_45 equals the user's ID. Other users are limited by sub-instance when
			// the current instance row has P1810_3_452 set, and by P1330_5_45 when it does not. No
			// filter is added when Manager.User is null.
			if (CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if (user != null)
				{
					if (user["Namespace"] == "CalbeRio.SystemModule")
					{
						if (Convert.ToBoolean(user["HasSelfLimitation"]))
						{
							sb.Append(" AND " + MapColumn("P1330_5_45") + "=?");
							Command.Parameters.Add("@P1330_5_45", MapType("P1330_5_45")).Value = new Guid(user["ID"]);
						}
					}
					else
					{
						// Takes the first row of Manager.Instances whose P1810_3_56 equals
						// InstanceID and reads its P1810_3_452 flag.
						if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
						{
							sb.Append(" AND (");
							// Each ';'-separated entry contributes the part before its first '|'
							// as a Guid. For example, "g1|x;g2|y" produces "(P1330_5_99=? OR
							// P1330_5_99=?)" with the values g1 and g2 added in that order.
							string[] subs = user["SubInstancesOf" + InstanceID].Split(';');
							for (int i = 0; i < subs.Length; i++)
							{
								string s = subs[i];
								string[] pair = s.Split('|');
								if (i > 0)
									sb.Append(" OR ");
								sb.Append(MapColumn("P1330_5_99") + "=?");
								Command.Parameters.Add("@P1330_5_99", MapType("P1330_5_99")).Value = new Guid(pair[0]);
							}
							sb.Append(")");
						}
						else
						{
							sb.Append(" AND " + MapColumn("P1330_5_45") + "=?");
							Command.Parameters.Add("@P1330_5_45", MapType("P1330_5_45")).Value = new Guid(user["ID"]);
						}
					}
				}
			}

			Command.CommandText = sb.ToString();
			DataReader = Command.ExecuteReader();
			// The reader is closed before returning null so that the shared DataReader does not
			// stay open for the next call.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();



			// Values are read by ordinal position p, which must follow the SELECT column order
			// built above.
			int p = 0;
			info["P1330_5_28"] = DataReader[p++];
			info["P1330_5_29"] = DataReader[p++];
			info["P1330_5_30"] = DataReader[p++];
			info["P1330_5_31"] = DataReader[p++];
			info["P1330_5_32"] = DataReader[p++];
			info["P1330_5_33"] = DataReader[p++];
			info["P1330_5_34"] = DataReader[p++];
			info["P1330_5_35"] = DataReader[p++];
			info["P1330_5_36"] = DataReader[p++];
			info["P1330_5_37"] = DataReader[p++];
			info["P1330_5_38"] = DataReader[p++];
			info["P1330_5_43"] = DataReader[p++];
			info["P1330_5_44"] = DataReader[p++];
			// A null P1330_5_45 is stored as Guid.Empty instead of DBNull; P1330_5_48 below gets
			// the same treatment.
			info["P1330_5_45"] = (DataReader[p] == DBNull.Value) ? Guid.Empty : DataReader[p]; p++;
			info["P1330_5_46"] = DataReader[p++];
			info["P1330_5_47"] = DataReader[p++];
			info["P1330_5_48"] = (DataReader[p] == DBNull.Value) ? Guid.Empty : DataReader[p]; p++;
			info["P1330_5_49"] = DataReader[p++];
			info["P1330_5_39"] = DataReader[p++];
			info["P1330_5_40"] = DataReader[p++];
			info["P1330_5_99"] = DataReader[p++];
			DataReader.Close();

			return info;
		}

		/// <summary>
		/// 添加项目
		/// </summary>
		/// <param name="item">项目</param>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();

			// Tags the new row with the current language as "|Lang|". Dictionary.Add throws if the
			// caller already supplied P1330_5_42, and the caller's dictionary is changed in place.
			item.Add("P1330_5_42", "|" + Lang + "|");
			if (!item.ContainsKey("P1330_5_41"))
			{
				// When no sequence is given, the next one is MAX(P1330_5_41)+1. For example, with
				// a current maximum of 7 the new row gets 8.
				Command.CommandText = "SELECT MAX(" + MapColumn("P1330_5_41") + ") + 1 FROM " + MapTable("O1330_5");
				object iObj = Command.ExecuteScalar();
				// An empty table makes MAX return DBNull, so the first row gets sequence 0.
				if (iObj == DBNull.Value)
					item.Add("P1330_5_41", 0);
				else
					item.Add("P1330_5_41", iObj);
			}

			StringBuilder sb = new StringBuilder();
			StringBuilder sbValues = new StringBuilder();
			// PrepareParameters fills the column list and the values list from the entries of
			// item; at this point the parameter list is still empty because the MAX query added
			// none.
			PrepareParameters(sb, sbValues, item);

			Command.CommandText = "INSERT INTO " + MapTable("O1330_5") + "(" + sb + ") VALUES(" + sbValues + ")";
			Command.ExecuteNonQuery();


		}

		/// <summary>
		/// 修改项目
		/// </summary>
		/// <param name="id">ID</param>
		/// <param name="changes">修改项</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P1330_5_29", MapType("P1330_5_29")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1330_5_42") + " FROM " + MapTable("O1330_5") + " WHERE " + MapColumn("P1330_5_29") + "=?";
			// Reads the current language list of the row. For example, "|A|" without language B
			// becomes "|A|B|" below, while a list that already contains "|B|" is left unchanged.
			string lg = Command.ExecuteScalar().ToString();
			if (!lg.Contains("|" + Lang + "|"))
				changes.Add("P1330_5_42", lg + Lang + "|");

			StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1330_5") + " SET ");
			// Clears the id parameter of the SELECT so that the SET placeholders from
			// PrepareParameters come first in the positional order.
			Command.Parameters.Clear();
			PrepareParameters(sb, changes);
			// The id is added after the SET parameters because its placeholder follows them in the
			// WHERE clause.
			Command.Parameters.Add("@P1330_5_29", MapType("P1330_5_29")).Value = id; sb.Append(" WHERE " + MapColumn("P1330_5_29") + "=?");
			// Applies the same rights filter as Get. If the filter excludes the row, the UPDATE
			// simply affects no rows.
			if (CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if (user != null)
				{
					if (user["Namespace"] == "CalbeRio.SystemModule")
					{
						if (Convert.ToBoolean(user["HasSelfLimitation"]))
						{
							sb.Append(" AND " + MapColumn("P1330_5_45") + "=?");
							Command.Parameters.Add("@P1330_5_45", MapType("P1330_5_45")).Value = new Guid(user["ID"]);
						}
					}
					else
					{
						if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
						{
							sb.Append(" AND (");
							string[] subs = user["SubInstancesOf" + InstanceID].Split(';');
							for (int i = 0; i < subs.Length; i++)
							{
								string s = subs[i];
								string[] pair = s.Split('|');
								if (i > 0)
									sb.Append(" OR ");
								sb.Append(MapColumn("P1330_5_99") + "=?");
								Command.Parameters.Add("@P1330_5_99", MapType("P1330_5_99")).Value = new Guid(pair[0]);
							}
							sb.Append(")");
						}
						else
						{
							sb.Append(" AND " + MapColumn("P1330_5_45") + "=?");
							Command.Parameters.Add("@P1330_5_45", MapType("P1330_5_45")).Value = new Guid(user["ID"]);
						}
					}
				}
			}

			Command.CommandText = sb.ToString();
			Command.ExecuteNonQuery();


		}

		/// <summary>
		/// 删除项目
		/// </summary>
		/// <param name="id">ID</param>
		public void Delete(int id)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P1330_5_29", MapType("P1330_5_29")).Value = id;
			// Uses the id placeholder first, and then the same rights filter as Get, so a row the
			// user may not touch is not deleted.
			StringBuilder sb = new StringBuilder("DELETE FROM " + MapTable("O1330_5") + " WHERE " + MapColumn("P1330_5_29") + "=?");
			if (CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if (user != null)
				{
					if (user["Namespace"] == "CalbeRio.SystemModule")
					{
						if (Convert.ToBoolean(user["HasSelfLimitation"]))
						{
							sb.Append(" AND " + MapColumn("P1330_5_45") + "=?");
							Command.Parameters.Add("@P1330_5_45", MapType("P1330_5_45")).Value = new Guid(user["ID"]);
						}
					}
					else
					{
						if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
						{
							sb.Append(" AND (");
							string[] subs = user["SubInstancesOf" + InstanceID].Split(';');
							for (int i = 0; i < subs.Length; i++)
							{
								string s = subs[i];
								string[] pair = s.Split('|');
								if (i > 0)
									sb.Append(" OR ");
								sb.Append(MapColumn("P1330_5_99") + "=?");
								Command.Parameters.Add("@P1330_5_99", MapType("P1330_5_99")).Value = new Guid(pair[0]);
							}
							sb.Append(")");
						}
						else
						{
							sb.Append(" AND " + MapColumn("P1330_5_45") + "=?");
							Command.Parameters.Add("@P1330_5_45", MapType("P1330_5_45")).Value = new Guid(user["ID"]);
						}
					}
				}
			}

			Command.CommandText = sb.ToString();
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 项目换位
		/// </summary>
		/// <param name="from">源ID</param>
		/// <param name="to">目标ID</param>
		public void Move(int from, int to)
		{
			// Moving a row onto itself is a no-op and runs no queries.
			if (from == to)
				return;
			Command.Parameters.Clear();

			// The single id parameter is created once and has its value swapped before each query
			// that uses it.
			Command.Parameters.Add("@P1330_5_29", MapType("P1330_5_29"));
			Command.CommandText = "SELECT " + MapColumn("P1330_5_41") + " FROM " + MapTable("O1330_5") + " WHERE " + MapColumn("P1330_5_29") + "=?";
			Command.Parameters["@P1330_5_29"].Value = to;
			int toSeq = Convert.ToInt32(Command.ExecuteScalar());
			Command.CommandText = "SELECT " + MapColumn("P1330_5_41") + " FROM " + MapTable("O1330_5") + " WHERE " + MapColumn("P1330_5_29") + "=?";
			Command.Parameters["@P1330_5_29"].Value = from;
			int fromSeq = Convert.ToInt32(Command.ExecuteScalar());
			// Moving up, from a larger sequence to a smaller one, shifts the rows in between down
			// by one. With fromSeq 5 and toSeq 2, sequences 2..4 become 3..5, and then the moved
			// row takes 2.
			if (fromSeq > toSeq)
			{
				Command.CommandText = "UPDATE " + MapTable("O1330_5") + " SET " + MapColumn("P1330_5_41") + "=" + MapColumn("P1330_5_41") + "+1 WHERE " + MapColumn("P1330_5_41") + ">=" + toSeq + " AND " + MapColumn("P1330_5_41") + " < " + fromSeq;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1330_5") + " SET " + MapColumn("P1330_5_41") + "=" + toSeq + " WHERE " + MapColumn("P1330_5_29") + "=?";
				Command.Parameters["@P1330_5_29"].Value = from;
				Command.ExecuteNonQuery();
			}
			else
			{
				// Moving down, with fromSeq 2 and toSeq 5, rows with sequences 3..5 become 2..4,
				// and then the moved row takes 5. This step applies no rights filter.
				Command.CommandText = "UPDATE " + MapTable("O1330_5") + " SET " + MapColumn("P1330_5_41") + "=" + MapColumn("P1330_5_41") + "-1 WHERE " + MapColumn("P1330_5_41") + "<=" + toSeq + " AND " + MapColumn("P1330_5_41") + " > " + fromSeq;
				Command.ExecuteNonQuery();
				Command.CommandText = "UPDATE " + MapTable("O1330_5") + " SET " + MapColumn("P1330_5_41") + "=" + toSeq + " WHERE " + MapColumn("P1330_5_29") + "=?";
				Command.Parameters["@P1330_5_29"].Value = from;
				Command.ExecuteNonQuery();
			}


		}

		/// <summary>
		/// 查询项目列表
		/// </summary>
		/// <param name="page">第几页</param>
		/// <param name="pageSize">每页尺寸</param>
		/// <param name="condition">条件</param>
		/// <param name="sort">排序</param>
		/// <returns>项目列表</returns>
		public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
		{
			// The result columns mirror the SELECT list below; P1330_5_30, P1330_5_39, P1330_5_40
			// and P1330_5_99 are not part of the list output.
			DataTable dt = new DataTable();
			dt.Columns.Add("P1330_5_28", MapCSType("P1330_5_28"));
			dt.Columns.Add("P1330_5_29", MapCSType("P1330_5_29"));
			dt.Columns.Add("P1330_5_31", MapCSType("P1330_5_31"));
			dt.Columns.Add("P1330_5_32", MapCSType("P1330_5_32"));
			dt.Columns.Add("P1330_5_33", MapCSType("P1330_5_33"));
			dt.Columns.Add("P1330_5_34", MapCSType("P1330_5_34"));
			dt.Columns.Add("P1330_5_35", MapCSType("P1330_5_35"));
			dt.Columns.Add("P1330_5_36", MapCSType("P1330_5_36"));
			dt.Columns.Add("P1330_5_37", MapCSType("P1330_5_37"));
			dt.Columns.Add("P1330_5_38", MapCSType("P1330_5_38"));
			dt.Columns.Add("P1330_5_43", MapCSType("P1330_5_43"));
			dt.Columns.Add("P1330_5_44", MapCSType("P1330_5_44"));
			dt.Columns.Add("P1330_5_45", MapCSType("P1330_5_45"));
			dt.Columns.Add("P1330_5_46", MapCSType("P1330_5_46"));
			dt.Columns.Add("P1330_5_47", MapCSType("P1330_5_47"));
			dt.Columns.Add("P1330_5_48", MapCSType("P1330_5_48"));
			dt.Columns.Add("P1330_5_49", MapCSType("P1330_5_49"));

			Command.Parameters.Clear();

			StringBuilder builder = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				// With a caller condition, the language clause and the bracketed condition are
				// written with raw column names, and ParseCondition then processes the whole
				// accumulated builder.
				builder.Append(" WHERE ");
                
				if (!string.IsNullOrEmpty(Lang))
					builder.Append("P1330_5_42 LIKE '%|" + Lang + "|%' AND ");
				builder.Append("(" + condition + ")");
				ParseCondition(builder, "");
			}
			else
            {
				// Without a condition, a WHERE clause is added only when Lang is set; otherwise
				// builder stays empty, which the rights filter checks via builder.Length.
				if (!string.IsNullOrEmpty(Lang))
					builder.Append(" WHERE " + MapColumn("P1330_5_42") + " LIKE '%|" + Lang + "|%'");
			}

			if (CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if (user != null)
				{
					if (user["Namespace"] == "CalbeRio.SystemModule")
					{
						if (Convert.ToBoolean(user["HasSelfLimitation"]))
						{
							// The rights filter starts the WHERE clause itself only in the sense
							// that it appends AND when text already exists. If builder is still
							// empty here, the filter text is appended with no preceding WHERE
							// keyword.
							if (builder.Length > 0)
								builder.Append(" AND ");
							builder.Append(MapColumn("P1330_5_45") + "=?");
							Command.Parameters.Add("@P1330_5_45", MapType("P1330_5_45")).Value = new Guid(user["ID"]);
						}
					}
					else
					{
						if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
						{
							if (builder.Length > 0)
								builder.Append(" AND ");
							builder.Append("(");
							string[] subs = user["SubInstancesOf" + InstanceID].Split(';');
							for (int i = 0; i < subs.Length; i++)
							{
								string s = subs[i];
								string[] pair = s.Split('|');
								if (i > 0)
									builder.Append(" OR ");
								builder.Append(MapColumn("P1330_5_99") + "=?");
								Command.Parameters.Add("@P1330_5_99", MapType("P1330_5_99")).Value = new Guid(pair[0]);
							}
							builder.Append(")");
						}
						else
						{
							if (builder.Length > 0)
								builder.Append(" AND ");
							builder.Append(MapColumn("P1330_5_45") + "=?");
							Command.Parameters.Add("@P1330_5_45", MapType("P1330_5_45")).Value = new Guid(user["ID"]);
						}
					}
				}
			}

			// The default order is by the sequence column P1330_5_41, which Add and Move maintain.
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P1330_5_41") + " ASC";

			StringBuilder sb = new StringBuilder("SELECT");
			// TOP fetches all rows up to the end of the requested page, and the loop below
			// discards the earlier pages. For page 3 with pageSize 10, TOP 30 is requested and the
			// first 20 rows are skipped.
			if (page > 0 && pageSize > 0)
				sb.Append(" TOP " + (page * pageSize));
			sb.Append(" " + MapColumn("P1330_5_28"));
			sb.Append("," + MapColumn("P1330_5_29"));
			sb.Append("," + MapColumn("P1330_5_31"));
			sb.Append("," + MapColumn("P1330_5_32"));
			sb.Append("," + MapColumn("P1330_5_33"));
			sb.Append("," + MapColumn("P1330_5_34"));
			sb.Append("," + MapColumn("P1330_5_35"));
			sb.Append("," + MapColumn("P1330_5_36"));
			sb.Append("," + MapColumn("P1330_5_37"));
			sb.Append("," + MapColumn("P1330_5_38"));
			sb.Append("," + MapColumn("P1330_5_43"));
			sb.Append("," + MapColumn("P1330_5_44"));
			sb.Append("," + MapColumn("P1330_5_45"));
			sb.Append("," + MapColumn("P1330_5_46"));
			sb.Append("," + MapColumn("P1330_5_47"));
			sb.Append("," + MapColumn("P1330_5_48"));
			sb.Append("," + MapColumn("P1330_5_49"));
			sb.Append(" FROM " + MapTable("O1330_5"));
			sb.Append(builder + sort);
			Command.CommandText = sb.ToString();

			int begin = 0;
			int count = 0;
			// With pageSize -1, no TOP is added and the skip and stop checks are bypassed, so
			// every matching row is returned. With page 0, startRow is negative, nothing is
			// skipped, and at most pageSize rows are kept.
			int startRow = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (begin < startRow)
					{
						begin++;
						continue;
					}

					// Stops reading once a full page has been collected, leaving the remaining
					// rows unread before the reader is closed.
					if (count == pageSize)
						break;
				}

				DataRow row = dt.NewRow();
				int p = 0;
				row["P1330_5_28"] = DataReader[p++];
				row["P1330_5_29"] = DataReader[p++];
				row["P1330_5_31"] = DataReader[p++];
				row["P1330_5_32"] = DataReader[p++];
				row["P1330_5_33"] = DataReader[p++];
				row["P1330_5_34"] = DataReader[p++];
				row["P1330_5_35"] = DataReader[p++];
				row["P1330_5_36"] = DataReader[p++];
				row["P1330_5_37"] = DataReader[p++];
				row["P1330_5_38"] = DataReader[p++];
				row["P1330_5_43"] = DataReader[p++];
				row["P1330_5_44"] = DataReader[p++];
				// A null P1330_5_45 is stored as Guid.Empty, and P1330_5_48 is treated the same
				// way.
				row["P1330_5_45"] = (DataReader[p] == DBNull.Value) ? Guid.Empty : DataReader[p]; p++;
				row["P1330_5_46"] = DataReader[p++];
				row["P1330_5_47"] = DataReader[p++];
				row["P1330_5_48"] = (DataReader[p] == DBNull.Value) ? Guid.Empty : DataReader[p]; p++;
				row["P1330_5_49"] = DataReader[p++];
				dt.Rows.Add(row);
				count++;
			}
			DataReader.Close();

			return dt;
		}

		/// <summary>
		/// 获取项目总数
		/// </summary>
		/// <param name="condition">条件</param>
		/// <returns>总数</returns>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();

			StringBuilder builder = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				// Unlike List, the language clause is always added here, even when Lang is empty,
				// which gives the pattern '%||%'.
				builder.Append(" WHERE P1330_5_42 LIKE '%|" + Lang + "|%' AND ");
				builder.Append("(" + condition + ")");
				ParseCondition(builder, "");
			}
			else
            {
                builder.Append(" WHERE " + MapColumn("P1330_5_42") + " LIKE '%|" + Lang + "|%'");
			}

			// Applies the same rights filter as List, so the count matches what List can return
			// for the same condition.
			if (CheckRight)
			{
				Dictionary<string, string> user = Manager.User;
				if (user != null)
				{
					if (user["Namespace"] == "CalbeRio.SystemModule")
					{
						if (Convert.ToBoolean(user["HasSelfLimitation"]))
						{
							if (builder.Length > 0)
								builder.Append(" AND ");
							builder.Append(MapColumn("P1330_5_45") + "=?");
							Command.Parameters.Add("@P1330_5_45", MapType("P1330_5_45")).Value = new Guid(user["ID"]);
						}
					}
					else
					{
						if (Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
						{
							if (builder.Length > 0)
								builder.Append(" AND ");
							builder.Append("(");
							string[] subs = user["SubInstancesOf" + InstanceID].Split(';');
							for (int i = 0; i < subs.Length; i++)
							{
								string s = subs[i];
								string[] pair = s.Split('|');
								if (i > 0)
									builder.Append(" OR ");
								builder.Append(MapColumn("P1330_5_99") + "=?");
								Command.Parameters.Add("@P1330_5_99", MapType("P1330_5_99")).Value = new Guid(pair[0]);
							}
							builder.Append(")");
						}
						else
						{
							if (builder.Length > 0)
								builder.Append(" AND ");
							builder.Append(MapColumn("P1330_5_45") + "=?");
							Command.Parameters.Add("@P1330_5_45", MapType("P1330_5_45")).Value = new Guid(user["ID"]);
						}
					}
				}
			}

			// builder begins with " WHERE", so it can be appended directly after the table name.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1330_5") + builder;
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// 查询广告列表
		/// </summary>
		/// <param name="page">第几页</param>
		/// <param name="pageSize">每页尺寸</param>
		/// <param name="condition">条件</param>
		/// <param name="sort">排序</param>
		/// <returns>广告列表</returns>
		public System.Data.DataTable ListCpt(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("P1330_5_28", MapCSType("P1330_5_28"));
			dt.Columns.Add("P1330_5_29", MapCSType("P1330_5_29"));
			dt.Columns.Add("P1330_5_31", MapCSType("P1330_5_31"));
			dt.Columns.Add("P1330_5_37", MapCSType("P1330_5_37"));
			dt.Columns.Add("P1330_5_38", MapCSType("P1330_5_38"));
			dt.Columns.Add("P1330_5_44", MapCSType("P1330_5_44"));
			dt.Columns.Add("P1330_5_50", MapCSType("P1330_5_50"));
			dt.Columns.Add("P1330_5_51", MapCSType("P1330_5_51"));
			dt.Columns.Add("P1330_5_52", MapCSType("P1330_5_52"));

			// This listing applies no rights filter; it is restricted only by the fixed flags, the
			// date cut-off and the language.
			Command.Parameters.Clear();

			// These four values bind, in order, to the placeholders for P1330_5_43=true,
			// P1330_5_38<now, P1330_5_39=true and P1330_5_40=false in the WHERE clause below. Any
			// placeholders inside condition come after them.
			Command.Parameters.Add("@P1330_5_43", MapType("P1330_5_43")).Value = true;
			Command.Parameters.Add("@P1330_5_38", MapType("P1330_5_38")).Value = DateTime.Now;
			Command.Parameters.Add("@P1330_5_39", MapType("P1330_5_39")).Value = true;
			Command.Parameters.Add("@P1330_5_40", MapType("P1330_5_40")).Value = false;
			// Joins each O1330_5 row (alias a) to its O1330_4 row (alias p) where p.P1330_4_10
			// equals a.P1330_5_30; rows without a match are dropped.
			string join = " INNER JOIN " + MapTable("O1330_4") + " AS p ON p." + MapColumn("P1330_4_10") + "=a." + MapColumn("P1330_5_30");

			StringBuilder builder = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				builder.Append(" WHERE P1330_5_42 LIKE '%|" + Lang + "|%' AND P1330_5_43=? AND P1330_5_38 IS NOT NULL AND P1330_5_38<? AND P1330_5_39=? AND P1330_5_40=? AND ");
				builder.Append("(" + condition + ")");
				// The alias "a" is passed so that ParseCondition can qualify the columns of the
				// condition for the joined query.
				ParseCondition(builder, "a");
			}
			else
				builder.Append(" WHERE a." + MapColumn("P1330_5_42") + " LIKE '%|" + Lang + "|%' AND a." + MapColumn("P1330_5_43") + "=? AND a." + MapColumn("P1330_5_38") + " IS NOT NULL AND a." + MapColumn("P1330_5_38") + "<? AND a." + MapColumn("P1330_5_39") + "=? AND a." + MapColumn("P1330_5_40") + "=?");

			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "a");
			else
				sort = " ORDER BY a." + MapColumn("P1330_5_29") + " ASC";

			StringBuilder sb = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
				sb.Append(" TOP " + (page * pageSize));
			sb.Append(" a." + MapColumn("P1330_5_28"));
			sb.Append(",a." + MapColumn("P1330_5_29"));
			sb.Append(",a." + MapColumn("P1330_5_31"));
			sb.Append(",a." + MapColumn("P1330_5_37"));
			sb.Append(",a." + MapColumn("P1330_5_38"));
			sb.Append(",a." + MapColumn("P1330_5_44"));
			// The P1330_4_13 and P1330_4_25 columns are resolved with Lang as an extra argument;
			// the others are resolved without it.
			sb.Append(",p." + MapColumn("P1330_4_13", Lang));
			sb.Append(",p." + MapColumn("P1330_4_11"));
			sb.Append(",p." + MapColumn("P1330_4_25", Lang));
			sb.Append(",p." + MapColumn("P1330_4_26"));
			sb.Append(" FROM " + MapTable("O1330_5") + " AS a");
			sb.Append(join + builder + sort);
			Command.CommandText = sb.ToString();

			int begin = 0;
			int count = 0;
			// Paging works the same way as in List: TOP page*pageSize rows are fetched and
			// (page-1)*pageSize rows are skipped in the loop.
			int startRow = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (begin < startRow)
					{
						begin++;
						continue;
					}

					if (count == pageSize)
						break;
				}

				DataRow row = dt.NewRow();
				int p = 0;
				row["P1330_5_28"] = DataReader[p++];
				row["P1330_5_29"] = DataReader[p++];
				row["P1330_5_31"] = DataReader[p++];
				row["P1330_5_37"] = DataReader[p++];
				row["P1330_5_38"] = DataReader[p++];
				row["P1330_5_44"] = DataReader[p++];
				// p.P1330_4_13 fills P1330_5_50 and p.P1330_4_11 fills P1330_5_51. The next two
				// reader columns, p.P1330_4_25 and p.P1330_4_26, are only used in the calculation
				// that follows.
				row["P1330_5_50"] = DataReader[p++];
				row["P1330_5_51"] = DataReader[p++];
                // The reader values are cast directly, so these columns must come back as decimal
                // and int.
                decimal price = (decimal)DataReader[p++];
                int total = (int)DataReader[p++];
				// Takes the whole number of days between P1330_5_37 and P1330_5_38 as already
				// stored in the row; the fractional part of the day is dropped.
				int days = ((DateTime)row["P1330_5_38"] - (DateTime)row["P1330_5_37"]).Days;
				// Computes the decimal result price * days / total. For example, a price of 300
				// over 10 days with a total of 30 gives 100.
				row["P1330_5_52"] = price * days / total;
				dt.Rows.Add(row);
				count++;
			}
			DataReader.Close();

			return dt;
		}

		/// <summary>
		/// 获取广告总数
		/// </summary>
		/// <param name="condition">条件</param>
		/// <returns>总数</returns>
		public int GetCptRecordCount(string condition)
		{
			Command.Parameters.Clear();

			// Binds the same four fixed values, in the same order, as ListCpt, so the count
			// matches that listing.
			Command.Parameters.Add("@P1330_5_43", MapType("P1330_5_43")).Value = true;
			Command.Parameters.Add("@P1330_5_38", MapType("P1330_5_38")).Value = DateTime.Now;
			Command.Parameters.Add("@P1330_5_39", MapType("P1330_5_39")).Value = true;
			Command.Parameters.Add("@P1330_5_40", MapType("P1330_5_40")).Value = false;
			string join = " INNER JOIN " + MapTable("O1330_4") + " AS p ON p." + MapColumn("P1330_4_10") + "=a." + MapColumn("P1330_5_30");

			StringBuilder builder = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				builder.Append(" WHERE P1330_5_42 LIKE '%|" + Lang + "|%' AND P1330_5_43=? AND P1330_5_38 IS NOT NULL AND P1330_5_38<? AND P1330_5_39=? AND P1330_5_40=? AND ");
				builder.Append("(" + condition + ")");
				ParseCondition(builder, "a");
			}
			else
				builder.Append(" WHERE a." + MapColumn("P1330_5_42") + " LIKE '%|" + Lang + "|%' AND a." + MapColumn("P1330_5_43") + "=? AND a." + MapColumn("P1330_5_38") + " IS NOT NULL AND a." + MapColumn("P1330_5_38") + "<? AND a." + MapColumn("P1330_5_39") + "=? AND a." + MapColumn("P1330_5_40") + "=?");

			// Uses the same alias, join and WHERE clause as ListCpt; only the SELECT list, ORDER
			// BY and paging differ.
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1330_5") + " AS a " + join + builder;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	}
}
