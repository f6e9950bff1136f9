using System;
using System.Collections.Generic;
using MelriTro.SharedInfra.Models;
using System.Threading.Tasks;
using System.Net.Http;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MelriTro.SharedInfra
{
    /// <summary>
    /// Task operations return ServiceResponse wrappers, so callers check the status rather than
    /// catching exceptions.
    /// </summary>
    public interface ITaskService
    {
        /// <summary>
        /// This method to set review the form filed as readonly.
        /// </summary>
        /// <param name="AssignmentId"></param>
        /// <returns></returns>
        Task<ServiceResponse<bool>> SetReviewDate(Guid AssignmentId);
        /// <summary>
        /// This function is to retrieve re - assignment users .
        /// </summary>
        /// <param name="assignmentId"></param>
        /// <returns></returns>
        Task<ServiceResponse<List<PoolUsersModel>>> GetReassignees(Guid assignmentId);

        /// <summary>
        /// This function is to get my app tasks. Used for My Apptasks Dashboard.
        /// </summary>
        /// <returns></returns>
        ServiceResponse<IQueryable<TaskModel>> GetMyAppTasks();
        /// <summary>
        /// Take action in app task in my app task dashboard. 
        /// </summary>
        /// <param name="completeTask"></param>
        /// <returns></returns>
        Task<ServiceResponse<string>> CompleteTask(CompleteTaskModel completeTask);

        /// <summary>
        /// This method called from API (SDK API) ,to reassign task of specific user. 
        /// </summary>
        /// <param name="theActivityId"></param>
        /// <param name="ActorId"></param>
        /// <param name="theNote"></param>
        /// <returns></returns>
        Task<ServiceResponse<string>> ReAssignment(Guid theActivityId, Guid ActorId, string theNote);
        /// <summary>
        /// This method will give the details of appTask for a workflow and specific user. Its called from External Api
        /// //Only give the task for a users in case of mail merge task
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="assignmentId"></param>
        /// <returns></returns>
        ServiceResponse<IQueryable<TaskModel>> GetUserAppTaskByQuery(Guid userid, Guid assignmentId);

        /// <summary>
        /// This method will return workflow tasks custom columns value as per defined in manage page(App Task Bolumns) table.
        /// </summary>
        /// <param name="SolutionId"></param>
        /// <param name="httpRequestMessage"></param>
        /// <returns></returns>
        Task<ServiceResponse<JObject>> GetMyAppTasksWithCustomColumn(Guid SolutionId, HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// This function is to get AppTasks Operations Dashboard.
        /// </summary>
        ServiceResponse<IQueryable<TaskForOperationsModel>> GetAppTasksForOperations();

        /// <summary>
        /// This function is to get AppTasks Operations Dashboard Details.
        /// </summary>
        /// <param name="TeamspaceId"></param>
        /// <returns></returns>
        ServiceResponse<IQueryable<TaskModel>> GetAppTasksForOperationsDetails(Guid TeamspaceId, Guid UserId);
        /// <summary>
        /// This Function is for Lock Task.
        /// </summary>
        /// <param name="ProcessId"></param>
        /// <param name="AssignmentId"></param>
        /// <param name="InternalTag"></param>
        /// <param name="LockForm"></param>
        /// <returns></returns>
        Task<ServiceResponse<bool>> LockTask(Guid ProcessId, Guid AssignmentId, int InternalTag, bool LockForm);
    }
}
