/*
 * Manages drafts keyed by Guid: fetching one or all of them, creating one for a process definition
 * and data item, deleting one, and running an asynchronous sanity check against a process
 * definition id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.Workflow.Shared.Models;

namespace MelriTro.WF.Interfaces
{
	public interface IDraftsService
	{
		Task<DraftModel> GetDraft(Guid draftId);
		Task<ServiceResponse<IQueryable<DraftSolutionModel>>> GetDrafts();
		Task<ServiceResponse<DraftModel>> CreateDraft(Guid procDefId, string procDefName, Guid dataItemId);
		Task<DraftModel> DeleteDraft(Guid draftId);
		Task ValidateDraftSanity(Guid procDefId);
	}
}
