/*
 * Serves server configuration records by querying the injected repository with a caller-supplied
 * filter expression. The matches are read with Entity Framework's ToListAsync, wrapped in a
 * ServiceResponse marked Success, and entry and exit are logged at debug level.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Linq;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Interfaces;
using System.Data.Entity;
using System.Linq.Expressions;

namespace MelriTro.Workflow
{
    public class ServerConfig: IServerConfiguration
    {
        readonly IServerConfigurationRepository iServerConfigurationRepository = null;
        private readonly ILogger<ServerConfig> Logger = null;

        public ServerConfig(IServerConfigurationRepository serverConfiguration, ILogger<ServerConfig> logger)
        {
            iServerConfigurationRepository = serverConfiguration;
            Logger = logger;
        }

        /// <summary>
        /// Implemented explicitly, so it is callable only through an IServerConfiguration
        /// reference. An empty result still reports Success, and query exceptions propagate
        /// unwrapped.
        /// </summary>
        async Task<ServiceResponse<List<ServerConfiguration>>> IServerConfiguration.GetServerConfiguration(Expression<Func<ServerConfiguration, bool>> condition)
        {
            Logger.LogDebug(WorkflowConstants.ENTERING);

            ServiceResponse<List<ServerConfiguration>> objResponse = new ServiceResponse<List<ServerConfiguration>>();
            List<ServerConfiguration> serverConfigs = await iServerConfigurationRepository.Get(condition).ToListAsync();
            objResponse.Result = serverConfigs;
            objResponse.ResponseStatus = ResponseStatus.Success;

            Logger.LogDebug(WorkflowConstants.EXITING);
            
            return objResponse;
        }
    }
}
