/*
 * Reads and writes rows of table O2175_18 through the Command and DataReader inherited from
 * CalbeRio.OleDbBase, with table, column and type names resolved through MapTable, MapColumn and
 * MapType. Rows are looked up either by a Guid column (P2175_18_254) or an Int32 column
 * (P2175_18_255). The pipe-delimited string in P2175_18_275 is given the current Lang by Add and
 * Modify, and List and GetRecordCount only see rows whose string contains it. Every method clears
 * the reused command's parameters first, because OleDb binds parameters to ? placeholders by
 * position, so the order in which they are added must match the order of the placeholders.
 */
namespace ElleRex.PurchaseModule.OleDb
{

    using System;
	using System.Data;
	using System.Data.OleDb;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// 操作员	 
	/// </summary>
	public  class Operator : CalbeRio.OleDbBase, ElleRex.PurchaseModule.Dal.IOperator
	{

		#region Acess Method

		/// <summary>
		/// 返回内码。	 
		/// </summary>
		public  int GetInnerIDFromGuid(System.Guid guid){

		  // The command object is reused, so parameters left over from an earlier call would
		  // otherwise be bound to this query's single ? placeholder.
		  Command.Parameters.Clear();
		  Command.Parameters.Add("@P2175_18_254", MapType("P2175_18_254")).Value = guid;
		  Command.CommandText = "SELECT " + MapColumn("P2175_18_255") + " FROM " + MapTable("O2175_18") + " WHERE " + MapColumn("P2175_18_254") +"=?";
		  object obj = Command.ExecuteScalar();
		  // ExecuteScalar returns null when no row matches, so an unknown guid yields 0 instead of
		  // throwing.
		  if ( obj == null ) {return 0;}
		  return (System.Int32) obj;
		}

		/// <summary>
		/// 返回编码。	 
		/// </summary>
		public  Guid GetGuidFromInnerID(object id){

		  Command.Parameters.Clear();
		  Command.Parameters.Add("@P2175_18_255", MapType("P2175_18_255")).Value = id;
		  Command.CommandText = "SELECT " + MapColumn("P2175_18_254") + " FROM " + MapTable("O2175_18") + " WHERE " + MapColumn("P2175_18_255") +"=?";
		  object obj = Command.ExecuteScalar();
		  // When no row matches, the result is the default Guid, which equals Guid.Empty.
		  if ( obj == null ) {return new Guid();}
		  return (System.Guid) obj;

		}



		/// <summary>
		/// 根据key返回对象
		/// </summary>
	  	public  Dictionary<string, object> Get(object id)
	  	{
			Dictionary<string, object> item = new Dictionary<string, object>();
			StringBuilder sql = new StringBuilder("SELECT TOP 1");

			sql.Append(" " + MapColumn("P2175_18_254"));
			sql.Append("," + MapColumn("P2175_18_255"));
			sql.Append("," + MapColumn("P2175_18_256"));
			sql.Append("," + MapColumn("P2175_18_257"));
			sql.Append("," + MapColumn("P2175_18_258"));
			sql.Append("," + MapColumn("P2175_18_259"));
			sql.Append("," + MapColumn("P2175_18_260"));
			sql.Append("," + MapColumn("P2175_18_261"));
			sql.Append(" FROM " + MapTable("O2175_18"));

			// A Guid argument is matched against P2175_18_254. An argument of any other type, such
			// as an int, is matched against P2175_18_255.
			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P2175_18_254") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2175_18_254", MapType("P2175_18_254")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P2175_18_255") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2175_18_255", MapType("P2175_18_255")).Value = id;
			}


			Command.CommandText = sql.ToString() ;
			DataReader = Command.ExecuteReader();
			// When nothing matches, the method returns null rather than an empty dictionary, and
			// it closes the shared reader first.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();

			// Values are read by ordinal, so these assignments must stay in the same order as the
			// columns appended to the SELECT above.
			int i = 0;
			item["P2175_18_254"] = DataReader[i++];
			item["P2175_18_255"] = DataReader[i++];
			item["P2175_18_256"] = DataReader[i++];
			item["P2175_18_257"] = DataReader[i++];
			item["P2175_18_258"] = DataReader[i++];
			item["P2175_18_259"] = DataReader[i++];
			// DBNull in P2175_18_260 and P2175_18_261 is stored as Guid.Empty, so callers get a
			// Guid value and never DBNull.
			item["P2175_18_260"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
			item["P2175_18_261"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
			DataReader.Close();
			return item;

	  	}


		/// <summary>
		/// 添加
		/// </summary>
		public  void Add(Dictionary<string, object> item)
		{
			
			Command.Parameters.Clear();
			// The current Lang, wrapped in pipes, is written into the caller's own dictionary.
			// Dictionary.Add throws ArgumentException if the caller already supplied P2175_18_275.
			item.Add("P2175_18_275","|" + Lang +"|");

			StringBuilder key = new StringBuilder();
			StringBuilder value = new StringBuilder();

			Command.Parameters.Clear();
			// PrepareParameters fills the column list and the value list from item, and the INSERT
			// below is built from both builders.
			PrepareParameters(key , value , item);

			Command.CommandText = "INSERT INTO " + MapTable("O2175_18") + "(" + key + ") VALUES(" + value + ")";
			Command.ExecuteNonQuery() ;
		}

		/// <summary>
		/// 修改
		/// </summary>
		public  void Modify(int id, Dictionary<string, object> changes)
		{


			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_18_255", MapType("P2175_18_255")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2175_18_275") + " FROM " + MapTable("O2175_18") + " WHERE " + MapColumn("P2175_18_255") +"=?";
			// The row must already exist: ExecuteScalar returns null when there is no row, and
			// ToString would then throw. If the stored string lacks the current Lang, the Lang is
			// appended; for example, flags "|A|" with Lang "B" become "|A|B|".
			string flags = Command.ExecuteScalar().ToString();
			if (!flags.Contains("|" + Lang + "|")) changes.Add("P2175_18_275",flags + Lang + "|");


			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O2175_18") + " SET ");

			Command.Parameters.Clear();

			PrepareParameters(sql , changes);
			
			// The id is added after the SET parameters so that it binds to the last ?, the one in
			// the WHERE clause.
			Command.Parameters.Add("@P2175_18_255", MapType("P2175_18_255")).Value = id;
			sql.Append(" WHERE " + MapColumn("P2175_18_255") + "=?");
			Command.CommandText = sql.ToString() ;
											
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 删除
		/// </summary>
		public  void Delete(int id)
		{

			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_18_255", MapType("P2175_18_255")).Value = id;
			Command.CommandText = "DELETE FROM " + MapTable("O2175_18") + " WHERE " + MapColumn("P2175_18_255") +"=?";
			Command.ExecuteNonQuery() ;

		}



		/// <summary>
		/// 返回列表
		/// </summary>
		public  DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();

			// Columns are typed by MapCSType. P2175_18_277 and P2175_18_276 hold values taken from
			// the joined O2175_17 row.
			dt.Columns.Add("P2175_18_254", MapCSType("P2175_18_254"));
			dt.Columns.Add("P2175_18_255", MapCSType("P2175_18_255"));
			dt.Columns.Add("P2175_18_256", MapCSType("P2175_18_256"));
			dt.Columns.Add("P2175_18_257", MapCSType("P2175_18_257"));
			dt.Columns.Add("P2175_18_258", MapCSType("P2175_18_258"));
			dt.Columns.Add("P2175_18_259", MapCSType("P2175_18_259"));
			dt.Columns.Add("P2175_18_260", MapCSType("P2175_18_260"));
			dt.Columns.Add("P2175_18_261", MapCSType("P2175_18_261"));
			dt.Columns.Add("P2175_18_277", MapCSType("P2175_18_277"));
			dt.Columns.Add("P2175_18_276", MapCSType("P2175_18_276"));

			Command.Parameters.Clear();
			// The INNER JOIN drops any O2175_18 row whose P2175_18_261 has no matching
			// P2175_17_249. Because GetRecordCount does no join, List can return fewer rows than
			// it counts.
			string join = " INNER JOIN " + MapTable("O2175_17") + " AS r ON r." + MapColumn("P2175_17_249") + "=o." + MapColumn("P2175_18_261");
			StringBuilder strCondition = new StringBuilder();

			// The caller's condition is wrapped in parentheses, so its OR terms are ANDed as a
			// whole with the Lang filter. The builder and the alias "o" are then passed to
			// ParseCondition.
			if (!string.IsNullOrEmpty(condition))
			{
				strCondition.Append(" WHERE P2175_18_275 LIKE '%|" + Lang + "|%' AND ");
				strCondition.Append("(" + condition + ")");
				ParseCondition(strCondition,"o");
			}else{
				strCondition.Append(" WHERE o." + MapColumn("P2175_18_275") + " LIKE '%|" + Lang + "|%'");
				}


			// Without a sort argument, rows come in descending P2175_18_255 order.
			if (!string.IsNullOrEmpty(sort))
				 sort = " ORDER BY " + ParseSort(sort,"o");
			else
				sort = " ORDER BY o." + MapColumn("P2175_18_255") + " DESC";

			StringBuilder sql = new StringBuilder("SELECT");

			// The query fetches TOP page*pageSize rows, and the loop below skips the first
			// (page-1)*pageSize of them. For example, page 3 with pageSize 10 gives TOP 30, skips
			// 20 and keeps 10. If page or pageSize is zero or less, TOP is omitted.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + page * pageSize);

			sql.Append(" o." + MapColumn("P2175_18_254"));
			sql.Append(",o." + MapColumn("P2175_18_255"));
			sql.Append(",o." + MapColumn("P2175_18_256"));
			sql.Append(",o." + MapColumn("P2175_18_257"));
			sql.Append(",o." + MapColumn("P2175_18_258"));
			sql.Append(",o." + MapColumn("P2175_18_259"));
			sql.Append(",o." + MapColumn("P2175_18_260"));
			sql.Append(",o." + MapColumn("P2175_18_261"));
			sql.Append(",r." + MapColumn("P2175_17_251"));
			sql.Append(",r." + MapColumn("P2175_17_252"));

			sql.Append(" FROM " + MapTable("O2175_18") + " AS o");
			sql.Append(join + strCondition + sort);

			Command.CommandText = sql.ToString();

			int counter = 0, count = 0;
			int startRow = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 turns off both the skipping and the row limit, so every row the
				// query returns is kept.
				if (pageSize != -1)
				{
					if (counter < startRow)
					{
						counter++;
						continue;
					}
					if (count == pageSize) break;
				}

				DataRow row = dt.NewRow();
				int i = 0;
				row["P2175_18_254"] = DataReader[i++];
				row["P2175_18_255"] = DataReader[i++];
				row["P2175_18_256"] = DataReader[i++];
				row["P2175_18_257"] = DataReader[i++];
				row["P2175_18_258"] = DataReader[i++];
				row["P2175_18_259"] = DataReader[i++];
				row["P2175_18_260"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
				row["P2175_18_261"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
				// The two joined columns are read last, matching their position after the eight o.
				// columns in the SELECT.
				row["P2175_18_277"] = DataReader[i++];
				row["P2175_18_276"] = DataReader[i++];
				dt.Rows.Add(row);
				count++;
			}

			DataReader.Close();

			return dt;
		}

		/// <summary>
		/// 返回记录数
		/// </summary>
		public  int GetRecordCount(string condition)
		{

			// Applies the same Lang filter as List but without the join, so ParseCondition
			// receives an empty alias.
			Command.Parameters.Clear();
			StringBuilder strCondition = new StringBuilder();

			if (!string.IsNullOrEmpty(condition))
			{
				strCondition.Append(" WHERE P2175_18_275 LIKE '%|" + Lang + "|%' AND ");
				strCondition.Append("(" + condition + ")");
				ParseCondition(strCondition,"");
			}else{
				strCondition.Append(" WHERE " + MapColumn("P2175_18_275") + " LIKE '%|" + Lang + "|%'");
				}

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_18") + strCondition;
			return Convert.ToInt32(Command.ExecuteScalar());


	  	}

		#endregion

	}
}
