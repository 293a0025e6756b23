/*
 * Goods reads and writes rows of the table mapped from O1856_2, and every method works through the
 * Command and DataReader it inherits. Methods clear the parameters, build SQL with positional ?
 * marks, add parameters in the same order as those marks and then execute. Logical keys such as
 * P1856_2_25 become physical names through MapColumn, MapTable and MapType, and some columns are
 * picked per Lang. When CheckRight is set, Get, Modify, Delete, List and GetRecordCount narrow
 * rows by the Manager's current user. Add and Modify turn the flags P1856_2_66 and P1856_2_67 into
 * ordinals in P1856_2_59 and P1856_2_60, which MoveRecommend and MoveHold reorder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;

namespace ElleRex.GoodsModule.OleDb
{
	/// <summary>
	/// 数据库操作 - 商品
	/// </summary>
	public partial class Goods : CalbeRio.OleDbBase, ElleRex.GoodsModule.Dal.IGoods, CalbeRio.IDalBase
	{
		#region 属性
		/// <summary>
		/// These explicit IDalBase members only forward to the base class, so code holding the
		/// interface and code holding this class see the same Manager, Lang and CheckRight.
		/// </summary>
		CalbeRio.IManager CalbeRio.IDalBase.Manager
		{
			get { return base.Manager; }
			set { base.Manager = value; }
		}
		/// <summary>
		/// Lang picks language-specific columns through MapColumn(key, Lang) and is written into
		/// the "|lang|" tags kept in P1856_2_65.
		/// </summary>
		string CalbeRio.IDalBase.Lang
		{
			get { return base.Lang; }
			set { base.Lang = value; }
		}
		/// <summary>
		/// When true, the queries built below append clauses that limit rows by the current user;
		/// when false, no user filtering is added.
		/// </summary>
		bool CalbeRio.IDalBase.CheckRight
		{
			get { return base.CheckRight; }
			set { base.CheckRight = value; }
		}
		#endregion
		
		#region 公开方法
		/// <summary>
		/// 通过Guid获取保存对应内部ID
		/// </summary>
		/// <param name="guid">对应内部ID的唯一编号</param>
		/// <returns>保存对应内部ID</returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			// The shared Command may still hold parameters from an earlier call, and OleDb binds ?
			// marks by position, so leftovers would shift the binding; clearing first prevents
			// that.
			base.Command.Parameters.Clear();
			base.Command.Parameters.Add("@P1856_2_24", base.MapType("P1856_2_24")).Value = guid;
			base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_25") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_24") + "=?";
			object value = base.Command.ExecuteScalar();
			// ExecuteScalar yields null when no row matches, so an unknown guid maps to 0.
			if (value == null) return 0;
			else return (int)value;
		}
		/// <summary>
		/// 通过保存对应内部ID获取对应内部的唯一编号
		/// </summary>
		/// <param name="id">保存对应内部ID</param>
		/// <returns>对应内部的唯一编号</returns>
		public Guid GetGuidFromInnerID(object id)
		{
			base.Command.Parameters.Clear();
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25")).Value = id;
			base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_24") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
			object value = base.Command.ExecuteScalar();
			// No matching row gives null here, which becomes Guid.Empty.
			if (value == null) return Guid.Empty;
			else return (Guid)value;
		}
		/// <summary>
		/// 获取指定记录
		/// </summary>
		/// <param name="id">记录ID或Guid</param>
		/// <returns>指定记录的内容,以列为关键词，若不存在则返回null</returns>
		public Dictionary<string, object> Get(object id)
		{
			// The column order in this SELECT is the index order used when the row is read further
			// down, so a column added or moved here must be added or moved at the same place
			// there. Columns passed with Lang are resolved through MapColumn for the current
			// language.
			Dictionary<string, object> item = new Dictionary<string, object>();
			// TOP 1 keeps only the first matching row even if the key matches several.
			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" " + base.MapColumn("P1856_2_24"));
			sql.Append("," + base.MapColumn("P1856_2_25"));
			sql.Append("," + base.MapColumn("P1856_2_26"));
			sql.Append("," + base.MapColumn("P1856_2_277"));
			sql.Append("," + base.MapColumn("P1856_2_27"));
			sql.Append("," + base.MapColumn("P1856_2_70", base.Lang));
			sql.Append("," + base.MapColumn("P1856_2_439"));
			sql.Append("," + base.MapColumn("P1856_2_418"));
			sql.Append("," + base.MapColumn("P1856_2_417"));
			sql.Append("," + base.MapColumn("P1856_2_419"));
			sql.Append("," + base.MapColumn("P1856_2_29"));
			sql.Append("," + base.MapColumn("P1856_2_72", base.Lang));
			sql.Append("," + base.MapColumn("P1856_2_440"));
			sql.Append("," + base.MapColumn("P1856_2_421"));
			sql.Append("," + base.MapColumn("P1856_2_420"));
			sql.Append("," + base.MapColumn("P1856_2_422"));
			sql.Append("," + base.MapColumn("P1856_2_30", base.Lang));
			sql.Append("," + base.MapColumn("P1856_2_31"));
			sql.Append("," + base.MapColumn("P1856_2_32"));
			sql.Append("," + base.MapColumn("P1856_2_34"));
			sql.Append("," + base.MapColumn("P1856_2_35"));
			sql.Append("," + base.MapColumn("P1856_2_36"));
			sql.Append("," + base.MapColumn("P1856_2_37"));
			sql.Append("," + base.MapColumn("P1856_2_38"));
			sql.Append("," + base.MapColumn("P1856_2_345"));
			sql.Append("," + base.MapColumn("P1856_2_41"));
			sql.Append("," + base.MapColumn("P1856_2_346"));
			sql.Append("," + base.MapColumn("P1856_2_42"));
			sql.Append("," + base.MapColumn("P1856_2_43"));
			sql.Append("," + base.MapColumn("P1856_2_45", base.Lang));
			sql.Append("," + base.MapColumn("P1856_2_47"));
			sql.Append("," + base.MapColumn("P1856_2_445", base.Lang));
			sql.Append("," + base.MapColumn("P1856_2_446", base.Lang));
			sql.Append("," + base.MapColumn("P1856_2_413"));
			sql.Append("," + base.MapColumn("P1856_2_414"));
			sql.Append("," + base.MapColumn("P1856_2_415"));
			sql.Append("," + base.MapColumn("P1856_2_416"));
			sql.Append("," + base.MapColumn("P1856_2_50", base.Lang));
			sql.Append("," + base.MapColumn("P1856_2_51", base.Lang));
			sql.Append("," + base.MapColumn("P1856_2_52"));
			sql.Append("," + base.MapColumn("P1856_2_53"));
			sql.Append("," + base.MapColumn("P1856_2_54"));
			sql.Append("," + base.MapColumn("P1856_2_55"));
			sql.Append("," + base.MapColumn("P1856_2_56"));
			sql.Append("," + base.MapColumn("P1856_2_57"));
			sql.Append("," + base.MapColumn("P1856_2_58"));
			sql.Append("," + base.MapColumn("P1856_2_59"));
			sql.Append("," + base.MapColumn("P1856_2_60"));
			sql.Append("," + base.MapColumn("P1856_2_61"));
			sql.Append("," + base.MapColumn("P1856_2_62"));
			sql.Append("," + base.MapColumn("P1856_2_63"));
			sql.Append("," + base.MapColumn("P1856_2_64"));
			sql.Append("," + base.MapColumn("P1856_2_242"));
			sql.Append(" FROM " + base.MapTable("O1856_2"));
			// found is set when the string lookup below has already left an open reader with rows;
			// the second query is then skipped and that reader is read directly.
			bool found = false;
			// A string id is first tried against P1856_2_415. If nothing matches, a GUID-shaped
			// string becomes a Guid and is searched in P1856_2_24, a string with no digit returns
			// null, and any other string is kept and compared with P1856_2_25. Examples: "abc"
			// returns null, and "42" is looked up as inner ID 42.
			if (id is string)
			{
				base.Command.CommandText = sql + " WHERE " + base.MapColumn("P1856_2_415") + "=?";
				base.Command.Parameters.Clear();
				base.Command.Parameters.Add("@P1856_2_415", base.MapType("P1856_2_415")).Value = id;
				base.DataReader = base.Command.ExecuteReader();
				// HasRows checks for a row without consuming it, so the reader stays open and the
				// Read further down moves onto that row. The rights clauses below are added only
				// to the P1856_2_24/P1856_2_25 query, not to this lookup.
				if (base.DataReader.HasRows)
				{
					found = true;
				}
				else
				{
					// The reader must be closed before the shared Command executes again.
					base.DataReader.Close();
					if (Regex.IsMatch((string)id, @"\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?"))
						id = new Guid((string)id);
					else if (!Regex.IsMatch((string)id, @"\d+"))
						return null;
				}
			}
			if (!found)
			{
				// A Guid selects by P1856_2_24, and anything else, such as an int or a numeric
				// string, selects by P1856_2_25. The text stays in sql and is assigned to the
				// Command only after the rights clauses are appended.
				if (id is Guid)
				{
					sql.Append(" WHERE " + base.MapColumn("P1856_2_24") + "=?");
					base.Command.Parameters.Clear();
					base.Command.Parameters.Add("@P1856_2_24", base.MapType("P1856_2_24")).Value = id;
				}
				else
				{
					sql.Append(" WHERE " + base.MapColumn("P1856_2_25") + "=?");
					base.Command.Parameters.Clear();
					base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25")).Value = id;
				}
				// This rights filter is repeated in Modify, Delete, List and GetRecordCount. With
				// no user, nothing is added. A CalbeRio.SystemModule user is limited to rows whose
				// P1856_2_53 equals the user's ID, but only when HasSelfLimitation is true. Other
				// users are limited to their groups when the instance row has P1810_3_452 set, and
				// otherwise to rows whose P1856_2_53 equals their ID. These parameters come after
				// the WHERE parameter, matching the order of their ? marks.
				if (base.CheckRight)
				{
					Dictionary<string, string> user = base.Manager.User;
					if (user != null)
					{
						if (user["Namespace"] == "CalbeRio.SystemModule")
						{
							if (Convert.ToBoolean(user["HasSelfLimitation"]))
							{
								sql.Append(" AND " + base.MapColumn("P1856_2_53") + "=?");
								base.Command.Parameters.Add("@P1856_2_53", base.MapType("P1856_2_53")).Value = new Guid(user["ID"]);
							}
						}
						else if (Convert.ToBoolean(base.Manager.Instances.Select("P1810_3_56=" + base.InstanceID)[0]["P1810_3_452"]))
						{
							// This group branch is chosen when the first Manager.Instances row
							// with P1810_3_56 equal to InstanceID has P1810_3_452 true. The OR
							// list is wrapped in parentheses so that it binds as one term after
							// AND.
							sql.Append(" AND (");
							// Groups are separated by ';', and only the text before the first '|'
							// of each group is used, parsed as a Guid. Example: "A|x;B|y", with A
							// and B as GUID strings, yields (col=? OR col=?) bound to A and then
							// B.
							string[] groups = user["SubInstancesOf" + base.InstanceID].Split(';');
							for (int i = 0; i < groups.Length; i++)
							{
								string group = groups[i];
								string[] g = group.Split('|');
								if (i > 0)
									sql.Append(" OR ");
								sql.Append(base.MapColumn("P1856_2_242") + "=?");
								base.Command.Parameters.Add("@P1856_2_242", base.MapType("P1856_2_242")).Value = new Guid(g[0]);
							}
							sql.Append(")");
						}
						else
						{
							// This is the fallback for users outside the system module whose
							// instance has no group limit: only rows whose P1856_2_53 equals the
							// user's ID.
							sql.Append(" AND " + base.MapColumn("P1856_2_53") + "=?");
							base.Command.Parameters.Add("@P1856_2_53", base.MapType("P1856_2_53")).Value = new Guid(user["ID"]);
						}
					}
				}
				base.Command.CommandText = sql.ToString();
				base.DataReader = base.Command.ExecuteReader();
				// When no row passes the key and the rights filter, the reader is closed and null
				// is returned.
				if (!base.DataReader.HasRows)
				{
					base.DataReader.Close();
					return null;
				}
			}
			// Both paths reach this point with an open reader that has rows, and Read moves onto
			// the first one.
			base.DataReader.Read();
			int oi = 0;
			item["P1856_2_24"] = base.DataReader[oi++];
			item["P1856_2_25"] = base.DataReader[oi++];
			item["P1856_2_26"] = base.DataReader[oi++];
			item["P1856_2_277"] = base.DataReader[oi++];
			// The Guid columns P1856_2_27, 29, 345, 53, 56 and 242 turn DBNull into Guid.Empty;
			// every other column keeps DBNull.Value as read.
			item["P1856_2_27"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
			oi++;
			item["P1856_2_70"] = base.DataReader[oi++];
			item["P1856_2_439"] = base.DataReader[oi++];
			item["P1856_2_418"] = base.DataReader[oi++];
			item["P1856_2_417"] = base.DataReader[oi++];
			item["P1856_2_419"] = base.DataReader[oi++];
			item["P1856_2_29"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
			oi++;
			item["P1856_2_72"] = base.DataReader[oi++];
			item["P1856_2_440"] = base.DataReader[oi++];
			item["P1856_2_421"] = base.DataReader[oi++];
			item["P1856_2_420"] = base.DataReader[oi++];
			item["P1856_2_422"] = base.DataReader[oi++];
			item["P1856_2_30"] = base.DataReader[oi++];
			item["P1856_2_31"] = base.DataReader[oi++];
			item["P1856_2_32"] = base.DataReader[oi++];
			item["P1856_2_34"] = base.DataReader[oi++];
			item["P1856_2_35"] = base.DataReader[oi++];
			item["P1856_2_36"] = base.DataReader[oi++];
			item["P1856_2_37"] = base.DataReader[oi++];
			item["P1856_2_38"] = base.DataReader[oi++];
			item["P1856_2_345"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
			oi++;
			item["P1856_2_41"] = base.DataReader[oi++];
			item["P1856_2_346"] = base.DataReader[oi++];
			item["P1856_2_42"] = base.DataReader[oi++];
			item["P1856_2_43"] = base.DataReader[oi++];
			item["P1856_2_45"] = base.DataReader[oi++];
			item["P1856_2_47"] = base.DataReader[oi++];
			item["P1856_2_445"] = base.DataReader[oi++];
			item["P1856_2_446"] = base.DataReader[oi++];
			item["P1856_2_413"] = base.DataReader[oi++];
			item["P1856_2_414"] = base.DataReader[oi++];
			item["P1856_2_415"] = base.DataReader[oi++];
			item["P1856_2_416"] = base.DataReader[oi++];
			item["P1856_2_50"] = base.DataReader[oi++];
			item["P1856_2_51"] = base.DataReader[oi++];
			item["P1856_2_52"] = base.DataReader[oi++];
			item["P1856_2_53"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
			oi++;
			item["P1856_2_54"] = base.DataReader[oi++];
			item["P1856_2_55"] = base.DataReader[oi++];
			item["P1856_2_56"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
			oi++;
			item["P1856_2_57"] = base.DataReader[oi++];
			item["P1856_2_58"] = base.DataReader[oi++];
			item["P1856_2_59"] = base.DataReader[oi++];
			item["P1856_2_60"] = base.DataReader[oi++];
			item["P1856_2_61"] = base.DataReader[oi++];
			item["P1856_2_62"] = base.DataReader[oi++];
			item["P1856_2_63"] = base.DataReader[oi++];
			item["P1856_2_64"] = base.DataReader[oi++];
			item["P1856_2_242"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
			oi++;
			// Closing frees the shared reader for the next command on this connection.
			base.DataReader.Close();
			return item;
		}
		/// <summary>
		/// 添加新记录
		/// </summary>
		/// <param name="item">新记录内容</param>
		public void Add(Dictionary<string, object> item)
		{
			base.Command.Parameters.Clear();
			//记录所属语言
			item.Add("P1856_2_65", "|" + base.Lang + "|");
			// P1856_2_66 is a flag, not a column. True gives P1856_2_59 the table's MAX plus 1,
			// false gives 0, and the flag is then removed so it is not inserted. MAX over no
			// values is NULL and NULL+1 stays NULL, which is why DBNull maps to 1. Example: a
			// largest value of 7 gives 8. Without the flag, any P1856_2_59 supplied by the caller
			// is kept.
			if (item.ContainsKey("P1856_2_66"))
			{
				if (Convert.ToBoolean(item["P1856_2_66"]))
				{
					base.Command.CommandText = "SELECT MAX(" + base.MapColumn("P1856_2_59") + ") + 1 FROM " + base.MapTable("O1856_2");
					object maxUp = base.Command.ExecuteScalar();
					if (maxUp == DBNull.Value) item["P1856_2_59"] = 1;
					else item["P1856_2_59"] = maxUp;
				}
				else
				{
					item["P1856_2_59"] = 0;
				}
				item.Remove("P1856_2_66");
			}
			// The flag P1856_2_67 gets the same handling, producing P1856_2_60 from the MAX of
			// that column.
			if (item.ContainsKey("P1856_2_67"))
			{
				if (Convert.ToBoolean(item["P1856_2_67"]))
				{
					base.Command.CommandText = "SELECT MAX(" + base.MapColumn("P1856_2_60") + ") + 1 FROM " + base.MapTable("O1856_2");
					object maxHold = base.Command.ExecuteScalar();
					if (maxHold == DBNull.Value) item["P1856_2_60"] = 1;
					else item["P1856_2_60"] = maxHold;
				}
				else
				{
					item["P1856_2_60"] = 0;
				}
				item.Remove("P1856_2_67");
			}
			// PrepareParameters receives both builders and the item, and their contents become the
			// column list and value list of the INSERT. It runs after the flag handling, so the
			// computed ordinals and the language tag are included and the flag keys are not.
			StringBuilder oc = new StringBuilder();
			StringBuilder ov = new StringBuilder();
			base.PrepareParameters(oc, ov, item);
			base.Command.CommandText = "INSERT INTO " + base.MapTable("O1856_2") + "(" + oc + ") VALUES(" + ov + ")";
			base.Command.ExecuteNonQuery();
		}
		/// <summary>
		/// 修改现存记录
		/// </summary>
		/// <param name="id">记录ID</param>
		/// <param name="changes">需要修改的内容</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// The existing language tag is read first. The row must exist: ExecuteScalar gives
			// null for a missing id, and the ToString call below then throws.
			base.Command.Parameters.Clear();
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25")).Value = id;
			base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_65") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
			string languages = base.Command.ExecuteScalar().ToString();
			// Contains checks the delimited form, so one language name is not matched inside a
			// longer one. Example: stored "|zh|" with Lang en adds P1856_2_65 = "|zh|en|", while
			// stored "|zh|en|" leaves the tag unchanged.
			if (!languages.Contains("|" + base.Lang + "|"))
				changes.Add("P1856_2_65", languages + base.Lang + "|");
			// Flag handling matches Add: true assigns MAX+1 (1 on an empty column), false resets
			// to 0, and the flag key is dropped. A true flag on a row that already has a position
			// therefore moves it past all others.
			if (changes.ContainsKey("P1856_2_66"))
			{
				if (Convert.ToBoolean(changes["P1856_2_66"]))
				{
					base.Command.CommandText = "SELECT MAX(" + base.MapColumn("P1856_2_59") + ") + 1 FROM " + base.MapTable("O1856_2");
					object maxUp = base.Command.ExecuteScalar();
					if (maxUp == DBNull.Value) changes["P1856_2_59"] = 1;
					else changes["P1856_2_59"] = maxUp;
				}
				else
				{
					changes["P1856_2_59"] = 0;
				}
				changes.Remove("P1856_2_66");
			}
			if (changes.ContainsKey("P1856_2_67"))
			{
				if (Convert.ToBoolean(changes["P1856_2_67"]))
				{
					base.Command.CommandText = "SELECT MAX(" + base.MapColumn("P1856_2_60") + ") + 1 FROM " + base.MapTable("O1856_2");
					object maxHold = base.Command.ExecuteScalar();
					if (maxHold == DBNull.Value) changes["P1856_2_60"] = 1;
					else changes["P1856_2_60"] = maxHold;
				}
				else
				{
					changes["P1856_2_60"] = 0;
				}
				changes.Remove("P1856_2_67");
			}
			StringBuilder sql = new StringBuilder("UPDATE " + base.MapTable("O1856_2") + " SET ");
			// Parameters are cleared again because the lookups above used the id parameter. The
			// order must be: SET parameters from PrepareParameters first, then the id, then any
			// rights parameters, matching the ? marks.
			base.Command.Parameters.Clear();
			base.PrepareParameters(sql, changes);
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25")).Value = id;
			sql.Append(" WHERE " + base.MapColumn("P1856_2_25") + "=?");
			// This is the same rights filter as in Get, so a row outside the user's scope is
			// simply not updated, and no error is raised.
			if (base.CheckRight)
			{
				Dictionary<string, string> user = base.Manager.User;
				if (user != null)
				{
					if (user["Namespace"] == "CalbeRio.SystemModule")
					{
						if (Convert.ToBoolean(user["HasSelfLimitation"]))
						{
							sql.Append(" AND " + base.MapColumn("P1856_2_53") + "=?");
							base.Command.Parameters.Add("@P1856_2_53", base.MapType("P1856_2_53")).Value = new Guid(user["ID"]);
						}
					}
					else if (Convert.ToBoolean(base.Manager.Instances.Select("P1810_3_56=" + base.InstanceID)[0]["P1810_3_452"]))
					{
						sql.Append(" AND (");
						string[] groups = user["SubInstancesOf" + base.InstanceID].Split(';');
						for (int i = 0; i < groups.Length; i++)
						{
							string group = groups[i];
							string[] g = group.Split('|');
							if (i > 0)
								sql.Append(" OR ");
							sql.Append(base.MapColumn("P1856_2_242") + "=?");
							base.Command.Parameters.Add("@P1856_2_242", base.MapType("P1856_2_242")).Value = new Guid(g[0]);
						}
						sql.Append(")");
					}
					else
					{
						sql.Append(" AND " + base.MapColumn("P1856_2_53") + "=?");
						base.Command.Parameters.Add("@P1856_2_53", base.MapType("P1856_2_53")).Value = new Guid(user["ID"]);
					}
				}
			}
			base.Command.CommandText = sql.ToString();
			base.Command.ExecuteNonQuery();
		}
		/// <summary>
		/// 删除记录
		/// </summary>
		/// <param name="id">记录ID</param>
		public void Delete(int id)
		{
			// Delete uses the same rights clauses; an unknown id, or a row outside the user's
			// scope, deletes nothing.
			base.Command.Parameters.Clear();
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25")).Value = id;
			StringBuilder sql = new StringBuilder("DELETE FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_25") + "=?");
			if (base.CheckRight)
			{
				Dictionary<string, string> user = base.Manager.User;
				if (user != null)
				{
					if (user["Namespace"] == "CalbeRio.SystemModule")
					{
						if (Convert.ToBoolean(user["HasSelfLimitation"]))
						{
							sql.Append(" AND " + base.MapColumn("P1856_2_53") + "=?");
							base.Command.Parameters.Add("@P1856_2_53", base.MapType("P1856_2_53")).Value = new Guid(user["ID"]);
						}
					}
					else if (Convert.ToBoolean(base.Manager.Instances.Select("P1810_3_56=" + base.InstanceID)[0]["P1810_3_452"]))
					{
						sql.Append(" AND (");
						string[] groups = user["SubInstancesOf" + base.InstanceID].Split(';');
						for (int i = 0; i < groups.Length; i++)
						{
							string group = groups[i];
							string[] g = group.Split('|');
							if (i > 0)
								sql.Append(" OR ");
							sql.Append(base.MapColumn("P1856_2_242") + "=?");
							base.Command.Parameters.Add("@P1856_2_242", base.MapType("P1856_2_242")).Value = new Guid(g[0]);
						}
						sql.Append(")");
					}
					else
					{
						sql.Append(" AND " + base.MapColumn("P1856_2_53") + "=?");
						base.Command.Parameters.Add("@P1856_2_53", base.MapType("P1856_2_53")).Value = new Guid(user["ID"]);
					}
				}
			}
			base.Command.CommandText = sql.ToString();
			base.Command.ExecuteNonQuery();
		}
		/// <summary>
		/// 用于推荐移动
		/// </summary>
		/// <param name="from">记录A</param>
		/// <param name="to">记录B</param>
		public void MoveRecommend(int from, int to)
		{
			// When both ids are the same, no move is needed.
			if (from == to) return;
			base.Command.Parameters.Clear();
			// A single parameter is added and its value is switched between the two lookups. It
			// still holds from when the final UPDATE runs, so that UPDATE targets the moved row.
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25"));
			base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_59") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
			base.Command.Parameters["@P1856_2_25"].Value = to;
			// bPos is the target row's P1856_2_59 and pos is the moved row's. Convert.ToInt32
			// turns the null for a missing row into 0.
			int bPos = Convert.ToInt32(base.Command.ExecuteScalar());
			base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_59") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
			base.Command.Parameters["@P1856_2_25"].Value = from;
			int pos = Convert.ToInt32(base.Command.ExecuteScalar());
			// Moving to a smaller position: rows in [bPos, pos) shift up by one, then the moved
			// row takes bPos. Example: with pos 5 and bPos 2, rows at 2, 3 and 4 become 3, 4 and
			// 5, and the moved row becomes 2. Positions are written into the SQL text as integers,
			// and the shift covers the whole table.
			if (pos > bPos)
			{
				base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_59") + "=" + base.MapColumn("P1856_2_59") + "+1 WHERE " + base.MapColumn("P1856_2_59") + ">=" + bPos + " AND " + base.MapColumn("P1856_2_59") + " < " + pos;
				base.Command.ExecuteNonQuery();
				base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_59") + "=" + bPos + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
				base.Command.ExecuteNonQuery();
			}
			else if (pos == bPos)
			{
				// Equal positions: every row at bPos or above, both rows included, is increased by
				// one, and the moved row is not set separately.
				base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_59") + "=" + base.MapColumn("P1856_2_59") + "+1 WHERE " + base.MapColumn("P1856_2_59") + ">=" + bPos;
				base.Command.ExecuteNonQuery();
			}
			else
			{
				// Moving to a larger position: rows in (pos, bPos] shift down by one, then the
				// moved row takes bPos. Example: with pos 2 and bPos 5, rows at 3, 4 and 5 become
				// 2, 3 and 4, and the moved row becomes 5.
				base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_59") + "=" + base.MapColumn("P1856_2_59") + "-1 WHERE " + base.MapColumn("P1856_2_59") + "<=" + bPos + " AND " + base.MapColumn("P1856_2_59") + " > " + pos;
				base.Command.ExecuteNonQuery();
				base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_59") + "=" + bPos + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
				base.Command.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// 用于置顶移动
		/// </summary>
		/// <param name="from">记录A</param>
		/// <param name="to">记录B</param>
		public void MoveHold(int from, int to)
		{
			// This is the same three-case algorithm as MoveRecommend, applied to P1856_2_60
			// instead of P1856_2_59, with the single id parameter holding from for the final
			// UPDATE.
			if (from == to) return;
			base.Command.Parameters.Clear();
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25"));
			base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_60") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
			base.Command.Parameters["@P1856_2_25"].Value = to;
			int bPos = Convert.ToInt32(base.Command.ExecuteScalar());
			base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_60") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
			base.Command.Parameters["@P1856_2_25"].Value = from;
			int pos = Convert.ToInt32(base.Command.ExecuteScalar());
			if (pos > bPos)
			{
				base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_60") + "=" + base.MapColumn("P1856_2_60") + "+1 WHERE " + base.MapColumn("P1856_2_60") + ">=" + bPos + " AND " + base.MapColumn("P1856_2_60") + " < " + pos;
				base.Command.ExecuteNonQuery();
				base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_60") + "=" + bPos + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
				base.Command.ExecuteNonQuery();
			}
			else if (pos == bPos)
			{
				base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_60") + "=" + base.MapColumn("P1856_2_60") + "+1 WHERE " + base.MapColumn("P1856_2_60") + ">=" + bPos;
				base.Command.ExecuteNonQuery();
			}
			else
			{
				base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_60") + "=" + base.MapColumn("P1856_2_60") + "-1 WHERE " + base.MapColumn("P1856_2_60") + "<=" + bPos + " AND " + base.MapColumn("P1856_2_60") + " > " + pos;
				base.Command.ExecuteNonQuery();
				base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_60") + "=" + bPos + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
				base.Command.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// 获取商品列表
		/// </summary>
		/// <param name="page">获取第几页的记录</param>
		/// <param name="pageSize">每页记录数</param>
		/// <param name="condition">筛选记录的条件,SQL中的WHERE关键字后面的表达式</param>
		/// <param name="sort">排序的表达式</param>
		/// <returns>商品列表</returns>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			// Result columns are typed by MapCSType and filled by name, so their order here need
			// not match the SELECT order below.
			DataTable result = new DataTable();
			result.Columns.Add("P1856_2_24", base.MapCSType("P1856_2_24"));
			result.Columns.Add("P1856_2_25", base.MapCSType("P1856_2_25"));
			result.Columns.Add("P1856_2_26", base.MapCSType("P1856_2_26"));
			result.Columns.Add("P1856_2_277", base.MapCSType("P1856_2_277"));
			result.Columns.Add("P1856_2_30", base.MapCSType("P1856_2_30"));
			result.Columns.Add("P1856_2_27", base.MapCSType("P1856_2_27"));
			result.Columns.Add("P1856_2_70", base.MapCSType("P1856_2_70"));
			result.Columns.Add("P1856_2_439", base.MapCSType("P1856_2_439"));
			result.Columns.Add("P1856_2_418", base.MapCSType("P1856_2_418"));
			result.Columns.Add("P1856_2_417", base.MapCSType("P1856_2_417"));
			result.Columns.Add("P1856_2_419", base.MapCSType("P1856_2_419"));
			result.Columns.Add("P1856_2_29", base.MapCSType("P1856_2_29"));
			result.Columns.Add("P1856_2_72", base.MapCSType("P1856_2_72"));
			result.Columns.Add("P1856_2_440", base.MapCSType("P1856_2_440"));
			result.Columns.Add("P1856_2_421", base.MapCSType("P1856_2_421"));
			result.Columns.Add("P1856_2_420", base.MapCSType("P1856_2_420"));
			result.Columns.Add("P1856_2_422", base.MapCSType("P1856_2_422"));
			result.Columns.Add("P1856_2_31", base.MapCSType("P1856_2_31"));
			result.Columns.Add("P1856_2_32", base.MapCSType("P1856_2_32"));
			result.Columns.Add("P1856_2_34", base.MapCSType("P1856_2_34"));
			result.Columns.Add("P1856_2_35", base.MapCSType("P1856_2_35"));
			result.Columns.Add("P1856_2_36", base.MapCSType("P1856_2_36"));
			result.Columns.Add("P1856_2_37", base.MapCSType("P1856_2_37"));
			result.Columns.Add("P1856_2_38", base.MapCSType("P1856_2_38"));
			result.Columns.Add("P1856_2_345", base.MapCSType("P1856_2_345"));
			result.Columns.Add("P1856_2_41", base.MapCSType("P1856_2_41"));
			result.Columns.Add("P1856_2_346", base.MapCSType("P1856_2_346"));
			result.Columns.Add("P1856_2_42", base.MapCSType("P1856_2_42"));
			result.Columns.Add("P1856_2_43", base.MapCSType("P1856_2_43"));
			result.Columns.Add("P1856_2_45", base.MapCSType("P1856_2_45"));
			result.Columns.Add("P1856_2_47", base.MapCSType("P1856_2_47"));
			result.Columns.Add("P1856_2_445", base.MapCSType("P1856_2_445"));
			result.Columns.Add("P1856_2_446", base.MapCSType("P1856_2_446"));
			result.Columns.Add("P1856_2_413", base.MapCSType("P1856_2_413"));
			result.Columns.Add("P1856_2_414", base.MapCSType("P1856_2_414"));
			result.Columns.Add("P1856_2_415", base.MapCSType("P1856_2_415"));
			result.Columns.Add("P1856_2_416", base.MapCSType("P1856_2_416"));
			result.Columns.Add("P1856_2_50", base.MapCSType("P1856_2_50"));
			result.Columns.Add("P1856_2_51", base.MapCSType("P1856_2_51"));
			result.Columns.Add("P1856_2_52", base.MapCSType("P1856_2_52"));
			result.Columns.Add("P1856_2_53", base.MapCSType("P1856_2_53"));
			result.Columns.Add("P1856_2_54", base.MapCSType("P1856_2_54"));
			result.Columns.Add("P1856_2_55", base.MapCSType("P1856_2_55"));
			result.Columns.Add("P1856_2_56", base.MapCSType("P1856_2_56"));
			result.Columns.Add("P1856_2_57", base.MapCSType("P1856_2_57"));
			result.Columns.Add("P1856_2_58", base.MapCSType("P1856_2_58"));
			result.Columns.Add("P1856_2_59", base.MapCSType("P1856_2_59"));
			result.Columns.Add("P1856_2_60", base.MapCSType("P1856_2_60"));
			result.Columns.Add("P1856_2_61", base.MapCSType("P1856_2_61"));
			result.Columns.Add("P1856_2_62", base.MapCSType("P1856_2_62"));
			result.Columns.Add("P1856_2_63", base.MapCSType("P1856_2_63"));
			result.Columns.Add("P1856_2_64", base.MapCSType("P1856_2_64"));
			result.Columns.Add("P1856_2_242", base.MapCSType("P1856_2_242"));
			base.Command.Parameters.Clear();
			// jo and io stay empty unless a P1856_2_68 term is found. In that case jo opens a
			// parenthesis before the main table, and io adds the INNER JOIN and closes it, giving
			// FROM (T AS g INNER JOIN C AS gc ON ...).
			string jo = string.Empty, io = string.Empty;
			StringBuilder sql = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				Match match = null;
				// The caller's condition is parenthesised and ANDed with the language tag match,
				// so only rows tagged with the current Lang are listed. This text uses the logical
				// key without an alias, whereas the empty-condition branch maps the column and
				// prefixes it with g.
				sql.Append(" WHERE P1856_2_65 LIKE '%|" + base.Lang + "|%' AND ");
				sql.Append("(" + condition + ")");
				// A term P1856_2_66 = true/false/0/1 (case-insensitive, bounded by start, space or
				// parenthesis) is rewritten into a test on P1856_2_59, because the flag is stored
				// only as that ordinal. Example: "P1856_2_66=true" becomes "P1856_2_59>0", and
				// "P1856_2_66=false" becomes "P1856_2_59=0". Only the first such term is
				// rewritten.
				match = Regex.Match(sql.ToString(), @"(?<=(^|\s|\())P1856_2_66\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					sql.Remove(match.Index, match.Length);
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "0")
						sql.Insert(match.Index, "P1856_2_59>0");
					else
						sql.Insert(match.Index, "P1856_2_59=0");
				}
				// The same rewrite maps a P1856_2_67 term onto P1856_2_60.
				match = Regex.Match(sql.ToString(), @"(?<=(^|\s|\())P1856_2_67\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					sql.Remove(match.Index, match.Length);
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "0")
						sql.Insert(match.Index, "P1856_2_60>0");
					else
						sql.Insert(match.Index, "P1856_2_60=0");
				}
				// ParseCondition is given the text with alias g before the P1856_2_68 search
				// below, so that search runs on ParseCondition's output.
				base.ParseCondition(sql, "g");
				// A term P1856_2_68 = value is replaced by a test against a joined O1856_6 row.
				// The value may be digits or a GUID, optionally wrapped in braces or quotes.
				// Digits are used as they are; a GUID is first looked up to get that row's
				// P1856_6_112.
				match = Regex.Match(sql.ToString(), @"(?<=(^|\s|\())P1856_2_68\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					sql.Remove(match.Index, match.Length);
					object value = null;
					if (match.Groups["InnerID"].Success)
					{
						value = match.Groups["InnerID"].Value;
					}
					else
					{
						string sta = match.Groups["Guid"].Value;
						// One wrapping character is removed from each end before the literal is
						// rebuilt in the provider's form.
						if (sta.StartsWith("{") || sta.StartsWith("'"))
							sta = sta.Substring(1, sta.Length - 2);
						// With SQLOLEDB in the connection string, the GUID literal is quoted;
						// otherwise it is wrapped in braces. This lookup runs while the Command
						// has no parameters, before the rights parameters are added.
						bool hostType = (base.Connection.ConnectionString.IndexOf("SQLOLEDB", StringComparison.InvariantCultureIgnoreCase) != -1);
						if (hostType) sta = "'" + sta + "'"; else sta = "{" + sta + "}";
						base.Command.CommandText = "SELECT " + base.MapColumn("P1856_6_112") + " FROM " + base.MapTable("O1856_6") + " WHERE " + base.MapColumn("P1856_6_111") + "=" + sta;
						value = base.Command.ExecuteScalar();
					}
					jo += "(";
					io += " INNER JOIN " + base.MapTable("O1856_6") + " AS gc ON gc." + base.MapColumn("P1856_6_111") + "=g." + base.MapColumn("P1856_2_27") + ")";
					// The inserted test matches the value in P1856_6_112, or as a dot-separated
					// segment of P1856_6_121, either at its end or in its middle. Example with
					// value 5: "1.5" and "1.5.9" match, but "1.15" does not.
					sql.Insert(match.Index, "(gc." + base.MapColumn("P1856_6_112") + "=" + value + " OR gc." + base.MapColumn("P1856_6_121") + " LIKE '%." + value + "' OR gc." + base.MapColumn("P1856_6_121") + " LIKE '%." + value + ".%')");
				}
			}
			else
			{
				// Without a condition, only the language tag filter applies, with the column
				// mapped and aliased to g.
				sql.Append(" WHERE g." + base.MapColumn("P1856_2_65") + " LIKE '%|" + base.Lang + "|%'");
			}
			// This is the same rights filter as in Get, prefixed with g because the query may join
			// gc.
			if (base.CheckRight)
			{
				Dictionary<string, string> user = base.Manager.User;
				if (user != null)
				{
					if (user["Namespace"] == "CalbeRio.SystemModule")
					{
						if (Convert.ToBoolean(user["HasSelfLimitation"]))
						{
							if (sql.Length > 0) sql.Append(" AND ");
							sql.Append("g." + base.MapColumn("P1856_2_53") + "=?");
							base.Command.Parameters.Add("@P1856_2_53", base.MapType("P1856_2_53")).Value = new Guid(user["ID"]);
						}
					}
					else if (Convert.ToBoolean(base.Manager.Instances.Select("P1810_3_56=" + base.InstanceID)[0]["P1810_3_452"]))
					{
						if (sql.Length > 0) sql.Append(" AND ");
						sql.Append("(");
						string[] groups = user["SubInstancesOf" + base.InstanceID].Split(';');
						for (int i = 0; i < groups.Length; i++)
						{
							string group = groups[i];
							string[] g = group.Split('|');
							if (i > 0)
								sql.Append(" OR ");
							sql.Append("g." + base.MapColumn("P1856_2_242") + "=?");
							base.Command.Parameters.Add("@P1856_2_242", base.MapType("P1856_2_242")).Value = new Guid(g[0]);
						}
						sql.Append(")");
					}
					else
					{
						if (sql.Length > 0) sql.Append(" AND ");
						sql.Append("g." + base.MapColumn("P1856_2_53") + "=?");
						base.Command.Parameters.Add("@P1856_2_53", base.MapType("P1856_2_53")).Value = new Guid(user["ID"]);
					}
				}
			}
			// A caller-supplied sort passes through ParseSort with alias g. By default, the
			// highest P1856_2_25 is listed first.
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + base.ParseSort(sort, "g");
			else
				sort = " ORDER BY g." + base.MapColumn("P1856_2_25") + " DESC";
			StringBuilder sqlSelect = new StringBuilder("SELECT");
			// TOP page*pageSize fetches every row up to the end of the wanted page, and the loop
			// below skips the earlier rows. Example: page 3 with pageSize 10 selects TOP 30 and
			// skips 20. When page or pageSize is zero or below, no TOP is used.
			if (page > 0 && pageSize > 0)
				sqlSelect.Append(" TOP " + (page * pageSize));
			sqlSelect.Append(" g." + base.MapColumn("P1856_2_24"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_25"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_26"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_277"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_27"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_70", base.Lang));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_439"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_418"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_417"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_419"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_29"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_72", base.Lang));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_440"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_421"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_420"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_422"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_30", base.Lang));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_31"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_32"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_34"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_35"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_36"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_37"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_38"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_345"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_41"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_346"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_42"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_43"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_45", base.Lang));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_47"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_445", base.Lang));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_446", base.Lang));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_413"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_414"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_415"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_416"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_50", base.Lang));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_51", base.Lang));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_52"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_53"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_54"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_55"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_56"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_57"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_58"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_59"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_60"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_61"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_62"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_63"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_64"));
			sqlSelect.Append(",g." + base.MapColumn("P1856_2_242"));
			sqlSelect.Append(" FROM " + jo + base.MapTable("O1856_2") + " AS g");
			sqlSelect.Append(io + sql + sort);
			base.Command.CommandText = sqlSelect.ToString();
			// start is the number of rows to skip. Example: with page 0 and pageSize 10, start is
			// -10, no TOP is used, nothing is skipped, and the first 10 rows are returned.
			int ob = 0, ib = 0; int start = (page - 1) * pageSize;
			base.DataReader = base.Command.ExecuteReader();
			while (base.DataReader.Read())
			{
				// With pageSize 0 or below, paging is skipped and every row read is returned.
				if (pageSize > 0)
				{
					if (ob < start)
					{
						ob++;
						continue;
					}
					// Reading stops once the page holds pageSize rows.
					if (ib == pageSize) break;
				}
				DataRow row = result.NewRow();
				int oi = 0;
				// Values are read by index in SELECT order, and the Guid columns get Guid.Empty
				// for DBNull, as in Get.
				row["P1856_2_24"] = base.DataReader[oi++];
				row["P1856_2_25"] = base.DataReader[oi++];
				row["P1856_2_26"] = base.DataReader[oi++];
				row["P1856_2_277"] = base.DataReader[oi++];
				row["P1856_2_27"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
				oi++;
				row["P1856_2_70"] = base.DataReader[oi++];
				row["P1856_2_439"] = base.DataReader[oi++];
				row["P1856_2_418"] = base.DataReader[oi++];
				row["P1856_2_417"] = base.DataReader[oi++];
				row["P1856_2_419"] = base.DataReader[oi++];
				row["P1856_2_29"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
				oi++;
				row["P1856_2_72"] = base.DataReader[oi++];
				row["P1856_2_440"] = base.DataReader[oi++];
				row["P1856_2_421"] = base.DataReader[oi++];
				row["P1856_2_420"] = base.DataReader[oi++];
				row["P1856_2_422"] = base.DataReader[oi++];
				row["P1856_2_30"] = base.DataReader[oi++];
				row["P1856_2_31"] = base.DataReader[oi++];
				row["P1856_2_32"] = base.DataReader[oi++];
				row["P1856_2_34"] = base.DataReader[oi++];
				row["P1856_2_35"] = base.DataReader[oi++];
				row["P1856_2_36"] = base.DataReader[oi++];
				row["P1856_2_37"] = base.DataReader[oi++];
				row["P1856_2_38"] = base.DataReader[oi++];
				row["P1856_2_345"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
				oi++;
				row["P1856_2_41"] = base.DataReader[oi++];
				row["P1856_2_346"] = base.DataReader[oi++];
				row["P1856_2_42"] = base.DataReader[oi++];
				row["P1856_2_43"] = base.DataReader[oi++];
				row["P1856_2_45"] = base.DataReader[oi++];
				row["P1856_2_47"] = base.DataReader[oi++];
				row["P1856_2_445"] = base.DataReader[oi++];
				row["P1856_2_446"] = base.DataReader[oi++];
				row["P1856_2_413"] = base.DataReader[oi++];
				row["P1856_2_414"] = base.DataReader[oi++];
				row["P1856_2_415"] = base.DataReader[oi++];
				row["P1856_2_416"] = base.DataReader[oi++];
				row["P1856_2_50"] = base.DataReader[oi++];
				row["P1856_2_51"] = base.DataReader[oi++];
				row["P1856_2_52"] = base.DataReader[oi++];
				row["P1856_2_53"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
				oi++;
				row["P1856_2_54"] = base.DataReader[oi++];
				row["P1856_2_55"] = base.DataReader[oi++];
				row["P1856_2_56"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
				oi++;
				row["P1856_2_57"] = base.DataReader[oi++];
				row["P1856_2_58"] = base.DataReader[oi++];
				row["P1856_2_59"] = base.DataReader[oi++];
				row["P1856_2_60"] = base.DataReader[oi++];
				row["P1856_2_61"] = base.DataReader[oi++];
				row["P1856_2_62"] = base.DataReader[oi++];
				row["P1856_2_63"] = base.DataReader[oi++];
				row["P1856_2_64"] = base.DataReader[oi++];
				row["P1856_2_242"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
				oi++;
				result.Rows.Add(row);
				ib++;
			}
			// Closing releases the shared reader for later commands.
			base.DataReader.Close();
			return result;
		}
		/// <summary>
		/// 获取记录总数
		/// </summary>
		/// <param name="condition">筛选记录的条件,SQL中的WHERE关键字后面的表达式</param>
		/// <returns>记录总数</returns>
		public int GetRecordCount(string condition)
		{
			// This builds the same WHERE text and join as List, so the count matches what List
			// returns without paging. A change to the condition handling in one method must be
			// made in the other.
			base.Command.Parameters.Clear();
			string jo = string.Empty, io = string.Empty;
			StringBuilder sql = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				Match match = null;
				sql.Append(" WHERE P1856_2_65 LIKE '%|" + base.Lang + "|%' AND ");
				sql.Append("(" + condition + ")");
				match = Regex.Match(sql.ToString(), @"(?<=(^|\s|\())P1856_2_66\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					sql.Remove(match.Index, match.Length);
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "0")
						sql.Insert(match.Index, "P1856_2_59>0");
					else
						sql.Insert(match.Index, "P1856_2_59=0");
				}
				match = Regex.Match(sql.ToString(), @"(?<=(^|\s|\())P1856_2_67\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					sql.Remove(match.Index, match.Length);
					if (match.Groups["v"].Value.ToLower() == "true" || match.Groups["v"].Value == "0")
						sql.Insert(match.Index, "P1856_2_60>0");
					else
						sql.Insert(match.Index, "P1856_2_60=0");
				}
				base.ParseCondition(sql, "g");
				match = Regex.Match(sql.ToString(), @"(?<=(^|\s|\())P1856_2_68\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					sql.Remove(match.Index, match.Length);
					object value = null;
					if (match.Groups["InnerID"].Success)
					{
						value = match.Groups["InnerID"].Value;
					}
					else
					{
						string sta = match.Groups["Guid"].Value;
						if (sta.StartsWith("{") || sta.StartsWith("'"))
							sta = sta.Substring(1, sta.Length - 2);
						bool hostType = (base.Connection.ConnectionString.IndexOf("SQLOLEDB", StringComparison.InvariantCultureIgnoreCase) != -1);
						if (hostType) sta = "'" + sta + "'"; else sta = "{" + sta + "}";
						base.Command.CommandText = "SELECT " + base.MapColumn("P1856_6_112") + " FROM " + base.MapTable("O1856_6") + " WHERE " + base.MapColumn("P1856_6_111") + "=" + sta;
						value = base.Command.ExecuteScalar();
					}
					jo += "(";
					io += " INNER JOIN " + base.MapTable("O1856_6") + " AS gc ON gc." + base.MapColumn("P1856_6_111") + "=g." + base.MapColumn("P1856_2_27") + ")";
					sql.Insert(match.Index, "(gc." + base.MapColumn("P1856_6_112") + "=" + value + " OR gc." + base.MapColumn("P1856_6_121") + " LIKE '%." + value + "' OR gc." + base.MapColumn("P1856_6_121") + " LIKE '%." + value + ".%')");
				}
			}
			else
			{
				sql.Append(" WHERE g." + base.MapColumn("P1856_2_65") + " LIKE '%|" + base.Lang + "|%'");
			}
			if (base.CheckRight)
			{
				Dictionary<string, string> user = base.Manager.User;
				if (user != null)
				{
					if (user["Namespace"] == "CalbeRio.SystemModule")
					{
						if (Convert.ToBoolean(user["HasSelfLimitation"]))
						{
							if (sql.Length > 0) sql.Append(" AND ");
							sql.Append("g." + base.MapColumn("P1856_2_53") + "=?");
							base.Command.Parameters.Add("@P1856_2_53", base.MapType("P1856_2_53")).Value = new Guid(user["ID"]);
						}
					}
					else if (Convert.ToBoolean(base.Manager.Instances.Select("P1810_3_56=" + base.InstanceID)[0]["P1810_3_452"]))
					{
						if (sql.Length > 0) sql.Append(" AND ");
						sql.Append("(");
						string[] groups = user["SubInstancesOf" + base.InstanceID].Split(';');
						for (int i = 0; i < groups.Length; i++)
						{
							string group = groups[i];
							string[] g = group.Split('|');
							if (i > 0)
								sql.Append(" OR ");
							sql.Append("g." + base.MapColumn("P1856_2_242") + "=?");
							base.Command.Parameters.Add("@P1856_2_242", base.MapType("P1856_2_242")).Value = new Guid(g[0]);
						}
						sql.Append(")");
					}
					else
					{
						if (sql.Length > 0) sql.Append(" AND ");
						sql.Append("g." + base.MapColumn("P1856_2_53") + "=?");
						base.Command.Parameters.Add("@P1856_2_53", base.MapType("P1856_2_53")).Value = new Guid(user["ID"]);
					}
				}
			}
			// COUNT(*) uses the same jo/io join wrapping and clause text as List, without any
			// sort.
			base.Command.CommandText = "SELECT COUNT(*) FROM " + jo + base.MapTable("O1856_2") + " AS g" + io + sql;
			return Convert.ToInt32(base.Command.ExecuteScalar());
		}
		/// <summary>
		/// 根据商品ID增加商品点击数
		/// </summary>
		/// <param name="id">商品ID</param>
		public void IncrementHitCount(int id)
		{
			// The counter is raised inside one UPDATE rather than being read and written back
			// here; an unknown id changes no row.
			base.Command.Parameters.Clear();
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25")).Value = id;
			base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_58") + "=" + base.MapColumn("P1856_2_58") + "+1 WHERE " + base.MapColumn("P1856_2_25") + "=?";
			base.Command.ExecuteNonQuery();
		}
		/// <summary>
		/// 根据商品ID增加好评数
		/// </summary>
		/// <param name="id">商品ID</param>
		public void IncrementUp(int id)
		{
			// This follows the same single-UPDATE pattern as IncrementHitCount, applied to
			// P1856_2_61.
			base.Command.Parameters.Clear();
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25")).Value = id;
			base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_61") + "=" + base.MapColumn("P1856_2_61") + "+1 WHERE " + base.MapColumn("P1856_2_25") + "=?";
			base.Command.ExecuteNonQuery();
		}
		/// <summary>
		/// 根据商品ID增加差评数
		/// </summary>
		/// <param name="id">商品ID</param>
		public void IncrementDown(int id)
		{
			// This follows the same single-UPDATE pattern as IncrementHitCount, applied to
			// P1856_2_62.
			base.Command.Parameters.Clear();
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25")).Value = id;
			base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_62") + "=" + base.MapColumn("P1856_2_62") + "+1 WHERE " + base.MapColumn("P1856_2_25") + "=?";
			base.Command.ExecuteNonQuery();
		}
		/// <summary>
		/// 根据商品ID获取点击数
		/// </summary>
		/// <param name="id">商品ID</param>
		public int GetHitCount(int id)
		{
			base.Command.Parameters.Clear();
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25")).Value = id;
			base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_58") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
			// Convert.ToInt32 maps the null returned for a missing id to 0.
			return Convert.ToInt32(base.Command.ExecuteScalar());
		}
		/// <summary>
		/// 根据商品ID获取好评数
		/// </summary>
		/// <param name="id">商品ID</param>
		public int GetUp(int id)
		{
			base.Command.Parameters.Clear();
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25")).Value = id;
			base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_61") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
			// This reads P1856_2_61; a missing id gives 0 through Convert.ToInt32.
			return Convert.ToInt32(base.Command.ExecuteScalar());
		}
		/// <summary>
		/// 根据商品ID获取差评数
		/// </summary>
		/// <param name="id">商品ID</param>
		public int GetDown(int id)
		{
			base.Command.Parameters.Clear();
			base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25")).Value = id;
			base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_62") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_25") + "=?";
			// This reads P1856_2_62; a missing id gives 0 through Convert.ToInt32.
			return Convert.ToInt32(base.Command.ExecuteScalar());
		}
		/// <summary>
		/// 对栏目ID、商品名称、商品简介、商品图片、缩略图进行批量替换
		/// </summary>
		/// <param name="property">属性名称</param>
		/// <param name="from">被替换的内容</param>
		/// <param name="to">替换后的内容</param>
		public void Replace(string property, string from, string to)
		{
			// Only the five case labels do anything; any other property name leaves the table
			// unchanged.
			switch (property)
			{
				case "CategoryID":
					base.Command.Parameters.Clear();
					// The parameter holding Guid(to) is added first and kept. After the read, it
					// binds to the first ? of the UPDATE and so supplies the new P1856_2_27 value.
					base.Command.Parameters.Add("@P1856_6_111", base.MapType("P1856_6_111")).Value = new Guid(to);
					base.Command.CommandText = "SELECT " + base.MapColumn("P1856_6_114", base.Lang) + "," + base.MapColumn("P1856_6_426") + "," + base.MapColumn("P1856_6_427") + "," + base.MapColumn("P1856_6_428") + "," + base.MapColumn("P1856_6_429") + " FROM " + base.MapTable("O1856_6") + " WHERE " + base.MapColumn("P1856_6_111") + "=?";
					base.DataReader = base.Command.ExecuteReader();
					// Read is not checked, so to must name an existing O1856_6 row.
					base.DataReader.Read();
					object title = base.DataReader[0];
					object keywords = base.DataReader[1];
					object description = base.DataReader[2];
					object auxiliaryKeywords = base.DataReader[3];
					object auxiliaryDescription = base.DataReader[4];
					// The reader is closed before the same Command runs the UPDATE.
					base.DataReader.Close();
					base.Command.Parameters.Add("@P1856_2_70", base.MapType("P1856_2_70")).Value = title;
					base.Command.Parameters.Add("@P1856_2_439", base.MapType("P1856_2_439")).Value = keywords;
					base.Command.Parameters.Add("@P1856_2_418", base.MapType("P1856_2_418")).Value = description;
					base.Command.Parameters.Add("@P1856_2_417", base.MapType("P1856_2_417")).Value = auxiliaryKeywords;
					base.Command.Parameters.Add("@P1856_2_419", base.MapType("P1856_2_419")).Value = auxiliaryDescription;
					base.Command.Parameters.Add("@P1856_2_27", base.MapType("P1856_2_27")).Value = new Guid(from);
					// Bound by position: Guid(to), the five values read above, then Guid(from) for
					// the WHERE. Every row whose P1856_2_27 equals from is moved to to and takes
					// the five copied values, the first of them in the current Lang's column.
					base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_27") + "=?," + base.MapColumn("P1856_2_70", base.Lang) + "=?," + base.MapColumn("P1856_2_439") + "=?," + base.MapColumn("P1856_2_418") + "=?," + base.MapColumn("P1856_2_417") + "=?," + base.MapColumn("P1856_2_419") + "=? WHERE " + base.MapColumn("P1856_2_27") + "=?";
					base.Command.ExecuteNonQuery();
					break;
				case "Name":
					base.Command.Parameters.Clear();
					// The search text is bound to the LIKE, and this same parameter later carries
					// each rewritten value into the UPDATE.
					base.Command.Parameters.Add("@P1856_2_30", base.MapType("P1856_2_30")).Value = from;
					OleDbDataAdapter nameAdapter = new OleDbDataAdapter();
					nameAdapter.SelectCommand = base.Command;
					DataTable nameTable = new DataTable();
					base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_30", base.Lang) + "," + base.MapColumn("P1856_2_25") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_30", base.Lang) + " LIKE '%' + ? + '%'";
					// Rows are loaded into a DataTable first, so no reader is open while the
					// updates run on the same Command.
					nameAdapter.Fill(nameTable);
					// The id parameter is added after the fill, so the SELECT has only one
					// parameter for its single ?.
					base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25"));
					foreach (DataRow row in nameTable.Rows)
					{
						// Every occurrence of from in the row's text is replaced with to. Example:
						// with from "old" and to "new", "old red old" becomes "new red new".
						base.Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
						base.Command.Parameters[1].Value = row[1];
						base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_30", base.Lang) + "=? WHERE " + base.MapColumn("P1856_2_25") + "=?";
						base.Command.ExecuteNonQuery();
					}
					break;
				case "Description":
					base.Command.Parameters.Clear();
					// This search parameter is typed VarWChar directly instead of through MapType,
					// and it also carries the rewritten value in the UPDATE.
					base.Command.Parameters.Add("@P1856_2_45", OleDbType.VarWChar).Value = from;
					OleDbDataAdapter descriptionAdapter = new OleDbDataAdapter();
					descriptionAdapter.SelectCommand = base.Command;
					DataTable descriptionTable = new DataTable();
					base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_45", base.Lang) + "," + base.MapColumn("P1856_2_25") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_45", base.Lang) + " LIKE '%' + ? + '%'";
					descriptionAdapter.Fill(descriptionTable);
					base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25"));
					foreach (DataRow row in descriptionTable.Rows)
					{
						base.Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
						base.Command.Parameters[1].Value = row[1];
						base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_45", base.Lang) + "=? WHERE " + base.MapColumn("P1856_2_25") + "=?";
						base.Command.ExecuteNonQuery();
					}
					break;
				case "Picture":
					base.Command.Parameters.Clear();
					// The same search-then-rewrite pattern is applied to P1856_2_42, which is not
					// chosen by Lang.
					base.Command.Parameters.Add("@P1856_2_42", base.MapType("P1856_2_42")).Value = from;
					OleDbDataAdapter pictureAdapter = new OleDbDataAdapter();
					pictureAdapter.SelectCommand = base.Command;
					DataTable pictureTable = new DataTable();
					base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_42") + "," + base.MapColumn("P1856_2_25") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_42") + " LIKE '%' + ? + '%'";
					pictureAdapter.Fill(pictureTable);
					base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25"));
					foreach (DataRow row in pictureTable.Rows)
					{
						base.Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
						base.Command.Parameters[1].Value = row[1];
						base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_42") + "=? WHERE " + base.MapColumn("P1856_2_25") + "=?";
						base.Command.ExecuteNonQuery();
					}
					break;
				case "Thumbnail":
					base.Command.Parameters.Clear();
					// The same search-then-rewrite pattern is applied to P1856_2_43, which is not
					// chosen by Lang.
					base.Command.Parameters.Add("@P1856_2_43", base.MapType("P1856_2_43")).Value = from;
					OleDbDataAdapter thumbnailAdapter = new OleDbDataAdapter();
					thumbnailAdapter.SelectCommand = base.Command;
					DataTable thumbnailTable = new DataTable();
					base.Command.CommandText = "SELECT " + base.MapColumn("P1856_2_43") + "," + base.MapColumn("P1856_2_25") + " FROM " + base.MapTable("O1856_2") + " WHERE " + base.MapColumn("P1856_2_43") + " LIKE '%' + ? + '%'";
					thumbnailAdapter.Fill(thumbnailTable);
					base.Command.Parameters.Add("@P1856_2_25", base.MapType("P1856_2_25"));
					foreach (DataRow row in thumbnailTable.Rows)
					{
						base.Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
						base.Command.Parameters[1].Value = row[1];
						base.Command.CommandText = "UPDATE " + base.MapTable("O1856_2") + " SET " + base.MapColumn("P1856_2_43") + "=? WHERE " + base.MapColumn("P1856_2_25") + "=?";
						base.Command.ExecuteNonQuery();
					}
					break;
			}
		}
		#endregion
	}
}
