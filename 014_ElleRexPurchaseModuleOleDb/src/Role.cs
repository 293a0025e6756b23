/*
 * Reads and writes rows of table O2175_17 through the Command and DataReader inherited from
 * CalbeRio.OleDbBase, with names resolved through MapTable, MapColumn and MapType. Rows are found
 * by a Guid column (P2175_17_249) or an Int32 column (P2175_17_250). A pipe-delimited string in
 * P2175_17_253 collects Lang values: Add and Modify write the current one, and List and
 * GetRecordCount only return rows that contain it. Each method clears the reused command's
 * parameters first and adds them in the order of its ? placeholders.
 */
namespace ElleRex.PurchaseModule.OleDb
{

    using System;
	using System.Data;
	using System.Data.OleDb;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// 角色	 
	/// </summary>
	public  class Role : CalbeRio.OleDbBase, ElleRex.PurchaseModule.Dal.IRole
	{

		#region Acess Method

		/// <summary>
		/// 返回内码。	 
		/// </summary>
		public  int GetInnerIDFromGuid(System.Guid guid){

		  Command.Parameters.Clear();
		  Command.Parameters.Add("@P2175_17_249", MapType("P2175_17_249")).Value = guid;
		  Command.CommandText = "SELECT " + MapColumn("P2175_17_250") + " FROM " + MapTable("O2175_17") + " WHERE " + MapColumn("P2175_17_249") +"=?";
		  object obj = Command.ExecuteScalar();
		  // When no row matches the guid, ExecuteScalar returns null and the method returns 0.
		  if ( obj == null ) {return 0;}
		  return (System.Int32) obj;
		}

		/// <summary>
		/// 返回编码。	 
		/// </summary>
		public  Guid GetGuidFromInnerID(object id){

		  Command.Parameters.Clear();
		  Command.Parameters.Add("@P2175_17_250", MapType("P2175_17_250")).Value = id;
		  Command.CommandText = "SELECT " + MapColumn("P2175_17_249") + " FROM " + MapTable("O2175_17") + " WHERE " + MapColumn("P2175_17_250") +"=?";
		  object obj = Command.ExecuteScalar();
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

			sql.Append(" " + MapColumn("P2175_17_249"));
			sql.Append("," + MapColumn("P2175_17_250"));
			sql.Append("," + MapColumn("P2175_17_252"));
			sql.Append("," + MapColumn("P2175_17_251"));
			sql.Append(" FROM " + MapTable("O2175_17"));

			// A Guid argument is matched against P2175_17_249. An argument of any other type is
			// bound to P2175_17_250.
			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P2175_17_249") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2175_17_249", MapType("P2175_17_249")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P2175_17_250") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2175_17_250", MapType("P2175_17_250")).Value = id;
			}


			Command.CommandText = sql.ToString() ;
			DataReader = Command.ExecuteReader();
			// Returns null when nothing matches, after closing the shared reader.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();

			// Ordinal reads follow the SELECT order 249, 250, 252, 251 rather than numeric order,
			// so the two lists must change together.
			int i = 0;
			item["P2175_17_249"] = DataReader[i++];
			item["P2175_17_250"] = DataReader[i++];
			item["P2175_17_252"] = DataReader[i++];
			item["P2175_17_251"] = DataReader[i++];
			DataReader.Close();
			return item;

	  	}


		/// <summary>
		/// 添加
		/// </summary>
		public  void Add(Dictionary<string, object> item)
		{
			
			Command.Parameters.Clear();
			// Sets |Lang| as the first P2175_17_253 value. The entry stays in the caller's
			// dictionary afterwards, and Add throws ArgumentException if the key is already
			// present.
			item.Add("P2175_17_253","|" + Lang +"|");

			StringBuilder key = new StringBuilder();
			StringBuilder value = new StringBuilder();

			Command.Parameters.Clear();
			PrepareParameters(key , value , item);

			Command.CommandText = "INSERT INTO " + MapTable("O2175_17") + "(" + key + ") VALUES(" + value + ")";
			Command.ExecuteNonQuery() ;
		}

		/// <summary>
		/// 修改
		/// </summary>
		public  void Modify(int id, Dictionary<string, object> changes)
		{


			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_17_250", MapType("P2175_17_250")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2175_17_253") + " FROM " + MapTable("O2175_17") + " WHERE " + MapColumn("P2175_17_250") +"=?";
			// The row must exist, because ExecuteScalar gives null otherwise and ToString throws.
			// A missing Lang is appended, turning "|A|" into "|A|B|" for Lang "B".
			string flags = Command.ExecuteScalar().ToString();
			if (!flags.Contains("|" + Lang + "|")) changes.Add("P2175_17_253",flags + Lang + "|");


			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O2175_17") + " SET ");

			Command.Parameters.Clear();

			PrepareParameters(sql , changes);
			
			// Added after the SET parameters so that it binds to the final ?, the one in the WHERE
			// clause.
			Command.Parameters.Add("@P2175_17_250", MapType("P2175_17_250")).Value = id;
			sql.Append(" WHERE " + MapColumn("P2175_17_250") + "=?");
			Command.CommandText = sql.ToString() ;
											
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// 删除
		/// </summary>
		public  void Delete(int id)
		{

			Command.Parameters.Clear();
			Command.Parameters.Add("@P2175_17_250", MapType("P2175_17_250")).Value = id;
			Command.CommandText = "DELETE FROM " + MapTable("O2175_17") + " WHERE " + MapColumn("P2175_17_250") +"=?";
			Command.ExecuteNonQuery() ;

		}



		/// <summary>
		/// 返回列表
		/// </summary>
		public  DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();

			dt.Columns.Add("P2175_17_249", MapCSType("P2175_17_249"));
			dt.Columns.Add("P2175_17_250", MapCSType("P2175_17_250"));
			dt.Columns.Add("P2175_17_252", MapCSType("P2175_17_252"));
			dt.Columns.Add("P2175_17_251", MapCSType("P2175_17_251"));

			Command.Parameters.Clear();
			StringBuilder strCondition = new StringBuilder();

			// There is no join here, so ParseCondition gets an empty alias. The caller's condition
			// is parenthesised so that it is ANDed as a whole with the Lang filter.
			if (!string.IsNullOrEmpty(condition))
			{
				strCondition.Append(" WHERE P2175_17_253 LIKE '%|" + Lang + "|%' AND ");
				strCondition.Append("(" + condition + ")");
				ParseCondition(strCondition,"");
			}else{
				strCondition.Append(" WHERE " + MapColumn("P2175_17_253") + " LIKE '%|" + Lang + "|%'");
			}


			// Without a sort argument, rows are ordered by P2175_17_250 descending.
			if (!string.IsNullOrEmpty(sort))
				 sort = " ORDER BY " + ParseSort(sort,"");
			else
				sort = " ORDER BY " + MapColumn("P2175_17_250") + " DESC";

			StringBuilder sql = new StringBuilder("SELECT");

			// The query fetches TOP page*pageSize rows, and the loop then skips (page-1)*pageSize
			// of them. For example, page 2 with pageSize 5 gives TOP 10, skips 5 and keeps up to
			// 5.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + page * pageSize);

			sql.Append(" " + MapColumn("P2175_17_249"));
			sql.Append("," + MapColumn("P2175_17_250"));
			sql.Append("," + MapColumn("P2175_17_252"));
			sql.Append("," + MapColumn("P2175_17_251"));
			sql.Append(" FROM " + MapTable("O2175_17"));

			sql.Append(strCondition + sort);

			Command.CommandText = sql.ToString();

			int counter = 0, count = 0;
			int startRow = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 keeps every row, and TOP was already left out because pageSize
				// is not positive.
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
				row["P2175_17_249"] = DataReader[i++];
				row["P2175_17_250"] = DataReader[i++];
				row["P2175_17_252"] = DataReader[i++];
				row["P2175_17_251"] = DataReader[i++];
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

			Command.Parameters.Clear();
			StringBuilder strCondition = new StringBuilder();

			// Counts with the same Lang filter and condition handling as List, with no paging or
			// sort.
			if (!string.IsNullOrEmpty(condition))
			{
				strCondition.Append(" WHERE P2175_17_253 LIKE '%|" + Lang + "|%' AND ");
				strCondition.Append("(" + condition + ")");
				ParseCondition(strCondition,"");
			}else{
				strCondition.Append(" WHERE " + MapColumn("P2175_17_253") + " LIKE '%|" + Lang + "|%'");
				}

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2175_17") + strCondition;
			return Convert.ToInt32(Command.ExecuteScalar());


	  	}

		#endregion

	}
}
