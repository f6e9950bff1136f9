/*
 * Updates a form XmlDocument asynchronously from a process definition and a process, and yields a
 * list of strings.
 */
using MelriTro.Workflow.Shared;
using MelriTro.WF.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace MelriTro.WF.Interfaces
{
	public interface IAssignmentControlService
	{
		Task<List<string>> UpdateFormXml(WFProcDefModel wFProcessDefModel, WFProcessModel theProcess, FormZombie fz, XmlDocument theXmlDocument, XmlNamespaceManager theNamespaceManager);
	}
}
