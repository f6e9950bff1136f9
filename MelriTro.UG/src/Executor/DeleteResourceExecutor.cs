/*
 * Runs as a scheduled job that works through resources marked for deletion, taking one marked row
 * per run. It picks a Scheduled or InProgress row from the repository, then calls the del_Master
 * stored procedure in chunks, feeding the Step and Continue values each call returns into the next
 * call. After each call it records progress or the error on the row and saves. When the procedure
 * reports it is finished without error, the row is audited and removed. The job data must supply
 * InitialStartDate and ChunkSize.
 */
namespace MelriTro.UG.Executor
{
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Threading.Tasks;
    using MelriTro.DAL;
    using MelriTro.DAL.IRepositories;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.Enums;
    using MelriTro.SharedInfra.Scheduler;

    public partial class DeleteResourceExecutor : IJob
    {
        private readonly IDeletedMarkedObjectsRepository deletedMarkedObjectsRepository;
        Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        ILoggerFactory loggerFactory = null;
        FinxDbContext finxDbContext = null;
        private readonly IAuditLog AuditLogger = null;

        public DeleteResourceExecutor(ILoggerFactory loggerFactory, FinxDbContext finxDbContext, IDeletedMarkedObjectsRepository deletedMarkedObjectsRepository, IAuditLog AuditLogger)
        {
            this.loggerFactory = loggerFactory;
            this.finxDbContext = finxDbContext;
            this.deletedMarkedObjectsRepository = deletedMarkedObjectsRepository;
            this.AuditLogger = AuditLogger;
        }

        public async Task<JobResponse> Run(JobModel jobModel)
        {
            jobAruguments = jobModel.JobData;
            JobResponse jobResponse = new JobResponse();
            jobResponse.JobId = jobModel.JobId;
            // InitialStartDate anchors every reschedule: the next run is set to this same time
            // when a row was worked on, or to 24 hours later when nothing was waiting.
            DateTime InitialStartDate = Convert.ToDateTime(jobAruguments["InitialStartDate"]);
            // Stays None when the row's ObjectType matches none of the four cases below, and None
            // is then what the audit entry records.
            EnumResourceType resource = EnumResourceType.None;
            // Scheduled rows, plus in-progress rows, are eligible.
            // Sorting by status descending, then object type descending, sets which row goes
            // first, so changing either enum's numbering changes the order.
            DeletedMarkedObjects ToBeDeleted = deletedMarkedObjectsRepository.Get(x => x.DeleteStatus == (int)DeleteStatus.Scheduled || x.DeleteStatus == (int)DeleteStatus.InProgress).OrderByDescending(y => y.DeleteStatus).ThenByDescending(y => y.ObjectType).FirstOrDefault();
            if (ToBeDeleted != null)
            {
                // Maps the marked object's type to the resource type used for the audit entry; the
                // procedure itself receives the raw ObjectType number.
                switch (ToBeDeleted.ObjectType)
                {
                    case (int)EnumObjectType.RuleName:
                        resource = EnumResourceType.Rule;
                        break;
                    case (int)EnumObjectType.RoleID:
                        resource = EnumResourceType.Role;
                        break;
                    case (int)EnumObjectType.UserId:
                        resource = EnumResourceType.User;
                        break;
                    case (int)EnumObjectType.GroupId:
                        resource = EnumResourceType.Group;
                        break;
                }
                Guid ObjectId = ToBeDeleted.ObjectID;
                int ObjectType = ToBeDeleted.ObjectType;
                int ChunkSize = Convert.ToInt32(jobAruguments["ChunkSize"]);
                // Starting from the row's saved Step means a row left InProgress by an earlier run
                // hands its last Step back to the procedure.
                int StepVal = ToBeDeleted.Step;
                DateTime StartTime = DateTime.UtcNow;

                int continueFlag = 1;
                // The time limit is checked only between calls. For example, with StartTime 10:00
                // and continueFlag 1, a check at 10:19 starts another call. A check at 10:21 stops
                // the loop, leaving the row InProgress with its Step saved.
                while (continueFlag == 1 && StartTime.AddMinutes(20) > DateTime.UtcNow)
                {
                    //needs to be like below, due to the need to execute the stored procedure with output parameters
                    SqlParameter ObjectIdParam = new SqlParameter();
                    ObjectIdParam.ParameterName = "ObjectId";
                    ObjectIdParam.Direction = ParameterDirection.Input;
                    ObjectIdParam.SqlDbType = SqlDbType.UniqueIdentifier;
                    ObjectIdParam.Value = ObjectId;

                    SqlParameter ObjectTypeParam = new SqlParameter();
                    ObjectTypeParam.ParameterName = "ObjectType";
                    ObjectTypeParam.Direction = ParameterDirection.Input;
                    ObjectTypeParam.SqlDbType = SqlDbType.Int;
                    ObjectTypeParam.Value = ObjectType;

                    SqlParameter ChunksizeParam = new SqlParameter();
                    ChunksizeParam.ParameterName = "ChunkSize";
                    ChunksizeParam.Direction = ParameterDirection.Input;
                    ChunksizeParam.SqlDbType = SqlDbType.Int;
                    ChunksizeParam.Value = ChunkSize;

                    // Step and Continue are InputOutput: the current values go in, and the
                    // procedure's new values are read back after the call.
                    SqlParameter Step = new SqlParameter();
                    Step.ParameterName = "Step";
                    Step.Direction = ParameterDirection.InputOutput;
                    Step.SqlDbType = SqlDbType.Int;
                    Step.Value = StepVal;

                    SqlParameter Continue = new SqlParameter();
                    Continue.ParameterName = "Continue";
                    Continue.Direction = ParameterDirection.InputOutput;
                    Continue.SqlDbType = SqlDbType.Int;
                    Continue.Value = continueFlag;

                    SqlParameter logs = new SqlParameter();
                    logs.ParameterName = "Logs";
                    logs.Direction = ParameterDirection.InputOutput;
                    logs.SqlDbType = SqlDbType.NVarChar;
                    // Size -1 makes Logs and Error nvarchar(max), so long text comes back whole.
                    logs.Size = -1;
                    logs.Value = string.Empty;

                    SqlParameter error = new SqlParameter();
                    error.ParameterName = "Error";
                    error.Direction = ParameterDirection.InputOutput;
                    error.SqlDbType = SqlDbType.NVarChar;
                    error.Size = -1;
                    error.Value = string.Empty;
                    // Example: a call that passes Step 0 and Continue 1 may return Step 1 and
                    // Continue 1. The row is then saved InProgress at Step 1, and the next call
                    // passes 1. A later return of Continue 0 with empty Error ends the loop and
                    // deletes the row.
                    await finxDbContext.Database.ExecuteSqlCommandAsync(@"exec del_Master @ObjectId,@ObjectType,@ChunkSize,@Step OUT,@Continue OUT,@Logs OUT,@Error OUT",
                        ObjectIdParam, ObjectTypeParam, ChunksizeParam, Step, Continue, logs, error
                        );

                    StepVal = Convert.ToInt32(Step.Value);
                    continueFlag = Convert.ToInt32(Continue.Value);
                    string deletedLogs = logs.Value.ToString();
                    // Convert.ToString turns a DBNull Error into an empty string, so a null output
                    // counts as no error.
                    string deletedError = Convert.ToString(error.Value);
                    // A value of 1 means more chunks remain; any other value without error text
                    // is treated as done and removes the marker row.
                    if (continueFlag == 1)
                    {
                        ToBeDeleted.DeleteStatus = Convert.ToInt32(DeleteStatus.InProgress);
                        ToBeDeleted.Step = StepVal;
                        jobResponse.status = SharedInfra.Scheduler.JobStatus.Completed;
                        jobResponse.RescheduleTime = InitialStartDate;
                        // Logs from each call are appended, so the row keeps the text of every
                        // chunk.
                        ToBeDeleted.Logs = ToBeDeleted.Logs + deletedLogs;
                    }
                    else if (!string.IsNullOrEmpty(deletedError))
                    {
                        // The marker row is kept with the error text so the deletion is taken up again.
                        ToBeDeleted.DeleteStatus = Convert.ToInt32(DeleteStatus.InProgress);
                        ToBeDeleted.Step = StepVal;
                        jobResponse.RescheduleTime = InitialStartDate;
                        ToBeDeleted.Logs = ToBeDeleted.Logs + deletedLogs;
                        // Because continueFlag is not 1 here, the loop ends after this save,
                        // leaving the row InProgress for a later run.
                        ToBeDeleted.Error = deletedError;
                    }
                    else
                    {
                        // The audit records who marked the row, the resource type and id, the row
                        // serialized as the old values, and the last call's logs. It runs before
                        // the delete, while the row's values are still in place.
                        if (AuditLogger.IsAuditEnabled())
                        {
                            string oldValues = JsonConvert.SerializeObject(ToBeDeleted);
                            AuditLogger.Audit(ToBeDeleted.MarkedBy, resource, ObjectId, oldValues, deletedLogs, "Deleting Resource" + resource.ToString(), EnumActivity.Delete);
                        }

                        deletedMarkedObjectsRepository.Delete(ToBeDeleted);
                        jobResponse.RescheduleTime = InitialStartDate;
                    }
                    // One save per call persists either the progress update or the removal of the
                    // tracked ToBeDeleted entity.
                    deletedMarkedObjectsRepository.SaveChanges();
                }
            }
            else
            {
                // Nothing is waiting, so the next check moves a day past InitialStartDate.
                jobResponse.RescheduleTime = InitialStartDate.AddHours(24);
            }
            // Completed is reported on every path that returns, including when an error was
            // recorded on the row.
            jobResponse.status = SharedInfra.Scheduler.JobStatus.Completed;
            return jobResponse;
        }
    }
}
