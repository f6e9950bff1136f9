/*
 * Declares workflow deployment, server configuration and plugin lookups, and solution validation,
 * all asynchronous and wrapped in ServiceResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.WF;
using System;
namespace MelriTro.SharedInfra.IServices.WF
{
    public interface IWorkflowService
    {
        Task<ServiceResponse<DeployResult>> Deploy(FinxContext finxContext, SolutionModelWithGraph solution);
        Task<ServiceResponse<ProcDef>> GetWorkflwoVersionBySolutionIdAsync(FinxContext finxContext, System.Guid solutionId);
        /// <summary>
        /// The result is a two-level dictionary in which each string key maps to a dictionary from
        /// string to PluginDetails.
        /// </summary>
        Task<ServiceResponse<Dictionary<string, Dictionary<string, PluginDetails>>>> GetServerConfiguration(FinxContext finxContext);
        Task<ServiceResponse<List<ServerConfigurationModel>>> GetPlugins();
        /// <summary>
        /// The validation result maps each string key to a list of strings.
        /// </summary>
        Task<ServiceResponse<Dictionary<String, List<String>>>> ValidateSolution(ValidateSolutionRequest file);
        Task<ServiceResponse<ServerConfigurationModel>> GetPluginByName(string name);
    }
}
