/*
 * Serves manager-related queries and updates on users, scoped by the TenantId in FinxContext.
 * Manager lists are built in two steps: first the ManagerId values of users with State 0 are
 * collected, then those users are loaded with an OData query applied. Reportee lists are mapped
 * with UGMap.mapper. The manager update looks up both users in the tenant, rejects an unchanged
 * manager, and saves through the same repository. Failures in the update are reported as errors
 * with a status in the ServiceResponse.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    public class ManagerService : MelriTro.SharedInfra.IServices.IManagerService
    {
        private readonly IUserRepository userDal = null;
        private readonly FinxContext finxContext = null;
        private readonly Microsoft.Extensions.Logging.ILogger<ManagerService> logger = null;

        public ManagerService(IUserRepository userDal, FinxContext finxContext, Microsoft.Extensions.Logging.ILogger<ManagerService> logger)
        {
            this.userDal = userDal;
            this.finxContext = finxContext;
            this.logger = logger;
        }

        /// <summary>
        /// The caller must pass an ODataQueryOptions instance typed as object, or the cast below
        /// throws InvalidCastException. Result holds object because the applied query options can
        /// reshape rows, for example with $select.
        /// </summary>
        public async Task<ServiceResponse<List<object>>> GetAllManagersForAccount(object odataQueryOptions)
        {
            logger.LogDebug("Manger Service layer All Managers For Account started");
            var serviceResponse = new ServiceResponse<List<object>>();
            // Step one reads the ManagerId of each tenant user with State 0 and a manager,
            // projecting only that column. An id repeats when a manager has several reportees, but
            // Contains below still matches each user once.
            var managerIds = (await userDal.GetAllUsersWithProjection(x => x.TenantId == finxContext.TenantId && x.ManagerId != null && x.State == 0,
                x => new ManagerIdProjection
                {
                    ManagerId = x.ManagerId
                })).ToList();

            var distinctManagerIds = managerIds.Select(x => x.ManagerId);

            // Step two loads users whose UserId is in that list and whose State is 0. They are
            // projected to UserModel before ApplyTo, so OData filter, order and paging work on
            // model properties. A null CreatedBy or ModifiedBy becomes Guid.Empty, and its display
            // name stays null.
            var Response = ((Microsoft.AspNet.OData.Query.ODataQueryOptions)odataQueryOptions)
                .ApplyTo(userDal.Get(x => distinctManagerIds.Contains(x.UserId) && x.State == 0)
                .Select(x => new UserModel
                {
                    UserId = x.UserId,
                    UserName = x.UserName,
                    FirstName = x.FirstName,
                    LastName = x.LastName,
                    Email = x.Email,
                    State = x.State,
                    Department = x.Department,
                    Designation = x.Designation,
                    Prefix = x.Prefix,
                    Suffix = x.Suffix,
                    SecondaryEmail = x.SecondaryEmail,
                    TenantId = x.TenantId,
                    ManagerId = x.ManagerId,
                    CreatedDate = x.CreatedDate,
                    ModifiedDate = x.ModifiedDate,
                    CreatedBy = x.CreatedBy ?? Guid.Empty,
                    ModifiedBy = x.ModifiedBy ?? Guid.Empty,
                    CreatedByDisplayName = (x.CreatedBy != null) ? x.CreatedByUser.DisplayName : null,
                    ModifiedByDisplayName = (x.ModifiedBy != null) ? x.ModifiedByUser.DisplayName : null
                }).AsQueryable()).AsQueryable();

            // The composed query runs here through Entity Framework's async ToListAsync.
            serviceResponse.Result = await Response.ToListAsync();
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Manager Service layer Get OData Method completed");
            return serviceResponse;
        }

        /// <summary>
        /// The Result list is empty, not null, when managerId has no reportees with State 0 in the
        /// tenant. ResponseStatus is not set here.
        /// </summary>
        public ServiceResponse<List<UserModel>> GetAllReporteeForManager(Guid managerId)
        {
            logger.LogDebug("Manger Service layer All reportee for manager started");
            var allReportees = userDal.Get(x => x.ManagerId == managerId && x.State == 0 && x.TenantId == finxContext.TenantId);
            var serviceResponse = new ServiceResponse<List<UserModel>>();
            List<UserModel> reportees = new List<UserModel>();
            if (allReportees != null)
            {
                var allReporteesList = allReportees.ToList();
                // Mapping is skipped when the list is empty or holds only null entries.
                if (allReporteesList.Any(x => x != null))
                {
                    allReporteesList.ForEach(x => reportees.Add(UGMap.mapper.Map<DAL.User, UserModel>(x)));
                }
            }
            logger.LogDebug("Manger Service layer All reportee for manager completed");
            serviceResponse.Result = reportees;
            return serviceResponse;
        }

        /// <summary>
        /// The checks run in order: the user must exist, then the same-manager check runs before
        /// the new manager is fetched. Every failure returns with Result false. Example: a user
        /// whose ManagerId is A, with newManagerId A, gets BadRequest with code
        /// Old_New_ManagerSame. A user without a manager skips that check.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateManagerOfUser(Guid userId, Guid newManagerId)
        {
            logger.LogDebug("Manger Service layer update manager of a User");
            var serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            var user = await userDal.GetSingle(x => x.UserId == userId
                                                                    && x.State == 0
                                                                    && x.TenantId == finxContext.TenantId);
            if (user == null)
            {
                logger.LogError("User with id " + userId + " doesn't exists");
                serviceResponse.AddError("User_NotFound", "User with id " + userId + " doesn't exists").ResponseStatus = ResponseStatus.NotFound;
                return serviceResponse;
            }

            if (user.ManagerId.HasValue && user.ManagerId.GetValueOrDefault() == newManagerId)
            {
                logger.LogError("User with ID " + userId + " already has the manager with ID " + newManagerId);
                serviceResponse.AddError("Old_New_ManagerSame", "USer with ID " + userId + "already has the manager with ID " + newManagerId).ResponseStatus = ResponseStatus.BadRequest;
                return serviceResponse;
            }

            // The new manager must be a user in the same tenant with State 0.
            var newManager = await userDal.GetSingle(x => x.UserId == newManagerId
                                                                   && x.State == 0
                                                                   && x.TenantId == finxContext.TenantId);
            if (newManager == null)
            {
                logger.LogError("Manager with id " + newManagerId + " doesn't exists");
                serviceResponse.AddError("Manager_NotFound", "Manager with id " + newManagerId + " doesn't exists").ResponseStatus = ResponseStatus.NotFound;
                return serviceResponse;
            }

            // The fields are changed on the entity GetSingle returned, and then the repository's
            // SaveChangesAsync is called. ModifiedBy records the logged-in user.
            user.ManagerId = newManagerId;
            user.ModifiedDate = DateTimeOffset.UtcNow.DateTime;
            user.ModifiedBy = finxContext.LoggedInUserId;
            await userDal.SaveChangesAsync();
            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Success;

            return serviceResponse;
        }
    }
}
