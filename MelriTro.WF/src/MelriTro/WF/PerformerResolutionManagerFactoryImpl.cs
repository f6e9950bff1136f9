/*
 * Builds the performer resolution strategy that a workflow step asks for by name. The constructor
 * receives every service any strategy might need and keeps them in fields.
 * GetPerformerResolutionManager then compares the requested type against fixed strings and
 * constructs the matching implementation, passing it the raw argument string plus the subset of
 * stored services it takes. Each call yields a new instance, so no resolution state is shared
 * between callers through this factory.
 */
using Microsoft.Extensions.Logging;

using System;
using System.DirectoryServices;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.WF.Performers;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF
{


    /// <summary>
    /// Holds no per-request state. Each resolver it returns is built fresh from the injected
    /// services and the caller's arguments.
    /// </summary>
    public class PerformerResolutionManagerFactoryImpl : IPerformerResolutionManagerFactory
    {
        /// <summary>
        /// Injected dependencies, set once in the constructor. They are only forwarded to resolver
        /// constructors and never called here.
        /// </summary>
        private readonly IUserService userService = null;
        private readonly IGroupService groupService = null;
        private readonly IPerformerService performerService = null;
        private readonly IAssignmentService assignService = null;
        private readonly ILogger<PerformerResolutionManagerFactoryImpl> logger = null;
        private readonly IFilePropertiesService filePropertiesService = null;
        private readonly GlobalConfigurationFactory globalConfigurationFactory = null;
        private readonly FinxContext finxContext = null;
        private PluginCommon pluginCommon = null;
        private readonly ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl = null;
        private readonly INewDataItemService newDataItemService = null;
        private readonly IDatabaseConnectionManager databaseConnectionManager = null;
        private readonly IDataStoreService dataStoreService = null;
        /// <summary>
        /// Parameters are stored by name whatever their order. The plugin helper lands in
        /// pluginCommon, and assignService is the last one stored.
        /// </summary>
        public PerformerResolutionManagerFactoryImpl(IUserService userService, IGroupService groupService, IPerformerService performerService, IAssignmentService assignService,FinxContext finxContext, ILogger<PerformerResolutionManagerFactoryImpl> logger, IFilePropertiesService filePropertiesService, ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, PluginCommon plugin, GlobalConfigurationFactory globalConfigurationFactory, INewDataItemService newDataItemService, IDatabaseConnectionManager databaseConnectionManager, IDataStoreService dataStoreService)
        {
            this.userService = userService;
            this.groupService = groupService;
            this.performerService = performerService;
            this.finxContext = finxContext;
            this.logger = logger;
            this.filePropertiesService = filePropertiesService;
            this.configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            this.pluginCommon = plugin;
            this.globalConfigurationFactory = globalConfigurationFactory;
            this.newDataItemService = newDataItemService;
            this.databaseConnectionManager = databaseConnectionManager;
            this.dataStoreService = dataStoreService;
            this.assignService = assignService;
        }


        /// <summary>
        /// The globalConfigurationFactory parameter hides the field of the same name. The LDAP and
        /// AD group branches therefore receive the caller's instance, not the injected one.
        /// </summary>
        public IPerformerResolutionManager GetPerformerResolutionManager(string theType, string theArguments, ILoggerFactory logFactory, SVConfigurationContext theConfigurationContext, GlobalConfigurationFactory globalConfigurationFactory)
        {
            // Logs the unparsed argument string as given, so whatever it carries ends up in debug
            // output.
            logger.LogDebug("Type: " + theType + " theArguments: " + theArguments + "  ");

            // Stays null when no branch assigns it. That covers unknown types, any type beginning
            // with "Custom", and both web service types. A null theType passes the equality checks
            // and then throws at the StartsWith call.
            IPerformerResolutionManager retVal = null;

            // Comparisons are exact and case-sensitive, so "randomfromrole" matches nothing and
            // yields null.
            if (theType == "RandomFromRole")
            {
                // The only strategy that gets neither the argument string nor configuration, and
                // the only one besides the site group strategy that gets the assignment service.
                retVal = new PerformerResolutionManagerSelectRandomImpl(userService, groupService, performerService, assignService, logFactory);

            }
            else if (theType == "SelectFromGroup" || theType == "SelectFromRole")
            {
                // Both type names share one implementation, so the group and role variants behave
                // the same apart from their arguments.
                retVal = new PerformerResolutionManagerSelectFromRoleImpl(theArguments, performerService, userService, groupService, logFactory, configurationFactoryDefaultImpl);
            }
            else if (theType.StartsWith("Custom"))
            {
            }

            else if (theType == "GetFromUserProfile")
            {
                retVal = new PerformerResolutionManagerGetFromUserProfileImpl(theArguments, userService, groupService, performerService, logFactory);
            }
            else if (theType == "AdoNetQuery")
            {
                // The ADO.NET and ODBC strategies get the same dependency list in the same order,
                // differing only in the class constructed.
                retVal = new PerformerResolutionManagerAdoNetQueryImpl(theArguments, userService, performerService, logFactory, groupService, configurationFactoryDefaultImpl, finxContext, filePropertiesService, newDataItemService, databaseConnectionManager);
            }
            else if (theType == "ReferenceDataQuery")
            {
                // Unlike the two query strategies around it, this one takes the data store service
                // and no connection manager or file properties service.
                retVal = new PerformerResolutionManagerReferenceDataQueryImpl(theArguments, userService, performerService, logFactory, groupService, finxContext, configurationFactoryDefaultImpl, dataStoreService, newDataItemService);
            }
            else if (theType == "OdbcQuery")
            {
                retVal = new PerformerResolutionManagerODBCQueryImpl(theArguments, userService, performerService, logFactory, groupService, configurationFactoryDefaultImpl, finxContext, filePropertiesService, newDataItemService, databaseConnectionManager);
            }
            else if (theType == "SiteGroupDriven")
            {
                retVal = new PerformerResolutionManagerSiteGroupImpl(theArguments, userService, groupService, performerService, logFactory, assignService);
            }
            else if (theType == "Users From Application Role")
            {
                retVal = new PerformerResolutionManagerApplicationRoleImpl(theArguments, userService, groupService, performerService, logFactory);
            }
            else if (theType == "WebService" || theType == "WebServiceQueryProtocol")
            {
            }
            else if (theType == "LdapQuery")
            {
                // The LDAP constructor takes the services first and the argument string fourth,
                // unlike most others here, which take the arguments first.
                retVal = new PerformerResolutionManagerLdapQueryImpl(userService, groupService, logFactory, theArguments, performerService, configurationFactoryDefaultImpl, finxContext, globalConfigurationFactory);
            }
            else if (theType == "ADGroup")
            {
                retVal = new PerformerResolutionManagerADGroupImpl(theArguments, performerService, userService, groupService, logFactory, finxContext, configurationFactoryDefaultImpl, globalConfigurationFactory);
            }
            else if (theType == "SolutionFields" || theType == "SharePointColumn")
            {
                // The only strategy handed the plugin helper. "SolutionFields" and
                // "SharePointColumn" both map to it.
                retVal = new PerformerResolutionManagerSharepointColumnImpl(theArguments, userService, groupService, performerService, logFactory, filePropertiesService, finxContext, configurationFactoryDefaultImpl, this.pluginCommon, newDataItemService);
            }
            // Callers must check for null before using the result.
            return retVal;
        }



    }

}
