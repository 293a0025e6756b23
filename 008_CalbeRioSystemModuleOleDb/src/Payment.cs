/*
 * Reads and writes rows of the table mapped from "O1810_20" through the OleDb command and data
 * reader held on OleDbBase, turning logical keys into physical names with MapTable, MapColumn and
 * MapType. Each method clears the command's parameters, builds SQL with positional "?"
 * placeholders, adds parameters in the order those placeholders appear, then executes. Records go
 * in and out as dictionaries or DataTable rows keyed by the logical column key. Column
 * P1810_20_236 holds a pipe-delimited list of Lang values: Add seeds it, Modify appends the
 * current Lang, and List and GetRecordCount filter on it. Because the command and reader are
 * instance state, calls on one instance must run one at a time.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using CalbeRio.SystemModule.Dal;

namespace CalbeRio.SystemModule.OleDb
{
	public class Payment : CalbeRio.OleDbBase, Dal.IPayment
	{
		/// <summary>
		/// 根据全局ID获得内部ID
		/// </summary>
		/// <param name="guid">全局ID</param>
		/// <returns>内部ID</returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			this.Command.Parameters.Clear();
			// OleDb binds "?" placeholders by position, not by parameter name, so the order of Add
			// calls is what matches values to placeholders.
			this.Command.Parameters.Add("@P1810_20_224", MapType("P1810_20_224")).Value = guid;
			
			this.Command.CommandText = "SELECT " + MapColumn("P1810_20_225") + " FROM " + MapTable("O1810_20") + " WHERE " + MapColumn("P1810_20_224") + "=?";			
			
			object result = this.Command.ExecuteScalar();
			
			// ExecuteScalar yields null when no row matches, so 0 is the "not found" result.
			if (result == null)
			{
				return 0;
			}
			// The cast succeeds only if the provider returns the column as a boxed int.
			return (int)result;
		}

		/// <summary>
		/// 根据内部ID获得全局ID
		/// </summary>
		/// <param name="id">内部ID</param>
		/// <returns>全局ID</returns>
		public Guid GetGuidFromInnerID(object id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1810_20_225", MapType("P1810_20_225")).Value = id;
			
			this.Command.CommandText = "SELECT " + MapColumn("P1810_20_224") + " FROM " + MapTable("O1810_20") + " WHERE " + MapColumn("P1810_20_225") + "=?";			
			
			object result = this.Command.ExecuteScalar();
			
			if (result == null)
			{
				// Guid.Empty is the "not found" result, mirroring the 0 returned by
				// GetInnerIDFromGuid.
				return Guid.Empty;
			}
			return (Guid)result;
		}

		/// <summary>
		/// A Guid argument is matched against P1810_20_224 and any other value, such as a boxed
		/// int, against P1810_20_225. It returns null when no row matches, otherwise one dictionary
		/// holding the thirteen selected columns.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			// TOP 1 limits the result to a single row even if the key matched several.
			StringBuilder _sql = new StringBuilder("SELECT TOP 1");
			// P1810_20_224 编号
			_sql.Append(" " + this.MapColumn("P1810_20_224"));
			// P1810_20_225 ID
			_sql.Append("," + this.MapColumn("P1810_20_225"));
			// P1810_20_227 POL_SN
			_sql.Append("," + this.MapColumn("P1810_20_227"));
			// P1810_20_226 客户姓名
			_sql.Append("," + this.MapColumn("P1810_20_226", this.Lang));
			// P1810_20_228 客户预留手机号
			_sql.Append("," + this.MapColumn("P1810_20_228"));
			// P1810_20_229 支付时备注使用的手机号
			_sql.Append("," + this.MapColumn("P1810_20_229", this.Lang));
			// P1810_20_230 资金银行账号
			_sql.Append("," + this.MapColumn("P1810_20_230"));
			// P1810_20_231 资金银行名称
			_sql.Append("," + this.MapColumn("P1810_20_231"));
			// P1810_20_232 资金支出时间
			_sql.Append("," + this.MapColumn("P1810_20_232"));
			// P1810_20_233 资金支出金额
			_sql.Append("," + this.MapColumn("P1810_20_233"));
			// P1810_20_234 资金支付机构名称
			_sql.Append("," + this.MapColumn("P1810_20_234"));
			// P1810_20_420 保险总保费
			_sql.Append("," + this.MapColumn("P1810_20_420"));
			// P1810_20_449 银行流水单号
			_sql.Append("," + this.MapColumn("P1810_20_449"));
			_sql.Append(" FROM " + this.MapTable("O1810_20"));
			if (id is Guid)
			{
				_sql.Append(" WHERE " + this.MapColumn("P1810_20_224") + "=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1810_20_224", MapType("P1810_20_224")).Value = id;
			}
			else
			{
				_sql.Append(" WHERE " + this.MapColumn("P1810_20_225") + "=?");
				this.Command.Parameters.Clear();
				this.Command.Parameters.Add("@P1810_20_225", MapType("P1810_20_225")).Value = id;
			}
			this.Command.CommandText = _sql.ToString();			
			
			this.DataReader = this.Command.ExecuteReader();
			// The reader is closed before returning null so the command can run again.
			if (!DataReader.HasRows)
			{
				this.DataReader.Close();
				return null;
			}
			this.DataReader.Read();
			// Values are read by ordinal in SELECT order, so the column list above and these
			// assignments must change together.
			int k = 0;
			item["P1810_20_224"] = this.DataReader[k++];
			item["P1810_20_225"] = this.DataReader[k++];
			item["P1810_20_227"] = this.DataReader[k++];
			item["P1810_20_226"] = this.DataReader[k++];
			item["P1810_20_228"] = this.DataReader[k++];
			item["P1810_20_229"] = this.DataReader[k++];
			item["P1810_20_230"] = this.DataReader[k++];
			item["P1810_20_231"] = this.DataReader[k++];
			item["P1810_20_232"] = this.DataReader[k++];
			item["P1810_20_233"] = this.DataReader[k++];
			item["P1810_20_234"] = this.DataReader[k++];
			item["P1810_20_420"] = this.DataReader[k++];
			item["P1810_20_449"] = this.DataReader[k++];
			this.DataReader.Close();
			return item;
		}

		public void Add(Dictionary<string, object> item)
		{
            // The caller's dictionary is changed in place. Dictionary.Add throws if it already
            // holds P1810_20_236. With Lang "L" the stored value is "|L|".
            item.Add("P1810_20_236", "|" + this.Lang + "|");
			StringBuilder fields = new StringBuilder();
			StringBuilder values = new StringBuilder();
			this.Command.Parameters.Clear();
			// PrepareParameters fills the column list and value list that are spliced into the
			// INSERT, adding parameters to the cleared collection.
			PrepareParameters(fields, values, item);

			this.Command.CommandText = "INSERT INTO " + this.MapTable("O1810_20") + "(" + fields + ") VALUES(" + values + ")";			
			
			this.Command.ExecuteNonQuery();
			
		}

		public void Modify(int id, Dictionary<string, object> changes)
		{
			this.Command.Parameters.Clear();			
			this.Command.Parameters.Add("@P1810_20_225", MapType("P1810_20_225")).Value = id;
			
			this.Command.CommandText = "SELECT " + this.MapColumn("P1810_20_236") + " FROM " + this.MapTable("O1810_20") + " WHERE " + this.MapColumn("P1810_20_225") + "=?";
			// The row must exist: with no match ExecuteScalar returns null and ToString throws.
			string langAttach = this.Command.ExecuteScalar().ToString();
            if (!langAttach.Contains("|" + this.Lang + "|"))
            {
                // This appends the current language to the tag list, so "|A|" becomes "|A|B|" for
                // Lang "B". If changes already holds that key, Add throws.
                changes.Add("P1810_20_236", langAttach + this.Lang + "|");
            }

			StringBuilder _sql = new StringBuilder("UPDATE " + this.MapTable("O1810_20") + " SET ");
			
			// This clears the id parameter used by the SELECT. Otherwise it would sit before the
			// SET parameters and bind to the first "?".
			this.Command.Parameters.Clear();
			PrepareParameters(_sql, changes);

			// The id is added last because its "?" is the final placeholder, after every SET
			// value.
			this.Command.Parameters.Add("@P1810_20_225", MapType("P1810_20_225")).Value = id;
			_sql.Append(" WHERE " + this.MapColumn("P1810_20_225") + "=?");
			
			this.Command.CommandText = _sql.ToString();
			this.Command.ExecuteNonQuery();
			
		}

		public void Delete(int id)
		{
			this.Command.Parameters.Clear();			
			this.Command.Parameters.Add("@P1810_20_225", MapType("P1810_20_225")).Value = id;
			
			StringBuilder _sql = new StringBuilder("DELETE FROM " + this.MapTable("O1810_20") + " WHERE " + this.MapColumn("P1810_20_225") + "=?");			
			
			this.Command.CommandText = _sql.ToString();
			this.Command.ExecuteNonQuery();
			
		}

		/// <summary>
		/// Pages are 1-based. For page 3 and pageSize 10, TOP 30 rows are fetched, the first 20 are
		/// skipped and 10 are kept. A pageSize of -1 gives no TOP and no skipping, returning every
		/// matching row.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable item = new DataTable();
			item.Columns.Add("P1810_20_224", MapCSType("P1810_20_224"));
			item.Columns.Add("P1810_20_225", MapCSType("P1810_20_225"));
			item.Columns.Add("P1810_20_227", MapCSType("P1810_20_227"));
			item.Columns.Add("P1810_20_226", MapCSType("P1810_20_226"));
			item.Columns.Add("P1810_20_228", MapCSType("P1810_20_228"));
			item.Columns.Add("P1810_20_229", MapCSType("P1810_20_229"));
			item.Columns.Add("P1810_20_230", MapCSType("P1810_20_230"));
			item.Columns.Add("P1810_20_231", MapCSType("P1810_20_231"));
			item.Columns.Add("P1810_20_232", MapCSType("P1810_20_232"));
			item.Columns.Add("P1810_20_233", MapCSType("P1810_20_233"));
			item.Columns.Add("P1810_20_234", MapCSType("P1810_20_234"));
			item.Columns.Add("P1810_20_420", MapCSType("P1810_20_420"));
			item.Columns.Add("P1810_20_449", MapCSType("P1810_20_449"));

			this.Command.Parameters.Clear();
			StringBuilder _cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // With a condition, the whole builder, including the language filter, is passed to
                // ParseCondition with alias "a". The else branch maps and aliases the column
                // itself.
                _cnd.Append(" WHERE P1810_20_236 LIKE '%|" + this.Lang + "|%' AND ");
                _cnd.Append("(" + condition + ")");
                this.ParseCondition(_cnd, "a");
            }
            else
            {
                _cnd.Append(" WHERE a." + this.MapColumn("P1810_20_236") + " LIKE '%|" + this.Lang + "|%'");
            }
			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + this.ParseSort(sort, "a");
			}
			else
			{
				// Without a sort, rows come back by P1810_20_225 descending.
				sort = " ORDER BY a." + this.MapColumn("P1810_20_225") + " DESC";
			}

			StringBuilder _sql = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
			{
				_sql.Append(" TOP " + (page * pageSize));
			}
			// P1810_20_224 编号
			_sql.Append(" a." + this.MapColumn("P1810_20_224"));
			// P1810_20_225 ID
			_sql.Append(",a." + this.MapColumn("P1810_20_225"));
			// P1810_20_227 POL_SN
			_sql.Append(",a." + this.MapColumn("P1810_20_227"));
			// P1810_20_226 客户姓名
			_sql.Append(",a." + this.MapColumn("P1810_20_226", this.Lang));
			// P1810_20_228 客户预留手机号
			_sql.Append(",a." + this.MapColumn("P1810_20_228"));
			// P1810_20_229 支付时备注使用的手机号
			_sql.Append(",a." + this.MapColumn("P1810_20_229", this.Lang));
			// P1810_20_230 资金银行账号
			_sql.Append(",a." + this.MapColumn("P1810_20_230"));
			// P1810_20_231 资金银行名称
			_sql.Append(",a." + this.MapColumn("P1810_20_231"));
			// P1810_20_232 资金支出时间
			_sql.Append(",a." + this.MapColumn("P1810_20_232"));
			// P1810_20_233 资金支出金额
			_sql.Append(",a." + this.MapColumn("P1810_20_233"));
			// P1810_20_234 资金支付机构名称
			_sql.Append(",a." + this.MapColumn("P1810_20_234"));
			// P1810_20_420 保险总保费
			_sql.Append(",a." + this.MapColumn("P1810_20_420"));
			// P1810_20_449 银行流水单号
			_sql.Append(",a." + this.MapColumn("P1810_20_449"));
			_sql.Append(" FROM " + this.MapTable("O1810_20") + " AS a");
			_sql.Append(_cnd.ToString() + sort);
			
			this.Command.CommandText = _sql.ToString();
			
			int k = 0;
			int m = 0;
			// For page 0 with pageSize 10, no TOP is emitted and startIndex is -10. Nothing is
			// skipped, so the first 10 rows are returned.
			int startIndex = (page - 1) * pageSize;
			this.DataReader = this.Command.ExecuteReader();			
			while (this.DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (k < startIndex)
					{
						k++;
						continue;
					}
					// Once the page is full the loop stops. The unread rows are dropped when the
					// reader is closed.
					if (m == pageSize)
					{
						break;
					}
				}
				System.Data.DataRow row = item.NewRow();
				int j = 0;
				// The ordinal j follows the SELECT column order, the same as in Get.
				row["P1810_20_224"] = this.DataReader[j++];
				row["P1810_20_225"] = this.DataReader[j++];
				row["P1810_20_227"] = this.DataReader[j++];
				row["P1810_20_226"] = this.DataReader[j++];
				row["P1810_20_228"] = this.DataReader[j++];
				row["P1810_20_229"] = this.DataReader[j++];
				row["P1810_20_230"] = this.DataReader[j++];
				row["P1810_20_231"] = this.DataReader[j++];
				row["P1810_20_232"] = this.DataReader[j++];
				row["P1810_20_233"] = this.DataReader[j++];
				row["P1810_20_234"] = this.DataReader[j++];
				row["P1810_20_420"] = this.DataReader[j++];
				row["P1810_20_449"] = this.DataReader[j++];
				item.Rows.Add(row);
				m++;
			}
			this.DataReader.Close();
			
			return item;
		}

		/// <summary>
		/// This uses the same language filter and condition handling as List, so the count matches
		/// the rows List pages through. Convert.ToInt32 accepts whatever numeric type COUNT(*)
		/// comes back as.
		/// </summary>
		public int GetRecordCount(string condition) 
		{
			this.Command.Parameters.Clear();
			
			StringBuilder _cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                _cnd.Append(" WHERE P1810_20_236 LIKE '%|" + this.Lang + "|%' AND ");
                _cnd.Append("(" + condition + ")");
                this.ParseCondition(_cnd, "a");
            }
            else
            {
                _cnd.Append(" WHERE a." + this.MapColumn("P1810_20_236") + " LIKE '%|" + this.Lang + "|%'");
            }

			this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1810_20") + " AS a" + _cnd;
			
			return Convert.ToInt32(this.Command.ExecuteScalar());
		}

	}
}
