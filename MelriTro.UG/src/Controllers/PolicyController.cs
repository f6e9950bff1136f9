/*
 * Handles REST requests that create, list, read, update and delete policies within the caller's
 * teamspace, along with lookups of the calling user's own policies. Each action passes the account
 * and user check and a FinxAuthorization permission, plus model validation where marked. It then
 * performs its remaining checks itself, throwing FinxException with an error code, and delegates
 * to the injected IPolicyService with ids read from FinxContext. The service result is wrapped by
 * the base class's GetResponse. Management routes need ManagePolicy; routes about the caller's own
 * policies need ViewPolicy.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Microsoft.AspNet.OData.Query;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// Every route below is relative to this prefix, so Post answers at
    /// api/v1/ug/teamspaces/policies/create and DeletePolicies at
    /// api/v1/ug/teamspaces/Policies/delete.
    /// </summary>
    [RoutePrefix("api/v1/ug/teamspaces")]
    public class PolicyController : FinxApiController
    {
        private readonly IPolicyService policyService = null;
        private readonly FinxContext finxContext = null;

        public PolicyController(IPolicyService policyService, FinxContext finxContext) : base(finxContext)
        {
            this.finxContext = finxContext;
            this.policyService = policyService;
        }

        #region OData Interfaces

        /// <summary>
        /// Create Policy
        /// </summary>
        /// <param name="policy"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("policies/create")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.ManagePolicy)]
        public async Task<IHttpActionResult> Post([FromBody] CreatePolicyModel policy)
        {
            // Enum.IsDefined accepts only values that name a member, so a numeric policy type that
            // model binding let through but that matches no member is refused here; the schedule
            // access type is checked the same way next.
            if (!Enum.IsDefined(typeof(EnumPolicyType), policy.PolicyType))
            {
                throw new FinxException("INVALID_POLICY_TYPE", "Policy Type is invalid");
            }

            if (!Enum.IsDefined(typeof(EnumPolicyScheduleType), policy.PolicySchedule.AccessType))
            {
                throw new FinxException("INVALID_POLICY_SCHEDULE_TYPE", "Policy Schedule Type is invalid");
            }

            // && binds tighter than ||, so this reads as (Transaction with no transaction rule) or
            // (Query with no query rule); for example a Query policy carrying only
            // TransactionPolicyRule fails, while a policy type other than Transaction or Query is
            // not checked for rules here.
            if (policy.PolicyType == EnumPolicyType.Transaction && policy.TransactionPolicyRule == null || policy.PolicyType == EnumPolicyType.Query && policy.QueryPolicyRule == null)
            {
                throw new FinxException("INVALID_POLICY_RULE", "Policy rule is invalid");
            }

            // TeamspaceId is nullable; .Value throws InvalidOperationException when the context
            // carries no teamspace, so this action and the others using .Value need one resolved
            // before they run.
            var result = await policyService.CreatePolicy(policy, finxContext.TeamspaceId.Value);

            // The payload type GetPolicyModel is named explicitly here; the other actions let
            // GetResponse infer it from the service result.
            return GetResponse<GetPolicyModel>(result);
        }


        /// <summary>
        /// Get Policies
        /// </summary>
        /// <param name="odataQueryOptions"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Policies")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [ValidateOdataQuery]
        [FinxAuthorization(EnumAuthorization.ManagePolicy)]
        public async Task<IHttpActionResult> Get(ODataQueryOptions<GetPolicyModel> odataQueryOptions)
        {
            // The query options are handed to the service together with the teamspace id instead
            // of being applied here, so filtering and paging are done inside GetPolicies;
            // [ValidateOdataQuery] runs as a filter before this body.
            var result = await policyService.GetPolicies(odataQueryOptions, finxContext.TeamspaceId.Value);

            return GetResponse(result);
        }


        /// <summary>
        /// Get Policy With Schedule
        /// </summary>
        /// <param name="policyId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Policies/{policyId}")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.ManagePolicy)]
        public async Task<IHttpActionResult> GetPolicyWithSchedule([FromUri]Guid policyId)
        {
            // Passes the nullable teamspace id without .Value, so a missing teamspace reaches the
            // service instead of throwing here; GetMyPolicyWithSchedule calls the overload that
            // takes only the policy id.
            var result = await policyService.GetPolicyWithSchedule(finxContext.TeamspaceId, policyId);

            return GetResponse(result);
        }

        /// <summary>
        /// Get User's  Policy With Schedule
        /// </summary>
        /// <param name="policyId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("MyPolicy/{policyId}")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.ViewPolicy)]
        public async Task<IHttpActionResult> GetMyPolicyWithSchedule([FromUri]Guid policyId)
        {
            var result = await policyService.GetPolicyWithSchedule(policyId);

            return GetResponse(result);
        }

        /// <summary>
        /// Get Policies for User
        /// </summary>
        /// <param name="PolicyType"></param>
        /// <param name="SAPConnectionName"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Policies/Users/{PolicyType}/{SAPConnectionName}")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.ViewPolicy)]
        public async Task<IHttpActionResult> GetPoliciesForUser([FromUri]string PolicyType, [FromUri]string SAPConnectionName)
        {
            NameValueCollection Headers = HttpContext.Current.Request.Headers;

            // Starts at 0 and stays 0 when parsing fails, but a failed parse throws before the
            // value is used.
            byte policyType = 0;

            // byte.TryParse rejects anything non-numeric or outside 0 to 255, so "3" parses while
            // "-1", "256" and "Query" raise POLICY_TYPE_REQUIRED even though a value was supplied.
            if (String.IsNullOrEmpty(PolicyType) || !byte.TryParse(PolicyType, out policyType))
            {
                throw new FinxException("POLICY_TYPE_REQUIRED", "Policy Type is required");
            }

            if (String.IsNullOrEmpty(SAPConnectionName))
            {
                throw new FinxException("SAP_CONNECTION_NAME_REQUIRED", "SAP Connection name is required");
            }

            // Enum.IsDefined is given a boxed byte, which it accepts only when EnumPolicyType's
            // underlying type is byte; otherwise it throws ArgumentException rather than returning
            // false.
            if (!Enum.IsDefined(typeof(EnumPolicyType), policyType))
            {
                throw new FinxException("INVALID_POLICY_TYPE", "Policy Type is invalid");
            }

            // The caller's own user id from the context, not a route value, selects whose policies
            // are returned, narrowed by the parsed type and the connection name.
            var result = await policyService.GetPoliciesForUser(finxContext.TeamspaceId.Value, finxContext.LoggedInUserId.Value, policyType, SAPConnectionName.ToString());

            return GetResponse(result);
        }

        /// <summary>
        /// Get User's Policies
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("Policies/MyPolicies")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.ViewPolicy)]
        public async Task<IHttpActionResult> MyPolicies()
        {
            // Web API attribute routing ranks the literal segment in Policies/MyPolicies ahead of
            // the {policyId} parameter in Policies/{policyId}, so this action handles that path.
            var result = await policyService.GetPoliciesForUser(finxContext.LoggedInUserId.Value);

            return GetResponse(result);
        }



        /// <summary>
        /// Delete Policies
        /// </summary>
        /// <param name="policyIds"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Policies/delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ManagePolicy)]
        public async Task<IHttpActionResult> DeletePolicies([FromBody] Guid[] policyIds)
        {
            // The id array from the JSON body goes to the service as bound together with the
            // teamspace id; a null or empty array is not checked here.
            var serviceResponse = await policyService.DeletePolicies(policyIds, finxContext.TeamspaceId.Value);

            return GetResponse(serviceResponse);
        }




        /// <summary>
        /// Update Policy
        /// </summary>
        /// <param name="policyModel"></param>
        /// <param name="policyId"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        [Route("Policies/{policyId}/update")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ManagePolicy)]
        public async Task<IHttpActionResult> UpdatePolicy([FromBody] UpdatePolicyModel policyModel, [FromUri] Guid policyId)
        {
            // Unlike Post, this action has no [ValidateModel] and no enum or rule checks, so
            // policyModel reaches the service as bound, with the policy id from the route and the
            // teamspace id from the context.
            var serviceResponse = await policyService.UpdatePolicy(policyModel, policyId, finxContext.TeamspaceId.Value);

            return GetResponse(serviceResponse);
        }
        #endregion OData Interfaces
    }
}
