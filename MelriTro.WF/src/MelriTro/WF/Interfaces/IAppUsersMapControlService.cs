/*
 * Updates an XmlDocument asynchronously through its namespace manager and returns no value.
 */
using MelriTro.WF.Services;
using System.Threading.Tasks;
using System.Xml;

namespace MelriTro.WF.Interfaces
{
	public interface IAppUsersMapControlService
	{
		Task UpdateXml(FormZombie fz, XmlDocument theXmlDocument, XmlNamespaceManager theNamespaceManager);
	}
}
