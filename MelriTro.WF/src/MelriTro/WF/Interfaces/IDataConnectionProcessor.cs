/*
 * Handles data connections read from a manifest XML. One call processes the synchronous
 * connections against the data XML. The other fetches a DataTable for one named connection,
 * narrowed by filters and a label.
 */
using System.Data;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.Workflow.Shared.Models.Forms;

namespace MelriTro.WF.Interfaces
{
	public interface IDataConnectionProcessor
	{
		Task ProcessForSyncDataConnections(XmlDocument dataXml, XmlDocument manifestXml, XmlNamespaceManager dataNamespaceManager, XmlNamespaceManager manifestNamespaceManager);
		Task<DataTable> GetDataForAsynDataConnection(XmlDocument manifestXml, XmlNamespaceManager manifestNamespaceManager, string connectionName, AsyncDataConnectionOptionFilter[] filters, string uniqueLabel);
	}
}
