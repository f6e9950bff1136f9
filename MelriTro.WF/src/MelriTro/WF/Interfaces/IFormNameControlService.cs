/*
 * Handles form names. One method writes many process, item and view identifiers into a form
 * XmlDocument. The others read a name and a description from form XML, or build a URL from process
 * state and identifiers.
 */
using MelriTro.Workflow.Shared;
using MelriTro.WF.Services;
using System.Xml;

namespace MelriTro.WF.Interfaces
{
	public interface IFormNameControlService
	{
		void UpdateFormXml(System.Guid solutionId, string libraryId, string scriptSolutionId, string procDefId,
			string processId, string itemId, string procDefName, string procDefVersion, string formRunningProcessView,
			string formCompletedProcessView, bool hasExternalContent, WFProcessState processState,
			string formDefinitionVersion, FormZombie fz, XmlDocument theXmlDocument, XmlNamespaceManager theNamespaceManager,
			bool isBeginning, string baseUrl, string formDescription);

		string GetFormName(FormZombie fz, string procDefName, XmlDocument formXml, XmlNamespaceManager nm);
		string GetFormDescription(FormZombie fz, XmlDocument formXml, XmlNamespaceManager nm, string currentDescription);
		/// <summary>
		/// Takes the process state together with both a running view name and a post-process view
		/// name, plus an external-content flag and a base URL.
		/// </summary>
		string GetUrl(WFProcessState wFProcessState, string itemName, string procDefId, string libraryId, string processId, string runningViewName, string postProcessViewName, string solutionId, string itemId, string composerPackageId, bool hasExternalContent, string baseUrl);
	}
}
