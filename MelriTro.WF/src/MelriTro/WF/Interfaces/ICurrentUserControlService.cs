/*
 * Updates a form XmlDocument synchronously using the current user, activity and assignment plus a
 * resubmit flag, and returns a list of strings.
 */
using MelriTro.Workflow.Shared;
using MelriTro.WF.Services;
using MelriTro.SharedInfra.Models;
using System.Collections.Generic;
using System.Xml;

namespace MelriTro.WF.Interfaces
{
	public interface ICurrentUserControlService
	{
		List<string> UpdateXml(FormZombie fz, bool resubmit, XmlDocument theXmlDocument, XmlNamespaceManager theNamespaceManager, UserModel currentUser, WFActivityDefModel currentActivity, WFAssignmentModel currentAssignment);
	}
}
