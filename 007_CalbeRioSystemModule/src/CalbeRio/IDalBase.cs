/*
 * Declares a data-access contract in which records are addressed by an int inner ID that converts
 * to and from a Guid. Records are read and added as column-name dictionaries and listed page by
 * page with condition and sort strings.
 */
using System; 
using System.Data; 
using System.Collections.Generic;
using System.Data.OleDb;



namespace CalbeRio
{
    #region CalbeRio.IDalBase
    public interface IDalBase
    {
		void BeginWork(int instanceID, string lang, bool checkRight, string database);
		void EndWork();
		int GetInnerIDFromGuid(Guid guid);
		/// <summary>
		/// Takes object, whereas Modify and Delete take an int ID.
		/// </summary>
		Guid GetGuidFromInnerID(object id);
		Dictionary<string, object> Get(object id);
		void Add(Dictionary<string, object> item);
		void Modify(int id, Dictionary<string, object> changes);
		void Delete(int id);
		DataTable List(int page, int pageSize, string condition, string sort);
		int GetRecordCount(string condition);
		IManager Manager { get; set; }
		string Lang { get; set; }
        bool CheckRight { get; set; }
	}
    #endregion
}
