using System;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.Workflow.Shared.Models;

namespace MelriTro.Workflow
{
    /// <summary>
    /// This interface defines the top-level methods required to invoke the AE.
    /// </summary>    
    public interface IWFPluginFactory
    {
        /// <summary>
        /// Performer service made available to plugins.
        /// </summary>
        IPerformerService perfService { get; set; }

        /// <summary>
        /// The data file subsystem.
        /// </summary>
        INewDataItemService dataFileService { get; set; }

        /// <summary>
        /// The application defaults subsystem. This is essentially a tennt-wide key-based configuration.
        /// </summary>
        IApplicationDefaultsService applicationDefaultsService { get; set; }

        /// <summary>
        /// The script file subsystem
        /// </summary>
        ISolutionService scriptFileService { get; set; }

        /// <summary>
        /// The user subsystem
        /// </summary>
        IUserService userService { get; set; }

        /// <summary>
        /// The Job Management service.
        /// </summary>
        IJobManager jobManager { get; set; }

        /// <summary>
        /// The filepropertiesservice subsystem
        /// </summary>
        IFilePropertiesService filePropertiesService { get; set; }

        /// <summary>
        /// The data store service
        /// </summary>
        IDataStoreService dataStoreService { get; set; }

        /// <summary>
        /// The assignmentservice subsystem
        /// </summary>
        IAssignmentService assignmentservice { get; set; }

        /// <summary>
        /// The processservice subsystem
        /// </summary>
        IProcessService processService { get; set; }

        /// <summary>
        /// The target tenantid
        /// </summary>
        Guid TenantId { get; set; }

        /// <summary>
        /// The target teamspaceid
        /// </summary>
        Guid TeamSpaceId { get; set; }

        /// <summary>
        /// The target library type
        /// </summary>
        LibraryType LibraryType { get; set; }

        /// <summary>
        /// The target libraryid
        /// </summary>
        Guid LibraryId { get; set; }

        /// <summary>
        /// The target assignmentid
        /// </summary>
        Guid AssignmentId { get; set; }

        /// <summary>
        /// The target storeid
        /// </summary>
        Guid StoreId { get; set; }

        /// <summary>
        /// The target itemid
        /// </summary>
        Guid ItemId { get; set; }
        /// <summary>
        /// Differs from LibraryType only by case; both are separate members that implementations
        /// must set.
        /// </summary>
        LibraryType libraryType { get; set; }
        /// <summary>
        /// Hands a named plugin its source and assignment argument arrays, XML and variables; the
        /// bool result reports the plugin outcome.
        /// </summary>
        Boolean EventRaised(String pluginName, Object[] sourceArgs, object[] assignArgs, string theXml, WFPluginFactoryVariableModel wfVarModel);
    }
}
