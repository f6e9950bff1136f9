/*
 * Manages plugin configuration: it lists plugins and workflow config keys as queryables, checks
 * whether a plugin name exists, and creates, updates and deletes configs. Deletion accepts several
 * plugin ids at once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;

namespace MelriTro.Workflow.Interfaces
{
	public interface IServerConfigurationService
	{
		ServiceResponse<IQueryable<WFServerConfigurationModel>> GetPlugins();
		ServiceResponse<IQueryable<WFServerConfigurationModel>> GetWorkflowConfigKeyDetails();
		Task<ServiceResponse<Boolean>> CheckPluginNameExists(string pluginName);
		Task<ServiceResponse<string>> CreatePluginConfig(WFServerConfigurationModel configurationModel);
		Task<ServiceResponse<Boolean>> UpdatePluginConfig(Guid PluginId, WFServerConfigurationModelPut configurationModel);
		Task<ServiceResponse<Boolean>> DeletePluginConfig(Guid[] pluginIds);
	}
}
