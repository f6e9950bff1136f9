/*
 * Extends the license repository with projection queries, a count of available moves, and async
 * checkout, check-in and version updates that identify licenses and clients by strings. Read
 * methods return IQueryable, IEnumerable or async collections, and the update and check-in calls
 * return Task<int>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;


namespace MelriTro.DAL
{
    /// <summary>
    /// Interface to define contracts related to Licenses
    /// </summary>
    public interface ILicenseRepository : IRepository<License>
    {
        /// <summary>
        /// The caller supplies both the filter and the projection expression, so the caller decides
        /// the shape of each result.
        /// </summary>
        IEnumerable<CRMLicenseIdProjection> GetAllCRMLicenseIdsWithProjection(Expression<System.Func<License, bool>> condition, Expression<System.Func<License, CRMLicenseIdProjection>> projection);

        int GetAvailableMovesPerLicense(System.Guid licenseId, System.Guid tenantId);

        Task<ICollection<License>> GetAllValidLicenseForUser(Expression<System.Func<License, bool>> condition);

        /// <summary>
        /// Every identifier here, teamspaceId included, is a string; the result is a collection, so
        /// one call can yield several checked-out licenses.
        /// </summary>
        Task<ICollection<CheckedoutLicense>> CheckoutLicense(string username, string productFamily, string clientSignature, string clientIP, bool onPremise, string clientVersion, string teamspaceId);

        Task<int> UpdateLicenseVersion(string licenseId, string version);

        /// <summary>
        /// licenseIds is a single string, not a list.
        /// </summary>
        Task<int> CheckInLicense(string clientSignature, string licenseIds, string productFamily);
        IQueryable<License> GetLicenseWithProduct(Expression<Func<License, bool>> condition);
        Task<List<LicenseProductAndTypeEntity>> GetLicenseProductAndType(Guid TenantId);
        Task<List<LicenseProductAndTypeCountEntity>> GetLicenseProductAndTypeCount(Guid TenantId, Guid LoggedInUserId, bool IsAdmin);
        IQueryable<AvailableProductProjection> GetAvailableProductsForAssignment(Expression<Func<License, bool>> condition);
    }
}
