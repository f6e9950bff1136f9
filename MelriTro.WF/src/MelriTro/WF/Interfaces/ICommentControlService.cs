/*
 * Updates a form XmlDocument synchronously, with a flag marking form launch.
 */
using MelriTro.WF.Services;
using System.Xml;

namespace MelriTro.WF.Interfaces
{
	public interface ICommentControlService
	{
		void UpdateFormXml(FormZombie fz, XmlDocument formXmlDoc, XmlNamespaceManager xmlNamespaceManager, bool isFormLaunch);
	}
}
