/*
 * Declares creating, listing, swapping and deleting out-of-office delegations. Each member takes
 * isAdmin, and deletion accepts several Guids but returns a single OutOfOfficeDelegationModel.
 */
using Microsoft.AspNet.OData.Query;
using System;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.IServices
{
    public interface IOutOfOfficeDelegationService
    {
        /// <summary>
        /// Method to create out-of-office and delegation memebers
        /// </summary>
        Task<ServiceResponse<Guid>> Create(OutOfOfficeDelegationModel outOfOfficeDelegation_Model, bool isAdmin);

        ServiceResponse<IQueryable<OdataOutOfOfficeDelegationModel>> GetDelegations(bool isAdmin);

        Task<ServiceResponse<bool>> SwapDelegation(SwapDelegationModel swapDelegationModel, bool isAdmin);

        Task<ServiceResponse<OutOfOfficeDelegationModel>> DeleteDelegations(Guid[] OutOfOfficeDelegationIds, bool isAdmin);
    }
}
