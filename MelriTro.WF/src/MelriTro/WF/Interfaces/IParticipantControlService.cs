/*
 * Supplies participant controls. A call by binding returns one WorkflowParticipantInfo, the
 * general call returns a list of them, and ProcessPerformers yields performer models. Both info
 * calls take the form XML as a string, while ProcessPerformers takes an XmlDocument with its
 * namespace manager.
 */
using MelriTro.WF.Services;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace MelriTro.WF.Interfaces
{
	public interface IParticipantControlService
	{
		/// <summary>
		/// Takes the same inputs as GetParticipantControlInfo, plus a leading binding string.
		/// </summary>
		Task<WorkflowParticipantInfo> GetParticipantControlInfoFromBinding(string binding, FormZombie fz, WFProcDefModel wFProcDefModel, WFProcessModel currentProcess, Guid dataItemId, UserModel currentUser, WFActivityDefModel currentActivity, WFAssignmentModel currentAssignment, string formXml);
		Task<List<WorkflowParticipantInfo>> GetParticipantControlInfo(FormZombie fz, WFProcDefModel wFProcDefModel, WFProcessModel currentProcess, Guid dataItemId, UserModel currentUser, WFActivityDefModel currentActivity, WFAssignmentModel currentAssignment, string formXml);
		Task<List<WFPerformerModel>> ProcessPerformers(FormZombie fz, WFProcDefModel wFProcDefModel, WFProcessModel wFProcessModel, WFAssignmentModel currentAssignment, WFActivityDefModel currentActivity, XmlDocument theFormDocument, XmlNamespaceManager theFormNamespaceManager);
	}
}
