/*
 * Reads and writes two database tables through an OLE DB command and data reader inherited from
 * CalbeRio.OleDbBase. StockIn works on the table mapped from O2295_2, and its nested Detail class
 * works on O2295_3 with the same set of methods. Rows are found either by a Guid-typed column or
 * by an int column, and the two lookup methods convert one key to the other. Each method clears
 * the shared Command's parameters, builds SQL with positional ? placeholders, runs it, and closes
 * the shared DataReader before returning. Add and Modify write a pipe-delimited list of Lang
 * values into each row, and List and GetRecordCount return only rows whose list contains the
 * current Lang.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
namespace ElleRex.WarehouseModule.OleDb
{
	/// <summary>
	/// In O2295_2, P2295_2_21 is the column compared with a Guid, P2295_2_22 is the int key, and
	/// P2295_2_33 holds the Lang list. Get and List both read thirteen columns in the same order.
	/// </summary>
	public class StockIn: CalbeRio.OleDbBase, ElleRex.WarehouseModule.Dal.IStockIn
	{
		/// <summary>
		/// ExecuteScalar gives null when no row matches, so an unknown Guid returns 0.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2295_2_21", MapType("P2295_2_21")).Value = guid;
			// OLE DB binds ? placeholders by position, not by the "@..." parameter name, so each
			// query here has exactly one parameter for its one placeholder.
			Command.CommandText = "SELECT " + MapColumn("P2295_2_22") + " FROM " + MapTable("O2295_2") + " WHERE " + MapColumn("P2295_2_21") + "=?";
			object value = Command.ExecuteScalar();
			if (value == null)
				return 0;
			else
				return (int)value;
		}	
		
		/// <summary>
		/// An unknown id returns Guid.Empty. The id is typed object, so the value is passed to the
		/// provider exactly as the caller gave it.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2295_2_22", MapType("P2295_2_22")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2295_2_21") + " FROM " + MapTable("O2295_2") + " WHERE " + MapColumn("P2295_2_22") + "=?";
			object value = Command.ExecuteScalar();
			if (value == null)
				return Guid.Empty;
			else
				return (Guid)value;
		}
		
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			// TOP 1 keeps the result to a single row even if the key column were to match several.
			StringBuilder sqlText = new StringBuilder("SELECT TOP 1");
			sqlText.Append(" "+MapColumn("P2295_2_21"));
			sqlText.Append(","+MapColumn("P2295_2_22"));
			sqlText.Append(","+MapColumn("P2295_2_48"));
			sqlText.Append(","+MapColumn("P2295_2_23"));
			sqlText.Append(","+MapColumn("P2295_2_24"));
			sqlText.Append(","+MapColumn("P2295_2_25"));
			sqlText.Append(","+MapColumn("P2295_2_26"));
			sqlText.Append(","+MapColumn("P2295_2_27"));
			sqlText.Append(","+MapColumn("P2295_2_28"));
			sqlText.Append(","+MapColumn("P2295_2_29"));
			sqlText.Append(","+MapColumn("P2295_2_30"));
			sqlText.Append(","+MapColumn("P2295_2_31"));
			sqlText.Append(","+MapColumn("P2295_2_32"));
			sqlText.Append(" FROM "+MapTable("O2295_2"));			
			// A Guid id searches P2295_2_21. Any other value, such as the int 42, searches
			// P2295_2_22.
			if(id is Guid)
			{
			    sqlText.Append(" WHERE " + MapColumn("P2295_2_21") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2295_2_21", MapType("P2295_2_21")).Value = id;
			}
			else
			{
			    sqlText.Append(" WHERE " + MapColumn("P2295_2_22") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2295_2_22", MapType("P2295_2_22")).Value = id;
			}
			Command.CommandText = sqlText.ToString();
			DataReader = Command.ExecuteReader();
			// When nothing matches, the method returns null rather than an empty dictionary. The
			// reader is closed first so the shared DataReader is free for the next call.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();
			int field;
			field = 0;
			// Values are read by position, so this order must match the SELECT list. Adding a
			// column means changing both lists.
			item["P2295_2_21"] = DataReader[field++];
			item["P2295_2_22"] = DataReader[field++];
			item["P2295_2_48"] = DataReader[field++];
			item["P2295_2_23"] = DataReader[field++];
			// A database null in P2295_2_24, P2295_2_27 or P2295_2_30 becomes Guid.Empty. Every
			// other column keeps DBNull.Value.
			item["P2295_2_24"] = (DataReader[field]==DBNull.Value)?Guid.Empty:DataReader[field]; field++;
			item["P2295_2_25"] = DataReader[field++];
			item["P2295_2_26"] = DataReader[field++];
			item["P2295_2_27"] = (DataReader[field]==DBNull.Value)?Guid.Empty:DataReader[field]; field++;
			item["P2295_2_28"] = DataReader[field++];
			item["P2295_2_29"] = DataReader[field++];
			item["P2295_2_30"] = (DataReader[field]==DBNull.Value)?Guid.Empty:DataReader[field]; field++;
			item["P2295_2_31"] = DataReader[field++];
			item["P2295_2_32"] = DataReader[field++];
			DataReader.Close();
			return item;
		}
		
		/// <summary>
		/// Changes the caller's dictionary by adding the Lang list entry. With Lang "x", the stored
		/// value is "|x|". If the dictionary already holds P2295_2_33, Dictionary.Add throws before
		/// any SQL runs.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
            item.Add("P2295_2_33", "|" + Lang + "|");
            StringBuilder sqlsub1 = new StringBuilder();
			StringBuilder sqlsub2 = new StringBuilder();
			Command.Parameters.Clear();
			// The two builders end up as the INSERT column list and the VALUES list, and the
			// parameters come from the entries of item.
			PrepareParameters(sqlsub1, sqlsub2, item);
			Command.CommandText = "INSERT INTO " + MapTable("O2295_2") + "(" + sqlsub1 + ") VALUES(" + sqlsub2 + ")";
			Command.ExecuteNonQuery();
		}		
		
		/// <summary>
		/// Reads the row's current Lang list first, so that saving in another language adds that
		/// language instead of replacing the list. For example, with stored "|x|" and Lang "y", the
		/// new value is "|x|y|". If "|y|" is already present, the list is left unchanged.
		/// </summary>
		public void Modify(int id,Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2295_2_22", MapType("P2295_2_22")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2295_2_33") + " FROM " + MapTable("O2295_2") + " WHERE " + MapColumn("P2295_2_22") + "=?";
			// An id with no row makes ExecuteScalar return null, so the ToString call throws
			// before any UPDATE runs.
			string existlang = Command.ExecuteScalar().ToString();
			if (!existlang.Contains("|" + Lang + "|"))
			    changes.Add("P2295_2_33", existlang + Lang + "|");
			StringBuilder sqlText = new StringBuilder("UPDATE " + MapTable("O2295_2") + " SET ");
			// Clears the id parameter of the SELECT above so that the SET values come first in the
			// parameter list.
			Command.Parameters.Clear();
			PrepareParameters(sqlText, changes);
			// The id must be added after PrepareParameters has added its parameters, because the
			// WHERE placeholder is the last ? in the statement.
			Command.Parameters.Add("@P2295_2_22", MapType("P2295_2_22")).Value = id;
			sqlText.Append(" WHERE " + MapColumn("P2295_2_22") + "=?");
			Command.CommandText = sqlText.ToString();
			Command.ExecuteNonQuery();
		}		
		
		public void Delete(int id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2295_2_22", MapType("P2295_2_22")).Value = id;
			// The number of affected rows is not checked, so deleting an unknown id finishes
			// silently.
			Command.CommandText = "DELETE FROM " + MapTable("O2295_2") + " WHERE " + MapColumn("P2295_2_22") + "=?";
			Command.ExecuteNonQuery();
		}
		
		/// <summary>
		/// Paging is done partly in SQL and partly here. TOP limits the rows to the end of the
		/// requested page, and the loop skips the rows of earlier pages. The DataTable's columns
		/// use the names from MapCSType's types, not the database names.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("P2295_2_21", MapCSType("P2295_2_21"));
			dataTable.Columns.Add("P2295_2_22", MapCSType("P2295_2_22"));
			dataTable.Columns.Add("P2295_2_48", MapCSType("P2295_2_48"));
			dataTable.Columns.Add("P2295_2_23", MapCSType("P2295_2_23"));
			dataTable.Columns.Add("P2295_2_24", MapCSType("P2295_2_24"));
			dataTable.Columns.Add("P2295_2_25", MapCSType("P2295_2_25"));
			dataTable.Columns.Add("P2295_2_26", MapCSType("P2295_2_26"));
			dataTable.Columns.Add("P2295_2_27", MapCSType("P2295_2_27"));
			dataTable.Columns.Add("P2295_2_28", MapCSType("P2295_2_28"));
			dataTable.Columns.Add("P2295_2_29", MapCSType("P2295_2_29"));
			dataTable.Columns.Add("P2295_2_30", MapCSType("P2295_2_30"));
			dataTable.Columns.Add("P2295_2_31", MapCSType("P2295_2_31"));
			dataTable.Columns.Add("P2295_2_32", MapCSType("P2295_2_32"));
			Command.Parameters.Clear();
			StringBuilder condSql = new StringBuilder();
			StringBuilder sql;
			if (!string.IsNullOrEmpty(condition))
			{
				// The caller's condition goes into the SQL text as given, wrapped in parentheses
				// so that an OR inside it stays under the Lang filter. ParseCondition then
				// receives the whole clause.
				condSql.Append(" WHERE P2295_2_33 LIKE '%|" + Lang + "|%' AND ");
				condSql.Append("("+condition+")");
				ParseCondition(condSql,"");
			}
			else
				condSql.Append(" WHERE "+MapColumn("P2295_2_33")+" LIKE '%|" + Lang + "|%'");
			// Without a sort, rows come in descending order of the int key.
			if (!string.IsNullOrEmpty(sort))
				sort=" ORDER BY "+ParseSort(sort,"");
			else
				sort=" ORDER BY "+MapColumn("P2295_2_22")+" DESC";
			sql = new StringBuilder("SELECT");
			// For example, page 3 with pageSize 10 adds TOP 30. If page or pageSize is not
			// positive, no TOP is added and all matching rows are read.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + (page * pageSize).ToString());
			sql.Append(" "+ MapColumn("P2295_2_21"));
			sql.Append(","+ MapColumn("P2295_2_22"));
			sql.Append(","+ MapColumn("P2295_2_48"));
			sql.Append(","+ MapColumn("P2295_2_23"));
			sql.Append(","+ MapColumn("P2295_2_24"));
			sql.Append(","+ MapColumn("P2295_2_25"));
			sql.Append(","+ MapColumn("P2295_2_26"));
			sql.Append(","+ MapColumn("P2295_2_27"));
			sql.Append(","+ MapColumn("P2295_2_28"));
			sql.Append(","+ MapColumn("P2295_2_29"));
			sql.Append(","+ MapColumn("P2295_2_30"));
			sql.Append(","+ MapColumn("P2295_2_31"));
			sql.Append(","+ MapColumn("P2295_2_32"));
			sql.Append(" FROM " + MapTable("O2295_2"));
			sql.Append(condSql + sort);
			Command.CommandText = sql.ToString();
			int recordCount = 0;
			int okCount = 0;
			// With page 3 and pageSize 10, from is 20. The loop skips 20 rows and then keeps at
			// most 10.
			int from = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 turns off both skipping and stopping, so every matching row is
				// returned.
				if (pageSize != -1)
				{
					if (recordCount < from)
					{
						recordCount++;
						continue;
					}
					// Stops once a full page has been collected. A pageSize of 0 stops at the
					// first row and returns an empty table.
					if (okCount == pageSize)
						break;
				}
				DataRow dataRow = dataTable.NewRow();
				int field = 0;
				dataRow["P2295_2_21"] = DataReader[field++];
				dataRow["P2295_2_22"] = DataReader[field++];
				dataRow["P2295_2_48"] = DataReader[field++];
				dataRow["P2295_2_23"] = DataReader[field++];
				dataRow["P2295_2_24"] = DataReader[field++];
				dataRow["P2295_2_25"] = DataReader[field++];
				dataRow["P2295_2_26"] = DataReader[field++];
				// Only P2295_2_27 and P2295_2_30 are converted from null to Guid.Empty here. Nulls
				// in the other columns stay DBNull in the row.
				dataRow["P2295_2_27"] = (DataReader[field]==DBNull.Value)?Guid.Empty:DataReader[field]; field++;
				dataRow["P2295_2_28"] = DataReader[field++];
				dataRow["P2295_2_29"] = DataReader[field++];
				dataRow["P2295_2_30"] = (DataReader[field]==DBNull.Value)?Guid.Empty:DataReader[field]; field++;
				dataRow["P2295_2_31"] = DataReader[field++];
				dataRow["P2295_2_32"] = DataReader[field++];
				dataTable.Rows.Add(dataRow);
				okCount++;
			}
			DataReader.Close();
			return dataTable;
		}
		
		/// <summary>
		/// Builds the same WHERE clause as List, so a count agrees with the rows that List pages
		/// through.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder condSql = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				condSql.Append(" WHERE P2295_2_33 LIKE '%|" + Lang + "|%' AND ");
				condSql.Append("("+condition+")");
				ParseCondition(condSql,"");
			}
			else
				condSql.Append(" WHERE "+MapColumn("P2295_2_33")+" LIKE '%|" + Lang + "|%'");
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2295_2") + condSql;
			// Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
			return Convert.ToInt32(Command.ExecuteScalar());
		}
	
		/// <summary>
		/// Follows the same pattern for O2295_3. P2295_3_34 is compared with a Guid, P2295_3_35 is
		/// the int key, and P2295_3_44 is the Lang list. Get and List copy all ten columns as read,
		/// with no Guid.Empty substitution.
		/// </summary>
		public class Detail: CalbeRio.OleDbBase, ElleRex.WarehouseModule.Dal.StockIn.IDetail
		{
			public int GetInnerIDFromGuid(Guid guid)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2295_3_34", MapType("P2295_3_34")).Value = guid;
				Command.CommandText = "SELECT " + MapColumn("P2295_3_35") + " FROM " + MapTable("O2295_3") + " WHERE " + MapColumn("P2295_3_34") + "=?";
				object value = Command.ExecuteScalar();
				// A missing row gives a null scalar, so an unknown Guid returns 0.
				if (value == null)
					return 0;
				else
					return (int)value;
			}	
			public Guid GetGuidFromInnerID(object id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2295_3_35", MapType("P2295_3_35")).Value = id;
				Command.CommandText = "SELECT " + MapColumn("P2295_3_34") + " FROM " + MapTable("O2295_3") + " WHERE " + MapColumn("P2295_3_35") + "=?";
				object value = Command.ExecuteScalar();
				if (value == null)
					return Guid.Empty;
				else
					return (Guid)value;
			}
			public Dictionary<string, object> Get(object id)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();
				StringBuilder sqlText = new StringBuilder("SELECT TOP 1");
				sqlText.Append(" "+MapColumn("P2295_3_34"));
				sqlText.Append(","+MapColumn("P2295_3_35"));
				sqlText.Append(","+MapColumn("P2295_3_36"));
				sqlText.Append(","+MapColumn("P2295_3_37"));
				sqlText.Append(","+MapColumn("P2295_3_38"));
				sqlText.Append(","+MapColumn("P2295_3_39"));
				sqlText.Append(","+MapColumn("P2295_3_40"));
				sqlText.Append(","+MapColumn("P2295_3_41"));
				sqlText.Append(","+MapColumn("P2295_3_42"));
				sqlText.Append(","+MapColumn("P2295_3_43"));
				sqlText.Append(" FROM "+MapTable("O2295_3"));			
				// A Guid id searches P2295_3_34. Any other value searches P2295_3_35.
				if(id is Guid)
				{
				    sqlText.Append(" WHERE " + MapColumn("P2295_3_34") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2295_3_34", MapType("P2295_3_34")).Value = id;
				}
				else
				{
				    sqlText.Append(" WHERE " + MapColumn("P2295_3_35") + "=?");
					Command.Parameters.Clear();
					Command.Parameters.Add("@P2295_3_35", MapType("P2295_3_35")).Value = id;
				}
				Command.CommandText = sqlText.ToString();
				DataReader = Command.ExecuteReader();
				// When nothing matches, the method returns null, and the reader is closed first.
				if (!DataReader.HasRows)
				{
					DataReader.Close();
					return null;
				}
				DataReader.Read();
				int field;
				field = 0;
				// These values are read by position and must follow the SELECT order above.
				item["P2295_3_34"] = DataReader[field++];
				item["P2295_3_35"] = DataReader[field++];
				item["P2295_3_36"] = DataReader[field++];
				item["P2295_3_37"] = DataReader[field++];
				item["P2295_3_38"] = DataReader[field++];
				item["P2295_3_39"] = DataReader[field++];
				item["P2295_3_40"] = DataReader[field++];
				item["P2295_3_41"] = DataReader[field++];
				item["P2295_3_42"] = DataReader[field++];
				item["P2295_3_43"] = DataReader[field++];
				DataReader.Close();
				return item;
			}
			
			public void  Add(Dictionary<string, object> item)
			{
				Command.Parameters.Clear();
				// Adds the Lang list "|" + Lang + "|" to the caller's dictionary. This throws if
				// the dictionary already has P2295_3_44.
				item.Add("P2295_3_44", "|" + Lang + "|");
				StringBuilder sqlsub1 = new StringBuilder();
				StringBuilder sqlsub2 = new StringBuilder();
				PrepareParameters(sqlsub1, sqlsub2, item);
				Command.CommandText = "INSERT INTO " + MapTable("O2295_3") + "(" + sqlsub1 + ") VALUES(" + sqlsub2 + ")";
				Command.ExecuteNonQuery();
			}
		
			public void  Modify(int id,Dictionary<string, object> changes)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2295_3_35", MapType("P2295_3_35")).Value = id;
				Command.CommandText = "SELECT " + MapColumn("P2295_3_44") + " FROM " + MapTable("O2295_3") + " WHERE " + MapColumn("P2295_3_35") + "=?";
				// An unknown id leaves ExecuteScalar with null, so this line throws before any
				// update. If the current Lang is missing from the list, it is appended, for
				// example "|x|" becomes "|x|y|".
				string existlang = Command.ExecuteScalar().ToString();
				if (!existlang.Contains("|" + Lang + "|"))
				    changes.Add("P2295_3_44", existlang + Lang + "|");
				StringBuilder sqlText = new StringBuilder("UPDATE " + MapTable("O2295_3") + " SET ");
				Command.Parameters.Clear();
				PrepareParameters(sqlText, changes);
				// Added last so that it binds to the WHERE placeholder, which follows every SET
				// placeholder.
				Command.Parameters.Add("@P2295_3_35", MapType("P2295_3_35")).Value = id;
				sqlText.Append(" WHERE " + MapColumn("P2295_3_35") + "=?");
				Command.CommandText = sqlText.ToString();
				Command.ExecuteNonQuery();
			}		
			
			public void Delete(int id)
			{
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2295_3_35", MapType("P2295_3_35")).Value = id;
				StringBuilder sqlText;
				sqlText = new StringBuilder("DELETE FROM " + MapTable("O2295_3") + " WHERE " + MapColumn("P2295_3_35") + "=?");
				Command.CommandText = sqlText.ToString();
				Command.ExecuteNonQuery();
			}
		
			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				DataTable dataTable = new DataTable();
				dataTable.Columns.Add("P2295_3_34", MapCSType("P2295_3_34"));
				dataTable.Columns.Add("P2295_3_35", MapCSType("P2295_3_35"));
				dataTable.Columns.Add("P2295_3_36", MapCSType("P2295_3_36"));
				dataTable.Columns.Add("P2295_3_37", MapCSType("P2295_3_37"));
				dataTable.Columns.Add("P2295_3_38", MapCSType("P2295_3_38"));
				dataTable.Columns.Add("P2295_3_39", MapCSType("P2295_3_39"));
				dataTable.Columns.Add("P2295_3_40", MapCSType("P2295_3_40"));
				dataTable.Columns.Add("P2295_3_41", MapCSType("P2295_3_41"));
				dataTable.Columns.Add("P2295_3_42", MapCSType("P2295_3_42"));
				dataTable.Columns.Add("P2295_3_43", MapCSType("P2295_3_43"));
				Command.Parameters.Clear();
				StringBuilder condSql = new StringBuilder();
				StringBuilder sql;
				if (!string.IsNullOrEmpty(condition))
				{
				    // The raw condition is wrapped in parentheses under the Lang filter before
				    // ParseCondition processes the clause.
				    condSql.Append(" WHERE P2295_3_44 LIKE '%|" + Lang + "|%' AND ");
				    condSql.Append("("+condition+")");
				    ParseCondition(condSql,"");
				}
				else
				    condSql.Append(" WHERE "+MapColumn("P2295_3_44")+" LIKE '%|" + Lang + "|%'");
				if (!string.IsNullOrEmpty(sort))
					sort=" ORDER BY "+ParseSort(sort,"");
				else
					sort=" ORDER BY "+MapColumn("P2295_3_35")+" DESC";
				sql = new StringBuilder("SELECT");
				// TOP page*pageSize covers all rows up to the end of the requested page.
				// Non-positive values leave the query without a limit.
				if (page > 0 && pageSize > 0)
					sql.Append(" TOP " + (page * pageSize).ToString());
				sql.Append(" "+ MapColumn("P2295_3_34"));
				sql.Append(","+ MapColumn("P2295_3_35"));
				sql.Append(","+ MapColumn("P2295_3_36"));
				sql.Append(","+ MapColumn("P2295_3_37"));
				sql.Append(","+ MapColumn("P2295_3_38"));
				sql.Append(","+ MapColumn("P2295_3_39"));
				sql.Append(","+ MapColumn("P2295_3_40"));
				sql.Append(","+ MapColumn("P2295_3_41"));
				sql.Append(","+ MapColumn("P2295_3_42"));
				sql.Append(","+ MapColumn("P2295_3_43"));
				sql.Append(" FROM " + MapTable("O2295_3"));
				sql.Append(condSql + sort);
				Command.CommandText = sql.ToString();
				int recordCount = 0;
				int okCount = 0;
				// The number of rows to skip. For example, page 2 with pageSize 25 skips 25 rows.
				int from = (page - 1) * pageSize;
				DataReader = Command.ExecuteReader();
				while (DataReader.Read())
				{
					// A pageSize of -1 returns all rows. A pageSize of 0 returns none, because
					// okCount already equals 0.
					if (pageSize != -1)
					{
						if (recordCount < from)
						{
							recordCount++;
							continue;
						}
						if (okCount == pageSize)
							break;
					}
					DataRow dataRow = dataTable.NewRow();
					int field = 0;
					dataRow["P2295_3_34"] = DataReader[field++];
					dataRow["P2295_3_35"] = DataReader[field++];
					dataRow["P2295_3_36"] = DataReader[field++];
					dataRow["P2295_3_37"] = DataReader[field++];
					dataRow["P2295_3_38"] = DataReader[field++];
					dataRow["P2295_3_39"] = DataReader[field++];
					dataRow["P2295_3_40"] = DataReader[field++];
					dataRow["P2295_3_41"] = DataReader[field++];
					dataRow["P2295_3_42"] = DataReader[field++];
					dataRow["P2295_3_43"] = DataReader[field++];
					dataTable.Rows.Add(dataRow);
					okCount++;
				}
				DataReader.Close();
				return dataTable;
			}
		
			/// <summary>
			/// Uses the same Lang filter and condition handling as List, so the counts match its
			/// pages.
			/// </summary>
			public int GetRecordCount(string condition)
			{
				Command.Parameters.Clear();
				StringBuilder condSql = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
				{
				    condSql.Append(" WHERE P2295_3_44 LIKE '%|" + Lang + "|%' AND ");
				    condSql.Append("("+condition+")");
				    ParseCondition(condSql,"");
				}
				else
				    condSql.Append(" WHERE "+MapColumn("P2295_3_44")+" LIKE '%|" + Lang + "|%'");
				Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2295_3") + condSql;
				return Convert.ToInt32(Command.ExecuteScalar());
			}
		}
	}
}
