/*
 * Picks an IPerformerResolutionManager from a type string and an argument string, and passes
 * logging and configuration objects through to it.
 */
using Microsoft.Extensions.Logging;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF
{
	public interface IPerformerResolutionManagerFactory
	{
		IPerformerResolutionManager GetPerformerResolutionManager(string theType, string theArguments, ILoggerFactory logFactory, SVConfigurationContext theConfigurationContext, GlobalConfigurationFactory globalConfigurationFactory);
	}
}
