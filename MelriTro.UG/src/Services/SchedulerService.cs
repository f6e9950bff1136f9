/*
 * Manages scheduler job records: it reads SchedulerJobDetails rows through the repository and maps
 * them to SchedulerJobGet or SystemJobDetailsGet views, updates the status and timing of stored
 * jobs, and builds new recurring auto-run jobs that it hands to the job manager. Timing is
 * converted between recurrence-rule strings and cron expressions with RecurrenceRule.ToCron and
 * FromCron, and a stored FrequencyRule is preferred over a stored CronExpression when reading.
 * AddJob takes the runner from the logged-in user in the FinxContext, then takes file, store and
 * name either from script fields or from the user's task, depending on the product type.
 * AddReferenceDataJob builds one detail with run-info XML and passes it to AddJob. Outcomes are
 * returned in ServiceResponse, and several methods turn caught exceptions into a false Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;
using MelriTro.FR.Constant;
using MelriTro.Scheduler.CommonFunctions;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Scheduler;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace MelriTro.UG.Services
{
	public class SchedulerService : ISchedulerService
	{
		private readonly ILogger<SchedulerService> _logger;
		private readonly IJobManager jobManager;
		private readonly IUserService userService;
		private readonly ITaskService taskService;
		/// <summary>
		/// Supplies the logged-in user, tenant and teamspace ids that AddJob stamps onto new jobs.
		/// </summary>
		private readonly FinxContext finxContext = null;
		private readonly ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository = null;

		public SchedulerService(FinxContext finxContext, ILogger<SchedulerService> Logger,
			IJobManager jobManager,IUserService userService,ITaskService taskService, ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository)
		{
			this.finxContext = finxContext;
			this._logger = Logger;
			this.jobManager = jobManager;
			this.userService = userService;
			this.taskService = taskService;
			this.iSchedulerJobDetailsRepository = iSchedulerJobDetailsRepository;
		}

		/// <summary>
		/// Looks the job up by ID, writes the new status and saves. When no row matches, nothing is
		/// saved and Result is not set; any exception from the lookup or the save gives Result
		/// false.
		/// </summary>
		public async Task<ServiceResponse<bool>> UpdateJobStatus(System.Guid jobId, DBJobStatus status)
		{
			ServiceResponse<bool> response = new ServiceResponse<bool>();
			try
			{
				SchedulerJobDetails jobToUpdate = await iSchedulerJobDetailsRepository.GetSingle(x => x.ID == jobId);

				if(jobToUpdate != null)
				{
					// Status is stored as a byte, so the DBJobStatus value must fit in 0–255; the
					// read methods below treat a stored 0 as the status to list.
					jobToUpdate.Status = (byte)status;
					await iSchedulerJobDetailsRepository.SaveChangesAsync();
					response.Result = true;
					
				}
			}
			catch
			{
				response.Result = false;
			}
			return response;
		}

		/// <summary>
		/// JobId arrives as a string; a value that is not a GUID makes Parse throw, which is caught
		/// and reported as Result false.
		/// </summary>
		public async Task<ServiceResponse<bool>> UpdateJob(SchedulerJobUpdateModel schedulerJobUpdateModel)
		{
			ServiceResponse<bool> response = new ServiceResponse<bool>();
			try
			{
				System.Guid jobId = System.Guid.Parse(schedulerJobUpdateModel.JobId);
				SchedulerJobDetails jobToUpdate = await iSchedulerJobDetailsRepository.GetSingle(x => x.ID == jobId);
				if(jobToUpdate != null)
				{
					jobToUpdate.StartDate = schedulerJobUpdateModel.Start;
					jobToUpdate.EndDate = schedulerJobUpdateModel.End;
					jobToUpdate.FrequencyRule = schedulerJobUpdateModel.RecurrenceRule;
					// The cron string is rebuilt from the new rule and the new Start, so
					// FrequencyRule and CronExpression are saved together and stay in step.
					jobToUpdate.CronExpression = RecurrenceRule.ToCron(schedulerJobUpdateModel.RecurrenceRule, schedulerJobUpdateModel.Start);
					
					await iSchedulerJobDetailsRepository.SaveChangesAsync();
					response.Result = true;
				}
			}
			catch
			{
				response.Result = false;
			}

			return response;
		}

		public async Task<ServiceResponse<SchedulerJobGet>> GetJobDetails(System.Guid jobID)
		{
			return null;
		}

		/// <summary>
		/// Lists jobs whose ScheduleType is non-zero and whose Status is 0, mapping each one to a
		/// calendar-style view.
		/// </summary>
		public async Task<ServiceResponse<List<SchedulerJobGet>>> GetJob()
		{
			ServiceResponse<List<SchedulerJobGet>> result = new ServiceResponse<List<SchedulerJobGet>>();

			List<SchedulerJobDetails> schedulerJobDetails = iSchedulerJobDetailsRepository.Get(x => x.ScheduleType != (byte)0 && x.Status == 0).ToList();
			result.Result = new List<SchedulerJobGet>();
			int i = 0;
			foreach (var job in schedulerJobDetails)
			{
				SchedulerJobGet schedulerJobGet = new SchedulerJobGet();
				schedulerJobGet.Description = job.JobName;
				schedulerJobGet.JobId = job.ID.ToString();
				// The start value is turned into a string, parsed back under the current culture
				// and written in the "u" universal sortable pattern, which ends in Z. Value
				// requires StartDate to be non-null.
				schedulerJobGet.Start = DateTime.Parse(job.StartDate.Value.ToString()).ToString("u");
				schedulerJobGet.End = DateTime.Parse(job.StartDate.Value.ToString()).ToString("u");
				schedulerJobGet.Title = job.JobName;
				schedulerJobGet.State = (int)job.Status.Value;
				// TaskID is a running counter in enumeration order and not a database key; three
				// jobs get "0", "1" and "2".
				schedulerJobGet.TaskID = (i++).ToString();
				// A stored rule is returned as is. A cron expression is converted back to a rule
				// only when no rule is stored, and with neither present RecurrenceRule stays
				// unset.
				if (!string.IsNullOrEmpty(job.FrequencyRule))
					schedulerJobGet.RecurrenceRule = job.FrequencyRule;
				else if (!string.IsNullOrEmpty(job.CronExpression))
				{
					string recurrenceRule = RecurrenceRule.FromCron(job.CronExpression).ToString();
					schedulerJobGet.RecurrenceRule = recurrenceRule;
				}

				result.Result.Add(schedulerJobGet);
			}

			return result;
		}

		/// <summary>
		/// Finds the job for the process with Status 0 and ProductType 0. Task.Run(...).Result
		/// blocks the calling thread until the repository call completes.
		/// </summary>
		public async Task<ServiceResponse<SchedulerJobGet>> GetTransactionPostingJob(System.Guid processId)
		{
			SchedulerJobDetails Job = Task.Run(async () => await iSchedulerJobDetailsRepository.GetSingle(x => x.ProcessId == processId && x.Status == 0 && x.ProductType == 0)).Result;

			var response = new ServiceResponse<SchedulerJobGet>();

			if (Job != null)
			{
				SchedulerJobGet schedulerJobGet = new SchedulerJobGet();
				schedulerJobGet.Description = Job.JobName;
				schedulerJobGet.JobId = Job.ID.ToString();
				schedulerJobGet.Title = Job.JobName;
				schedulerJobGet.Start = DateTime.Parse(Job.StartDate.Value.ToString()).ToString("u");
				schedulerJobGet.End = DateTime.Parse(Job.StartDate.Value.ToString()).ToString ("u");
				schedulerJobGet.State = (int)Job.Status.Value;
				if (!string.IsNullOrEmpty(Job.FrequencyRule))
				{
					schedulerJobGet.RecurrenceRule = Job.FrequencyRule;
				}
				else if (!string.IsNullOrEmpty(Job.CronExpression))
				schedulerJobGet.RecurrenceRule = RecurrenceRule.FromCron(Job.CronExpression).ToString();
				response.Result = schedulerJobGet;
			}
			else
			{
				// With no matching job, the caller gets a null Result, the "No_Running_Jobs" error
				// and ObjectNotFound.
				response.Result = null;
				response.AddError("No_Running_Jobs", "No running jobs");
				response.ResponseStatus = ResponseStatus.ObjectNotFound;
			}
			return response;
		}

		/// <summary>
		/// Uses the same filter as GetTransactionPostingJob and returns true when at least one row
		/// matches.
		/// </summary>
		public bool CanEditJob(System.Guid processId)
		{
			return iSchedulerJobDetailsRepository.Get(x => x.ProcessId == processId && x.Status == 0 && x.ProductType == 0).Any();
		}

		/// <summary>
		/// Only the first element of the list is used to build the job.
		/// </summary>
		public async Task<ServiceResponse<bool>> AddJob(List<ScheduleJobDetail> scheduleJobDetails)
		{
			_logger.LogDebug("Entering AddJob SchedulerService");
			_logger.LogDebug("ScheduleJobDetail count: ", scheduleJobDetails.Count());
			ServiceResponse<bool> response = new ServiceResponse<bool>();
			// These retry settings travel to the executor inside the job arguments: no attempts
			// yet, 3 retries, 30 minutes apart.
			int attempts = 0;
			int retries = 3;
			int retryMinutes = 30;
	

			ScheduleJobDetail scheduleJobDetail = scheduleJobDetails.FirstOrDefault();
	


			// When a recurrence expression is given, the cron string is derived from it and
			// AutoRunTime and replaces any CronString the caller set; otherwise the caller's
			// CronString is kept.
			if (!string.IsNullOrEmpty(scheduleJobDetail.RecurranceExpression))
			{
				scheduleJobDetail.CronString = RecurrenceRule.ToCron(scheduleJobDetail.RecurranceExpression, scheduleJobDetail.AutoRunTime);
				
			}
			try
			{
				// The user lookup must succeed before anything else; its errors and status are
				// passed back unchanged.
				var user = await this.userService.GetById((System.Guid)finxContext.LoggedInUserId);

				if (user.Errors != null && user.Errors.Count() > 0)
				{
					_logger.LogError("User with id " + finxContext.LoggedInUserId + " doesn't exists");
					response.Result = false;
					response.Errors = user.Errors;
					response.ResponseStatus = user.ResponseStatus;
					return response;
				}

				var userName = user.Result.UserName;


				// ProcessId stays Guid.Empty for Finx and RPA_SAP jobs because only the task
				// branch below assigns it.
				System.Guid ProcessId = new System.Guid();
				System.Guid FileId, FileStoreId;
				string JobName;
				// Script-based products take file id, store id and job name from the script fields
				// and skip the assignment lookup.
				if (scheduleJobDetail.ProductType == ProductType.Finx || scheduleJobDetail.ProductType == ProductType.RPA_SAP)
				{
					FileId = scheduleJobDetail.ScriptId;
					FileStoreId = scheduleJobDetail.ScriptStoreId;
					JobName = scheduleJobDetail.ScriptFileName;
				}
				else
				{
					//Missing AssignmentId
					if (scheduleJobDetail.AssignmentId == null || scheduleJobDetail.AssignmentId == new System.Guid())
					{
						_logger.LogError("AssignmentId not found");
						response.Result = false;
						response.Errors.Add(new ErrorModel { Message = "AssignmentId not found", ErrorCode = "AssignmentId_Not_Found" });
						response.ResponseStatus = ResponseStatus.ObjectNotFound;
						return response;
					}
					else
					{
						// The task is looked up for the logged-in user and the given assignment;
						// an error list or an empty result ends the method with ObjectNotFound.
						var userTask = this.taskService.GetUserAppTaskByQuery((System.Guid)finxContext.LoggedInUserId, (System.Guid)scheduleJobDetail.AssignmentId);
						if (userTask.Errors != null && userTask.Errors.Count() > 0)
						{
							_logger.LogError("user task error: {0}", userTask.Errors[0].Message);
							response.Result = false;
							response.Errors = userTask.Errors;
							response.ResponseStatus = ResponseStatus.ObjectNotFound;
							return response;
						}

						TaskModel tasks = userTask.Result.FirstOrDefault();


						if (tasks == null)
						{
							_logger.LogError("Task not found");
							response.Result = false;
							response.Errors.Add(new ErrorModel { Message = "Task not found", ErrorCode = "Task_Not_Found" });
							response.ResponseStatus = ResponseStatus.ObjectNotFound;
							return response;
						}
						ProcessId = tasks.ProcessId;
						_logger.LogDebug("ProcessId: {0}", ProcessId);

						// These casts require DataFileId and FileStoreRefId to hold values, and
						// the data file name becomes the job name.
						FileId = (System.Guid)scheduleJobDetail.DataFileId;
						FileStoreId = (System.Guid)scheduleJobDetail.FileStoreRefId;
						JobName = scheduleJobDetail.DataFileName;
					}
				}

				if (_logger.IsEnabled(LogLevel.Debug))
				{
					_logger.LogDebug("UserId: {0}", finxContext.LoggedInUserId);
					_logger.LogDebug("TeamspaceId: {0}", finxContext.TeamspaceId);
					_logger.LogDebug("TenantId: {0}", finxContext.TenantId);
					_logger.LogDebug("Username: {0}", userName);
					_logger.LogDebug("AutoRunTime: {0}", scheduleJobDetail.AutoRunTime);
					_logger.LogDebug("CronString: {0}", scheduleJobDetail.CronString);
					_logger.LogDebug("DataFileId:{0}", scheduleJobDetail.DataFileId);
					_logger.LogDebug("DataFileStoreRefId: {0}", scheduleJobDetail.FileStoreRefId);
					_logger.LogDebug("JobType: {0}", scheduleJobDetail.JobType);
					_logger.LogDebug("ProductType: {0}", scheduleJobDetail.ProductType);
					_logger.LogDebug("RunInfoXML: {0}", scheduleJobDetail.RunInfoXML);
					_logger.LogDebug("SAPConnectionName: {0}", scheduleJobDetail.SAPConnectionName);
					_logger.LogDebug("SAPSystemID: {0}", scheduleJobDetail.SAPSystemID);
					_logger.LogDebug("ScriptId: {0}", scheduleJobDetail.ScriptId);
					_logger.LogDebug("ScriptStoreId: {0}", scheduleJobDetail.ScriptStoreId);
					_logger.LogDebug("ScriptVersion: {0}", scheduleJobDetail.ScriptVersion);
					_logger.LogDebug("ScriptFileName: {0}", scheduleJobDetail.ScriptFileName);
					_logger.LogDebug("DataFileName: {0}", scheduleJobDetail.DataFileName);
					_logger.LogDebug("DataFileName: {0}", scheduleJobDetail.DataTemplateId);
				}



				// The whole detail, plus tenant, teamspace, runner name and retry settings, is
				// packed into one dictionary that is nested under the "WFAutoRunData" key of the
				// job data.
				Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
				jobAruguments.Add("ScheduleJobDetail", scheduleJobDetail);
				jobAruguments.Add("TenantId", finxContext.TenantId.ToString());
				jobAruguments.Add("TeamspaceId", finxContext.TeamspaceId.ToString());
				jobAruguments.Add("RunnerNode", userName);
				jobAruguments.Add("Attempts", attempts);
				jobAruguments.Add("Retries", retries);
				jobAruguments.Add("RetryMinutes", retryMinutes);

				var jobdata = new Dictionary<object, object>();
				jobdata.Add("WFAutoRunData", jobAruguments);
				// A new GUID is made on every call, so submitting the same detail twice creates
				// two separate jobs.
				System.Guid jobId = System.Guid.NewGuid();

				// MoreInfo holds a small JSON object with a single Runner key set to the user
				// name.
				JObject jsonObj = new JObject();
				jsonObj.Add("Runner", userName);

				string moreInfo = jsonObj.ToString();

				// The job runs by the executor class name "AutoRunJobExecutor" and is always
				// registered as a recurring job. EndDate is the detail's EndDate.
				JobModel job = new JobModel
				{
					JobData = jobdata,
					MoreInfo = moreInfo,
					StartDate=scheduleJobDetail.AutoRunTime,
					JobId = jobId,
					Type = "AutoRun",
					CreatedBy= finxContext.LoggedInUserId,
					ClassName = "AutoRunJobExecutor",
					AssignmentId = scheduleJobDetail.AssignmentId,
					CronExpression = scheduleJobDetail.CronString,
					ProductType = scheduleJobDetail.ProductType,
					TeamspaceId = finxContext.TeamspaceId,
					TenantId=finxContext.TenantId,
					RunnerUserName = userName,
					ProcessId = ProcessId,
					FileId = FileId,
					FileStoreId = FileStoreId,
					JobName = JobName,
					Comments = "",
					SolutionType=scheduleJobDetail.SolutionType,
					EndDate = scheduleJobDetail.EndDate,
					FrequencyRule = scheduleJobDetail.FrequencyRule,
					ScheduleType = SchedulerJobType.RecurringJob,
				};

				_logger.LogDebug("About to add job in the scheduler");

				// The returned value is not inspected; success is reported once this call
				// completes without throwing.
				var task = await jobManager.AddJob(job, true);


				response.ResponseStatus = ResponseStatus.Success;
				response.Result = true;
			}
			catch (Exception ex)
			{
				// Any exception in the try block, including from the user lookup or the job
				// manager, is logged by message only and reported as ObjectNotFound with Result
				// false.
				_logger.LogError("Error: {0}",ex.Message);
				response.ResponseStatus = ResponseStatus.ObjectNotFound;
				response.Result = false;
			}
			_logger.LogDebug("Completed AddJob SchedulerService");
			return response;
		}

		/// <summary>
		/// Returns every job for the process whatever its status, blocking on the repository call;
		/// a null repository result becomes an empty list.
		/// </summary>
		public async Task<ServiceResponse<List<SchedulerJobDetails>>> GetJobsFromProcessId(System.Guid processId)
		{
			var serviceResponse = new ServiceResponse<List<SchedulerJobDetails>>();

			List<SchedulerJobDetails> scheduleJobDetails = new List<SchedulerJobDetails>();
			var result = Task.Run(async () => await iSchedulerJobDetailsRepository.GetAllAsync(x => x.ProcessId == processId)).Result;

			if (result != null)
			{
				scheduleJobDetails = result.ToList();
			}

			serviceResponse.Result = scheduleJobDetails;
			return serviceResponse;
		}

		/// <summary>
		/// Wraps a reference-data run as a single auto-run detail. Forcing ProductType to Finx
		/// sends AddJob down the script branch, so no assignment or task lookup is needed.
		/// </summary>
		public async Task<ServiceResponse<bool>> AddReferenceDataJob(ScheduleJobDetail job)
		{
			_logger.LogDebug("Entering Add Job");
			var serviceResponse = new ServiceResponse<bool>();
			List<ScheduleJobDetail> scheduleJobDetails = new List<ScheduleJobDetail>();

			_logger.LogDebug("Solution Found");
			
			ScheduleJobDetail scheduleJobDetail = new ScheduleJobDetail
			{
				ScriptId = job.ScriptId,
				ScriptFileName = job.JobName,
				ScriptStoreId = job.ScriptStoreId,
				SAPClient = job.SAPClient,
				SAPConnectionName = job.SAPConnectionName,
				SAPSystemID = job.SAPSystemID,
				JobType = FR.Constant.JobType.SAPAutorun,
				ProductType = ProductType.Finx,
				AutoRunTime = job.AutoRunTime,
				RecurranceExpression = job.RecurranceExpression,
				EndDate = job.EndDate,
				FileStoreRefId = job.ScriptId,
				SolutionType = job.SolutionType,
				JobName = job.JobName
			};

			// FileStoreRefId is filled from ScriptId, and the run-info XML below also points at
			// the script and its library.
			scheduleJobDetail.SolutionType = job.SolutionType;
			// Builds a RunInfoXML root with an empty RTV, SystemUsageLevel Low, SolutionId from
			// ScriptId, LibraryId from ScriptStoreId and SolutionRunType ReferenceDataRun;
			// ToString stores it as indented text.
			XElement runInfo =
				new XElement("RunInfoXML");

			runInfo.Add(new XElement("RTV",""));
			runInfo.Add(new XElement("SystemUsageLevel", "Low"));
			runInfo.Add(new XElement("SolutionId", scheduleJobDetail.ScriptId));
			runInfo.Add(new XElement("LibraryId", job.ScriptStoreId));
			runInfo.Add(new XElement("SolutionRunType", "ReferenceDataRun"));
			scheduleJobDetail.RunInfoXML = runInfo.ToString();


			scheduleJobDetails.Add(scheduleJobDetail);
			// The Result from AddJob is copied into this response.
			var result = await AddJob(scheduleJobDetails);
			serviceResponse.ResponseStatus = ResponseStatus.Success;
			serviceResponse.Result = result.Result;
			_logger.LogDebug("Completed AddJob Reference Data SchedulerService");
			return serviceResponse;
		}

		/// <summary>
		/// Projects matching jobs into all-string rows for a system job listing.
		/// </summary>
		public ServiceResponse<IQueryable<SystemJobDetailsGet>> GetAllSystemJobs(System.Linq.Expressions.Expression<Func<SchedulerJobDetails, bool>> condition = null)
		{
			ServiceResponse<IQueryable<SystemJobDetailsGet>> response = new ServiceResponse<IQueryable<SystemJobDetailsGet>>();
			if(condition == null)
			{
				// With no condition given, an always-true filter is used, so every stored job is
				// returned.
				condition = x => true;
			}

			var teams = iSchedulerJobDetailsRepository.Get(condition).Select(x => new SystemJobDetailsGet
			{
				Id = x.ID.ToString(),
				Status = x.Status.ToString(),
				JobType = x.Type.ToString(),
				JobName = x.JobName.ToString(),
				Start = x.StartDate.Value.ToString(),
				Stopped = x.StartDate.Value.ToString(),
				Comments = x.Comments.ToString(),
				Type = x.Type.ToString(),
				FreqRule = x.FrequencyRule != null ? x.FrequencyRule.ToString() : ""
			}).AsQueryable();
			response.Result = teams;
			response.ResponseStatus = ResponseStatus.Success;

			_logger.LogDebug("User Service layer Get Method completed");
			return response;
		}
	}
}
