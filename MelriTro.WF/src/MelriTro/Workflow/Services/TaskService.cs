/*
 * Serves workflow tasks for the signed-in user of the current tenant and teamspace. Completing,
 * reassigning, reviewing and locking assignments are handed to the process handler, assignment
 * service and task repository, and each result is wrapped in a ServiceResponse. In most async
 * methods a WorkflowException becomes an Error status carrying the exception's errors. The list
 * methods return deferred IQueryable projections filtered by ids from the shared FinxContext, with
 * a due status worked out from a configured warning threshold. The custom-column listing builds an
 * entity type at run time from a script file's promoted-property metadata, lets OData options
 * shape an Entity Framework query, rewrites its SQL to read promoted values from a JSON column,
 * and runs it raw.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.CommonFunctions;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.DAL.Entities;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.OData.Routing;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Dynamic;
using System.Reflection;
using DbContext = System.Data.Entity.DbContext;

namespace MelriTro.Workflow.Services
{
    /// <summary>
    /// Keeps its collaborators for its lifetime. The tenant, teamspace and user ids that scope the
    /// task queries are read from the shared FinxContext each time a query is built, not copied at
    /// construction.
    /// </summary>
    public class TaskService : ITaskService
    {
        readonly ILogger<TaskService> Logger;
        private readonly IFileInfoDataFileRepository fileInfoDataFileRepository = null;
        private readonly IFinxQueueSender<QueueMessage> sender = null;
        private readonly ITaskQueryRepository taskRepo;
        private readonly IAssignmentService assignmentService;
        private readonly IProcessHandler processHandler = null;
        private readonly IUserService userService = null;
        /// <summary>
        /// Holds the nullable TenantId, TeamspaceId and LoggedInUserId. Methods that read .Value on
        /// them (SetReviewDate, GetAppTasksForOperations) need those ids to be set, or the Nullable
        /// access throws InvalidOperationException.
        /// </summary>
        private readonly FinxContext finxContext;
        /// <summary>
        /// Used with an SVConfigurationContext to read the ColorWarningThreshold settings that
        /// decide a task's due status.
        /// </summary>
        private readonly ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl = null;
        ILoggerFactory loggerFactory = null;
        private readonly IFileInfoScriptRepository fileInfoScriptRepository = null;
        private readonly ITeamSpaceService teamSpaceService = null;

        public TaskService(ITaskQueryRepository taskRepo,
            IFinxQueueSender<QueueMessage> sender,
            FinxContext finxContext,
            IAssignmentService assignmentService,
            IProcessHandler processHandler,
            IUserService userService,
            ILogger<TaskService> logger,
            ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl,
            ILoggerFactory loggerFactory,
            IFileInfoDataFileRepository fileInfoDataFileRepository,
            IFileInfoScriptRepository fileInfoScriptRepository,
            ITeamSpaceService teamSpaceService)
        {
            this.assignmentService = assignmentService;
            this.sender = sender;
            this.finxContext = finxContext;
            this.Logger = logger;
            this.taskRepo = taskRepo;
            this.userService = userService;
            this.processHandler = processHandler;
            this.configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            this.loggerFactory = loggerFactory;
            this.fileInfoDataFileRepository = fileInfoDataFileRepository;
            this.fileInfoScriptRepository = fileInfoScriptRepository;
            this.teamSpaceService = teamSpaceService;
        }

        /// <summary>
        /// Turns the optional FileMetaData into indented JSON, or passes null when it is absent,
        /// and hands it to the process handler with the assignment id, decision and note. The
        /// handler's boolean comes back as the text "True" or "False" with status NoError. Only
        /// WorkflowException is caught, so any other failure leaves this method.
        /// </summary>
        public async Task<ServiceResponse<string>> CompleteTask(CompleteTaskModel completeTask)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<string> result = new ServiceResponse<string>();
            try
            {
                string FileMetaData = completeTask.FileMetaData != null ? JsonConvert.SerializeObject(completeTask.FileMetaData, Formatting.Indented) : null;
                bool status = await processHandler.CompleteAssignment(completeTask.AssignmentId, completeTask.Decision, completeTask.Note, FileMetaData);

                result.ResponseStatus = ResponseStatus.NoError;
                result.Result = status.ToString();
            }
            catch (WorkflowException exc)
            {
                Logger.LogError("Exception thrown: {0}", exc);

                result.ResponseStatus = ResponseStatus.Error;
                result.Errors = exc.Errors;
            }

            Logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// Returns a query, not yet run, of the logged-in user's tasks in the current tenant and
        /// teamspace. Each row gets a due status and a lock flag computed by the database when the
        /// caller enumerates it.
        /// </summary>
        public ServiceResponse<IQueryable<TaskModel>> GetMyAppTasks()
        {
            Logger.LogDebug("Entering");
            ServiceResponse<IQueryable<TaskModel>> result = new ServiceResponse<IQueryable<TaskModel>>();
            SVConfigurationContext context = new SVConfigurationContext(finxContext, loggerFactory);
            var config = configurationFactoryDefaultImpl.GetConfiguration(context);
            // Threshold ends up in hours. The default of 7 with units "days" gives 7 * 24 = 168. A
            // value that is not a whole number makes Convert.ToInt32 throw, and that exception is
            // not caught here.
            int Threshold = Convert.ToInt32(config.GetValue("ColorWarningThreshold", "7"));
            string TaskUnits = config.GetValue("ColorWarningThresholdUnits", "days");
            // Every unit other than "hours" (compared ignoring case) counts as days. So "Hours"
            // with 10 stays 10, while "weeks" with 2 becomes 48.
            if (String.Compare("hours", TaskUnits, true) != 0)
            {
                Threshold = Threshold * 24;
            }

            // IsTaskLocked is true only while TaskReleaseDate is set and still later than now. For
            // TaskDueStatus, a due date already past (negative seconds from now) gives OverDue.
            // Otherwise the hours until due are compared with Threshold. With Threshold 168, a
            // task due in 200 hours is Normal and one due in 100 hours is ClosedtoDue.
            result.Result = taskRepo.GetTaskQuery(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.UserId == finxContext.LoggedInUserId).Select(tsk => new TaskModel()
            {

                CreatedDate = tsk.CreatedDate,
                Id = tsk.Id,
                ListId = tsk.ListId,
                StatusType = tsk.StatusType,
                UniqueId = tsk.UniqueId,
                WorkflowLink = tsk.WorkflowLink,
                Title = tsk.Title,
                FileName = tsk.FileName,
                FileId = tsk.FileId,
                FirstName = tsk.FirstName,
                LastName = tsk.LastName,
                Comments = tsk.Comments,
                AssignedTo = tsk.AssignedTo,
                ProcessDataItemType = tsk.ProcessDataItemType,
                CommentRequirement = tsk.CommentRequirement,
                RequireReview = tsk.RequireReview,
                AllowTeamAddition = tsk.AllowTeamAddition,
                AllowReassignment = tsk.AllowReassignment,
                AllowReplacement = tsk.AllowReplacement,
                ReviewDate = tsk.ReviewDate,
                Description = tsk.Description,
                AllowAction = tsk.AllowAction,
                ProcessId = tsk.ProcessId,
                ScriptName = tsk.ScriptName,
                DefName = tsk.DefName,
                DueDate = tsk.DueDate,
                AssignedDate = tsk.AssignedDate,
                AssignmentType = tsk.AssignmentType,
                SystemWorkflow = tsk.SystemWorkflow,
                SolutionLibraryId = tsk.SolutionLibraryId,
                DefaultViewName = tsk.DefaultViewName,
                HasExternalFile = tsk.HasExternalFile,
                ComposerPkgId = tsk.ComposerPkgId,
                ProcDefId = tsk.ProcDefId,
                FormView = tsk.FormView,
                InternalTag = tsk.InternalTag,
                IsTaskLocked = tsk.TaskReleaseDate == null || tsk.TaskReleaseDate < DateTime.UtcNow ? false : true,
                TaskDueStatus = DbFunctions.DiffSeconds(DateTime.UtcNow, tsk.DueDate) < 0 ? TaskDueStatus.OverDue : DbFunctions.DiffHours(DateTime.UtcNow, tsk.DueDate) > Threshold ? TaskDueStatus.Normal : TaskDueStatus.ClosedtoDue
            }).AsQueryable();



            Logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// Looks up one assignment by id for any given user, still within the context's tenant and
        /// teamspace. It projects a smaller field set than GetMyAppTasks, with no due status, lock
        /// flag, dates or script details.
        /// </summary>
        public ServiceResponse<IQueryable<TaskModel>> GetUserAppTaskByQuery(Guid userid, Guid assignmentId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<IQueryable<TaskModel>> result = new ServiceResponse<IQueryable<TaskModel>>();

            result.Result = taskRepo.GetTaskQuery(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.UserId == userid && x.Id == assignmentId).Select(
                tsk => new TaskModel()
                {
                    CreatedDate = tsk.CreatedDate,
                    Id = tsk.Id,
                    ListId = tsk.ListId,
                    StatusType = tsk.StatusType,
                    UniqueId = tsk.UniqueId,
                    WorkflowLink = tsk.WorkflowLink,
                    Title = tsk.Title,
                    FileName = tsk.FileName,
                    FileId = tsk.FileId,
                    FirstName = tsk.FirstName,
                    LastName = tsk.LastName,
                    Comments = tsk.Comments,
                    AssignedTo = tsk.AssignedTo,
                    CommentRequirement = tsk.CommentRequirement,
                    RequireReview = tsk.RequireReview,
                    AllowTeamAddition = tsk.AllowTeamAddition,
                    AllowReassignment = tsk.AllowReassignment,
                    AllowReplacement = tsk.AllowReplacement,
                    ReviewDate = tsk.ReviewDate,
                    Description = tsk.Description,
                    AllowAction = tsk.AllowAction,
                    ProcessId = tsk.ProcessId,
                    AssignmentType = tsk.AssignmentType,
                    ProcessDataItemType = tsk.ProcessDataItemType,
                    SystemWorkflow = tsk.SystemWorkflow

                }).AsQueryable();
            Logger.LogDebug("Exiting");
            return result;
        }
        /// <summary>
        /// Passes the activity, the new actor and the note to the process handler. Its own status
        /// and errors are kept as they are unless the handler throws a WorkflowException.
        /// </summary>
        public async Task<ServiceResponse<string>> ReAssignment(Guid theActivityId, Guid ActorId, string theNote)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<string> result = new ServiceResponse<string>();
            try
            {
                ServiceResponse<string> response = await processHandler.ReAssignment(theActivityId, ActorId, theNote);
                // The result text, status and errors are copied from the handler's response.
                result.Result = response.Result;
                result.ResponseStatus = response.ResponseStatus;
                result.Errors = response.Errors;
            }
            catch (WorkflowException exc)
            {
                Logger.LogError("Exception thrown: {0}", exc);

                result.ResponseStatus = ResponseStatus.Error;
                result.Errors = exc.Errors;
            }
            Logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// Finds the logged-in user's name and records the review on the assignment through the
        /// assignment service. A true result gives NoError. A false result gives WarningMessage
        /// with Result false, so callers must check the status as well as the value.
        /// </summary>
        public async Task<ServiceResponse<bool>> SetReviewDate(Guid AssignmentId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<bool> result = new ServiceResponse<bool>();
            try
            {
                // Needs LoggedInUserId to be set, because .Value is read before any call is made.
                ServiceResponse<UserModel> userResponse = await userService.GetById(finxContext.LoggedInUserId.Value);

                // A user lookup that reports NotExist is thrown as a WorkflowException and caught
                // below. The response then becomes Error and carries the user service's own
                // errors.
                if (userResponse != null && userResponse.ResponseStatus == ResponseStatus.NotExist)
                    throw new WorkflowException(userResponse.Errors);

                var user = userResponse.Result;

                bool response = await assignmentService.SetReviewDate(AssignmentId, user.UserName);
                if (response)
                {
                    result.ResponseStatus = ResponseStatus.NoError;
                    result.Result = response;
                }
                else
                {
                    result.ResponseStatus = ResponseStatus.WarningMessage;
                    result.Result = response;
                }
                // A successful path returns from inside the try. The return after the catch is
                // reached only when a WorkflowException was handled.
                Logger.LogDebug("Exiting");
                return result;
            }
            catch (WorkflowException exc)
            {
                Logger.LogError("Exception thrown: {0}", exc);

                result.ResponseStatus = ResponseStatus.Error;
                result.Errors = exc.Errors;
            }
            Logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// A null or empty pool gives NotExist, and a non-empty one gives NoError. In both cases
        /// Result is set to whatever the handler returned, so callers may receive null.
        /// </summary>
        public async Task<ServiceResponse<List<PoolUsersModel>>> GetReassignees(Guid assignmentId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<List<PoolUsersModel>> response = new ServiceResponse<List<PoolUsersModel>>();
            try
            {
                var poolUsers = await processHandler.GetReassignees(assignmentId);
                if (poolUsers == null || poolUsers.Count() == 0)
                {
                    response.ResponseStatus = ResponseStatus.NotExist;
                }
                else
                {
                    response.ResponseStatus = ResponseStatus.NoError;
                }
                response.Result = poolUsers;
            }
            catch (WorkflowException exc)
            {
                Logger.LogError("Exception thrown: {0}", exc);
                response.ResponseStatus = ResponseStatus.Error;
                response.Errors = exc.Errors;
            }

            Logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Steps: load the latest script file for the solution; turn its promoted-property metadata
        /// into runtime columns; build a type with those plus CustomTaskModel's properties; map
        /// that type to UserTaskDetailsExtended in a new DbContext; add the default tenant,
        /// teamspace, solution, user and latest filter; apply the request's OData options; rewrite
        /// the SQL to open the PropPromotionValues JSON; run it raw. The result is an OData-shaped
        /// JObject.
        /// </summary>
        public async Task<ServiceResponse<JObject>> GetMyAppTasksWithCustomColumn(Guid SolutionId, HttpRequestMessage httpRequestMessage)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<JObject> result = new ServiceResponse<JObject>();
            try
            {
                // Maps property names to CLR types for the runtime type. Promoted fields go in
                // first, then CustomTaskModel's properties. Because Dictionary.Add is used, a
                // RuntimeId that repeats or matches a model property name throws
                // ArgumentException.
                Dictionary<string, Type> dynamicClassProperties = new Dictionary<string, Type>();
                Dictionary<string, PropertyCustomAttributeBuilderInfo> customAttributesDict = null;
                JArray properties = null;
                // Collects the OPENJSON WITH column list. For two displayed fields A (decimal) and
                // B it becomes " [A] T(38,2), [B] U", where T and U come from SystemTypeToDbType,
                // and the trailing comma is trimmed later.
                string forTableCreate = string.Empty;

                //get latest scriptfile
                var scriptFile = await fileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId
                                                                    && x.TeamspaceId == finxContext.TeamspaceId
                                                                    && x.ScriptId == SolutionId
                                                                    && x.IsLatest == true).Select(x => new { x.PropertyPromotionMetadata, x.RowVersion }).SingleOrDefaultAsync();

                // No latest script row for the solution in this tenant and teamspace ends the call
                // with NotFound. SingleOrDefaultAsync throws if more than one row is marked
                // latest.
                if (scriptFile == null)
                {
                    result.ResponseStatus = ResponseStatus.NotFound;
                    result.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
                    return result;
                }

                string RowVersion = null;

                // Each row-version byte is appended as decimal digits. Bytes 0,0,0,0,0,0,7,209
                // give "0000007209". Starting from null works because string concatenation treats
                // null as empty.
                foreach (byte element in scriptFile.RowVersion)
                {
                    RowVersion += element;
                }
                // The type name joins "TaskView_", the solution guid without dashes and the
                // row-version digits. So each distinct RowVersion of the script file yields a
                // different type name.
                var typeNameSpaceConstructor = String.Concat("TaskView_", SolutionId.ToString().Replace("-", ""), RowVersion);

                if (!string.IsNullOrEmpty(scriptFile.PropertyPromotionMetadata))
                {
                    // The metadata must be a JSON array. Invalid JSON throws from JArray.Parse,
                    // which is not caught here.
                    properties = JArray.Parse(scriptFile.PropertyPromotionMetadata);
                }

                if (properties != null && properties.Count() > 0)
                {
                    foreach (JToken property in properties)
                    {

                        // Only entries whose displayTask reads "True", ignoring case, become
                        // columns. Every entry, displayed or not, is still used later for column
                        // renaming in ManipulateQuery.
                        string displayTask = ((JValue)property["displayTask"]).Value.ToString();
                        if (string.Equals(displayTask, "True", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The integer dataType is cast to ComposerDataType, and the member's
                            // name selects both the CLR property type and the SQL column type.
                            int dataTypeForProp = int.Parse(((JValue)property["dataType"]).Value.ToString());
                            var datatypename = ((ComposerDataType)dataTypeForProp).ToString();
                            // RuntimeId becomes both the property name on the runtime type and the
                            // JSON column name in the WITH list.
                            dynamicClassProperties.Add(((JValue)property["RuntimeId"]).Value.ToString(), CommonFunctions.TypeNameTOSystemType(datatypename));
                            var valueLength = ((JValue)property["value"]).Value.ToString().Length;
                            // Brackets quote the identifier, with any ']' doubled, so a RuntimeId
                            // of "a]b" becomes "[a]]b]".
                            string columnName = "[" + ((JValue)property["RuntimeId"]).Value.ToString().Replace("]", "]]") + "]";
                            // A decimal column uses the maximum SQL Server precision, with scale
                            // fixed at 2, so row values of any length fit. A value one character
                            // long keeps the default decimal type.
                            if (String.Equals(datatypename, "decimal", StringComparison.InvariantCultureIgnoreCase) && valueLength > 1)
                            {
                                forTableCreate = forTableCreate + " " + columnName + " " + CommonFunctions.SystemTypeToDbType(datatypename) + "(38,2)" + ",";
                            }
                            else
                                forTableCreate = forTableCreate + " " + columnName + " " + CommonFunctions.SystemTypeToDbType(datatypename) + ",";
                            datatypename = null;
                        }
                        displayTask = null;
                    }
                    // If no entry is displayed, the list stays empty, and ManipulateQuery then
                    // adds no OPENJSON join.
                    forTableCreate = forTableCreate.TrimEnd(',');
                }

                // Marks the runtime type's Id property with the parameterless KeyAttribute, so
                // both the OData model and Entity Framework have a key for it.
                PropertyCustomAttributeBuilderInfo IDattributeInfo = new PropertyCustomAttributeBuilderInfo(typeof(KeyAttribute))
                {
                    AttributeConstructorInfo = typeof(KeyAttribute).GetConstructor(new Type[0]),
                    ConstructorParameters = new object[0],
                    Properties = new PropertyInfo[0],
                    PropertyValues = new object[0]
                };

                var customAttributesArray = new List<Dictionary<string, PropertyCustomAttributeBuilderInfo>>();

                customAttributesDict = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
                customAttributesDict.Add("Id", IDattributeInfo);
                // Adds every public property of CustomTaskModel, so the fixed task columns sit
                // next to the promoted ones on the same type.
                var modelProp = typeof(CustomTaskModel).GetProperties();
                for (int j = 0; j < modelProp.Length; j++)
                {
                    PropertyInfo prop = modelProp[j];
                    dynamicClassProperties.Add(prop.Name, prop.PropertyType);
                }

                customAttributesArray.Add(customAttributesDict);
                var type = DynamicTypeBuilder.Instance.BuildType(typeNameSpaceConstructor, dynamicClassProperties, customAttributesArray, false);

                // Builds an EDM model holding only the runtime type, with its entity set named
                // after the type. ODataQueryOptions then parses $filter, $orderby, $top, $skip and
                // $count from the request against that type.
                var builder = new ODataConventionModelBuilder();
                var entityType = builder.AddEntityType(type);
                builder.AddEntitySet(typeNameSpaceConstructor, entityType);
                var edmModel = builder.GetEdmModel();
                var context = new ODataQueryContext(edmModel, type, new ODataPath());

                var queryOptions = new ODataQueryOptions(context, httpRequestMessage);

                // The runtime type is known only at run time, so Entity<T> and ToTable(string) are
                // called by reflection to map it onto UserTaskDetailsExtended.
                var modelBuilder = new System.Data.Entity.DbModelBuilder();
                var method = modelBuilder.GetType().GetMethod("Entity").MakeGenericMethod(type);
                var typeConfig = method.Invoke(modelBuilder, new object[] { });
                typeConfig.GetType().GetMethod("ToTable", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(string) }, null)
                         .Invoke(typeConfig, new object[] { "UserTaskDetailsExtended" });
                var db = fileInfoDataFileRepository.CreateNewDBContext(modelBuilder);

                IQueryable dbSet = db.Set(type);

                // Wraps the set in the tenant, teamspace, solution, user and IsLatest filter. The
                // OData options are applied on top of this, so a request cannot widen the rows
                // past these ids.
                var defaultQuery = CreateDefaultQuery(finxContext, SolutionId, dbSet);
                dbSet = dbSet.Provider.CreateQuery(defaultQuery);

                // The applied query is cast to DbQuery only to read its SQL text. The real
                // execution happens later through Database.SqlQuery.
                var res = queryOptions.ApplyTo(dbSet);
                var v = (DbQuery)res;
                var sql = v.Sql;
                // The SQL text holds only parameter placeholders. The values are reached through
                // the private fields _internalQuery and then _objectQuery, so these names must
                // match the Entity Framework build in use.
                var internalQueryField = v.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(f => f.Name.Equals("_internalQuery")).FirstOrDefault();
                var val = internalQueryField.GetValue(v);
                var objectQueryfound = val.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(f => f.Name.Equals("_objectQuery")).FirstOrDefault();
                var objectQuery = objectQueryfound.GetValue(val) as ObjectQuery;
                string viewName = "UserTaskDetailsExtended";

                // Adds the JSON join and points promoted columns at [Prop] before the text is run.
                string Manipulatedquery = ManipulateQuery(properties, forTableCreate, viewName, sql);

                // Each Entity Framework parameter is copied under the same name, so the
                // placeholders in the rewritten SQL still bind.
                List<SqlParameter> queryParams = new List<SqlParameter>();
                foreach (var param in objectQuery.Parameters)
                {
                    queryParams.Add(new SqlParameter(param.Name, param.Value));
                }

                // Rows are materialised as the applied query's element type, so the column aliases
                // produced by OData must match that type's properties.
                DbRawSqlQuery taskRes = db.Database.SqlQuery(res.ElementType, Manipulatedquery, queryParams.ToArray<object>());

                List<object> task = taskRes.ToListAsync().Result;
                // Serialising and parsing again turns the runtime-typed objects into a JArray that
                // can sit inside the OData JObject.
                var Serialized = JsonConvert.SerializeObject(task);
                JArray taskviewTasks = JArray.Parse(Serialized);
                JObject odata = new JObject();
                // Builds the OData payload: @odata.context holds the request URI, @odata.count is
                // added only when $count was asked for, and value holds the rows.
                odata.Add("@odata.context", httpRequestMessage.RequestUri);

                if (queryOptions.Count != null)
                {

                    //Apply $count for query
                    AllowedQueryOptions allowedOptsCount = AllowedQueryOptions.OrderBy | AllowedQueryOptions.Top | AllowedQueryOptions.Skip;

                    // The second argument names options to ignore, so $orderby, $top and $skip are
                    // left out. The count then covers all filtered rows rather than one page: with
                    // 250 matches and $top=20 it reports 250.
                    var resCount = queryOptions.ApplyTo(dbSet, allowedOptsCount);
                    var vCount = (DbQuery)resCount;
                    var sqlCount = vCount.Sql;
                    var fCount = vCount.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.Name.Equals("_internalQuery")).FirstOrDefault();
                    var valCount = fCount.GetValue(vCount);
                    var objectQueryfoundCount = valCount.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(f => f.Name.Equals("_objectQuery")).FirstOrDefault();
                    var objectQueryCount = objectQueryfoundCount.GetValue(valCount) as ObjectQuery;

                    string ManipulatedqueryCount = ManipulateQuery(properties, forTableCreate, viewName, sqlCount);
                    //Alter query for Count

                    string alteredSelectClause1 = ManipulatedqueryCount.Substring(ManipulatedqueryCount.IndexOf("SELECT") + 6, (ManipulatedqueryCount.IndexOf("FROM [") - (ManipulatedqueryCount.IndexOf("SELECT") + 6)));
                    // The text between the first SELECT and the first "FROM [" becomes " Count(1)
                    // ". For example "SELECT [Extent1].[Id] AS [Id] FROM [dbo]..." becomes "SELECT
                    // Count(1) FROM [dbo]...".
                    var alteredqueryCount = ManipulatedqueryCount.Replace(alteredSelectClause1, " Count(1) ");

                    List<SqlParameter> queryParamsCount = new List<SqlParameter>();
                    foreach (var param in objectQueryCount.Parameters)
                    {
                        queryParamsCount.Add(new SqlParameter(param.Name, param.Value));
                    }

                    // The count comes back as one int. An empty result gives FirstOrDefault null,
                    // and Convert.ToInt64 turns that into 0.
                    DbRawSqlQuery taskResCount = db.Database.SqlQuery(typeof(int), alteredqueryCount, queryParamsCount.ToArray<object>());

                    List<object> taskcount = taskResCount.ToListAsync().Result;
                    odata.Add("@odata.count", Convert.ToInt64(taskcount.FirstOrDefault()));
                }
                odata.Add("value", taskviewTasks);

                result.ResponseStatus = ResponseStatus.NoError;
                result.Result = odata;
                Logger.LogDebug("Exiting");
                return result;
            }
            catch (WorkflowException exc)
            {
                Logger.LogError("Exception thrown: {0}", exc);
                result.ResponseStatus = ResponseStatus.Error;
                result.Errors = exc.Errors;
            }
            Logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// Finds the alias Entity Framework gave the view. In "FROM [dbo].[UserTaskDetailsExtended]
        /// AS [Extent1] WHERE", the substring starts at the '[' after "AS " and runs through the
        /// next ']', giving "[Extent1]". The SQL must contain the view name followed by " AS
        /// [alias]".
        /// </summary>
        private string ManipulateQuery(JArray properties, string withclause, string DataFileViewName, string applyqueryOpts)
        {
            Logger.LogDebug("Entering");
            string tableName = applyqueryOpts.Substring((applyqueryOpts.IndexOf("[" + DataFileViewName + "] AS ")) + ("[" + DataFileViewName + "] AS").Length + 1, applyqueryOpts.Substring(applyqueryOpts.IndexOf("[" + DataFileViewName + "] AS") + ("[" + DataFileViewName + "] AS").Length).IndexOf(']'));

            string withqueryOpts = applyqueryOpts;
            // Joins each row's PropPromotionValues JSON as columns of [Prop]. The WITH list comes
            // from the promoted-field definitions. If withclause is empty, no join is added and
            // the query is left as it is.
            string changedQry = string.IsNullOrWhiteSpace(withclause) ? withqueryOpts : withqueryOpts.Replace("[" + DataFileViewName + "] AS " + tableName, "[" + DataFileViewName + "] as " + tableName + " OUTER APPLY OPENJSON(PropPromotionValues) WITH(" + withclause + ") as [Prop]");

            //Manipulate query
            if (properties != null && properties.Children().Count() > 0)
            {
                // Moves every metadata field, displayed or not, from the view alias to the JSON
                // columns. For example "[Extent1].[A]" becomes "[Prop].[A]".
                foreach (JToken property in properties)
                {
                    changedQry = changedQry.Replace(tableName + ".[" + ((JValue)property["RuntimeId"]).Value.ToString() + "]", "[Prop].[" + ((JValue)property["RuntimeId"]).Value.ToString() + "]");
                }
            }
            Logger.LogDebug("Exiting");
            return changedQry;
        }

        /// <summary>
        /// Builds s =&gt; s.TenantId == tenant &amp; s.TeamspaceId == teamspace &amp; s.ListId ==
        /// SolutionId &amp; s.UserId == user &amp; s.IsLatest == true over the set's element type,
        /// wrapped in Queryable.Where on the set's expression. Expression.And on booleans does not
        /// short-circuit, and Entity Framework renders it as SQL AND. Each property must exist with
        /// the same type as its constant, which is nullable for the context ids, or
        /// Expression.Property or Expression.Equal throws.
        /// </summary>
        private MethodCallExpression CreateDefaultQuery(FinxContext finxContext, Guid SolutionId, IQueryable dbset)
        {
            Logger.LogDebug("Entering");
            var objCreateInput = Expression.Parameter(dbset.ElementType, "s");
            var queryLeft = Expression.Property(objCreateInput, "TenantId");
            var queryRight = Expression.Constant(finxContext.TenantId);
            var equalityQueryTenant = Expression.Equal(queryLeft, queryRight);

            var queryLeftTeamSpace = Expression.Property(objCreateInput, "TeamspaceId");
            var queryRightTeamSpace = Expression.Constant(finxContext.TeamspaceId);
            var equalityQueryTeamSpace = Expression.Equal(queryLeftTeamSpace, queryRightTeamSpace);

            var queryLeftSolution = Expression.Property(objCreateInput, "ListId");
            var queryRightSolution = Expression.Constant(SolutionId);
            var equalityQuerySolutionId = Expression.Equal(queryLeftSolution, queryRightSolution);

            var queryLeftUser = Expression.Property(objCreateInput, "UserId");
            var queryRightUser = Expression.Constant(finxContext.LoggedInUserId);
            var equalityQueryUser = Expression.Equal(queryLeftUser, queryRightUser);

            var queryLeftisLatest = Expression.Property(objCreateInput, "IsLatest");
            var queryRightisLatest = Expression.Constant(true);
            var equalityQueryisLatest = Expression.Equal(queryLeftisLatest, queryRightisLatest);


            Expression predicateBody = Expression.And(Expression.And(Expression.And(equalityQueryTenant, equalityQueryTeamSpace), Expression.And(equalityQuerySolutionId, equalityQueryUser)), equalityQueryisLatest);
            LambdaExpression whereLambda = Expression.Lambda(predicateBody, objCreateInput);
            MethodCallExpression whereExpr = Expression.Call(typeof(Queryable), "Where", new Type[] { dbset.ElementType },
                dbset.Expression, whereLambda);

            Logger.LogDebug("Exiting");
            return whereExpr;
        }
        /// <summary>
        /// Uses the same threshold rule as GetMyAppTasks, in hours. When the current teamspace is a
        /// system app, the repository query spans every teamspace GetTeamspaces returns. Otherwise
        /// it spans only the current one. The projection copies actor, teamspace and the OverDue,
        /// Normal and CloseToDue values from the repository query.
        /// </summary>
        public ServiceResponse<IQueryable<TaskForOperationsModel>> GetAppTasksForOperations()
        {
            Logger.LogDebug("Entering");
            ServiceResponse<IQueryable<TaskForOperationsModel>> result = new ServiceResponse<IQueryable<TaskForOperationsModel>>();

            SVConfigurationContext context = new SVConfigurationContext(finxContext, loggerFactory);
            var config = configurationFactoryDefaultImpl.GetConfiguration(context);
            int Threshold = Convert.ToInt32(config.GetValue("ColorWarningThreshold", "7"));
            string TaskUnits = config.GetValue("ColorWarningThresholdUnits", "days");
            if (String.Compare("hours", TaskUnits, true) != 0)
            {
                Threshold = Threshold * 24;
            }
            // Needs TeamspaceId and TenantId to be set, because .Value is read on both.
            var currTeamspaceAppCheck = teamSpaceService.IsSystemApp(finxContext.TeamspaceId.Value, finxContext.TenantId.Value);
            if (currTeamspaceAppCheck)
            {
                //pull tasks from all teamspaces
                var teamSpacesList = teamSpaceService.GetTeamspaces();
                List<TeamSpaceModel> teamSpaces = new List<TeamSpaceModel>();
                teamSpaces = teamSpacesList.Result.ToList();

                List<Guid> TeamspaceIdlist = new List<Guid>();
                TeamspaceIdlist = teamSpaces.Select(x => x.TeamspaceId).ToList();
                // The teamspace id list and the threshold in hours go to the repository, which
                // works out the per-status values.
                result.Result = taskRepo.GetTaskForOperationsQuery(TeamspaceIdlist, Threshold).Select(tsk => new TaskForOperationsModel()
                {
                    ActorId = tsk.ActorId,
                    Actor = tsk.Actor,
                    TeamspaceName = tsk.TeamspaceName,
                    TeamspaceId = tsk.TeamspaceId,
                    OverDue = tsk.OverDue,
                    Normal = tsk.Normal,
                    CloseToDue = tsk.CloseToDue
                });
            }
            else
            {
                //we have to pass teamspaceid as filter because we dont want to pull task from other teamspaces
                //so passing list with current teamspaceid only
                List<Guid> TeamspaceIdlist = new List<Guid>();
                TeamspaceIdlist.Add(finxContext.TeamspaceId.Value);
                result.Result = taskRepo.GetTaskForOperationsQuery(TeamspaceIdlist, Threshold).Select(tsk => new TaskForOperationsModel()
                {
                    ActorId = tsk.ActorId,
                    Actor = tsk.Actor,
                    TeamspaceName = tsk.TeamspaceName,
                    TeamspaceId = tsk.TeamspaceId,
                    OverDue = tsk.OverDue,
                    Normal = tsk.Normal,
                    CloseToDue = tsk.CloseToDue
                });
            }


            Logger.LogDebug("Exiting");
            return result;
        }
        /// <summary>
        /// Like GetMyAppTasks, but for a teamspace and user given by the caller, with the tenant
        /// still taken from the context. It leaves out InternalTag and IsTaskLocked.
        /// </summary>
        public ServiceResponse<IQueryable<TaskModel>> GetAppTasksForOperationsDetails(Guid TeamspaceId, Guid UserId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<IQueryable<TaskModel>> result = new ServiceResponse<IQueryable<TaskModel>>();

            SVConfigurationContext context = new SVConfigurationContext(finxContext, loggerFactory);
            var config = configurationFactoryDefaultImpl.GetConfiguration(context);
            int Threshold = Convert.ToInt32(config.GetValue("ColorWarningThreshold", "7"));
            string TaskUnits = config.GetValue("ColorWarningThresholdUnits", "days");
            if (String.Compare("hours", TaskUnits, true) != 0)
            {
                Threshold = Threshold * 24;
            }


            result.Result = taskRepo.GetTaskQuery(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == TeamspaceId && x.UserId == UserId).Select(tsk => new TaskModel()
            {
                CreatedDate = tsk.CreatedDate,
                Id = tsk.Id,
                ListId = tsk.ListId,
                StatusType = tsk.StatusType,
                UniqueId = tsk.UniqueId,
                WorkflowLink = tsk.WorkflowLink,
                Title = tsk.Title,
                FileName = tsk.FileName,
                FileId = tsk.FileId,
                FirstName = tsk.FirstName,
                LastName = tsk.LastName,
                Comments = tsk.Comments,
                AssignedTo = tsk.AssignedTo,
                ProcessDataItemType = tsk.ProcessDataItemType,
                CommentRequirement = tsk.CommentRequirement,
                RequireReview = tsk.RequireReview,
                AllowTeamAddition = tsk.AllowTeamAddition,
                AllowReassignment = tsk.AllowReassignment,
                AllowReplacement = tsk.AllowReplacement,
                ReviewDate = tsk.ReviewDate,
                Description = tsk.Description,
                AllowAction = tsk.AllowAction,
                ProcessId = tsk.ProcessId,
                ScriptName = tsk.ScriptName,
                DefName = tsk.DefName,
                DueDate = tsk.DueDate,
                AssignedDate = tsk.AssignedDate,
                AssignmentType = tsk.AssignmentType,
                SystemWorkflow = tsk.SystemWorkflow,
                SolutionLibraryId = tsk.SolutionLibraryId,
                DefaultViewName = tsk.DefaultViewName,
                HasExternalFile = tsk.HasExternalFile,
                ComposerPkgId = tsk.ComposerPkgId,
                ProcDefId = tsk.ProcDefId,
                FormView = tsk.FormView,
                TaskDueStatus = DbFunctions.DiffSeconds(DateTime.UtcNow, tsk.DueDate) < 0 ? TaskDueStatus.OverDue : DbFunctions.DiffHours(DateTime.UtcNow, tsk.DueDate) > Threshold ? TaskDueStatus.Normal : TaskDueStatus.ClosedtoDue

            }).AsQueryable();
            Logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// Locking sends DateTime.MaxValue and releasing sends DateTime.MinValue to the repository.
        /// GetMyAppTasks reports a task locked while its TaskReleaseDate is later than now, and
        /// MaxValue is later than any time while MinValue is earlier. There is no logging or catch
        /// here, and ResponseStatus keeps its default.
        /// </summary>
        public async Task<ServiceResponse<bool>> LockTask(Guid ProcessId, Guid AssignmentId, int InternalTag, bool LockForm)
        {
            ServiceResponse<bool> result = new ServiceResponse<bool>();

            if(LockForm) //Apply Lock
                result.Result = await taskRepo.LockTask(ProcessId, AssignmentId, InternalTag, DateTime.MaxValue);
            else        //Release Lock
                result.Result = await taskRepo.LockTask(ProcessId, AssignmentId, InternalTag, DateTime.MinValue);

            return result;
        }
    }
}
