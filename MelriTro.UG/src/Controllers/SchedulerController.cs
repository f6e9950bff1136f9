/*
 * Web API controller for scheduler jobs under the api/v1/ug/scheduler prefix, with account and
 * user validation applied to the class and again to each action. Every action requires end-user
 * authorization. Each one hands its input to the injected scheduler service and returns that
 * result through the base class's GetResponse. The controller keeps no state besides the service
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.UG.Controllers
{
    [RoutePrefix("api/v1/ug/scheduler")]
    [ValidateAccountAndUser]
    public class SchedulerController : FinxApiController
    {
        #region private variable
        /// <summary>
        /// Stays null until the constructor assigns the injected service; every action depends on
        /// it.
        /// </summary>
        private readonly ISchedulerService _schedulerService = null;

        /// <summary>
        /// SchedulerController
        /// </summary>
        /// <param name="_schedulerService"></param>
        /// <param name="finxContext"></param>
        public SchedulerController(ISchedulerService _schedulerService, FinxContext finxContext) : base(finxContext)
        {
            // The parameter has the same name as the field, so the this qualifier is needed to
            // assign the field rather than the parameter to itself.
            this._schedulerService = _schedulerService;
        }
        #endregion
        #region HttpGet

        /// <summary>
        /// Method use to Get all job from Database. 
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("getjobs")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EndUser)]
        public async System.Threading.Tasks.Task<IHttpActionResult> GET()
        {          
            var response = await _schedulerService.GetJob();
            return GetResponse(response);
        }
        /// <summary>
        /// Method use to Get Get Transaction Posting Job. 
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{processId}/getTransactionPostingJobs")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EndUser)]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetTransactionPostingJobs([FromUri] Guid processId)
        {
            // The processId comes from the route segment, so one scheduler process's posting jobs
            // are fetched per request.
            var response = await _schedulerService.GetTransactionPostingJob(processId);
            return GetResponse(response);
        }

        [HttpPost]
        [Route("updateJob")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EndUser)]
        public async System.Threading.Tasks.Task<IHttpActionResult> UpdateJob(SchedulerJobUpdateModel schedulerJobUpdateModel)
        {
            // The update model goes to the service unchanged; this action has no ValidateModel
            // attribute, unlike autorun.
            var response = await _schedulerService.UpdateJob(schedulerJobUpdateModel);
            return GetResponse(response);
        }

        [HttpGet]
        [Route("getDetail")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EndUser)]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetJobDetail(SchedulerJobUpdateModel schedulerJobUpdateModel)
        {
            // Guid.Parse throws FormatException when JobId is not a valid GUID string, so
            // malformed ids fail here before the service is called.
            Guid jobId = Guid.Parse(schedulerJobUpdateModel.JobId);
            // The lambda filters system jobs to the single ID parsed above; this call is not
            // awaited.
            var response = _schedulerService.GetAllSystemJobs(x => x.ID == jobId);
            return GetResponse(response);
        }

        /// <summary>
        /// Method use to processing scheuler job from auto-run
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("autorun")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EndUser)]
        public async System.Threading.Tasks.Task<IHttpActionResult> POST(List<ScheduleJobDetail> scheduleJobDetail)
        {
            // The whole list is passed in one call, after ValidateModel has checked the bound
            // model.
            var response = await _schedulerService.AddJob(scheduleJobDetail);
            return GetResponse(response);
        }
        #endregion
    }
}
