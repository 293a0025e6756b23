/*
 * Goods.Pictures reads and writes rows of the table mapped from O1856_29, using the same inherited
 * Command and DataReader pattern as Goods. Parameters are cleared, SQL is built with positional ?
 * marks, and parameters are added in that order. Unlike Goods, it has no language tag, no
 * flag-to-ordinal handling and no string lookup in Get. With CheckRight set, Get, Modify, Delete,
 * List and GetRecordCount add a clause only for users outside CalbeRio.SystemModule whose instance
 * has P1810_3_452 true, limiting P1856_29_243 to that user's groups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;

namespace ElleRex.GoodsModule.OleDb
{
	public partial class Goods
	{
		/// <summary>
		/// 数据库操作 - 商品图片
		/// </summary>
		public class Pictures : CalbeRio.OleDbBase, ElleRex.GoodsModule.Dal.Goods.IPictures, CalbeRio.IDalBase
		{
			#region 属性
			/// <summary>
			/// These explicit IDalBase members only forward to the base class, so the interface and
			/// the class share one Manager, Lang and CheckRight.
			/// </summary>
			CalbeRio.IManager CalbeRio.IDalBase.Manager
			{
				get { return base.Manager; }
				set { base.Manager = value; }
			}
			string CalbeRio.IDalBase.Lang
			{
				get { return base.Lang; }
				set { base.Lang = value; }
			}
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
				// The shared Command may hold parameters from another call, so it is cleared
				// before the guid is bound to the single ?.
				base.Command.Parameters.Clear();
				base.Command.Parameters.Add("@P1856_29_20", base.MapType("P1856_29_20")).Value = guid;
				base.Command.CommandText = "SELECT " + base.MapColumn("P1856_29_21") + " FROM " + base.MapTable("O1856_29") + " WHERE " + base.MapColumn("P1856_29_20") + "=?";
				object value = base.Command.ExecuteScalar();
				// ExecuteScalar gives null when no row matches, so an unknown guid maps to 0.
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
				base.Command.Parameters.Add("@P1856_29_21", base.MapType("P1856_29_21")).Value = id;
				base.Command.CommandText = "SELECT " + base.MapColumn("P1856_29_20") + " FROM " + base.MapTable("O1856_29") + " WHERE " + base.MapColumn("P1856_29_21") + "=?";
				object value = base.Command.ExecuteScalar();
				// A missing inner ID gives null, which becomes Guid.Empty.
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
				// The SELECT order here is the index order used when the row is read below.
				Dictionary<string, object> item = new Dictionary<string, object>();
				StringBuilder sql = new StringBuilder("SELECT TOP 1");
				sql.Append(" " + base.MapColumn("P1856_29_20"));
				sql.Append("," + base.MapColumn("P1856_29_21"));
				sql.Append("," + base.MapColumn("P1856_29_22"));
				sql.Append("," + base.MapColumn("P1856_29_423"));
				sql.Append("," + base.MapColumn("P1856_29_23"));
				sql.Append("," + base.MapColumn("P1856_29_444"));
				sql.Append("," + base.MapColumn("P1856_29_243"));
				sql.Append(" FROM " + base.MapTable("O1856_29"));
				// A Guid selects by P1856_29_20; any other value, including a string, is bound as
				// P1856_29_21.
				if (id is Guid)
				{
					sql.Append(" WHERE " + base.MapColumn("P1856_29_20") + "=?");
					base.Command.Parameters.Clear();
					base.Command.Parameters.Add("@P1856_29_20", base.MapType("P1856_29_20")).Value = id;
				}
				else
				{
					sql.Append(" WHERE " + base.MapColumn("P1856_29_21") + "=?");
					base.Command.Parameters.Clear();
					base.Command.Parameters.Add("@P1856_29_21", base.MapType("P1856_29_21")).Value = id;
				}
				// Only the group branch adds a clause: when the instance row has P1810_3_452 true,
				// rows must have P1856_29_243 among the user's groups. System-module users and
				// users without the group setting get no added clause.
				if (base.CheckRight)
				{
					Dictionary<string, string> user = base.Manager.User;
					if (user != null)
					{
						if (user["Namespace"] == "CalbeRio.SystemModule")
						{
							if (Convert.ToBoolean(user["HasSelfLimitation"]))
							{
							}
						}
						else if (Convert.ToBoolean(base.Manager.Instances.Select("P1810_3_56=" + base.InstanceID)[0]["P1810_3_452"]))
						{
							sql.Append(" AND (");
							// Each ';'-separated group contributes the Guid before its first '|'.
							// Example: "A|x;B|y" gives (P1856_29_243=? OR P1856_29_243=?) bound to
							// A and then B.
							string[] groups = user["SubInstancesOf" + base.InstanceID].Split(';');
							for (int i = 0; i < groups.Length; i++)
							{
								string group = groups[i];
								string[] g = group.Split('|');
								if (i > 0)
									sql.Append(" OR ");
								sql.Append(base.MapColumn("P1856_29_243") + "=?");
								base.Command.Parameters.Add("@P1856_29_243", base.MapType("P1856_29_243")).Value = new Guid(g[0]);
							}
							sql.Append(")");
						}
					}
				}
				base.Command.CommandText = sql.ToString();
				base.DataReader = base.Command.ExecuteReader();
				// When no row remains, because of the key or the group filter, the reader is
				// closed and null is returned.
				if (!base.DataReader.HasRows)
				{
					base.DataReader.Close();
					return null;
				}
				else
				{
					base.DataReader.Read();
					int oi = 0;
					item["P1856_29_20"] = base.DataReader[oi++];
					item["P1856_29_21"] = base.DataReader[oi++];
					item["P1856_29_22"] = base.DataReader[oi++];
					item["P1856_29_423"] = base.DataReader[oi++];
					item["P1856_29_23"] = base.DataReader[oi++];
					item["P1856_29_444"] = base.DataReader[oi++];
					// DBNull in P1856_29_243 becomes Guid.Empty; the other columns keep
					// DBNull.Value.
					item["P1856_29_243"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
					oi++;
					base.DataReader.Close();
					return item;
				}
			}
			/// <summary>
			/// 添加新记录
			/// </summary>
			/// <param name="item">新记录内容</param>
			public void Add(Dictionary<string, object> item)
			{
				// Fields go in as the caller gives them; nothing is computed or tagged before
				// PrepareParameters fills the column and value lists.
				base.Command.Parameters.Clear();
				StringBuilder oc = new StringBuilder();
				StringBuilder ov = new StringBuilder();
				base.PrepareParameters(oc, ov, item);
				base.Command.CommandText = "INSERT INTO " + base.MapTable("O1856_29") + "(" + oc + ") VALUES(" + ov + ")";
				base.Command.ExecuteNonQuery();
			}
			/// <summary>
			/// 修改现存记录
			/// </summary>
			/// <param name="id">记录ID</param>
			/// <param name="changes">需要修改的内容</param>
			public void Modify(int id, Dictionary<string, object> changes)
			{
				StringBuilder sql = new StringBuilder("UPDATE " + base.MapTable("O1856_29") + " SET ");
				base.Command.Parameters.Clear();
				// The SET parameters come first, then the id, then any group parameters, matching
				// the order of the ? marks.
				base.PrepareParameters(sql, changes);
				base.Command.Parameters.Add("@P1856_29_21", base.MapType("P1856_29_21")).Value = id;
				sql.Append(" WHERE " + base.MapColumn("P1856_29_21") + "=?");
				// Rows outside the user's groups are not updated, and no error is raised.
				if (base.CheckRight)
				{
					Dictionary<string, string> user = base.Manager.User;
					if (user != null)
					{
						if (user["Namespace"] == "CalbeRio.SystemModule")
						{
							if (Convert.ToBoolean(user["HasSelfLimitation"]))
							{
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
								sql.Append(base.MapColumn("P1856_29_243") + "=?");
								base.Command.Parameters.Add("@P1856_29_243", base.MapType("P1856_29_243")).Value = new Guid(g[0]);
							}
							sql.Append(")");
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
				base.Command.Parameters.Clear();
				base.Command.Parameters.Add("@P1856_29_21", base.MapType("P1856_29_21")).Value = id;
				// Delete adds the same group clause, so an unknown id, or a row outside the
				// groups, deletes nothing.
				StringBuilder sql = new StringBuilder("DELETE FROM " + base.MapTable("O1856_29") + " WHERE " + base.MapColumn("P1856_29_21") + "=?");
				if (base.CheckRight)
				{
					Dictionary<string, string> user = base.Manager.User;
					if (user != null)
					{
						if (user["Namespace"] == "CalbeRio.SystemModule")
						{
							if (Convert.ToBoolean(user["HasSelfLimitation"]))
							{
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
								sql.Append(base.MapColumn("P1856_29_243") + "=?");
								base.Command.Parameters.Add("@P1856_29_243", base.MapType("P1856_29_243")).Value = new Guid(g[0]);
							}
							sql.Append(")");
						}
					}
				}
				base.Command.CommandText = sql.ToString();
				base.Command.ExecuteNonQuery();
			}
			/// <summary>
			/// 获取列表
			/// </summary>
			/// <param name="page">获取第几页的记录</param>
			/// <param name="pageSize">每页记录数</param>
			/// <param name="condition">筛选记录的条件,SQL中的WHERE关键字后面的表达式</param>
			/// <param name="sort">排序的表达式</param>
			/// <returns>记录列表</returns>
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				// Result columns are typed by MapCSType and filled by name.
				DataTable result = new DataTable();
				result.Columns.Add("P1856_29_20", base.MapCSType("P1856_29_20"));
				result.Columns.Add("P1856_29_21", base.MapCSType("P1856_29_21"));
				result.Columns.Add("P1856_29_22", base.MapCSType("P1856_29_22"));
				result.Columns.Add("P1856_29_423", base.MapCSType("P1856_29_423"));
				result.Columns.Add("P1856_29_23", base.MapCSType("P1856_29_23"));
				result.Columns.Add("P1856_29_444", base.MapCSType("P1856_29_444"));
				result.Columns.Add("P1856_29_243", base.MapCSType("P1856_29_243"));
				base.Command.Parameters.Clear();
				StringBuilder sql = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					// No language filter applies here. The condition is passed to ParseCondition
					// with an empty alias because this query has no join.
					sql.Append(" WHERE (" + condition + ")");
					base.ParseCondition(sql, "");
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
								sql.Append(base.MapColumn("P1856_29_243") + "=?");
								base.Command.Parameters.Add("@P1856_29_243", base.MapType("P1856_29_243")).Value = new Guid(g[0]);
							}
							sql.Append(")");
						}
					}
				}
				// A caller-supplied sort goes through ParseSort; by default, the highest
				// P1856_29_21 comes first.
				if (!string.IsNullOrEmpty(sort))
					sort = " ORDER BY " + base.ParseSort(sort, "");
				else
					sort = " ORDER BY " + base.MapColumn("P1856_29_21") + " DESC";
				StringBuilder sqlSelect = new StringBuilder("SELECT");
				// TOP page*pageSize fetches rows up to the end of the wanted page. Example: page 2
				// with pageSize 5 selects TOP 10.
				if (page > 0 && pageSize > 0)
					sqlSelect.Append(" TOP " + (page * pageSize));
				sqlSelect.Append(" " + base.MapColumn("P1856_29_20"));
				sqlSelect.Append("," + base.MapColumn("P1856_29_21"));
				sqlSelect.Append("," + base.MapColumn("P1856_29_22"));
				sqlSelect.Append("," + base.MapColumn("P1856_29_423"));
				sqlSelect.Append("," + base.MapColumn("P1856_29_23"));
				sqlSelect.Append("," + base.MapColumn("P1856_29_444"));
				sqlSelect.Append("," + base.MapColumn("P1856_29_243"));
				sqlSelect.Append(" FROM " + base.MapTable("O1856_29"));
				sqlSelect.Append(sql + sort);
				base.Command.CommandText = sqlSelect.ToString();
				int ob = 0, ib = 0; int start = (page - 1) * pageSize;
				base.DataReader = base.Command.ExecuteReader();
				while (base.DataReader.Read())
				{
					// Unlike Goods.List, paging is skipped only for pageSize -1. With pageSize 0,
					// start is 0 and the first row meets ib == pageSize, so the result is empty.
					// With page 2 and pageSize 5, five rows are skipped and five are kept.
					if (pageSize != -1)
					{
						if (ob < start)
						{
							ob++;
							continue;
						}
						if (ib == pageSize) break;
					}
					DataRow row = result.NewRow();
					int oi = 0;
					row["P1856_29_20"] = base.DataReader[oi++];
					row["P1856_29_21"] = base.DataReader[oi++];
					row["P1856_29_22"] = base.DataReader[oi++];
					row["P1856_29_423"] = base.DataReader[oi++];
					row["P1856_29_23"] = base.DataReader[oi++];
					row["P1856_29_444"] = base.DataReader[oi++];
					// DBNull in P1856_29_243 becomes Guid.Empty, as in Get.
					row["P1856_29_243"] = (base.DataReader[oi] != DBNull.Value) ? base.DataReader[oi] : Guid.Empty;
					oi++;
					result.Rows.Add(row);
					ib++;
				}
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
				// The count is built from the same condition and group clause as List, so it
				// matches List's rows without paging.
				base.Command.Parameters.Clear();
				StringBuilder sql = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
					sql.Append(" WHERE (" + condition + ")");
					base.ParseCondition(sql, "");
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
								sql.Append(base.MapColumn("P1856_29_243") + "=?");
								base.Command.Parameters.Add("@P1856_29_243", base.MapType("P1856_29_243")).Value = new Guid(g[0]);
							}
							sql.Append(")");
						}
					}
				}
				base.Command.CommandText = "SELECT COUNT(*) FROM " + base.MapTable("O1856_29") + sql;
				return Convert.ToInt32(base.Command.ExecuteScalar());
			}
			#endregion
		}
	}
}
