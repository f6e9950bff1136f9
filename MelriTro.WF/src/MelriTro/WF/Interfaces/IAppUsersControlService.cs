/*
 * Updates a form XmlDocument asynchronously and returns no value, using the data item, current
 * user, site URLs, promoted JSON and a beginning flag.
 */
using MelriTro.WF.Services;
using MelriTro.SharedInfra.Models;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace MelriTro.WF.Interfaces
{
	public interface IAppUsersControlService
	{
		Task UpdateXml(FormZombie fz, string dataItemId, UserModel currentUser, XmlDocument formXmlDoc, XmlNamespaceManager xmlNamespaceManager, string siteUrl, string siteRelativeUrl, JObject promotedJson, bool isBeginning);
	}
}
