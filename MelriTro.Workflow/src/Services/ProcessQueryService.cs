/*
 * Answers read-only queries about workflow processes and their assignments, with every query going
 * through the process query repository and scoped by tenant and teamspace ids from a FinxContext.
 * The two history methods load a flat list of process projections, fetch the assignments for all
 * of those ids in one query, and then map them in memory into ProcessHistoryModel objects, each
 * with its assignments filtered, due-rated and sorted. The OData-style methods return unexecuted
 * IQueryable projections, so process time and due status are computed by the database through
 * DbFunctions when the caller enumerates them. The private helpers read the injected finxContext
 * field, while several public methods take their own finxContext parameter, which hides that field
 * inside them.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.Workflow.Services
{
    public class ProcessQueryService : IProcessQueryService
    {
        /// <summary>
        /// Every query in this class goes through this repository. Some of its methods take
        /// expressions and return queryables that later Select calls extend, while others take
        /// plain ids.
        /// </summary>
        private readonly IProcessQueryRepository processRep;
        /// <summary>
        /// The ambient context that the history methods and the private helpers read tenant and
        /// teamspace ids from. Public methods that take a parameter named finxContext use that
        /// parameter instead, because it hides this field.
        /// </summary>
        private readonly FinxContext finxContext;
        private readonly ILogger<ProcessQueryService> Logger;
        private readonly IProcessService processService;
        private readonly IUserRepository userRepository;
        private readonly IPerformerService performerService;
        private readonly IApplicationDefaultsService ApplicationDefaultsService;
        private readonly IAuthorizationService authorizationService;
        private readonly ITeamSpaceService teamSpaceService;

        /// <summary>
        /// Each dependency is stored as given. Nothing is checked here, so a null one fails only at
        /// its first use.
        /// </summary>
        public ProcessQueryService(IProcessQueryRepository processRep, FinxContext finxContext, ILogger<ProcessQueryService> Logger, IProcessService processService,
            IUserRepository userRepository, IPerformerService performerService, IApplicationDefaultsService ApplicationDefaultsService,
            IAuthorizationService authService, ITeamSpaceService teamSpaceService)
        {
            this.processRep = processRep;
            this.finxContext = finxContext;
            this.Logger = Logger;
            this.processService = processService;
            this.userRepository = userRepository;
            this.performerService = performerService;
            this.authorizationService = authService;
            this.ApplicationDefaultsService = ApplicationDefaultsService;
            this.teamSpaceService = teamSpaceService;
        }

        /// <summary>
        /// Builds process history for a file as a two-level tree. Parents carry their assignments
        /// and, when IncludeChild is set, their direct children. NotFound is returned when either
        /// no processes or no assignments exist for them.
        /// </summary>
        public ServiceResponse<List<ProcessHistoryModel>> GetProcessHistoryByFileId( Guid StoreId, Guid FileId, bool IncludeChild)
        {
            // The Entering and Exiting debug entries bracket each method in this class and carry
            // no data.
            Logger.LogDebug("Entering");
            // The response starts empty, and exactly one of the branches below sets its status. On
            // the NotFound paths Result stays unset.
            var _Response = new ServiceResponse<List<ProcessHistoryModel>>();


            // IncludeChild is forwarded to the repository, so the flat list can hold parents and
            // their children together. Example: A has no parent and B has ParentProcessId A. With
            // IncludeChild, processIds is {A, B}, B is kept off the top level, and A ends up with
            // ChildProcesses [B] and ChildCount 1.
            var process = GetProcessByFileId(StoreId, FileId, IncludeChild);
            // NotFound is reported both for a null result and for an empty one.
            if (process != null  && process.Count > 0)
            {
                // These ids cover parents and children alike, so one assignment query serves the
                // whole tree.
                var processIds = process.Select(l => l.Id).ToList();
                // No includeAutoApproved value is passed, so the default of true keeps
                // auto-approved assignments on this path.
                var resultAssignment = GetAssignmentByProcessIds(processIds);
                if (resultAssignment != null && resultAssignment.Count > 0)
                {
                    // With IncludeChild, a child whose parent is in the list is left out of the
                    // top level here; GetChildProcesss attaches it below its parent instead.
                    var pprocesses = GetParentProcesss(process.Where(x => !IncludeChild || !processIds.Contains(x.ParentProcessId)).ToList()).ToList();
                    var cprocesses = new List<ProcessHistoryModel>();
                    foreach (var pprocess in pprocesses)
                    {
                        // This filters the assignment list already loaded in memory, so no extra
                        // query runs per process. The default threshold settings and an
                        // AssignedDate sort apply here.
                        pprocess.Assignments = GetProcessAssignments(resultAssignment, pprocess.Id);
                        // ChildCount is reset first and stays 0 when IncludeChild is false.
                        pprocess.ChildCount = 0;
                        if (IncludeChild)
                        {
                            // The children are rebuilt for each parent from the flat list by
                            // ParentProcessId. They only get the subset of fields that
                            // GetChildProcesss maps.
                            cprocesses = GetChildProcesss(process, pprocess.Id).ToList();
                            // Only direct children are counted. Each child gets an empty
                            // ChildProcesses list, so the tree stops at two levels. A process
                            // whose parent is itself a child is neither top-level nor attached
                            // anywhere.
                            pprocess.ChildCount = cprocesses.Count;
                            foreach (var cprocess in cprocesses)
                            {
                                cprocess.ChildCount = 0;
                                cprocess.Assignments = GetProcessAssignments(resultAssignment, cprocess.Id);
                                cprocess.ChildProcesses = new List<ProcessHistoryModel>();
                            }
                        }
                        // When IncludeChild is false, cprocesses is still the empty list created
                        // before the loop, so ChildProcesses is never null.
                        pprocess.ChildProcesses = cprocesses;
                    }

                    // Success needs both lookups to return rows. An empty process list or an empty
                    // assignment list both end as NotFound.
                    _Response.ResponseStatus = ResponseStatus.Success;
                    _Response.Result = pprocesses;
                }
                else
                {
                    // Interpolating a List<Guid> prints its type name, not its ids.
                    _Response.AddError("Assignment_Not_Found", $"Assignment with processIds: {processIds} doesn't exists");
                    _Response.ResponseStatus = ResponseStatus.NotFound;
                    Logger.LogDebug("Assignment with TeamSpace:{0},StoreId: {1} doesn't exists",finxContext.TeamspaceId, processIds.ToString());
                }
            }
            else
            {
                _Response.AddError("Process_Not_Found", $"Process with TeamSpace: {finxContext.TeamspaceId},StoreId: {StoreId} and FileId :{FileId} doesn't exists");
                _Response.ResponseStatus = ResponseStatus.NotFound;
                Logger.LogDebug("Process with TeamSpace: {0} ,StoreId: {1} and FileId :{2} doesn't exists",finxContext.TeamspaceId, StoreId, FileId);
            }
            // All branches fall through to this single exit, which returns the same response
            // object.
            Logger.LogDebug("Exiting");
            return _Response;
        }

        /// <summary>
        /// With IncludeChild set, this returns the child processes of Id under ParentAssignmentId
        /// instead of the process itself. The threshold settings and sort order are passed on to
        /// the assignment due status.
        /// </summary>
        public ServiceResponse<List<ProcessHistoryModel>> GetProcessHistoryByProcessId(Guid Id, bool IncludeChild, int Threshold, ThresholdUnits theThresholdUnits, bool includeAutoApproved, bool blnSortByCompletionDate, Guid ParentAssignmentId)
        {
            Logger.LogDebug("Entering");
            var _Response = new ServiceResponse<List<ProcessHistoryModel>>();
            List<ProcessHistoryProjection> process = null;
            // Without IncludeChild the process with this Id is loaded itself. With it, the
            // children of Id that were started from ParentAssignmentId are loaded instead.
            if (IncludeChild == false)
                process = GetProcessByProcessId(Id, IncludeChild);
            else
                process = GetChildProcessses(Id, ParentAssignmentId);

            // Only a null list counts as not found. An empty list goes on to the assignment
            // lookup, which yields an empty id filter and then Assignment_Not_Found.
            if (process != null)
            {
                var processIds = process.Select(l => l.Id).ToList();
                // Unlike the file-id path, the caller chooses here whether auto-approved
                // assignments are kept.
                var resultAssignment = GetAssignmentByProcessIds(processIds, includeAutoApproved);
                if (resultAssignment != null && resultAssignment.Count > 0)
                {
                    // Every loaded process becomes a top-level model with the full field set,
                    // newest CreationDate first. On the IncludeChild path these are the children
                    // themselves.
                    var pprocesses = (GetParentProcesss(process));
                    var cprocesses = new List<ProcessHistoryModel>();
                    foreach (var pprocess in pprocesses)
                    {
                        // The caller's threshold, unit and sort flag decide AssignmentDueStatus
                        // and the order of the assignments. GetProcessAssignments shows worked
                        // numbers.
                        pprocess.Assignments = GetProcessAssignments(resultAssignment, pprocess.Id, Threshold, theThresholdUnits, blnSortByCompletionDate);
                        // ChildProcesses is never filled on this path, so nested children are not
                        // returned.
                        pprocess.ChildCount = 0;

                    }

                    // On success each model carries only the assignments whose ProcessId matches
                    // its own Id.
                    _Response.ResponseStatus = ResponseStatus.Success;
                    _Response.Result = pprocesses;
                }
                else
                {
                    _Response.AddError("Assignment_Not_Found", $"Assignment with processIds: {processIds} doesn't exists");
                    _Response.ResponseStatus = ResponseStatus.NotFound;
                    // Both placeholders are {1}, so the second argument is what gets logged in
                    // both places.
                    Logger.LogDebug("Assignment with TeamSpace: {1} ,StoreId: {1} doesn't exists", finxContext.TeamspaceId, processIds.ToString());
                }
            }
            else
            {
                _Response.AddError("Process_Not_Found", $"Process with TeamSpace: {finxContext.TeamspaceId},Id: {Id} doesn't exists");
                _Response.ResponseStatus = ResponseStatus.NotFound;
                Logger.LogDebug("Process with TeamSpace: {1} ,Id: {1} doesn't exists", finxContext.TeamspaceId, Id);
            }
            Logger.LogDebug("Exiting");
            return _Response;
        }

        /// <summary>
        /// Passes the context tenant and teamspace with the arguments to the repository and returns
        /// its list unchanged. The caller treats null and empty alike.
        /// </summary>
        private List<ProcessHistoryProjection> GetProcessByFileId( Guid StoreId, Guid FileId, bool IncludeChild)
        {
            Logger.LogDebug("Entering");
            List<ProcessHistoryProjection> process = null;

            // The .Value calls throw when the context tenant or teamspace is missing.
            process = processRep.GetProcessHistoryByFileId(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, StoreId, FileId, IncludeChild);

            Logger.LogDebug("Exiting");
            return process;
        }

        /// <summary>
        /// ToList turns the repository result into an in-memory list scoped to the context tenant
        /// and teamspace, which the history method then maps.
        /// </summary>
        private List<ProcessHistoryProjection> GetProcessByProcessId(Guid Id, bool IncludeChild)
        {
            Logger.LogDebug("Entering");
            List<ProcessHistoryProjection> process = null;

            process = processRep.GetProcessHistoryByProcessId(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, Id).ToList();

            Logger.LogDebug("Exiting");
            return process;
        }

        /// <summary>
        /// The query is scoped to the context tenant and teamspace. processIds.Contains becomes an
        /// SQL IN list. includeAutoApproved=false removes auto-approved rows before the projection.
        /// </summary>
        private List<AssignmentHistoryProjection> GetAssignmentByProcessIds(List<Guid> processIds, bool includeAutoApproved = true)
        {
            Logger.LogDebug("Entering");
            // The lambda captures processIds and the context, so the filter is built as an
            // expression for the repository, not run in memory here.
            var assignments = processRep.GetAllAssignments(x => x.TenantId == finxContext.TenantId.Value
                    && x.TeamspaceId == finxContext.TeamspaceId.Value && processIds.Contains(x.ProcessId));

            if (!includeAutoApproved)
            {
                assignments = assignments.Where(r => r.AutoApproved == false);
            }

            // The projection and the ToList run the query once. CompletedDate is renamed to
            // CompletionDate and status to Status, and GetProcessAssignments reads these renamed
            // fields.
            var result = assignments.Select(ag => new AssignmentHistoryProjection
            {
                Id = ag.Id,
                Assignee = ag.Assignee,
                AssigneeUserName = ag.AssigneeUserName,
                ActivityName = ag.ActivityName,
                AssignedDate = ag.AssignedDate,
                ReviewDate = ag.ReviewDate,
                DueDate = ag.DueDate,
                CompletionDate = ag.CompletedDate,
                Status = ag.status,
                Comments = ag.Comments,
                ProcessId = ag.ProcessId,
                PluginName = ag.PluginName,
                AssignmentType = ag.AssignmentType,
                LoopOwner = ag.LoopOwner,
                AssignmentTag=ag.AssignmentTag,
                LoopIteration=ag.LoopIteration
            }).ToList();
            Logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// The default Threshold of 30 in Percentage mode is what GetProcessHistoryByFileId gets,
        /// since it passes no threshold settings.
        /// </summary>
        private List<AssignmentHistoryModel> GetProcessAssignments(List<AssignmentHistoryProjection> resultAssignment, Guid processId, int Threshold = 30, ThresholdUnits theThresholdUnits = ThresholdUnits.percentage, bool blnSortByCompletionDate = false)
        {
            Logger.LogDebug("Entering");
            // AssignmentDueStatus measures the time left from CompletionDate, or from now while
            // open, to DueDate. A negative value gives OverDue, and no DueDate gives Normal. In
            // percentage mode the time left is divided by the span from AssignedDate to DueDate.
            // Example: assigned at 0h and due at 10h, checked at 8h, leaves 2/10 = 20%, which is
            // under 30, so ClosedtoDue; checked at 5h it is 50%, so Normal.
            var processAssignments = resultAssignment.Where(x => x.ProcessId == processId).Select(ag =>
                    new AssignmentHistoryModel
                    {
                        Id = ag.Id,
                        Assignee = ag.Assignee,
                        AssigneeUserName = ag.AssigneeUserName,
                        ActivityName = ag.ActivityName,
                        AssignedDate = ag.AssignedDate,
                        ReviewDate = ag.ReviewDate,
                        DueDate = ag.DueDate,
                        CompletionDate = ag.CompletionDate,
                        Status = ag.Status,
                        Comments = ag.Comments,
                        AssignmentDueStatus = ag.DueDate == null ? ProcessDueStatus.Normal : ((((ag.DueDate.Value - (ag.CompletionDate??DateTime.UtcNow)).TotalSeconds) < 0) ? ProcessDueStatus.OverDue :
                                                (theThresholdUnits == ThresholdUnits.percentage ?
                                                        (((ag.DueDate.Value - (ag.CompletionDate ?? DateTime.UtcNow)).TotalSeconds / (ag.DueDate.Value - ag.AssignedDate).TotalSeconds) * 100 < Threshold ? ProcessDueStatus.ClosedtoDue : ProcessDueStatus.Normal)
                                                        : (((ag.DueDate.Value - (ag.CompletionDate ?? DateTime.UtcNow)).TotalSeconds) < Threshold ? ProcessDueStatus.ClosedtoDue : ProcessDueStatus.Normal))),
                    PluginName = ag.PluginName,
                        AssignmentType = ag.AssignmentType,
                        LoopOwner = ag.LoopOwner,
                        AssignmentTag=ag.AssignmentTag,
                        LoopIteration=ag.LoopIteration
                    }).OrderByDescending(x => blnSortByCompletionDate ? x.CompletionDate : x.AssignedDate)
                                        .ToList();
            Logger.LogDebug("Exiting");
            return processAssignments;
        }

        /// <summary>
        /// Maps every projection it is given, with no parent filter, into a full model and sorts
        /// newest CreationDate first. Both history methods use it for their top level.
        /// </summary>
        private List<ProcessHistoryModel> GetParentProcesss(List<ProcessHistoryProjection> process)
        {
            Logger.LogDebug("Entering");
            // ElapsedTime counts whole seconds from CreationDate to CompletionDate, or to now
            // while running. Example: created 10:00:00 and completed 10:02:30 gives 150. For an
            // open process the value grows on every call.
            var processModels = process.Select(l => new ProcessHistoryModel
            {
                Id = l.Id,
                DataFileId = l.DataFileId,
                StoreId = l.StoreId,
                LibraryId = l.LibraryId,
                Name = l.Name,
                CreationDate = l.CreationDate,
                CompletionDate = l.CompletionDate,
                Type = l.Type,
                TaskItemTitle = l.TaskItemTitle,
                Comments = l.Comments,
                Status = l.Status,
                DueDate = l.DueDate,
                SystemWorkflow = l.SystemWorkflow,
                ParentProcessId = l.ParentProcessId,
                ElapsedTime = (int)(((l.CompletionDate??DateTime.UtcNow)- l.CreationDate).TotalSeconds),
                ParentAssignmentId=l.ParentAssignmentId,
            }).OrderByDescending(x => x.CreationDate).ToList();
            Logger.LogDebug("Exiting");
            return processModels;
        }

        /// <summary>
        /// Picks only the direct children of processId from the flat list, with newest CreationDate
        /// first.
        /// </summary>
        private List<ProcessHistoryModel> GetChildProcesss(List<ProcessHistoryProjection> process, Guid processId)
        {
            Logger.LogDebug("Entering");
            // ElapsedTime, ParentProcessId, ParentAssignmentId and the file, store and library ids
            // are not mapped here, so on child models they keep their defaults.
            var processModels = process.Where(x => x.ParentProcessId == processId).Select(l => new ProcessHistoryModel
            {
                Id = l.Id,
                Name = l.Name,
                CreationDate = l.CreationDate,
                CompletionDate = l.CompletionDate,
                Type = l.Type,
                TaskItemTitle = l.TaskItemTitle,
                Comments = l.Comments,
                Status = l.Status,
                DueDate = l.DueDate,
                SystemWorkflow = l.SystemWorkflow,
            }).OrderByDescending(x => x.CreationDate).ToList();
            Logger.LogDebug("Exiting");
            return processModels;
        }

        /// <summary>
        /// The finxContext parameter hides the field, so this query is scoped by the caller's
        /// context and not by the injected one.
        /// </summary>
        public ServiceResponse<IQueryable<ProcessModelOData>> GetAllProcesses(FinxContext finxContext, int Threshold, MelriTro.SharedInfra.Enums.ThresholdUnits thresholdUnits)
        {
            Logger.LogDebug("Entering");
            // The result stays an IQueryable, so filtering, paging and the SQL date functions only
            // run when the caller enumerates it.
            var _Response = new ServiceResponse<IQueryable<ProcessModelOData>>();
            IQueryable<WF_ProcessDetailsView> result = null;

            // Results are limited to the current tenant, teamspace and logged-in user, and to
            // price list or feed process item types only. The .Value calls throw if any of these
            // context ids is null.
            result = processRep.GetByAccess(x => x.TenantId == finxContext.TenantId.Value
                                                                && x.TeamspaceId == finxContext.TeamspaceId.Value
                                                                && x.UserId == finxContext.LoggedInUserId.Value
                                                                && (x.ProcessDataItemType == (int)SVRemotable.ProcessItemCategory.PriceListProcess
                                                                    || x.ProcessDataItemType == (int)SVRemotable.ProcessItemCategory.FeedProcess));

            // This Select only extends the query. ProcessTime is DiffSeconds from creation to
            // completion, or to now for running processes. Due status is OverDue once the due time
            // has passed. Otherwise, in hours mode, fewer hours left than Threshold gives
            // ClosedtoDue. In percentage mode the hours left divided by the hours from creation to
            // due, times 100, is compared. Example: 100 h span with 20 h left is 20%, which is
            // under 30, so ClosedtoDue.
            var resultOData = result.Select(y => new ProcessModelOData
            {
                ID = y.ID,
                DefId = y.DefId,
                TenantId = y.TenantId,
                TeamspaceId = y.TeamspaceId,
                Name = y.Name,
                CreationDate = y.CreationDate,
                DueDate = y.DueDate,
                DefName = y.DefName,
                Originator = y.Originator,
                CompletionDate = y.CompletionDate,
                ProcessStatusCode = y.ProcessStatusCode,
                LibraryId = y.LibraryId,
                SolutionId_LibraryId = y.SolutionId_LibraryId,
                DataFileId = y.DataFileId,
                TimeStamp = y.TimeStamp,
                ParentProcessId = y.ParentProcessId,
                Note = y.Note,
                SystemWorkflow = y.SystemWorkflow,
                IsForced = y.IsForced,
                ProcessStatus = y.ProcessStatus,
                UserId = y.UserId,
                ProcessTime = (System.Data.Entity.DbFunctions.DiffSeconds((DateTime?)y.CreationDate, y.CompletionDate ?? System.DateTime.UtcNow)),
                ProcessDueStatus = (System.Data.Entity.DbFunctions.DiffSeconds(System.DateTime.UtcNow, (DateTime?)y.DueDate) < 0) ? MelriTro.SharedInfra.Enums.ProcessDueStatus.OverDue : ((thresholdUnits != ThresholdUnits.percentage ? System.Data.Entity.DbFunctions.DiffHours(System.DateTime.UtcNow, y.DueDate) < Threshold : ((float)System.Data.Entity.DbFunctions.DiffHours(System.DateTime.UtcNow, y.DueDate) / (float)System.Data.Entity.DbFunctions.DiffHours(y.CreationDate, y.DueDate)) * 100f < Threshold) ? MelriTro.SharedInfra.Enums.ProcessDueStatus.ClosedtoDue : MelriTro.SharedInfra.Enums.ProcessDueStatus.Normal),
                ComposerPkgId = y.ComposerPkgId,
                HasExternalFile = (y.ExternalFileName != null),
                HasZenteVexPostProcessView = y.HasZenteVexPostProcessView,
                HasZenteVexProcessStatusView = y.HasZenteVexProcessStatusView,
                HasZenteVexResubmitView= y.HasZenteVexResubmitView,
                DefaultViewName=y.DefaultViewName,
                DataItemType = y.ProcessDataItemType
            });



            // No error path exists here. An empty set of rows is still Success, and any failure of
            // the query shows up only when the caller enumerates it.
            _Response.ResponseStatus = ResponseStatus.Success;
            _Response.Result = resultOData;
            Logger.LogDebug("Exiting");
            return _Response;
        }

        /// <summary>
        /// Like GetAllProcesses, the finxContext parameter hides the field, so the caller's context
        /// supplies the tenant, teamspace and user ids.
        /// </summary>
        public ServiceResponse<IQueryable<ProcessModelOData>> GetSolutionProcesses(MelriTro.SharedInfra.FinxContext finxContext,
                Guid LibraryId, Guid SoluionId, int Threshold, ThresholdUnits thresholdUnits, bool CheckDataItemPermission)
        {
            Logger.LogDebug("Entering");
            var _Response = new ServiceResponse<IQueryable<ProcessModelOData>>();
            IQueryable<WF_ProcessDetailsView> result = null;

            // The same tenant, teamspace and user scoping as GetAllProcesses, narrowed further to
            // one library and solution pair. It has no item type filter. CheckDataItemPermission
            // is handed straight to the repository.
            result = processRep.GetProcessDetailsViewWithoutCustomColumn(x => x.TenantId == finxContext.TenantId.Value
                                                                            && x.TeamspaceId == finxContext.TeamspaceId.Value
                                                                            && x.UserId == finxContext.LoggedInUserId.Value
                                                                            && x.LibraryId == LibraryId
                                                                            && x.SolutionId_LibraryId == SoluionId , CheckDataItemPermission);

            // The due status expression is grouped differently from GetAllProcesses but gives the
            // same three outcomes for the same inputs. Hours mode compares hours left with
            // Threshold, and percentage mode compares the share of the creation-to-due span.
            var resultOData = result.Select(y => new ProcessModelOData
            {
                ID = y.ID,
                DefId = y.DefId,
                TenantId = y.TenantId,
                TeamspaceId = y.TeamspaceId,
                Name = y.Name,
                CreationDate = y.CreationDate,
                DueDate = y.DueDate,
                DefName = y.DefName,
                Originator = y.Originator,
                CompletionDate = y.CompletionDate,
                ProcessStatusCode = y.ProcessStatusCode,
                LibraryId = y.LibraryId,
                SolutionId_LibraryId = y.SolutionId_LibraryId,
                DataFileId = y.DataFileId,
                TimeStamp = y.TimeStamp,
                ParentProcessId = y.ParentProcessId,
                Note = y.Note,
                SystemWorkflow = y.SystemWorkflow,
                IsForced = y.IsForced,
                ProcessStatus = y.ProcessStatus,
                UserId = y.UserId,
                ProcessTime = (System.Data.Entity.DbFunctions.DiffSeconds((DateTime?)y.CreationDate, y.CompletionDate ?? System.DateTime.UtcNow)),
                ProcessDueStatus = (System.Data.Entity.DbFunctions.DiffSeconds(System.DateTime.UtcNow, (DateTime?)y.DueDate) < 0) ? ProcessDueStatus.OverDue : (thresholdUnits != ThresholdUnits.percentage ? (System.Data.Entity.DbFunctions.DiffHours(System.DateTime.UtcNow, y.DueDate) < Threshold ? ProcessDueStatus.ClosedtoDue : ProcessDueStatus.Normal) : (((float)System.Data.Entity.DbFunctions.DiffHours(System.DateTime.UtcNow, y.DueDate) / (float)System.Data.Entity.DbFunctions.DiffHours(y.CreationDate, y.DueDate)) * 100f < Threshold ? ProcessDueStatus.ClosedtoDue : ProcessDueStatus.Normal)),
                ComposerPkgId = y.ComposerPkgId,
                HasExternalFile = (y.ExternalFileName != null),
                HasZenteVexPostProcessView = y.HasZenteVexPostProcessView,
                HasZenteVexProcessStatusView = y.HasZenteVexProcessStatusView,
                HasZenteVexResubmitView = y.HasZenteVexResubmitView,
                DefaultViewName = y.DefaultViewName,
                DataItemType = y.ProcessDataItemType
            });



            // The response is Success whether or not the library and solution pair has any
            // processes.
            _Response.ResponseStatus = ResponseStatus.Success;
            _Response.Result = resultOData;
            Logger.LogDebug("Exiting");
            return _Response;
        }

        /// <summary>
        /// Reports only whether processId has at least one child process. The check is delegated to
        /// the repository.
        /// </summary>
        public bool GetChildProcesssExists(Guid processId)
        {
            Logger.LogDebug("Entering");
            var result = processRep.GetChildProcessExistsByProcessId(processId);
            Logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// processId is the parent whose children are wanted. ParentAssignmentId narrows them to
        /// those started from that assignment of the parent.
        /// </summary>
        private List<ProcessHistoryProjection> GetChildProcessses(Guid processId, Guid ParentAssignmentId)
        {
            Logger.LogDebug("Entering");
            List<ProcessHistoryProjection> process = null;
            // The children are ordered newest first here, and GetParentProcesss sorts them the
            // same way again.
            process = processRep.GetChildProcessByProcessId(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, processId, ParentAssignmentId).OrderByDescending(x => x.CreationDate).ToList();
            Logger.LogDebug("Exiting");
            return process;
        }

        /// <summary>
        /// Lists the open assignments of one process: performer and notepad tasks, plus reporting
        /// tasks whose LoopOwner is -1, with status 1 or 2 only. The x.status != 0 test is already
        /// implied by that status filter.
        /// </summary>
        public ServiceResponse<IQueryable<AssignmentViewModel>> GetAllAssignmentsByProcessId(
            MelriTro.SharedInfra.FinxContext finxContext, Guid processId)
        {
            // The finxContext parameter, not the field, scopes this query.
            Logger.LogDebug("Entering");
            var _Response = new ServiceResponse<IQueryable<AssignmentViewModel>>();
            // The filter and projection stay deferred and run when the caller enumerates the
            // result. Reporting assignments count only when their LoopOwner is -1.
            var result = processRep.GetAllAssignments(x => x.TenantId == finxContext.TenantId.Value
                && x.TeamspaceId == finxContext.TeamspaceId.Value
                && x.ProcessId == processId
                && x.status != 0
                && ((x.AssignmentType == (int)PluginType.Peformer) || (x.AssignmentType == (int)PluginType.NotePad)
                    || ((x.AssignmentType == (int)PluginType.Reporting) && (x.LoopOwner == -1)))
                    && ((x.status == 2) || (x.status == 1))
                )
                .Select(y => new AssignmentViewModel()
                {
                    Id = y.Id,
                    ProcessId = y.ProcessId,
                    Assignee = y.Assignee,
                    AssigneeUserName = y.AssigneeUserName,
                    ActivityName = y.ActivityName,
                    AssignedDate = y.AssignedDate,
                    DueDate = y.DueDate,
                    ReviewDate = y.ReviewDate,
                    CompletedDate = y.CompletedDate,
                    status = y.status,
                    AssignmentType = y.AssignmentType,
                    Performer = y.Performer,
                    AllowAction = y.AllowAction,
                    TaskReleaseDate = y.TaskReleaseDate,
                    PerformerDefName = y.PerformerDefName
                });
            _Response.ResponseStatus = ResponseStatus.Success;
            _Response.Result = result;
            Logger.LogDebug("Exiting");
            return _Response;
        }

        public ServiceResponse<IList<SwimlaneListModel>> GetAllPerformersByProcessId(Guid processId)
        {
            Logger.LogDebug("Entering");
            // GetAllPerformers is called with only the process id, so no tenant or teamspace
            // scoping is added here.
            var _Response = new ServiceResponse<IList<SwimlaneListModel>>();
            // The Originator and ProcessOwner performers and Type 1 entries are left out. Type 3
            // is reported as a multi-user swimlane.
            var result = processRep.GetAllPerformers(processId).Where(x => x.Name != "Originator" && x.Name != "ProcessOwner" && x.Type != 1).Select(y => new SwimlaneListModel()
            {
                name = y.Name,
                multiUser = y.Type == 3,
                assignees = y.Assignees
            }).ToList();

            // ToList has already run the query, so an empty performer list is returned as Success
            // with an empty list.
            _Response.ResponseStatus = ResponseStatus.Success;
            _Response.Result = result;

            Logger.LogDebug("Exiting");
            return _Response;
        }

        /// <summary>
        /// Spans every teamspace in teamSpaces for one user and ignores the context teamspace. An
        /// empty list returns nothing.
        /// </summary>
        public ServiceResponse<IQueryable<AssignmentViewModel>> GetAllUserAssignmentForBulkReassignment(FinxContext finxContext, Guid UserId, List<Guid> teamSpaces)
        {
            // teamSpaces.Contains is translated into an IN filter over the given teamspace ids.
            // Beyond GetAllAssignmentsByProcessId, the projection also fills ProcessName and
            // UserId, for reassignment across processes.
            Logger.LogDebug("Entering");
            var _Response = new ServiceResponse<IQueryable<AssignmentViewModel>>();
            // UserId filters on the assignment's user, not on the logged-in user from the context.
            var result = processRep.GetAllAssignments(x => x.TenantId == finxContext.TenantId.Value
                && x.UserId == UserId
                && teamSpaces.Contains(x.TeamspaceId)
                && ((x.AssignmentType == (int)PluginType.Peformer) || (x.AssignmentType == (int)PluginType.NotePad)
                    || ((x.AssignmentType == (int)PluginType.Reporting) && (x.LoopOwner == -1)))
                    && ((x.status == 2) || (x.status == 1))
                )
                .Select(y => new AssignmentViewModel()
                {
                    Id = y.Id,
                    ProcessId = y.ProcessId,
                    Assignee = y.Assignee,
                    AssigneeUserName = y.AssigneeUserName,
                    ActivityName = y.ActivityName,
                    AssignedDate = y.AssignedDate,
                    DueDate = y.DueDate,
                    ReviewDate = y.ReviewDate,
                    CompletedDate = y.CompletedDate,
                    status = y.status,
                    AssignmentType = y.AssignmentType,
                    Performer = y.Performer,
                    AllowAction = y.AllowAction,
                    TaskReleaseDate = y.TaskReleaseDate,
                    PerformerDefName = y.PerformerDefName,
                    ProcessName = y.ProcessName,
                    UserId = y.UserId
                });
            _Response.Result = result;
            _Response.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return _Response;
        }

        public ServiceResponse<IQueryable<BulkReassignmentProcessModel>> GetAllRunningProcessOfUserForBulkReassignment(
            MelriTro.SharedInfra.FinxContext finxContext, Guid UserId, List<Guid> teamSpaces)
        {
            // The repository receives the context teamspace as well as the teamSpaces list. Which
            // of the two narrows the rows is decided there.
            Logger.LogDebug("Entering");
            var _Response = new ServiceResponse<IQueryable<BulkReassignmentProcessModel>>();

            // The Select adds a projection to the repository's query, keeping only the process
            // identity, its user, name, creation date and swimlane.
            var result = processRep.GetAllRunningProcessOfUserForBulkReassignment(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, UserId, teamSpaces)
                .Select(y => new BulkReassignmentProcessModel()
                {
                    ProcessId = y.ProcessId,
                    UserId = y.UserId,
                    ProcessName = y.ProcessName,
                    ProcessCreationDate = y.ProcessCreationDate,
                    SwimLane = y.SwimLane
                });

            _Response.ResponseStatus = ResponseStatus.Success;
            _Response.Result = result;
            // Enumerating here runs the query once right away. The response still returns the
            // unexecuted IQueryable, so the caller runs it again.
            var result1=_Response.Result.ToList();
            Logger.LogDebug("Exiting");
            return _Response;
        }

        /// <summary>
        /// Delegates to processService. There is no logging and no error path here, so any
        /// exception thrown by that call propagates to the caller.
        /// </summary>
        public ServiceResponse<bool> CanAbortProcess(Guid processId)
        {
            // The response's Result is exactly the bool returned by
            // processService.CanAbortProcess.
            var _Response = new ServiceResponse<bool>();
            _Response.Result = processService.CanAbortProcess(processId);
            _Response.ResponseStatus = ResponseStatus.Success;
            return _Response;
        }

        /// <summary>
        /// No ThresholdUnits parameter exists here, so due status always uses the hours comparison.
        /// </summary>
        public ServiceResponse<IQueryable<ProcessModelOData>> GetSolutionProcessesForSite(FinxContext finxContext, Guid TeamSpaceId, Guid LibraryId, Guid SoluionId, int Threshold)
        {
            Logger.LogDebug("Entering");
            var _Response = new ServiceResponse<IQueryable<ProcessModelOData>>();
            // Scoped by the TeamSpaceId argument rather than by the context teamspace, and with no
            // user filter.
            var result = processRep.GetSolutionProcessesForSite(finxContext.TenantId.Value, TeamSpaceId, LibraryId, SoluionId);

            // ProcessTime and due status follow the hours-mode rules of GetAllProcesses. Example:
            // 10 h left with Threshold 24 gives ClosedtoDue, and a passed DueDate gives OverDue.
            var resultOData = result.Select(y => new ProcessModelOData
            {
                ID = y.ID,
                DefId = y.DefId,
                TenantId = y.TenantId,
                TeamspaceId = y.TeamspaceId,
                Name = y.Name,
                CreationDate = y.CreationDate,
                DueDate = y.DueDate,
                DefName = y.DefName,
                Originator = y.Originator,
                CompletionDate = y.CompletionDate,
                ProcessStatusCode = y.ProcessStatusCode,
                LibraryId = y.LibraryId,
                SolutionId_LibraryId = y.SolutionId_LibraryId,
                DataFileId = y.DataFileId,
                TimeStamp = y.TimeStamp,
                ParentProcessId = y.ParentProcessId,
                Note = y.Note,
                SystemWorkflow = y.SystemWorkflow,
                IsForced = y.IsForced,
                ProcessStatus = y.ProcessStatus,
                UserId = y.UserId,
                ProcessTime = (System.Data.Entity.DbFunctions.DiffSeconds((DateTime?)y.CreationDate, y.CompletionDate ?? System.DateTime.UtcNow)),
                ProcessDueStatus = (System.Data.Entity.DbFunctions.DiffSeconds(System.DateTime.UtcNow, (DateTime?)y.DueDate) < 0) ? ProcessDueStatus.OverDue :
                                                        (System.Data.Entity.DbFunctions.DiffHours(System.DateTime.UtcNow, y.DueDate) < Threshold ? ProcessDueStatus.ClosedtoDue : ProcessDueStatus.Normal),
                ComposerPkgId = y.ComposerPkgId,
                HasZenteVexPostProcessView = y.HasZenteVexPostProcessView,
                HasZenteVexProcessStatusView = y.HasZenteVexProcessStatusView,
                HasZenteVexResubmitView = y.HasZenteVexResubmitView,
                DefaultViewName = y.DefaultViewName,
                DataItemType = y.ProcessDataItemType
            });

            _Response.ResponseStatus = ResponseStatus.Success;
            _Response.Result = resultOData;
            Logger.LogDebug("Exiting");
            return _Response;
        }

        /// <summary>
        /// Counts the open tasks of a process whose TaskReleaseDate is still in the future. The
        /// task filters are the same as in GetAllAssignmentsByProcessId. A null TaskReleaseDate is
        /// never counted.
        /// </summary>
        public ServiceResponse<int> GetProcessLockedTaskCount(FinxContext finxContext, Guid processId)
        {
            // The same task filters as GetAllAssignmentsByProcessId are used, plus a release date
            // check.
            Logger.LogDebug("Entering");
            var _Response = new ServiceResponse<int>();
            // Count runs the query immediately, unlike the methods that return IQueryable.
            // Example: two open performer tasks released tomorrow and one released yesterday give
            // 1, since only future release dates count.
            var result = processRep.GetAllAssignments(x => x.TenantId == finxContext.TenantId.Value
                && x.TeamspaceId == finxContext.TeamspaceId.Value
                && x.ProcessId == processId
                && x.status != 0
                && x.TaskReleaseDate > DateTime.UtcNow
                && ((x.AssignmentType == (int)PluginType.Peformer) || (x.AssignmentType == (int)PluginType.NotePad)
                    || ((x.AssignmentType == (int)PluginType.Reporting) && (x.LoopOwner == -1)))
                    && ((x.status == 2) || (x.status == 1))
                )
                .Count();
            // Zero matching tasks is still Success with a Result of 0.
            _Response.ResponseStatus = ResponseStatus.Success;
            _Response.Result = result;
            Logger.LogDebug("Exiting");
            return _Response;
        }
    }
}
