/*
 * Resolves performers from a property of the document the workflow runs on. The constructor reads
 * the property name from its column argument. DoQuery may substitute form values into that name,
 * then loads the document's file properties and passes the property's value, with the tenant ID,
 * to the inherited GetUser to produce users. Any failure on that path is logged as a warning and
 * yields an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.Plugins.PluginHelper;

namespace MelriTro.WF
{
    public class PerformerResolutionManagerSharepointColumnImpl : PerformerResolutionManagerQueryCommon
    {
        /// <summary>
        /// Name of the document property holding the performers, parsed from the column argument; a
        /// value starting with @[ asks for substitution from form data.
        /// </summary>
        private string column;

        private readonly IUserService userService = null;
        private readonly IGroupService groupService = null;
        private readonly IPerformerService performerService = null;
        private readonly ILoggerFactory logFactory = null;
        private readonly FinxContext finxContext = null;
        IFilePropertiesService FilePropertiesService = null;
        PluginCommon thePlugin = null;
        private readonly ILogger<PerformerResolutionManagerSharepointColumnImpl> logger = null;

        public PerformerResolutionManagerSharepointColumnImpl(string args, IUserService userService, IGroupService groupService, IPerformerService performerService,
            ILoggerFactory logFactory,
            IFilePropertiesService FilePropertiesService, FinxContext finxContext,ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, PluginCommon plugin, INewDataItemService newDataItemService) : base(args, userService, performerService, logFactory
                ,groupService, configurationFactoryDefaultImpl, finxContext, newDataItemService)
        {
            logger = new Logger<PerformerResolutionManagerSharepointColumnImpl>(logFactory);
            logger.LogDebug("Entering");
            this.userService = userService;
            this.groupService = groupService;
            this.logFactory = logFactory;
            this.performerService = performerService;
            this.FilePropertiesService = FilePropertiesService;

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Arguments: {0}", args);
            }

            Hashtable theArguements = Utils.ParseArguments(args);
            column = (string)theArguements["column"];
            this.finxContext = finxContext;
            thePlugin = plugin;
        }

        public override List<UserModel> DoQuery(Guid theSiteGuid, string theLoginName, Guid theReferenceId, string theQuery, string theArguments, string theFormXml, ProcessDataItemType ProcessDataItemType, Guid DocumentLibraryId, Guid DocumentId, Guid theWebGuid)
        {
            logger.LogDebug("Entering");

            List<UserModel> theUsers = new List<UserModel>();

            try
            {
                object theVal = null;
                string fieldVar = column;
                // For a column such as @[Owner], the leading @ is dropped, giving [Owner], which
                // the plugin substitutes against the form XML; without form XML the raw column
                // string, @ included, is used as the property name.
                if (column.StartsWith("@["))
                {
                    string theColumn = column.Substring(1, column.Length - 1);
                    if (theFormXml != null)
                        fieldVar = thePlugin.ProcessArgumentSubstitutions(theColumn, theFormXml);
                }

                #region load the document's properties to read the swimlane column

                // The async property load runs on the thread pool and is blocked on through
                // Result.
                var response = Task.Run(async () =>
                {
                    LibraryType _dmsType;
                    // The data item type is mapped to LibraryType by enum name, and drafts
                    // captured in a process are read from the regular Libraries store.
                    Enum.TryParse(ProcessDataItemType.ToString(), out _dmsType);

                    if (_dmsType == LibraryType.ProcessCaptureDrafts)
                    {
                        _dmsType = LibraryType.Libraries;
                    }

                    return await FilePropertiesService.GetFileProperties(finxContext, DocumentLibraryId, _dmsType, DocumentId);
                });
                ////Result of the Asynchronous operation
                if (response.Result != null)
                {
                    FileProperties fileProperties = response.Result;

                    // Any exception from this lookup is caught below and ends in an empty result.
                    theVal = fileProperties[fieldVar].Value;
                }

                #endregion                
                // The value is cast to string, so a property holding a non-string value throws
                // InvalidCastException and the method returns an empty list.
                theUsers = GetUser((string)theVal, finxContext.TenantId.Value);
            }
            catch (Exception ex)
            {
                // Errors are swallowed here, so callers get the same empty list for a failure as
                // for a column that names no users.
                logger.LogWarning("Exception thrown (continuing): {0}", ex.ToString());
                logger.LogWarning("Returning empty from DoQuery.");
            }

            logger.LogDebug("Exiting");
            return theUsers;
        }
        /// <summary>
        /// Contributes no pool users: the list returned is always empty.
        /// </summary>
        public List<PoolUsersModel> GetPool(PerformerResolutionManagerGetPoolContext theContext)
        {
            return new List<PoolUsersModel>();
        }
    }
}
