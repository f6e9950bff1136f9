using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.IServices
{
    /// <summary>
    /// Interface: Policy service
    /// </summary>
    public interface IPolicyService
    {
        /// <summary>
        /// 
        /// Create policy along with future schedule
        /// </summary>
        /// <param name="policyModel">Policy details</param>
        /// <returns>Processing result</returns>

        Task<ServiceResponse<GetPolicyModel>> CreatePolicy(CreatePolicyModel policyModel, Guid teamSpaceId);

        /// <summary>
        /// Get policy
        /// </summary>
        /// <param name="odataQueryOptions">OData query</param>
        /// <param name="TeamSpaceId">Team space ID</param>
        /// <returns>Process results</returns>
        Task<ServiceResponse<List<Object>>> GetPolicies(Object odataQueryOptions, Guid TeamSpaceId);

        /// <summary>
        /// Get policy with schedule
        /// </summary>
        /// <param name="policyId">Policy id</param>
        /// <param name="teamspaceId">team space id</param>
        /// <returns>Policy details along with schedule</returns>
        Task<ServiceResponse<GetPolicyModel>> GetPolicyWithSchedule(Guid? teamspaceId, Guid policyId);
        /// <summary>
        /// This overload takes no teamspace, unlike the one above where the teamspace is nullable.
        /// </summary>
        Task<ServiceResponse<GetPolicyModel>> GetPolicyWithSchedule(Guid policyId);
        /// <summary>
        /// Get policies for user
        /// </summary>
        /// <param name="userId">user ID</param>
        /// <param name="policyType">Policy type</param>
        /// <returns>Policy list</returns>
        Task<ServiceResponse<List<GetPolicyModel>>> GetPoliciesForUser(Guid teamspaceId, Guid userId, byte policyType, string connectionName);
        /// <summary>
        /// A null userId is allowed here; the overload above needs a teamspace, policy type and
        /// connection name.
        /// </summary>
        Task<ServiceResponse<List<GetPolicyModel>>> GetPoliciesForUser(Guid? userId);
        /// <summary>
        /// Check policy is available for the teamspace
        /// </summary>
        /// <param name="policyName">Teh policy to be checked</param>
        /// <returns>either the policy is available or not available</returns>
        Task<ServiceResponse<bool>> Head(string policyName);
        /// <summary>
        /// 
        /// Delete policy
        /// </summary>
        /// <param name="policyId">Policy ID</param>
        /// <param name="teamspaceId">Teamspace</param>
        Task<ServiceResponse<bool>> DeletePolicy(Guid policyId,Guid teamspaceId);

        /// <summary>
        /// Update policy along with schedule
        /// </summary>
        /// <param name="policyModel">Policy details</param>
        /// <param name="policyId">Policy ID</param>
        /// <param name="teamspaceId">Teamspaceid</param>
        /// <returns>Request processing result</returns>
        Task<ServiceResponse<GetPolicyModel>> UpdatePolicy(UpdatePolicyModel policyModel, Guid policyId, Guid teamspaceId);

        /// <summary>
        /// Composable OData overload of GetPolicies; the other overload takes untyped query options
        /// and returns objects.
        /// </summary>
        ServiceResponse<IQueryable<GetPolicyModelForOdata>> GetPolicies(Guid TeamSpaceId);
        /// <summary>
        /// Like GetPoliciesForUser, the user id here may be null.
        /// </summary>
        ServiceResponse<IQueryable<GetPolicyModelForOdata>> GetMyPolicies(Guid? userId);

        /// <summary>
        /// Bulk delete of policies, scoped to one teamspace.
        /// </summary>
        Task<ServiceResponse<bool>> DeletePolicies(Guid[] policyIds, Guid teamspaceId);
        /// <summary>
        /// Removes all policies by connection name 
        /// </summary>
        /// <param name="names">Connection names</param>
        /// <returns>Processing result</returns>
        ServiceResponse<bool> DeletePoliciesByConnectionName(string[] names);
    }
}
