/*
 * Serves SQL data connections from database details and a query. One call asynchronously builds a
 * DataConnectionResult for a connection node; the other returns a DataTable synchronously.
 */
using System.Data;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.DAL;
using MelriTro.WF.Models;	

namespace MelriTro.WF.Interfaces
{
	public interface IDataConnectionSqlService
	{
		Task<DataConnectionResult> GetSqlDataConnectionMarkup(Databases connectionDetails, string query, string connectionName, XmlNode dataConnectionNode, XmlNamespaceManager currentNamespaceManager);
		DataTable GetAsyncDataConnectionResult(Databases connectionDetails, string query);
	}
}
