/*
 * Declares the object contracts: IObject is disposable, runs a service against an HttpContext and
 * carries an IManager, and IDbObject adds record access by int inner ID or Guid.
 */
using System; 
using System.Data; 
using System.Collections.Generic;
using System.Data.OleDb;

namespace CalbeRio
{
    #region CalbeRio.IObject
	public interface IObject: IDisposable
	{
        object ExecuteService(System.Web.HttpContext context);
		void AliUpload(string fieldName, ref string uploadFile, bool isLast);
		IManager Manager { get; set; }
	}
	#endregion

    #region CalbeRio.IDbObject
	public interface IDbObject : IObject
	{
		int GetInnerIDFromGuid(Guid guid);
		Guid GetGuidFromInnerID(object id);
		Dictionary<string, object> Get(object id);
		/// <summary>
		/// Returns a Guid here, while IDalBase.Add with the same parameter returns nothing.
		/// </summary>
		Guid Add(Dictionary<string, object> item);
		void Modify(int id, Dictionary<string, object> changes);
		void Delete(int id);
		DataTable List(int page, int pageSize, string condition, string sort);
		int GetRecordCount(string condition);
	}
	#endregion
}
