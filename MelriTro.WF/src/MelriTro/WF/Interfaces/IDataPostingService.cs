/*
 * Posts form XML asynchronously for a process definition, view and field binding, and wraps the
 * outcome in a ServiceResponse.
 */
using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Shared.Models.Forms;

namespace MelriTro.WF.Interfaces
{
	public interface IDataPostingService
	{
		Task<ServiceResponse<DataPostingResultModel>> PostToSAP(String procDefId, String viewName, String fieldBinding, String formXml);
	}
}
