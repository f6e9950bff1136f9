using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.WF.Interfaces;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models;

namespace MelriTro.WF.Executor
{
    /// <summary>
    /// Executor Common
    /// </summary>
    public class ExecutorCommon : IExecutorCommon
    {
        /// <summary>
        /// The list name
        /// </summary>
        protected string listName;
        /// <summary>
        /// The arguments
        /// </summary>
        protected string arguments;
        /// <summary>
        /// The node name
        /// </summary>
        protected string nodeName;
        /// <summary>
        /// The plugin name
        /// </summary>
        protected string pluginName;
        /// <summary>
        /// The process identifier
        /// </summary>
        protected Guid processId;
        /// <summary>
        /// The assignment identifier
        /// </summary>
        protected Guid assignmentId;
        /// <summary>
        /// The itemId
        /// </summary>
        protected Guid itemId;
        /// <summary>
        /// The process definition identifier
        /// </summary>
        protected Guid processDefId;
        /// <summary>
        /// The tenant identifier
        /// </summary>
        protected Guid tenantId;
        /// <summary>
        /// The team space identifier
        /// </summary>
        protected Guid teamSpaceId;      
        /// <summary>
        /// The host name
        /// </summary>
        protected string hostname;
        /// <summary>
        /// The relative URL
        /// </summary>
        protected string relativeURL;

        /// <summary>
        /// The list identifier
        /// </summary>
        protected Guid listId;
        /// <summary>
        /// The internal tag
        /// </summary>
        public int internalTag;
        /// <summary>
        /// The plugin synchronize
        /// </summary>
        private bool pluginSync;
        /// <summary>
        /// The library type
        /// </summary>
        private byte libraryType;
        /// <summary>
        /// The w f plugin factory
        /// </summary>
        private readonly IWFPluginFactory wFPluginFactory;
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return "TenantId: " + tenantId + "TeamSpaceId: " + teamSpaceId + ", ProcessId: " + processId + ", PluginSync: " + pluginSync + ", Arguments: " + arguments + ", ListName: " + listName + ", ListId: " + listId + ", ItemId: " + itemId + ", AssignmentId: " + assignmentId + ", Tag: " + internalTag + ", PluginName: " + pluginName;
        }


        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger<ExecutorCommon> logger = null;
        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutorCommon" /> class.
        /// </summary>
        /// <param name="wFPluginFactory">The w f plugin factory.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public ExecutorCommon(IWFPluginFactory wFPluginFactory, ILoggerFactory loggerFactory)
        {
            this.wFPluginFactory = wFPluginFactory;
            logger = new Logger<ExecutorCommon>(loggerFactory);
        }
        /// <summary>
        /// Executes the plugin.
        /// </summary>
        /// <param name="pluginName">Name of the plugin.</param>
        /// <param name="jobAruguments">The job aruguments.</param>
        /// <returns>
        /// System.Boolean.
        /// </returns>
        /// <exception cref="Exception"></exception>

        public bool ExecutePlugin(string pluginName, Dictionary<object, object> jobAruguments)
        {
            try
            {
                this.pluginName = pluginName;
                arguments = Convert.ToString(jobAruguments["Arguments"]);                
                processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
                assignmentId = new Guid(Convert.ToString(jobAruguments["AssignmentId"]));
                internalTag = Convert.ToInt32(Convert.ToString(jobAruguments["Tag"]));
                processDefId = new Guid(Convert.ToString(jobAruguments["ProcessDefId"]));
                pluginSync = Convert.ToBoolean(jobAruguments["PluginSync"]);
                nodeName = Convert.ToString(jobAruguments["NodeName"]);
                libraryType = Convert.ToByte(jobAruguments["ProcessDataItemType"]);
                tenantId = new Guid(Convert.ToString(jobAruguments["TenantId"]));
                teamSpaceId = new Guid(Convert.ToString(jobAruguments["TeamspaceId"]));
                listId = new Guid(Convert.ToString(jobAruguments["ListId"]));
                itemId = new Guid(Convert.ToString(jobAruguments["ItemId"]));
                hostname = Convert.ToString(jobAruguments["HostName"]);
                listName = Convert.ToString(jobAruguments["ListName"]);
                relativeURL = Convert.ToString(jobAruguments["RelativeURL"]);
                var weburl = Convert.ToString(jobAruguments["WebId"]);
                var locationValues = new object[]
                {
                    relativeURL,
                    weburl,
                    listName,
                    null,
                    hostname
                };
                var pluginValues = new object[]
                {
                    processId,
                    assignmentId,
                    arguments,
                    null,
                    null,
                    internalTag,
                    processDefId,
                    pluginSync,
                    nodeName,
                libraryType
                };

                var databaseKeys = new WFPluginFactoryVariableModel()
                {
                    LibraryType = (LibraryType)libraryType,
                    TeamSpaceId = teamSpaceId,
                    TenantId = tenantId,
                    StoreId = listId,
                    ItemId = itemId
                };

               
                wFPluginFactory.EventRaised(pluginName, locationValues, pluginValues, null, databaseKeys);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
