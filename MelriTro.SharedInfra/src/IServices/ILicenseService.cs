/*
 * Declares license operations: activation, checkout and check-in, and assignment to users, either
 * singly, several at once, in bulk, or by product and type pair. It also covers transfer,
 * reassignment and revocation, plus lookups of assigned and unassigned users per product.
 * RevokeAssignedLicenseOnUsersDeletion returns a plain bool, and every other member wraps its
 * result in ServiceResponse. TransferLicense and RevokeLicense take arrays of license Guids and
 * return a dictionary holding one string per Guid key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;

namespace MelriTro.SharedInfra.IServices
{

    /// <summary>
    /// Interface: License Service
    /// </summary>
    public interface ILicenseService
    {
        ServiceResponse<bool> IsConnectOnline();

        Task<ServiceResponse<bool>> ActivateLicenses(ActivationFulfillmentModel model, Guid loggedInUserID, Guid TenantId);

        /// <summary>
        /// saveChanges is optional and defaults to true, so callers passing only the model get the
        /// true case.
        /// </summary>
        Task<ServiceResponse<bool>> AssignLicense(AssignLicenseModel model, bool saveChanges = true);

        Task<ServiceResponse<ICollection<LicenseValidationResult>>> CheckoutLicense(ValidateLicenseModel licenseModel);

        Task<ServiceResponse<bool>> CheckInLicenses(CheckinLicenseModel checkinLicenseModel);

        ServiceResponse<IQueryable<GetLicenseModel>> GetLicense();

        ServiceResponse<List<TransferLicense>> GetTransferedLicense();

        Task<ServiceResponse<Dictionary<Guid, string>>> TransferLicense(Guid[] licenseID, Guid userId);

        Task<ServiceResponse<Dictionary<Guid, string>>> RevokeLicense(Guid[] licenseId);
        /// <summary>
        /// This overload names no user, while the next one takes runnerUserId explicitly. Both
        /// return the same list type.
        /// </summary>
        Task<ServiceResponse<List<MyInfoLicenseModel>>> MyLicenseInfo();

        Task<ServiceResponse<List<MyInfoLicenseModel>>> MyLicenseInfo(Guid runnerUserId);

        Task<ServiceResponse<List<LicenseProductAndType>>> GetLicenseProductAndType();

        Task<ServiceResponse<List<LicenseProductAndTypeCount>>> GetLicenseProductAndTypeCount();

        Task<ServiceResponse<List<UnAssignedUserModel>>> GetUnAssignedUsers(Guid ProductId);

        Task<ServiceResponse<List<AssignedUserModel>>> GetAssignedUsers(Guid ProductId);

        Task<ServiceResponse<List<ProductTypeForUser>>> GetAvailableProductsForAssignment();

        Task<ServiceResponse<bool>> AssignLicenseByProductandLicense(GetLicenseProductAndType assignLicenseModel, Guid UserId);
        /// <summary>
        /// This is the array form of AssignLicenseByProductandLicense: several product and type
        /// pairs for the same UserId in one call.
        /// </summary>
        Task<ServiceResponse<bool>> AssignMutipleLicenseByProductandLicense(GetLicenseProductAndType[] assignLicenseModel, Guid UserId);

        /// <summary>
        /// The caller supplies both the product and type pairs to revoke and the user's current
        /// MyInfoLicenseModel list, the same type MyLicenseInfo returns.
        /// </summary>
        Task<ServiceResponse<bool>> RevokeByLicenseTypeAndProductName(List<GetLicenseProductAndType> assignLicenseModel, List<MyInfoLicenseModel> licenses, Guid UserId);

        Task<ServiceResponse<bool>> ReassignLicense(AssignLicenseModel model);
        Task<ServiceResponse<List<UserLicenseStatus>>> BulkAssignLicense(BulkAssignLicenseModel model);
        /// <summary>
        /// Revokes the license assgined to the users
        /// This method is exposed to both Users and External component deleting users to revoke license. It would be important keeping both compatibility.
        /// </summary>
        /// <param name="userIds">user ids to be deleted</param>
        /// <returns>status if either license cleanup is performed or not performed</returns>
        Task<bool> RevokeAssignedLicenseOnUsersDeletion(Guid[] userIds);
    }
}
