/*
 * Gives process history control info for a process and its definition, either as a list or as a
 * single entry chosen by a binding string.
 */
using MelriTro.WF.Services;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelriTro.WF.Interfaces
{
	public interface IProcessHistoryControlService
	{
		Task<List<ProcessHistoryControlInfo>> GetProcessHistoryInfo(FormZombie fz, WFProcDefModel currentProcDef, WFProcessModel currentProcess);
		Task<ProcessHistoryControlInfo> GetProcessHistoryFromBinding(FormZombie fz, WFProcDefModel currentProcDef, WFProcessModel currentProcess, string binding);
	}
}
