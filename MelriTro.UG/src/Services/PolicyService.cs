/*
 * Manages a tenant's access policies: it creates, reads, updates and deletes them, together with
 * their schedules, their assigned users and groups, and a rule stored as JSON. Every operation
 * reads its tenant, and usually its teamspace and user, from the shared FinxContext and scopes its
 * repository queries by them. Create and update turn the incoming schedule model into
 * PolicySchedule rows. Weekdays and days of the month are encoded as powers of two, and times
 * become minute offsets shifted by the chosen time zone. The GetPolicyWithSchedule overloads
 * decode those rows again for display. When the audit logger is enabled, changes are recorded as
 * JSON snapshots of the policy taken before and after the save.
 */
using AutoMapper;
using Microsoft.AspNet.OData.Query;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using PolicySchedule = MelriTro.DAL.PolicySchedule;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// Implements IPolicyService over the policy, user, group, SAP and teamspace repositories.
    /// Every instance field is readonly, so the static powerOfTwos cache is the only mutable state
    /// shared between calls.
    /// </summary>
    public class PolicyService : IPolicyService
    {
        private readonly ILogger<PolicyService> logger;
        private readonly IPolicyRepository policyRepository = null;
        private readonly IUserRepository userRepository = null;
        private readonly IGroupRepository groupRepository = null;
        /// <summary>
        /// Request context that supplies TenantId, TeamspaceId and LoggedInUserId. The queries
        /// below take their tenant scope from here rather than from their parameters.
        /// </summary>
        private readonly FinxContext finxContext = null;
        private readonly ISAPRepository sapRepository = null;
        private readonly ITeamSpaceRepository teamSpaceRepository = null;
        private readonly ITimeZoneRepository timeZoneRepository = null;
        private readonly IMasterDataService masterDataService = null;
        /// <summary>
        /// Cache that maps an exponent to 2 raised to it; for example, key 3 holds 8. It is static,
        /// so it is filled lazily and shared by every instance. GetDayWeightForDays and the
        /// schedule decoders in both GetPolicyWithSchedule overloads read from it and add to it.
        /// </summary>
        private static Dictionary<int, ulong> powerOfTwos = new Dictionary<int, ulong>();
        private readonly IAuditLog AuditLogger = null;

        /// <summary>
        /// Only stores the injected dependencies; no argument is checked for null, so a missing
        /// dependency fails at its first use.
        /// </summary>
        public PolicyService(IPolicyRepository policyRepository, FinxContext finxContext, IUserRepository userRepository, IGroupRepository groupRepository, ISAPRepository sapRepository, ITeamSpaceRepository teamSpaceRepository, ILogger<PolicyService> logger,
            ITimeZoneRepository timeZoneRepository, IMasterDataService masterDataService, IAuditLog auditLogger)
        {
            this.policyRepository = policyRepository;
            this.userRepository = userRepository;
            this.finxContext = finxContext;
            this.groupRepository = groupRepository;
            this.sapRepository = sapRepository;
            this.teamSpaceRepository = teamSpaceRepository;
            this.logger = logger;
            this.timeZoneRepository = timeZoneRepository;
            this.masterDataService = masterDataService;
            this.AuditLogger = auditLogger;
        }

        /// <summary>
        /// Validates the schedule metadata, checks that the teamspace exists and that the name is
        /// unused, then builds the Policy with its schedules, users, groups and rule, saves it and
        /// audits it. Invalid schedule input throws FinxException. A missing teamspace or SAP
        /// connection returns NotFound, and a duplicate name returns Conflict; all of these happen
        /// before anything is saved.
        /// </summary>
        public async Task<ServiceResponse<GetPolicyModel>> CreatePolicy(CreatePolicyModel policyModel, Guid teamSpaceId)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<GetPolicyModel>();
            // TenantId.Value throws InvalidOperationException when the context holds no tenant,
            // because this method reads it without a HasValue check.
            var tenantId = finxContext.TenantId.Value;
            var requestJson = string.Empty;
            // Predefined schedules need neither schedule entries nor a time zone. Every other
            // access type needs at least one entry and a positive TimeZoneId, which
            // GetTimeZoneModelFromId resolves further down.
            if (policyModel.PolicySchedule == null)
                throw new FinxException("POLICY_SCHEDULE_METADATA_REQUIRED", "Policy Schedule Metadata is required");
            if (policyModel.PolicySchedule.AccessType != EnumPolicyScheduleType.Predefined && (policyModel.PolicySchedule.Schedules == null || policyModel.PolicySchedule.Schedules.Count == 0))
                throw new FinxException("POLICY_SCHEDULE_REQUIRED", "At least one Policy Schedule is required");
            if (policyModel.PolicySchedule.AccessType != EnumPolicyScheduleType.Predefined && policyModel.TimeZoneId <= 0)
                throw new FinxException("TIME_ZONE_REQUIRED", "TIME_ZONE_REQUIRED");
            // Only a teamspace in state 0 counts; a teamspace in any other state is reported the
            // same way as one that does not exist.
            var teamSpace = await teamSpaceRepository.GetSingle(x => x.TeamSpaceId == teamSpaceId && x.State == 0);
            if (teamSpace == null)
            {
                logger.LogError($"TeamSpace with id {teamSpaceId} doesn't exists");
                serviceResponse.AddError("TeamSpace_NotFound", $"TeamSpace with id {teamSpaceId} doesn't exists").ResponseStatus = ResponseStatus.NotFound;
                return serviceResponse;
            }
            // The incoming name is trimmed for this lookup, so " Admin " clashes with an existing
            // "Admin" of the same policy type in the same teamspace and tenant.
            var existingPolicyWithName = await policyRepository.GetSingle(x => x.Name == policyModel.Name.Trim() && x.TeamspaceId == teamSpaceId && x.TenantId == tenantId && x.PolicyType == (byte)policyModel.PolicyType);
            if (existingPolicyWithName != null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Conflict;
                serviceResponse.AddError("POLICY_WITH_GIVEN_NAME_ALREADY_PRESENT", "POLICY_WITH_GIVEN_NAME_ALREADY_PRESENT");
                return serviceResponse;
            }

            // AutoMapper produces the base entity. The assignments that follow set the new key and
            // overwrite the tenant, teamspace, type and time zone fields, so these values do not
            // depend on the mapping profile.
            var policy = UGMap.mapper.Map<CreatePolicyModel, Policy>(policyModel);
            policy.PolicyId = Guid.NewGuid();

            policy.TenantId = tenantId;
            policy.Name = policyModel.Name;
            policy.Description = policyModel.Description;
            policy.PolicyType = (byte)policyModel.PolicyType;
            policy.TeamspaceId = teamSpaceId;
            policy.TimeZoneId = policyModel.TimeZoneId;
            int timeZoneId = policy.TimeZoneId;
            TimeZoneModel timeZoneModel = null;
            // Resolved once and reused by every schedule built below. It stays null for a zero or
            // unknown time zone, and GetDateTimeForPolicyWithOffset then applies no shift.
            timeZoneModel = await GetTimeZoneModelFromId(timeZoneId, timeZoneModel);
            // With a connection name, the server type comes from that tenant's SAP configuration
            // and the model's ServerType is ignored. Without one, the model's ServerType is stored
            // as given.
            if (!string.IsNullOrEmpty(policyModel.ConnectionName))
            {
                SapServerConfiguration sapServerConfiguration = new SapServerConfiguration();
                sapServerConfiguration = await GetSapServerConfigurationByConnectionNameForTenent(policyModel.ConnectionName, tenantId);
                if (sapServerConfiguration == null)
                {
                    logger.LogError($"SAP Server connection name {policyModel.ConnectionName} doesn't exists");
                    serviceResponse.AddError("SAP_NotFound", $"SAP Server connection name {policyModel.ConnectionName} doesn't exists").ResponseStatus = ResponseStatus.NotFound;
                    return serviceResponse;
                }
                policy.ServerType = (byte)sapServerConfiguration.ServerTypeId;
                sapServerConfiguration = null;
            }
            else
            {
                policy.ServerType = (byte)policyModel.ServerType;
            }
            policy.PolicySchedules = new List<PolicySchedule>();
            logger.LogDebug("PolicySchedule AccessType: " + policyModel.PolicySchedule.AccessType.ToString());
            // Each branch appends PolicySchedule rows to the new list. Any access type other than
            // the three handled here throws; this still happens before anything is saved.
            switch (policyModel.PolicySchedule.AccessType)
            {
                case EnumPolicyScheduleType.Predefined:
                    {
                        // A predefined policy gets a single schedule with zero month, day and
                        // offsets. Its TimeZoneId is cleared to 0 only after the time zone lookup
                        // above has already run.
                        var schedule = GetStandardSchedule(policyModel);
                        schedule.Policy = policy;
                        policy.TimeZoneId = 0;
                        policy.PolicySchedules.Add(schedule);
                    }
                    break;
                case EnumPolicyScheduleType.Day:
                    {

                        // With AppliesToEntireScheduleType set, one schedule with Day 0 covers
                        // every day, and only the first entry's times are read. Otherwise one row
                        // is built per entry, each with a single-day mask.
                        if (policyModel.PolicySchedule.AppliesToEntireScheduleType)
                        {
                            var standardSchedule = GetStandardSchedule(policyModel);
                            //clear Day to 0.. by default schedule will be applied to everyday
                            standardSchedule.Day = 0;

                            //Apply same policy for all days
                            var scheduleData = policyModel.PolicySchedule.Schedules.First();
                            standardSchedule.FromOffset = 0;
                            standardSchedule.ToOffset = 0;
                            // Times are kept in every case except an entry that applies to the
                            // whole day with equal bounds. For example, FromTime 540 and ToTime
                            // 1020 give offsets 540 and 1020, and start and end times of 09:00 and
                            // 17:00 local, converted to UTC on today's date.
                            if (!scheduleData.AppliesToEntireSchedule || scheduleData.FromTime != scheduleData.ToTime)
                            {
                                // Equal bounds pass this check; only a start later than the end is
                                // rejected.
                                if (scheduleData.FromTime > scheduleData.ToTime)
                                {
                                    throw new FinxException("Time_Format_Not_Correct", "From Time should be less than To time");
                                }
                                standardSchedule.PolicyStartTime = GetDateTimeForPolicyWithOffset(scheduleData.FromTime, timeZoneModel);
                                standardSchedule.PolicyEndTime = GetDateTimeForPolicyWithOffset(scheduleData.ToTime, timeZoneModel);
                                standardSchedule.FromOffset = (short)scheduleData.FromTime;
                                standardSchedule.ToOffset = (short)scheduleData.ToTime;
                            }
                            standardSchedule.Policy = policy;
                            policy.PolicySchedules.Add(standardSchedule);
                            standardSchedule = null;
                            scheduleData = null;
                        }
                        else
                        {
                            //create policy schedule of all days as passed
                            foreach (var schedule in policyModel.PolicySchedule.Schedules)
                            {
                                var policySchedule = new PolicySchedule();
                                policySchedule.PolicyScheduleId = Guid.NewGuid();
                                policySchedule.Policy = policy;
                                policySchedule.Month = 0;
                                // Here the offsets are copied from the entry even for a whole-day
                                // entry, whose start and end are set to the current UTC time just
                                // below.
                                policySchedule.FromOffset = (short)schedule.FromTime;
                                policySchedule.ToOffset = (short)schedule.ToTime;
                                // Interpreting as 00:00 to 23:59
                                if (schedule.AppliesToEntireSchedule || schedule.FromTime == schedule.ToTime)
                                {
                                    // Start and end get the same current UTC instant rather than
                                    // times derived from the entry's minutes.
                                    policySchedule.PolicyStartTime = policySchedule.PolicyEndTime = DateTime.UtcNow;
                                }
                                else
                                {
                                    if (schedule.FromTime > schedule.ToTime)
                                    {
                                        throw new FinxException("Time_Format_Not_Correct", "From Time should be less than To time");
                                    }
                                    policySchedule.PolicyStartTime = GetDateTimeForPolicyWithOffset(schedule.FromTime, timeZoneModel);
                                    policySchedule.PolicyEndTime = GetDateTimeForPolicyWithOffset(schedule.ToTime, timeZoneModel);
                                }
                                // Stores the weekday as a one-bit mask equal to 2 to the power
                                // Day; for example, Day 3 becomes 8. The first
                                // GetPolicyWithSchedule overload turns masks 2 to 128 back into
                                // Day 1 to 7.
                                policySchedule.Day = (long)Math.Pow(2, schedule.Day);
                                policySchedule.PolicyScheduleType = (byte)policyModel.PolicySchedule.AccessType;
                                policy.PolicySchedules.Add(policySchedule);
                                policySchedule = null;
                            }
                        }
                    }
                    break;
                case EnumPolicyScheduleType.Date:
                    {
                        // In Date schedules, an entry with Month 0 stands for every month.
                        var appliesToAll = policyModel.PolicySchedule.Schedules.Any(x => x.Month == 0);
                        // A single every-month schedule is built only when the entire-schedule
                        // flag is set and some entry has Month 0. It uses the first such entry,
                        // and all other entries are ignored.
                        if (policyModel.PolicySchedule.AppliesToEntireScheduleType && appliesToAll)
                        {
                            var monthlySchedule = policyModel.PolicySchedule.Schedules.Where(x => x.Month == 0).First();
                            var schedule = GetMonthSchedule(policyModel, policy, monthlySchedule);
                            policy.PolicySchedules.Add(schedule);
                            monthlySchedule = null;
                            schedule = null;
                        }
                        else
                        {
                            // Otherwise only entries for months 1 to 12 are used, one schedule
                            // each. Entries with Month 0 or an out-of-range month are dropped, and
                            // if none remain the request is rejected.
                            var monthlySchedules = policyModel.PolicySchedule.Schedules.Where(x => x.Month > 0 && x.Month < 13).ToList();
                            if (monthlySchedules == null || monthlySchedules.Count == 0)
                                throw new FinxException("INVALID_POLICY_SCHEDULE", "Policy Schedule is invalid.");
                            foreach (var monthlySchedule in monthlySchedules)
                            {
                                var schedule = GetMonthSchedule(policyModel, policy, monthlySchedule);
                                policy.PolicySchedules.Add(schedule);
                                schedule = null;
                            }
                            monthlySchedules = null;
                        }
                    }
                    break;
                default:
                    throw new FinxException("INVALID_POLICY_SCHEDULE", "Policy Schedule type is invalid.");
            }

            // A null or empty ID array leaves the policy with no users or groups. The helpers
            // silently skip IDs that are unknown or not in state 0.
            if (policyModel.UserIds != null && policyModel.UserIds.Length > 0)
            {
                await AddUsersToPolicy(policy, policyModel.UserIds);
            }

            if (policyModel.GroupIds != null && policyModel.GroupIds.Length > 0)
            {
                await AddGroupsToPolicy(policy, policyModel.GroupIds);
            }
            // Both creator and modifier are set to the logged-in user; LoggedInUserId.Value throws
            // if the context holds no user.
            policy.CreatedDate = policy.ModifiedDate = DateTime.UtcNow;
            policy.ModifiedBy = policy.CreatedBy = finxContext.LoggedInUserId.Value;
            // The rule is serialized only after all validation has passed. Only the rule that
            // matches PolicyType is stored, as JSON.
            MapPolicyRule(policyModel, policy);
            policyRepository.Add(policy);
            await policyRepository.SaveChangesAsync();
            logger.LogDebug("Newly created PolicyId: " + policy.PolicyId.ToString());
            logger.LogDebug("Policy Service layer Create Method completed");
            // Reads the saved policy back by trimmed name, teamspace, tenant and type; its
            // PolicyId is the resource ID passed to the audit entry.
            var createPolicy = await policyRepository.GetSingle(x => x.Name == policyModel.Name.Trim() && x.TeamspaceId == teamSpaceId && x.TenantId == tenantId && x.PolicyType == (byte)policyModel.PolicyType);
            if (AuditLogger.IsAuditEnabled())
            {
                logger.LogDebug("Trying to add Auditing for Policy Service layer..");
                var operationDetails = CreatePolicy_ModelValues(policyModel);
                // Passes the created policy's ID, the still-empty requestJson and the JSON built
                // by CreatePolicy_ModelValues to the audit logger.
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Policy, createPolicy.PolicyId, requestJson, operationDetails, "Policy Created", EnumActivity.Create);
                operationDetails = null;
            }           
            // The response is mapped from the in-memory entity, not from the copy read back above,
            // and carries the status Created.
            serviceResponse.Result = UGMap.mapper.Map<Policy, GetPolicyModel>(policy);
            serviceResponse.ResponseStatus = ResponseStatus.Created;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Returns the model passed in unchanged unless timeZoneId is positive and the master-data
        /// lookup reports Success; in that case it returns the lookup's result. Every caller passes
        /// null, so the result is null for a zero, negative or unknown ID.
        /// </summary>
        private async Task<TimeZoneModel> GetTimeZoneModelFromId(int timeZoneId, TimeZoneModel timeZoneModel)
        {
            logger.LogDebug("Entering");
            if (timeZoneId > 0)
            {
                var timeZoneResponse = await masterDataService.GetTimeZoneById(timeZoneId);
                if (timeZoneResponse.ResponseStatus == ResponseStatus.Success)
                {
                    timeZoneModel = timeZoneResponse.Result;
                }
            }
            logger.LogDebug("Exiting");
            return timeZoneModel;
        }

        /// <summary>
        /// Applies the caller's OData options to a projection of the teamspace's policies and runs
        /// the resulting query. The options arrive typed as object and are cast to
        /// ODataQueryOptions, so any other type throws InvalidCastException. Without a tenant in
        /// the context, it returns InputValidationError and runs no query.
        /// </summary>
        public async Task<ServiceResponse<List<object>>> GetPolicies(object odataQueryOptions, Guid TeamSpaceId)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<List<object>>();
            if (!finxContext.TenantId.HasValue)
            {
                serviceResponse.ResponseStatus = ResponseStatus.InputValidationError;
                serviceResponse.AddError("AccountId_Not_Present", "Tenant Not Provided.");
                return serviceResponse;
            }

            // The projection comes before ApplyTo, so OData filters and ordering work on
            // GetPolicyModel properties. PolicyRuleStringValue carries the stored JSON without
            // parsing it.
            var query = await ((ODataQueryOptions)odataQueryOptions).ApplyTo(policyRepository.Get(x => x.TenantId == finxContext.TenantId.Value && x.TeamspaceId == TeamSpaceId)
                .Select(x => new GetPolicyModel()
                {
                    PolicyId = x.PolicyId,
                    Name = x.Name,
                    Description = x.Description,
                    TeamspaceId = x.TeamspaceId,
                    PolicyType = (EnumPolicyType)x.PolicyType,
                    PolicyRuleStringValue = x.PolicyRule,
                    ConnectionName = x.ConnectionName
                }
                )).ToListAsync();
            
            serviceResponse.Result = query;
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Loads one policy with its schedules from the given teamspace and tenant, then maps it.
        /// It adds the time zone name and the user and group IDs and names, and converts each
        /// stored schedule back into the shape used at creation. A missing policy gives NotFound,
        /// and more than one match makes SingleOrDefault throw.
        /// </summary>
        public async Task<ServiceResponse<GetPolicyModel>> GetPolicyWithSchedule(Guid? teamspaceId, Guid policyId)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<GetPolicyModel>();
            if (!finxContext.TenantId.HasValue)
            {
                serviceResponse.ResponseStatus = ResponseStatus.InputValidationError;
                serviceResponse.AddError("AccountId_Not_Present", "Tenant Not Provided.");
                return serviceResponse;
            }

            var tenantId = finxContext.TenantId.Value;

            var query = policyRepository.GetPolicyWithSchedule(x => x.PolicyId == policyId && x.TeamspaceId == teamspaceId && x.TenantId == tenantId);

            var result = query.SingleOrDefault();

            if (result != null)
            {
                logger.LogDebug("Found policy with schedule for teamspace Id: " + teamspaceId);
                var response = UGMap.mapper.Map<Policy, GetPolicyModel>(result);
                // UserNameGroupName is created when the mapping leaves it null, so the loops below
                // can append to it. User names are added first, then group names.
                if (response.UserNameGroupName == null)
                {
                    response.UserNameGroupName = new List<string>();
                }
                // Get Policy Timezone Model
                int timeZoneId = response.TimeZoneId;
                TimeZoneModel timeZoneModel = null;
                timeZoneModel = await GetTimeZoneModelFromId(timeZoneId, timeZoneModel);
                // When the time zone is 0 or not found, the name is an empty string, not null.
                response.TimeZoneName = timeZoneModel != null ? timeZoneModel.TimeZoneValue : string.Empty;

                // Get UserID and UserName
                if (result.Users != null)
                {
                    logger.LogDebug("Found Users for a policy.. ");
                    // The arrays are sized from the collection counts and filled in enumeration
                    // order, so UserIds lines up with the user part of UserNameGroupName.
                    var userGuids = new Guid[result.Users.Count];
                    int index = 0;
                    foreach (var user in result.Users)
                    {
                        userGuids[index] = user.UserId;
                        response.UserNameGroupName.Add(user.UserName);
                        index++;
                    }
                    response.UserIds = userGuids;
                }

                // Get GroupID and GroupName
                if (result.Groups != null)
                {
                    logger.LogDebug("Found Groups for a policy.. ");
                    var groupGuids = new Guid[result.Groups.Count];
                    int index = 0;
                    foreach (var group in result.Groups)
                    {
                        groupGuids[index] = group.GroupId;
                        response.UserNameGroupName.Add(group.Name);
                        index++;
                    }
                    response.GroupIds = groupGuids;
                }
                // Starts as false and becomes true if any schedule is predefined, an every-day Day
                // schedule (Day 0) or an every-month Date schedule (Month 0).
                response.AppliesToEntireScheduleType = false;
                response.PolicySchedules.ForEach(x =>
                {
                    // Every schedule starts with an empty DaysOfMonth; only Date schedules with a
                    // non-zero mask fill it in.
                    x.DaysOfMonth = new int[0];
                    switch (x.AccessType)
                    {
                        case EnumPolicyScheduleType.Predefined:
                            response.AppliesToEntireScheduleType = true;
                            break;
                        case EnumPolicyScheduleType.Day:
                            if (x.Day == 0)
                            {
                                response.AppliesToEntireScheduleType = true;
                            }
                            else
                            {
                                // Turns the one-bit mask back into a weekday number by finding the
                                // i from 1 to 7 for which 2 to the power i equals Day; for
                                // example, 8 becomes 3. A mask that matches none of these leaves
                                // Day as stored.
                                for (int i = 1; i <= 7; i++)
                                {
                                    ulong powerOfTwo = 0;
                                    if (powerOfTwos.ContainsKey(i))
                                    {
                                        powerOfTwo = powerOfTwos[i];
                                    }
                                    else
                                    {
                                        powerOfTwo = (ulong)Math.Pow(2, i);
                                        powerOfTwos.Add(i, powerOfTwo);
                                    }
                                    if ((int)powerOfTwo == (int)x.Day)
                                    {
                                        x.Day = i;
                                        break;
                                    }
                                }
                            }
                            // Equal From and To times mark the schedule as covering the whole day.
                            if (x.TimeFrom == x.TimeTo)
                            {
                                x.AppliesToEntireSchedule = true;
                            }
                            else
                            {
                                x.AppliesToEntireSchedule = false;
                            }
                            break;
                        case EnumPolicyScheduleType.Date:
                            // Decodes the day-of-month mask: a set bit i-1 means day i. For
                            // example, a Day of 5 (bits 0 and 2) gives DaysOfMonth [1, 3].
                            List<int> daysOfMonth = new List<int>();
                            int count = 0;
                            if (x.Month == 0)
                            {
                                response.AppliesToEntireScheduleType = true;// this is for everymonth option
                            }
                            if (x.Day != 0)
                            {
                                for (int i = 1; i <= 31; i++)
                                {
                                    // count rises once per loop pass, so it ends at 31 whenever
                                    // Day is non-zero.
                                    count += 1;
                                    ulong powerOfTwo = 0;
                                    if (powerOfTwos.ContainsKey(i - 1))
                                    {
                                        powerOfTwo = powerOfTwos[i - 1];
                                    }
                                    else
                                    {
                                        powerOfTwo = (ulong)Math.Pow(2, i - 1);
                                        powerOfTwos.Add(i - 1, powerOfTwo);
                                    }
                                    // Each bit is tested separately with a bitwise AND, so any
                                    // number of days can be set at once.
                                    if ((x.Day & (long)powerOfTwo) != 0)
                                    {
                                        daysOfMonth.Add(i);
                                    }
                                }
                                x.DaysOfMonth = daysOfMonth.ToArray();// set days for month
                            }
                            // When all 31 bits are set, as GetDayWeightForDays produces for a
                            // whole month, the schedule is flagged as whole-month and DaysOfMonth
                            // is emptied. A Day of 0 also lands here, because both counts stay at
                            // 0.
                            if (daysOfMonth.Count == count)
                            {
                                x.AppliesToEntireSchedule = true;
                                x.DaysOfMonth = new int[0];// this is same as everyday option of everymonth
                            }
                            else
                            {
                                x.AppliesToEntireSchedule = false;// Only selected days
                            }
                            break;
                    }
                });
                serviceResponse.Result = response;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                serviceResponse.AddError("Policy_With_Id_Not_Present", $"Policy with id {policyId} doesn't exists for teamspace ({teamspaceId}) and tenant ({tenantId}).");
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                return serviceResponse;
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Works like the teamspace-scoped overload above, but finds the policy by ID and tenant
        /// only, so a policy in any teamspace of the tenant is returned. It builds the same user,
        /// group and time zone fields.
        /// </summary>
        public async Task<ServiceResponse<GetPolicyModel>> GetPolicyWithSchedule(Guid policyId)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<GetPolicyModel>();
            if (!finxContext.TenantId.HasValue)
            {
                serviceResponse.ResponseStatus = ResponseStatus.InputValidationError;
                serviceResponse.AddError("AccountId_Not_Present", "Tenant Not Provided.");
                return serviceResponse;
            }

            var tenantId = finxContext.TenantId.Value;

            // The predicate has no teamspace filter, so the policy ID alone picks the row within
            // the tenant; more than one match makes SingleOrDefault throw.
            var query = policyRepository.GetPolicyWithSchedule(x => x.PolicyId == policyId && x.TenantId == tenantId);

            var result = query.SingleOrDefault();

            if (result != null)
            {
                var response = UGMap.mapper.Map<Policy, GetPolicyModel>(result);
                if (response.UserNameGroupName == null)
                {
                    response.UserNameGroupName = new List<string>();
                }
                // Get Policy Timezone Model
                int timeZoneId = response.TimeZoneId;
                TimeZoneModel timeZoneModel = null;
                timeZoneModel = await GetTimeZoneModelFromId(timeZoneId, timeZoneModel);
                response.TimeZoneName = timeZoneModel != null ? timeZoneModel.TimeZoneValue : string.Empty;
                // Get UserID and UserName
                if (result.Users != null)
                {
                    var userGuids = new Guid[result.Users.Count];
                    int index = 0;
                    foreach (var user in result.Users)
                    {
                        userGuids[index] = user.UserId;
                        response.UserNameGroupName.Add(user.UserName);
                        index++;
                    }
                    response.UserIds = userGuids;
                }

                // Get GroupID and GroupName
                if (result.Groups != null)
                {
                    var groupGuids = new Guid[result.Groups.Count];
                    int index = 0;
                    foreach (var group in result.Groups)
                    {
                        groupGuids[index] = group.GroupId;
                        response.UserNameGroupName.Add(group.Name);
                        index++;
                    }
                    response.GroupIds = groupGuids;
                }
                response.AppliesToEntireScheduleType = false;
                response.PolicySchedules.ForEach(x =>
                {
                    x.DaysOfMonth = new int[0];
                    switch (x.AccessType)
                    {
                        case EnumPolicyScheduleType.Predefined:
                            response.AppliesToEntireScheduleType = true;
                            break;
                        case EnumPolicyScheduleType.Day:
                            if (x.Day == 0)
                            {
                                response.AppliesToEntireScheduleType = true;
                            }
                            else
                            {
                                for (int i = 1; i <= 7; i++)
                                {
                                    ulong powerOfTwo = 0;
                                    if (powerOfTwos.ContainsKey(i - 1))
                                    {
                                        powerOfTwo = powerOfTwos[i - 1];
                                    }
                                    else
                                    {
                                        powerOfTwo = (ulong)Math.Pow(2, i - 1);
                                        powerOfTwos.Add(i - 1, powerOfTwo);
                                    }
                                    if ((int)powerOfTwo == (int)x.Day)
                                    {
                                        x.Day = i;
                                        break;
                                    }
                                }
                            }
                            if (x.TimeFrom == x.TimeTo)
                            {
                                x.AppliesToEntireSchedule = true;
                            }
                            else
                            {
                                x.AppliesToEntireSchedule = false;
                            }
                            break;
                        case EnumPolicyScheduleType.Date:
                            List<int> daysOfMonth = new List<int>();
                            int count = 0;
                            if (x.Month == 0)
                            {
                                response.AppliesToEntireScheduleType = true;// this is for everymonth option
                            }
                            if (x.Day != 0)
                            {
                                // Decodes days of the month the same way as the Date branch of the
                                // other overload: bit i-1 stands for day i, and a full 31-bit mask
                                // is reported as the whole month.
                                for (int i = 1; i <= 31; i++)
                                {
                                    count += 1;
                                    ulong powerOfTwo = 0;
                                    if (powerOfTwos.ContainsKey(i - 1))
                                    {
                                        powerOfTwo = powerOfTwos[i - 1];
                                    }
                                    else
                                    {
                                        powerOfTwo = (ulong)Math.Pow(2, i - 1);
                                        powerOfTwos.Add(i - 1, powerOfTwo);
                                    }
                                    if ((x.Day & (long)powerOfTwo) != 0)
                                    {
                                        daysOfMonth.Add(i);
                                    }
                                }
                                x.DaysOfMonth = daysOfMonth.ToArray();// set days for month
                            }
                            if (daysOfMonth.Count == count)
                            {
                                x.AppliesToEntireSchedule = true;
                                x.DaysOfMonth = new int[0];// this is same as everyday option of everymonth
                            }
                            else
                            {
                                x.AppliesToEntireSchedule = false;// Only selected days
                            }
                            break;
                    }
                });
                serviceResponse.Result = response;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                serviceResponse.AddError("Policy_With_Id_Not_Present", $"Policy with id {policyId} doesn't exists for  tenant ({tenantId}).");
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                return serviceResponse;
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Finds the teamspace's policies of the given type that apply to a user, either directly
        /// or through any group the user belongs to. The results are limited to the server type of
        /// the named SAP connection. An unknown connection name returns InputValidationError before
        /// any policy query runs.
        /// </summary>
        public async Task<ServiceResponse<List<GetPolicyModel>>> GetPoliciesForUser(Guid teamspaceId, Guid userId, byte policyType, string connectionName)
        {
            logger.LogDebug("Entering");
            var tenantId = finxContext.TenantId.Value;
            var serviceResponse = new ServiceResponse<List<GetPolicyModel>>();

            var sapServerConfiguration = await GetSapServerConfigurationByConnectionNameForTenent(connectionName, tenantId);
            if (sapServerConfiguration == null)
            {
                serviceResponse.AddError("INVALID_CONNECTION_NAME", "INVALID_CONNECTION_NAME");
                serviceResponse.ResponseStatus = ResponseStatus.InputValidationError;
                return serviceResponse;
            }
            // The group branch matches any group that lists the user among its members. A policy
            // that reaches the user both directly and through a group still appears once, because
            // the filter applies per policy.
            var result = await policyRepository.Get(x => x.TenantId == tenantId && x.TeamspaceId == teamspaceId && x.PolicyType == policyType && x.ServerType == sapServerConfiguration.ServerTypeId &&
            (x.Users.Any(u => u.UserId == userId) || x.Groups.Any(g => g.Users.Any(gu => gu.UserId == userId))))
                .ToListAsync();

            // MapPolicies turns each stored rule string back into a typed rule object.
            serviceResponse.Result = MapPolicies(result);
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Applies the same direct-or-group match across the context's teamspace, with no type or
        /// server filter. TenantId.Value and TeamspaceId.Value throw InvalidOperationException when
        /// either is missing from the context.
        /// </summary>
        public async Task<ServiceResponse<List<GetPolicyModel>>> GetPoliciesForUser(Guid? userId)
        {
            logger.LogDebug("Entering");
            var tenantId = finxContext.TenantId.Value;
            var teamspaceId = finxContext.TeamspaceId.Value;
            var serviceResponse = new ServiceResponse<List<GetPolicyModel>>();

            var result = await policyRepository.Get(x => x.TenantId == tenantId && x.TeamspaceId == teamspaceId &&
            (x.Users.Any(u => u.UserId == userId) || x.Groups.Any(g => g.Users.Any(gu => gu.UserId == userId))))
                .ToListAsync();

            serviceResponse.Result = MapPolicies(result);
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Checks whether a policy exists by its trimmed name in the context's tenant and
        /// teamspace, across all policy types. The status alone carries the answer: NoContent when
        /// found and NotFound otherwise, because Result is never set.
        /// </summary>
        public async Task<ServiceResponse<bool>> Head(string policyName)
        {
            var serviceResponse = new ServiceResponse<bool>();
            if (!finxContext.TenantId.HasValue)
            {
                serviceResponse.ResponseStatus = ResponseStatus.InputValidationError;
                serviceResponse.AddError("AccountId_Not_Present", "Tenant Not Provided.");
                return serviceResponse;
            }

            var tenantId = finxContext.TenantId.Value;

            // TeamspaceId.Value throws InvalidOperationException if the context holds no
            // teamspace.
            var policy = await policyRepository.GetSingle(x => x.Name == policyName.Trim() && x.TenantId == tenantId && x.TeamspaceId == finxContext.TeamspaceId.Value);
            if (policy != null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.NoContent;
            }
            else
            {
                serviceResponse.AddError("Policy_With_Given_Name_Not_Present", "Policy doesn't exists");
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
            }
            return serviceResponse;
        }

        /// <summary>
        /// Deletes one policy of the given teamspace and tenant and saves the change, or returns
        /// NotFound when nothing matches. Result becomes true only after the save completes.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeletePolicy(Guid policyId, Guid teamspaceId)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;
            string oldValues = string.Empty;
            if (!finxContext.TenantId.HasValue)
            {
                serviceResponse.ResponseStatus = ResponseStatus.InputValidationError;
                serviceResponse.AddError("AccountId_Not_Present", "Tenant Not Provided.");
                return serviceResponse;
            }

            var tenantId = finxContext.TenantId.Value;

            var policy = policyRepository.GetPolicyWithSchedule(x => x.PolicyId == policyId && x.TeamspaceId == teamspaceId && x.TenantId == tenantId).SingleOrDefault();
            var policyModel = UGMap.mapper.Map<Policy, GetPolicyModel>(policy);
            // The audit snapshot is serialized before the delete, while the entity and its
            // schedules are still loaded. The audit entry then carries the empty Guid as its
            // resource ID.
            if (policy != null && AuditLogger.IsAuditEnabled())
            {
                oldValues = UpdatePolicy_ModelValues(policyModel);
            }
            if (policy != null)
            {
                logger.LogDebug("Trying to delete policy: " + policy.PolicyId.ToString());
                policy = policyRepository.Delete(policy);
                await policyRepository.SaveChangesAsync();
                if (AuditLogger.IsAuditEnabled())
                {
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Policy, default(Guid), oldValues, string.Empty, "Policy Deleted", EnumActivity.Delete);
                }
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                serviceResponse.AddError("Policy_With_Id_Not_Present", $"Policy with id {policyId} doesn't exists for teamspace ({teamspaceId}) and tenant ({tenantId}).");
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Deletes a batch on an all-or-nothing basis. If any requested ID is missing from this
        /// teamspace and tenant, nothing is deleted, the missing IDs are logged and
        /// InputValidationError is returned. For example, three IDs with two matches fail, and so
        /// does a repeated ID, because the two counts then differ.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeletePolicies(Guid[] policyIds, Guid teamspaceId)
        {
            logger.LogDebug("Entering");
            string oldValues = string.Empty;
            var serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            var policiesInDb = policyRepository.GetPolicyWithSchedule(x => policyIds.Contains(x.PolicyId) && x.TeamspaceId == teamspaceId && x.TenantId == this.finxContext.TenantId.Value);
            List<GetPolicyModel> policiesToDelete = new List<GetPolicyModel>();

            if (policiesInDb != null)
            {
                var policies = policiesInDb.ToList();

                if (policies.Any(x => x != null))
                {
                    // Each found policy is mapped to a model before deletion, so that the audit
                    // can serialize its fields afterwards.
                    policies.ForEach(x => policiesToDelete.Add(UGMap.mapper.Map<Policy, GetPolicyModel>(x)));
                }
            }

            // Compares the number of policies found with the number of IDs requested. Any
            // difference stops the call before DeleteRange.
            if (policiesInDb.Count() != policyIds.Count())
            {
                List<Guid> policyIDsNotDeleted = policyIds.Where(x => !policiesInDb.Select(y => y.PolicyId).Contains(x)).ToList();
                logger.LogError($"PolicyId/PolicyIds with id/ids {String.Join(";", policyIDsNotDeleted)} Not Found");
                serviceResponse.ResponseStatus = ResponseStatus.InputValidationError;
                serviceResponse.AddError("Policy_With_Id_Not_Present", "Policy(s) Not Present");
                return serviceResponse;
            }

            // The audit values are computed before DeleteRange and are written only after
            // SaveChangesAsync has completed.
            if (AuditLogger.IsAuditEnabled())
            {
                oldValues = PolicyModelValuesListValues(policiesToDelete);
            }
            policyRepository.DeleteRange(policiesInDb);
            await policyRepository.SaveChangesAsync();
            if (AuditLogger.IsAuditEnabled())
            {
                AuditLogger.Audit(this.finxContext.LoggedInUserId, EnumResourceType.Policy, default(Guid), oldValues, string.Empty, "Policies/Policy Deleted", EnumActivity.Delete);
            }

            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = true;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Passes every policy in the tenant whose ConnectionName appears in names to DeleteRange,
        /// after taking the audit snapshot. It is synchronous and reads TenantId.Value directly,
        /// which throws when no tenant is set. It returns Success with Result true even when
        /// nothing matches.
        /// </summary>
        public ServiceResponse<bool> DeletePoliciesByConnectionName(string[] names)
        {
            logger.LogDebug("Entering");
            string oldValues = string.Empty;
            var serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            // names.Contains inside the expression matches a policy whose connection name equals
            // any entry in the array.
            Expression<Func<Policy, bool>> predicate = x => names.Contains(x.ConnectionName) && x.TenantId == this.finxContext.TenantId.Value;
            var policiesInDb = policyRepository.GetPolicyWithSchedule(predicate);
            List<GetPolicyModel> policiesToDelete = new List<GetPolicyModel>();

            if (policiesInDb != null)
            {
                var policies = policiesInDb.ToList();

                if (policies.Any(x => x != null))
                {
                    policies.ForEach(x => policiesToDelete.Add(UGMap.mapper.Map<Policy, GetPolicyModel>(x)));
                }
            }

            if (AuditLogger.IsAuditEnabled())
            {
                oldValues = PolicyModelValuesListValues(policiesToDelete);
            }
            if ((policiesInDb != null))
            {
                policyRepository.DeleteRange(policiesInDb);
            }
            if (AuditLogger.IsAuditEnabled())
            {
                AuditLogger.Audit(this.finxContext.LoggedInUserId, EnumResourceType.Policy, default(Guid), oldValues, string.Empty, "Policies/Policy Deleted", EnumActivity.Delete);
            }

            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = true;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Replaces a policy's name, description, server type, users, groups, time zone, schedules
        /// and rule, but keeps its ID, teamspace and policy type. The checks run in this order:
        /// tenant present, policy found, name unused by another policy of the same type, rule
        /// supplied for the policy's type, SAP connection valid. On success it returns the status
        /// Created, with the policy ID as Identifier.
        /// </summary>
        public async Task<ServiceResponse<GetPolicyModel>> UpdatePolicy(UpdatePolicyModel policyModel, Guid policyId, Guid teamspaceId)
        {
            logger.LogDebug("Entering");                     
            var serviceResponse = new ServiceResponse<GetPolicyModel>();
            serviceResponse.Result = null;
            string oldValues = string.Empty;
            if (!finxContext.TenantId.HasValue)
            {
                serviceResponse.ResponseStatus = ResponseStatus.InputValidationError;
                serviceResponse.AddError("AccountId_Not_Present", "Tenant Not Provided.");
                return serviceResponse;
            }

            var tenantId = finxContext.TenantId.Value;
            // LoggedInUserId.Value is read up front and throws if the context holds no user, even
            // before the policy lookup.
            var loggedInUserId = this.finxContext.LoggedInUserId.Value;
            var policy = policyRepository.GetPolicyWithSchedule(x => x.PolicyId == policyId && x.TeamspaceId == teamspaceId && x.TenantId == tenantId).SingleOrDefault();
            var existingPolicyModel = UGMap.mapper.Map<Policy, GetPolicyModel>(policy);
            if (policy != null && AuditLogger.IsAuditEnabled())
            {
                oldValues = UpdatePolicy_ModelValues(existingPolicyModel);
            }
            
            if (policy != null)
            {
                // Excluding policyId lets a policy keep its own name. The type compared is the
                // stored one, because the update never changes it.
                var existingPolicyWithName = await policyRepository.GetSingle(x => x.Name == policyModel.Name.Trim()
                                && x.TeamspaceId == policy.TeamspaceId
                                && x.TenantId == tenantId
                                && x.PolicyType == policy.PolicyType
                                && x.PolicyId != policyId);
                if (existingPolicyWithName != null)
                {
                    serviceResponse.ResponseStatus = ResponseStatus.Conflict;
                    serviceResponse.AddError("POLICY_WITH_GIVEN_NAME_ALREADY_PRESENT", "POLICY_WITH_GIVEN_NAME_ALREADY_PRESENT");
                    return serviceResponse;
                }
                // The required rule follows the stored PolicyType: a Transaction policy needs
                // TransactionPolicyRule and a Query policy needs QueryPolicyRule.
                if ((policy.PolicyType == (int)EnumPolicyType.Transaction && policyModel.TransactionPolicyRule == null) || (policy.PolicyType == (int)EnumPolicyType.Query && policyModel.QueryPolicyRule == null))
                {
                    serviceResponse.ResponseStatus = ResponseStatus.InputValidationError;
                    serviceResponse.AddError("INVALID_POLICY_RULE", "INVALID_POLICY_RULE");
                    return serviceResponse;
                }
                if (!string.IsNullOrEmpty(policyModel.SAPConnectionName))
                {
                    var sapServerConfiguration = await GetSapServerConfigurationByConnectionNameForTenent(policyModel.SAPConnectionName, tenantId);
                    if (sapServerConfiguration == null)
                    {
                        serviceResponse.ResponseStatus = ResponseStatus.InputValidationError;
                        serviceResponse.AddError("INVALID_SAP_SERVER_CONGIGURATION", "SAP Server Configuration is invalid.");
                        return serviceResponse;
                    }
                    policy.ServerType = (byte)sapServerConfiguration.ServerTypeId;
                    sapServerConfiguration = null;
                }
                else
                {
                    policy.ServerType = (byte)policyModel.ServerType;
                }
                // Users and groups are replaced, not merged, so a null or empty array clears them.
                if (policyModel.UserIds != null && policyModel.UserIds.Length > 0)
                {
                    await AddUsersToPolicy(policy, policyModel.UserIds);
                }
                else
                {
                    policy.Users = new List<User>();
                }

                if (policyModel.GroupIds != null && policyModel.GroupIds.Length > 0)
                {
                    await AddGroupsToPolicy(policy, policyModel.GroupIds);
                }
                else
                {
                    policy.Groups = new List<Group>();
                }
                // Existing schedules are removed through the repository before the new ones are
                // appended. The entity returned by DeleteSchedules is used from here on.
                if (policy.PolicySchedules != null && policy.PolicySchedules.Count > 0)
                {
                    policy = policyRepository.DeleteSchedules(policy);
                }
                // The time zone is set and resolved before the schedules are built, so their UTC
                // times use the new zone.
                policy.TimeZoneId = policyModel.TimeZoneId;
                int timeZoneId = policyModel.TimeZoneId;
                TimeZoneModel timeZoneModel = null;
                timeZoneModel = await GetTimeZoneModelFromId(timeZoneId, timeZoneModel);
                
                switch (policyModel.PolicySchedule.AccessType)
                {
                    // Unlike in creation, TimeZoneId keeps the value supplied in the model for a
                    // predefined schedule.
                    case EnumPolicyScheduleType.Predefined:
                        {
                            var schedule = GetStandardSchedule(policyModel);
                            schedule.Policy = policy;

                            schedule.FromOffset = 0;
                            schedule.ToOffset = 0;
                            policy.PolicySchedules.Add(schedule);
                        }
                        break;
                    case EnumPolicyScheduleType.Day:
                        {

                            if (policyModel.PolicySchedule.AppliesToEntireScheduleType)
                            {
                                var standardSchedule = GetStandardSchedule(policyModel);
                                //clear Day to 0.. by default schedule will be applied to everyday
                                standardSchedule.Day = 0;
                                standardSchedule.FromOffset = 0;
                                standardSchedule.ToOffset = 0;
                                //Apply same policy for all days
                                var scheduleData = policyModel.PolicySchedule.Schedules.First();
                                standardSchedule.FromOffset = 0;
                                standardSchedule.ToOffset = 0;
                                // Times are kept in every case except a whole-day entry with equal
                                // bounds. In that case the offsets stay 0 and start and end keep
                                // the current UTC time from GetStandardSchedule.
                                if (!scheduleData.AppliesToEntireSchedule || scheduleData.FromTime != scheduleData.ToTime)
                                {
                                    if (scheduleData.FromTime > scheduleData.ToTime)
                                    {
                                        throw new FinxException("Time_Format_Not_Correct", "From Time should be less than To time");
                                    }
                                    standardSchedule.PolicyStartTime = GetDateTimeForPolicyWithOffset(scheduleData.FromTime, timeZoneModel);
                                    standardSchedule.PolicyEndTime = GetDateTimeForPolicyWithOffset(scheduleData.ToTime, timeZoneModel);
                                    standardSchedule.FromOffset = (short)scheduleData.FromTime;
                                    standardSchedule.ToOffset = (short)scheduleData.ToTime;
                                }
                                standardSchedule.Policy = policy;
                                policy.PolicySchedules.Add(standardSchedule);
                                standardSchedule = null;
                                scheduleData = null;
                            }
                            else
                            {
                                //create policy schedule of all days as passed
                                foreach (var schedule in policyModel.PolicySchedule.Schedules)
                                {
                                    var policySchedule = new PolicySchedule();
                                    policySchedule.PolicyScheduleId = Guid.NewGuid();
                                    policySchedule.Policy = policy;
                                    policySchedule.Month = 0;
                                    // Here the offsets stay 0 for whole-day entries and take the
                                    // entry's minutes only in the branch below, where explicit
                                    // times are used.
                                    policySchedule.FromOffset = 0;
                                    policySchedule.ToOffset = 0;
                                    // Interpreting as 00:00 to 23:59
                                    if (schedule.AppliesToEntireSchedule || schedule.FromTime == schedule.ToTime)
                                    {
                                        policySchedule.PolicyStartTime = policySchedule.PolicyEndTime = DateTime.UtcNow;
                                    }
                                    else
                                    {
                                        if (schedule.FromTime > schedule.ToTime)
                                        {
                                            throw new FinxException("Time_Format_Not_Correct", "From Time should be less than To time");
                                        }
                                        policySchedule.PolicyStartTime = GetDateTimeForPolicyWithOffset(schedule.FromTime, timeZoneModel);
                                        policySchedule.PolicyEndTime = GetDateTimeForPolicyWithOffset(schedule.ToTime, timeZoneModel);
                                        policySchedule.FromOffset = (short)schedule.FromTime;
                                        policySchedule.ToOffset = (short)schedule.ToTime;
                                    }
                                    // Uses the same one-bit weekday mask as creation: 2 to the
                                    // power Day.
                                    policySchedule.Day = (long)Math.Pow(2, schedule.Day);
                                    policySchedule.PolicyScheduleType = (byte)policyModel.PolicySchedule.AccessType;
                                    policy.PolicySchedules.Add(policySchedule);
                                    policySchedule = null;
                                }
                            }
                        }
                        break;
                    case EnumPolicyScheduleType.Date:
                        {
                            var appliesToAll = policyModel.PolicySchedule.Schedules.Any(x => x.Month == 0);
                            if (policyModel.PolicySchedule.AppliesToEntireScheduleType && appliesToAll)
                            {
                                var monthlySchedule = policyModel.PolicySchedule.Schedules.Where(x => x.Month == 0).First();
                                var schedule = GetMonthSchedule(policyModel, policy, monthlySchedule);
                                policy.PolicySchedules.Add(schedule);
                                monthlySchedule = null;
                                schedule = null;
                            }
                            else
                            {
                                var monthlySchedules = policyModel.PolicySchedule.Schedules.Where(x => x.Month > 0 && x.Month < 13).ToList();
                                if (monthlySchedules == null || monthlySchedules.Count == 0)
                                    throw new FinxException("INVALID_POLICY_SCHEDULE", "Policy Schedule is invalid.");
                                foreach (var monthlySchedule in monthlySchedules)
                                {
                                    var schedule = GetMonthSchedule(policyModel, policy, monthlySchedule);
                                    policy.PolicySchedules.Add(schedule);
                                    schedule = null;
                                }
                                monthlySchedules = null;
                            }
                        }
                        break;
                    default:
                        throw new FinxException("INVALID_POLICY_SCHEDULE", "Policy Schedule is invalid.");
                }
                policy.ModifiedBy = loggedInUserId;
                policy.ModifiedDate = DateTime.UtcNow;
                // Name and Description are stored trimmed.
                policy.Name = policyModel.Name.Trim();
                policy.Description = policyModel.Description.Trim();

                // Serializes only the rule that matches the stored type; the other rule object in
                // the model is ignored.
                policy.PolicyRule = policy.PolicyType == (int)EnumPolicyType.Transaction ? JsonConvert.SerializeObject(policyModel.TransactionPolicyRule) : JsonConvert.SerializeObject(policyModel.QueryPolicyRule);
                await policyRepository.SaveChangesAsync();

                // Both the response and the audit's after-snapshot are mapped from the entity as
                // saved.
                var policyRecord = UGMap.mapper.Map<Policy, GetPolicyModel>(policy);
                if (AuditLogger.IsAuditEnabled())
                {
                    var operationDetails = UpdatePolicy_ModelValues(policyRecord);
                    AuditLogger.Audit(this.finxContext.LoggedInUserId, EnumResourceType.Policy, default(Guid), oldValues, operationDetails, "Policy Updated", EnumActivity.Update);
                }
                serviceResponse.ResponseStatus = ResponseStatus.Created;
                serviceResponse.Result = policyRecord;
                serviceResponse.Identifier = policy.PolicyId.ToString();
            }
            else
            {
                serviceResponse.AddError("Policy_With_Id_Not_Present", $"Policy with id {policyId} doesn't exists for teamspace ({teamspaceId}) and tenant ({tenantId}).");
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Returns a query that has not yet run over the teamspace's policies, for OData use. The
        /// caller runs it, so filtering and paging can still be added to the query.
        /// UserNameGroupName is a set union of user and group names, so a name that appears on both
        /// sides is listed once.
        /// </summary>
        public ServiceResponse<IQueryable<GetPolicyModelForOdata>> GetPolicies(Guid TeamSpaceId)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<IQueryable<GetPolicyModelForOdata>>();

            serviceResponse.Result = policyRepository.GetPolicyWithUserAndGroup(x => x.TenantId == finxContext.TenantId.Value && x.TeamspaceId == TeamSpaceId)
                .Select(x => new GetPolicyModelForOdata()
                {
                    PolicyId = x.PolicyId,
                    Name = x.Name,
                    Description = x.Description,
                    TeamspaceId = x.TeamspaceId,
                    PolicyType = x.PolicyType,
                    ServerType = x.ServerType,
                    UserNameGroupName = x.Users.Select(y => y.UserName).ToList().Union(x.Groups.Select(y => y.Name).ToList()).ToList(),
                    ModifiedDate = x.ModifiedDate
                });

            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Works like GetPolicies, but the predicate spans every teamspace of the tenant. It
        /// matches policies assigned to the user directly or through a group, and adds each
        /// policy's teamspace name as AppName.
        /// </summary>
        public ServiceResponse<IQueryable<GetPolicyModelForOdata>> GetMyPolicies(Guid? userId)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<IQueryable<GetPolicyModelForOdata>>();

            serviceResponse.Result = policyRepository.GetPolicyOfAllSite(x => x.TenantId == finxContext.TenantId.Value &&
            (x.Users.Any(u => u.UserId == userId) || x.Groups.Any(g => g.Users.Any(gu => gu.UserId == userId))))
                .Select(x => new GetPolicyModelForOdata()
                {
                    PolicyId = x.PolicyId,
                    Name = x.Name,
                    Description = x.Description,
                    TeamspaceId = x.TeamspaceId,
                    PolicyType = x.PolicyType,
                    ServerType = x.ServerType,
                    UserNameGroupName = x.Users.Select(y => y.UserName).ToList().Union(x.Groups.Select(y => y.Name).ToList()).ToList(),
                    ModifiedDate = x.ModifiedDate,
                    AppName = x.TeamSpace.Name,
                });

            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Concatenates one JSON object per policy with no separator, so two policies give
        /// "{...}{...}" and an empty list gives an empty string. Reference loops are skipped
        /// instead of raising a serialization error.
        /// </summary>
        private string PolicyModelValuesListValues(List<GetPolicyModel> policy_Model)
        {
            logger.LogDebug("Entering");
            string operationDetails = string.Empty;
            foreach (var entry in policy_Model)
            {
                var policy_Details = new { entry.Description, entry.Name, entry.PolicyRule, entry.TeamspaceId, entry.PolicySchedules, entry.PolicyType, entry.ServerType, entry.UserIds, entry.GroupIds, entry.TimeZoneId };

                operationDetails += JsonConvert.SerializeObject(policy_Details, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });
            }
            logger.LogDebug("Exiting");
            return operationDetails;
        }

        /// <summary>
        /// Serializes the creation request's audited fields, including both rule objects, into a
        /// single JSON object for the audit entry.
        /// </summary>
        private string CreatePolicy_ModelValues(CreatePolicyModel policy_Dal)
        {
            logger.LogDebug("Entering");
            string operationDetails = string.Empty;
            logger.LogDebug("Entering");
            var policy_Details = new { policy_Dal.Description, policy_Dal.PolicyType, policy_Dal.Name, policy_Dal.ServerType, policy_Dal.QueryPolicyRule, policy_Dal.TransactionPolicyRule, policy_Dal.UserIds, policy_Dal.GroupIds, policy_Dal.TimeZoneId };

            logger.LogDebug("Exiting");
            operationDetails += JsonConvert.SerializeObject(policy_Details, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
            logger.LogDebug("Exiting");
            return operationDetails;
        }

        /// <summary>
        /// Serializes the chosen fields of a mapped policy for auditing. DeletePolicy uses it for
        /// the before-snapshot, and UpdatePolicy uses it for both the before and after snapshots.
        /// </summary>
        private string UpdatePolicy_ModelValues(GetPolicyModel policy_Dal)
        {
            logger.LogDebug("Entering");
            string operationDetails = string.Empty;
            
            var policy_Details = new { policy_Dal.Description, policy_Dal.Name, policy_Dal.PolicyRule, policy_Dal.TeamspaceId, policy_Dal.PolicySchedules, policy_Dal.PolicyType, policy_Dal.ServerType, policy_Dal.UserIds, policy_Dal.GroupIds, policy_Dal.TimeZoneId };
            
            operationDetails += JsonConvert.SerializeObject(policy_Details, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
            logger.LogDebug("Exiting");
            return operationDetails;
        }

        /// <summary>
        /// Replaces policy.Groups with the groups among groupIds that exist in state 0, added in
        /// input order. It makes one lookup per ID and skips unknown IDs. A repeated ID adds the
        /// same group to the list again.
        /// </summary>
        private async Task AddGroupsToPolicy(Policy policy, Guid[] groupIds)
        {
            logger.LogDebug("Entering");
            policy.Groups = new List<Group>();

            foreach (var groupId in groupIds)
            {
                Group group = await groupRepository.GetSingle(x => x.GroupId == groupId && x.State == 0);
                if (group != null)
                {
                    policy.Groups.Add(group);
                }
            }
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Replaces policy.Users with the users among userGuids that exist in state 0, added in
        /// input order. It makes one lookup per ID and skips unknown IDs. A repeated ID adds the
        /// same user to the list again.
        /// </summary>
        private async Task AddUsersToPolicy(Policy policy, Guid[] userGuids)
        {
            logger.LogDebug("Entering");
            policy.Users = new List<User>();

            foreach (var userId in userGuids)
            {
                User user = await userRepository.GetSingle(x => x.UserId == userId && x.State == 0);
                if (user != null)
                {
                    policy.Users.Add(user);
                }
            }
            logger.LogDebug("Exiting");
        }

        private async Task<SapServerConfiguration> GetSapServerConfigurationByConnectionNameForTenent(string connectionName, Guid tenantId)
        {
            // Matches the connection name without regard to case, within the tenant. Callers treat
            // a null result as an unknown connection.
            return await sapRepository.GetSingle(x => x.ConnectionName.Equals(connectionName, StringComparison.InvariantCultureIgnoreCase) && x.TenantId == tenantId);
        }

        private void MapPolicyRule(CreatePolicyModel policyModel, Policy policy)
        {
            logger.LogDebug("Entering");
            // Any type other than Transaction falls to the query rule, so the model's other rule
            // object is never stored.
            policy.PolicyRule = policyModel.PolicyType == EnumPolicyType.Transaction ? JsonConvert.SerializeObject(policyModel.TransactionPolicyRule) : JsonConvert.SerializeObject(policyModel.QueryPolicyRule);
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Builds one Date schedule for a single month entry. Day is the day-of-month mask from
        /// GetDayWeightForDays, the offsets are 0, and start and end are both today's UTC midnight.
        /// Month 0 means every month.
        /// </summary>
        private PolicySchedule GetMonthSchedule(PolicyBaseModel policyModel, Policy policy, Schedule monthSchedule)
        {
            logger.LogDebug("Entering");
            PolicySchedule schedule = new PolicySchedule();
            schedule.PolicyScheduleId = Guid.NewGuid();
            var day = GetDayWeightForDays(monthSchedule.DaysOfMonth, monthSchedule.AppliesToEntireSchedule);
            schedule.Month = monthSchedule.Month;
            schedule.Day = day;
            schedule.FromOffset = 0;
            schedule.ToOffset = 0;
            // A zero offset with no time zone gives today's UTC date at 00:00.
            schedule.PolicyStartTime = schedule.PolicyEndTime = GetDateTimeForPolicyWithOffset(0, null);
            schedule.Policy = policy;
            schedule.PolicyScheduleType = (byte)policyModel.PolicySchedule.AccessType;
            logger.LogDebug("Exiting");
            return schedule;
        }

        /// <summary>
        /// Template schedule with month, day and offsets set to 0, and with start and end at the
        /// current UTC time. Callers attach the Policy themselves and may overwrite any field.
        /// </summary>
        private PolicySchedule GetStandardSchedule(PolicyBaseModel policyModel)
        {
            logger.LogDebug("Entering");
            PolicySchedule policySchedule = new PolicySchedule();
            policySchedule.PolicyScheduleId = Guid.NewGuid();
            policySchedule.Month = 0;
            policySchedule.Day = 0;
            policySchedule.FromOffset = 0;
            policySchedule.ToOffset = 0;
            policySchedule.PolicyEndTime = policySchedule.PolicyStartTime = DateTime.UtcNow;
            policySchedule.PolicyScheduleType = (byte)policyModel.PolicySchedule.AccessType;
            logger.LogDebug("Exiting");
            return policySchedule;
        }

        /// <summary>
        /// ORs in bit (day - 1) for each listed day of the month; for example, [1, 3] gives 1 | 4 =
        /// 5. When the whole month is requested, or no days are given, days 1 to 31 are used, which
        /// gives 2^31 - 1 = 2147483647. Repeated days do not change the result.
        /// </summary>
        private long GetDayWeightForDays(int[] days, bool weightForEntireMonth)
        {
            logger.LogDebug("Entering");
            UInt64 day = 0;


            if (weightForEntireMonth == true || days == null || days.Length == 0)
            {
                days = new int[31];
                for (int i = 0; i < 31; i++)
                {
                    days[i] = i + 1;
                }
            }

            foreach (var item in days)
            {
                UInt64 num = 0;
                if (powerOfTwos.ContainsKey(item - 1))
                {
                    num = powerOfTwos[item - 1];
                }
                else
                {
                    // For these small exponents Math.Pow returns exact values, and each result is
                    // cached for later calls.
                    num = (UInt64)Math.Pow(2, (item - 1));
                    powerOfTwos.Add(item - 1, num);
                }

                day |= num;
            }
            logger.LogDebug("Exiting");
            return (long)day;
        }

        /// <summary>
        /// Turns minutes after local midnight into a UTC time on today's UTC date, computed as
        /// midnight plus offsetInMinutes minus the zone's OffsetFromUTC. For example, 540 minutes
        /// in a zone with offset 330 gives 03:30. With no zone model, 540 gives 09:00.
        /// </summary>
        private DateTime GetDateTimeForPolicyWithOffset(int offsetInMinutes, TimeZoneModel timeZoneModel)
        {
            logger.LogDebug("Entering");
            var offset = 0;
            if (timeZoneModel != null)
            {
                offset = timeZoneModel.OffsetFromUTC;
            }
            var now = DateTimeOffset.UtcNow;
            // Built from the UTC date with no time part and DateTimeKind.Unspecified. The shift
            // can move the result into the previous or next day; for example, 60 minutes with
            // offset 330 gives 19:30 on the previous day.
            DateTime today = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            today = today.AddMinutes(offsetInMinutes);
            var output = today.AddMinutes(offset * -1);
            logger.LogDebug("Exiting");
            return output;
        }

        /// <summary>
        /// Maps each entity, then replaces PolicyRule with the stored JSON deserialized into the
        /// type that matches PolicyType. Other types keep whatever the mapping produced.
        /// </summary>
        private static List<GetPolicyModel> MapPolicies(List<Policy> result)
        {
            List<GetPolicyModel> policies = new List<GetPolicyModel>();
            foreach (var model in result)
            {
                var policy = UGMap.mapper.Map<Policy, GetPolicyModel>(model);
                if (policy.PolicyType == EnumPolicyType.Transaction)
                {
                    policy.PolicyRule = JsonConvert.DeserializeObject<TransactionPolicyRule>(model.PolicyRule);
                }
                else if (policy.PolicyType == EnumPolicyType.Query)
                {
                    policy.PolicyRule = JsonConvert.DeserializeObject<QueryPolicyRule>(model.PolicyRule);
                }
                policies.Add(policy);
            }
            return policies;
        }
    }
}
