/*
 * Resolves performers from three kinds of context: a markup context feeds GetMarkup and the
 * asynchronous GetUsers, a process context feeds Process and GetPerformers, and a pool context
 * feeds GetPool.
 */
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelriTro.WF
{
	public interface IPerformerResolutionManager
	{
		string GetMarkup(PerformerResolutionManagerGetMarkupContext theContext);
		bool Process(PerformerResolutionManagerProcessContext theContext);
		List<UserModel> GetPool(PerformerResolutionManagerGetPoolContext theContext);
		Task<ParticipantResolverResult> GetUsers(PerformerResolutionManagerGetMarkupContext theContext);
		List<WFPerformerModel> GetPerformers(PerformerResolutionManagerProcessContext theContext);
	}
}
