/*
 * Serves process controls. One asynchronous call builds ProcessControlInfo from the form, process,
 * user, activity, assignment, data item, form and attachment XML, and a beginning flag. The other
 * yields performer models from form XML and the current request keys held in a JObject.
 */
using MelriTro.WF.Services;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models.Forms;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelriTro.WF.Interfaces
{
	public interface IProcessControlService
	{
		Task<ProcessControlInfo> GetProcessControlInfo(FormZombie fz, WFProcDefModel procDefModel, WFProcessModel process, UserModel currentUser, WFActivityDefModel currentActivity, WFAssignmentModel currentAssignment, Guid dataItemId, string formXml, string attachmentXml, bool isBeginning);
		Task<List<WFPerformerModel>> ProcessPerformers(WFProcDefModel wFProcDefModel, WFProcessModel wFProcessModel, WFAssignmentModel currentAssignment, UserModel currentUser, WFActivityDefModel currentActivity, string formXml, JObject currentRequestKeys);
	}
}
