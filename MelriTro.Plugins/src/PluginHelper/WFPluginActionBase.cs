using System;
using System.Data;
using Microsoft.Extensions.Logging;
using MelriTro.EmailService;
using MelriTro.Plugins.Impl;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;

namespace MelriTro.Plugins.PluginHelper
{
    /// <summary>
    /// Holds the workflow context and services for a plugin step. There is no constructor logic and
    /// nothing is validated here. Every property keeps its default (null, Guid.Empty, 0 or false)
    /// until a caller sets it, so code that reads a service must run only after the host has
    /// assigned it. The int itemId and the Guid ItemId are separate properties that differ only in
    /// case and type. Setting one leaves the other at its default, so callers must set the one the
    /// step reads.
    /// </summary>
    public class WFPluginActionBase
    {
        /// <summary>
        /// Defaults to false. The property is virtual, so a derived class can change the default by
        /// overriding it.
        /// </summary>
        public virtual bool ShouldDecrypt { get; set; } = false;

        /// <summary>
        /// The following string properties default to null until assigned.
        /// </summary>
        public string relativeURL { get; set; }

        public string webId { get; set; }

        public string listName { get; set; }

        /// <summary>
        /// Gets or sets the list id.
        /// </summary>
        /// <value>The list id.</value>
        public Guid listId { get; set; }
        /// <summary>
        /// Gets or sets the item id.
        /// </summary>
        /// <value>The item id.</value>
        public int itemId { get; set; }
        /// <summary>
        /// Gets or sets the tenant id.
        /// </summary>
        /// <value>The tenant id.</value>
        public Guid TenantId { get; set; }
        /// <summary>
        /// Gets or sets the team space id.
        /// </summary>
        /// <value>The team space id.</value>
        public Guid TeamSpaceId { get; set; }
        /// <summary>
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>The name of the host.</value>
        public string hostName { get; set; }
        /// <summary>
        /// Gets or sets the process id.
        /// </summary>
        /// <value>The process id.</value>
        public Guid processId { get; set; }
        /// <summary>
        /// Gets or sets the assignment id.
        /// </summary>
        /// <value>The assignment id.</value>
        public Guid assignmentId { get; set; }
        /// <summary>
        /// Gets or sets the arguments.
        /// </summary>
        /// <value>The arguments.</value>
        public string arguments { get; set; }
        /// <summary>
        /// Gets or sets the assignment history.
        /// </summary>
        /// <value>The assignment history.</value>
        public DataTable assignmentHistory { get; set; }
        /// <summary>
        /// Gets or sets the process history.
        /// </summary>
        /// <value>The process history.</value>
        public DataTable processHistory { get; set; }
        /// <summary>
        /// Gets or sets the internal tag.
        /// </summary>
        /// <value>The internal tag.</value>
        public int internalTag { get; set; }
        /// <summary>
        /// Gets or sets the form XML.
        /// </summary>
        /// <value>The form XML.</value>
        public string FormXml { get; set; }
        /// <summary>
        /// Gets or sets the process def id.
        /// </summary>
        /// <value>The process def id.</value>
        public Guid processDefId { get; set; }
        /// <summary>
        /// Gets or sets the plugin sync.
        /// </summary>
        /// <value>The plugin sync.</value>
        public bool pluginSync { get; set; }
        /// <summary>
        /// Gets or sets the name of the node.
        /// </summary>
        /// <value>The name of the node.</value>
        public string nodeName { get; set; }
        /// <summary>
        /// Gets or sets the file processing service.
        /// </summary>
        /// <value>The file processing service.</value>
        public IFileProcessingService fileProcessingService { get; set; }
        /// <summary>
        /// Gets or sets the performer service.
        /// </summary>
        /// <value>The performer service.</value>
        public IPerformerService performerService { get; set; }
        /// <summary>
        /// Gets or sets the data file service.
        /// </summary>
        /// <value>The data file service.</value>
        public INewDataItemService dataFileService { get; set; }
        /// <summary>
        /// Gets or sets the data store service.
        /// </summary>
        /// <value>The data store service.</value>
        public IDataStoreService dataStoreService { get; set; }
        /// <summary>
        /// Gets or sets the application defaults service.
        /// </summary>
        /// <value>The application defaults service.</value>
        public IApplicationDefaultsService applicationDefaultsService { get; set; }
        /// <summary>
        /// Gets or sets the script file service.
        /// </summary>
        /// <value>The script file service.</value>
        public ISolutionService scriptFileService { get; set; }
        /// <summary>
        /// Gets or sets the file properties service.
        /// </summary>
        /// <value>The file properties service.</value>
        public IFilePropertiesService filePropertiesService { get; set; }
        /// <summary>
        /// Gets or sets the authorization service.
        /// </summary>
        /// <value>The authorization service.</value>
        public IAuthorizationService authorizationService { get; set; }
        /// <summary>
        /// Gets or sets the group service.
        /// </summary>
        /// <value>The group service.</value>
        public IGroupService groupService { get; set; }
        /// <summary>
        /// Gets or sets the team space service.
        /// </summary>
        /// <value>The team space service.</value>
        public ITeamSpaceService teamSpaceService { get; set; }
        /// <summary>
        /// Gets or sets the user service.
        /// </summary>
        /// <value>The user service.</value>
        public IUserService userService { get; set; }
        /// <summary>
        /// Gets or sets the job manager.
        /// </summary>
        /// <value>The job manager.</value>
        public IJobManager jobManager { get; set; }
        /// <summary>
        /// Gets or sets the store id.
        /// </summary>
        /// <value>The store id.</value>
        public Guid StoreId { get; set; }
        /// <summary>
        /// Gets or sets the library id.
        /// </summary>
        /// <value>The library id.</value>
        public Guid LibraryId { get; set; }
        /// <summary>
        /// Gets or sets the item id.
        /// </summary>
        /// <value>The item id.</value>

        public Guid ItemId { get; set; }
        /// <summary>
        /// Gets or sets the librarytype.
        /// </summary>
        /// <value>The librarytype.</value>
        public LibraryType librarytype { get; set; }
        /// <summary>
        /// Gets or sets the logger factory.
        /// </summary>
        /// <value>The logger factory.</value>
        public ILoggerFactory loggerFactory { get; set; }
        /// <summary>
        /// Gets or sets the FINX context.
        /// </summary>
        /// <value>The finx context.</value>
        public FinxContext finxContext { get; set; }
        /// <summary>
        /// Gets or sets the template service.
        /// </summary>
        /// <value>The template service.</value>
        public ITemplateService templateService { get; set; }
        /// <summary>
        /// Gets or sets the email service.
        /// </summary>
        /// <value>The email service.</value>
        public IEmailService emailService { get; set; }
        /// <summary>
        /// Gets or sets the file properties.
        /// </summary>
        /// <value>The file properties.</value>
        public FileProperties fileProperties { get; set; }
        /// <summary>
        /// Gets or sets the assignmentservice.
        /// </summary>
        /// <value>The assignmentservice.</value>
        public IAssignmentService assignmentservice { get; set; }
        /// <summary>
        /// Gets or sets the process service.
        /// </summary>
        /// <value>The process service.</value>
        public IProcessService processService { get; set; }
        /// <summary>
        /// Gets or sets the proc def service.
        /// </summary>
        /// <value>The proc def service.</value>
        public IProcDefService procDefService { get; set; }
        /// <summary>
        /// Gets or sets the date time.
        /// </summary>
        /// <value>The date time.</value>
        public WFDateTime wfDateTime { get; set; }
        /// <summary>
        /// Gets or sets the name and template service.
        /// </summary>
        /// <value>The name template service.</value>
        public ISVNameGenService nameTemplateService { get; set; }
        /// <summary>
        /// Gets or sets the connections service.
        /// </summary>
        /// <value>The connections service.</value>
        public IDatabaseConnectionManager connectionsService { get; set; }

        /// <summary>
        /// Gets or sets the encryption.
        /// </summary>
        /// <value>The encryption.</value>
        public IEncryption encryption { get; set; }
        /// <summary>
        /// Gets or sets the library service.
        /// </summary>
        /// <value>The library service.</value>
        public ILibraryService libraryService { get; set; }
    }
}
