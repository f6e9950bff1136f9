/*
 * Declares the contract a workflow plugin action fulfils: the host sets context properties and
 * service references on an instance, then calls one of the OnWorkFlowEvent overloads. The context
 * properties are the list location, process and assignment ids, the raw argument string, the
 * history tables and the tenant, team space, store, item and library ids. UpdateSolutionDataList
 * reads hostName, listName and arguments inside OnWorkFlowEvent, so these must be set before that
 * call.
 */
#pragma warning disable CS1591, CS1573, CS1572, CS0108, CS1998, CA1416

using System;
using System.Net.Http;
using System.Data.SqlClient;


using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models.UG;



using MelriTro.Workflow;
using System.Xml.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Web;
using System.Data;
using System.Xml.Schema;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Policy;
using MelriTro.DAL;
using MelriTro.UG;

using MelriTro.Plugins.Impl;
using MelriTro.Workflow.Shared;
using System.Data.Odbc;


namespace MelriTro.Plugins
{
    /// <summary>
    /// This is the interface for a plugin that encapsulates code for a WorkFlow activity
    /// The plugin(encapsulated) WorkFlow activity plugs(interfaces) into the longer WorkFlow
    /// </summary>
    public interface IWFPluginAction
    {


        string relativeURL { get; set; }
        string webId { get; set; }
        string listName { get; set; }

        Guid listId { get; set; }
        string hostName { get; set; }

        Guid processId { get; set; }
        Guid assignmentId { get; set; }
        /// <summary>
        /// Raw argument text; UpdateSolutionDataList parses it into a Hashtable keyed by names such
        /// as operation, list, query and onmultiple.
        /// </summary>
        string arguments { get; set; }
        System.Data.DataTable assignmentHistory { get; set; }
        System.Data.DataTable processHistory { get; set; }



        int internalTag { get; set; }
        /// <summary>
        /// Has no setter in the contract, so each implementation supplies the value;
        /// UpdateSolutionDataList passes it to ProcessArgumentSubstitutions together with the
        /// parsed arguments.
        /// </summary>
        string FormXml { get; }

        Guid processDefId { get; set; }

        bool pluginSync { get; set; }

        string nodeName { get; set; }

        LibraryType librarytype { get; set; }


        /// <summary>
        /// The parameterless overload works only from the properties already set.
        /// UpdateSolutionDataList returns true whenever it finishes and signals bad arguments by
        /// throwing rather than returning false.
        /// </summary>
        bool OnWorkFlowEvent();
        bool OnWorkFlowEvent(string theXml);

        Guid TenantId { get; set; }

        Guid TeamSpaceId { get; set; }
        Guid StoreId { get; set; }
        Guid ItemId { get; set; }
        Guid LibraryId { get; set; }

        /// <summary>
        /// Every service is exposed as a settable property, so the host can hand in its own
        /// instances before OnWorkFlowEvent runs.
        /// </summary>
        MelriTro.SharedInfra.IServices.IFileProcessingService fileProcessingService { get; set; }
        MelriTro.SharedInfra.IServices.IApplicationDefaultsService applicationDefaultsService { get; set; }

        MelriTro.Workflow.IPerformerService performerService { get; set; }

        MelriTro.SharedInfra.IServices.IUserService userService { get; set; }

        MelriTro.SharedInfra.IServices.INewDataItemService dataFileService { get; set; }

        MelriTro.SharedInfra.Scheduler.IJobManager jobManager { get; set; }

        MelriTro.SharedInfra.IServices.FR.ISolutionService scriptFileService { get; set; }

        MelriTro.SharedInfra.IServices.IAuthorizationService authorizationService { get; set; }

        MelriTro.SharedInfra.IServices.IGroupService groupService { get; set; }
        MelriTro.SharedInfra.IServices.ITeamSpaceService teamSpaceService { get; set; }

        MelriTro.SharedInfra.IServices.FR.IFilePropertiesService filePropertiesService { get; set; }

        MelriTro.EmailService.IEmailService emailService { get; set; }

        MelriTro.SharedInfra.IServices.ITemplateService templateService { get; set; }

        IAssignmentService assignmentservice { get; set; }

        IProcessService processService { get; set; }

        MelriTro.Workflow.Shared.WFDateTime wfDateTime { get; set; }

        MelriTro.Workflow.ISVNameGenService nameTemplateService { get; set; }

         IProcDefService procDefService { get; set; }


        IEncryption encryption { get; set; }

        IDatabaseConnectionManager connectionsService { get; set; }

        MelriTro.SharedInfra.IServices.IDataStoreService dataStoreService { get; set; }
        Microsoft.Extensions.Logging.ILoggerFactory loggerFactory { get; set; }

        MelriTro.SharedInfra.IServices.ILibraryService libraryService { get; set; }
    }

}

#pragma warning restore CS1591, CS1573, CS1572, CS0108, CS1998
