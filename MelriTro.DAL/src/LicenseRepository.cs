/*
 * Data access for licenses, done two ways: filtered reads through the EF context with chosen
 * navigation properties loaded eagerly, and calls to stored procedures and a scalar SQL function
 * for checkout, check-in, version updates, move counts and per-product counts. Values reach the
 * SQL as SqlParameter objects bound by name. GetLicenseProductAndTypeCount regroups its
 * procedure's rows in memory to give total and available counts per product and license type.
 */
using MelriTro.DAL.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Data.Entity;

namespace MelriTro.DAL
{
    /// <summary>
    /// License Repository
    /// </summary>
    public class LicenseRepository : Repository<License>, ILicenseRepository
    {
        /// <summary>
        /// Passes the context to the base Repository; every query here goes through its context
        /// member.
        /// </summary>
        public LicenseRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }

        /// <summary>
        /// Runs at once: ToList executes the filter and projection in the database and returns a
        /// materialized list.
        /// </summary>
        public IEnumerable<CRMLicenseIdProjection> GetAllCRMLicenseIdsWithProjection(Expression<Func<License, bool>> condition, Expression<Func<License, CRMLicenseIdProjection>> projection)
        {
            return context.Licenses.Where(condition).Select(projection).ToList();
        }

        public async Task<ICollection<License>> GetAllValidLicenseForUser(Expression<Func<License, bool>> condition)
        {
            // User, Product and LicenseType are included, so they come back with each license in
            // the same query.
            return await context.Licenses.Include(path => path.User).Include(path => path.Product).Include(path => path.LicenseType)
                .Where(condition).ToListAsync();
        }

        public async Task<ICollection<CheckedoutLicense>> CheckoutLicense(string username, string productFamily, string clientSignature, string clientIP, bool onPremise, string clientVersion,string teamspaceId)
        {
            // The procedure takes its arguments in the order written in the SQL text, and each
            // value is bound by the SqlParameter of the same name, so renaming only one side
            // breaks the call.
            List<CheckedoutLicense> result = await context.Database.SqlQuery<CheckedoutLicense>(
                "exec CheckoutLicense  @username, @productfamily, @clientsignature, @clientip, @onpremise, @clientversion, @siteIdentifier", 
                new SqlParameter("@username", username),
                new SqlParameter("@productfamily", productFamily),
                new SqlParameter("@clientsignature", clientSignature),
                new SqlParameter("@clientip", clientIP),
                new SqlParameter("@onpremise", onPremise),
                new SqlParameter("@clientversion", clientVersion),
                new SqlParameter("@siteIdentifier", teamspaceId)).ToListAsync();
            return result;
        }

        /// <summary>
        /// The result is the affected-row count reported for the procedure; no entity is read back
        /// or tracked.
        /// </summary>
        public async Task<int> UpdateLicenseVersion(string licenseId, string version)
        {
            int result = await context.Database.ExecuteSqlCommandAsync(
                "exec UpdateLicenseVersion  @LicenseId, @Version",
                new SqlParameter("@LicenseId", licenseId),
                new SqlParameter("@Version", version));
            return result;
        }

        public async Task<int> CheckInLicense(string clientSignature, string licenseIds, string productFamily)
        {
            int result = await context.Database.ExecuteSqlCommandAsync(
                "exec CheckInLicense  @clientsignature, @inputstring, @productFamily",
                new SqlParameter("@clientsignature", clientSignature),
                new SqlParameter("@inputstring", licenseIds),
                new SqlParameter("@productFamily", productFamily));
            return result;
        }

        /// <summary>
        /// GetLicenseWithProduct
        /// </summary>
        public IQueryable<License> GetLicenseWithProduct(Expression<Func<License, bool>> condition)
        {
            // Returns an unexecuted query with LicenseOwner and User included; the caller's filter
            // and any further operators run in the database on enumeration.
            return context.Licenses.Include(path => path.LicenseOwner).Include(path => path.User)
                .Where(condition);
        }

        /// <summary>
        /// GetAvailableMovesPerLicense
        /// </summary>
        public int GetAvailableMovesPerLicense(Guid licenseId, Guid tenantId)
        {
            // Calls the scalar function synchronously; FirstOrDefault gives 0 if no row comes
            // back.
            var result = context.Database.SqlQuery<int>(
                    "select dbo.GetAvailableMovesPerLicense(@licenseId,@tenantId) as AvailableMoves",

                    new SqlParameter("@licenseId", licenseId),
                    new SqlParameter("@tenantId", tenantId))
                    .FirstOrDefault();
            return result;
        }

        /// <summary>
        /// GetLicenseProductAndType
        /// </summary>
        /// <param name="TenantId">TenantId</param>
        /// <returns>List of LicenseProductAndTypeEntity</returns>
        public async Task<List<LicenseProductAndTypeEntity>> GetLicenseProductAndType(Guid TenantId)
        {
            // Rows are mapped onto LicenseProductAndTypeEntity by column name and returned as they
            // are.
            List<LicenseProductAndTypeEntity> result = await context.Database.SqlQuery<LicenseProductAndTypeEntity>(
                                "exec GetLicensesProductAndType  @TenantId",
                                new SqlParameter("@tenantId", TenantId)).ToListAsync();
            return result;
        }

        /// <summary>
        /// GetLicenseProductAndTypeCount
        /// </summary>
        /// <param name="TenantId">TenantId</param>
        /// <param name="loggedInUserId">loggedInUserId</param>
        /// <returns>List of LicenseProductAndTypeCountEntity</returns>
        public async Task<List<LicenseProductAndTypeCountEntity>> GetLicenseProductAndTypeCount(Guid TenantId, Guid loggedInUserId, bool isAdmin)
        {
            // Each procedure row carries a product, a license type, a count and an IsAssigned
            // flag. The parameter objects are listed in a different order from the SQL text, which
            // works because binding is by name.
            var allLicenses = await context.Database.SqlQuery<LicenseProductAndTypeCountEntity>(
                "exec GetLicensesProductAndTypeAndCount  @TenantId, @UserId, @isAdmin",
                new SqlParameter("@TenantId", TenantId),
                new SqlParameter("@isAdmin", isAdmin),
                new SqlParameter("@UserId", loggedInUserId)).ToListAsync();

            // First pass: for each product and license type, sum every row's count into
            // TotalLicenseCount and leave AvailableLicenseCount at 0.
            var groupedProductLicenseList = allLicenses.GroupBy(x => new { x.ProductId, x.ProductName, x.LicenseTypeName, x.LicenseTypeId })
                                                          .Select(y => new LicenseProductAndTypeCountEntity
                                                          {
                                                              ProductId = y.Key.ProductId,
                                                              ProductName = y.Key.ProductName,
                                                              LicenseTypeName = y.Key.LicenseTypeName,
                                                              TotalLicenseCount = y.Sum(x => x.TotalLicenseCount),
                                                              AvailableLicenseCount = 0,
                                                              LicenseTypeId = y.Key.LicenseTypeId
                                                          }).ToList();

            // Second pass: the same grouping over unassigned rows only, with their summed count as
            // AvailableLicenseCount and TotalLicenseCount at 0. A key with no unassigned rows
            // yields nothing here.
            var unAssignedList = allLicenses.Where(x => x.IsAssigned == false)
                                            .GroupBy(x => new { x.ProductId, x.ProductName, x.LicenseTypeName, x.LicenseTypeId })
                                            .Select(y => new LicenseProductAndTypeCountEntity
                                            {
                                                ProductId = y.Key.ProductId,
                                                ProductName = y.Key.ProductName,
                                                LicenseTypeName = y.Key.LicenseTypeName,
                                                TotalLicenseCount = 0,
                                                AvailableLicenseCount = y.Sum(x => x.TotalLicenseCount),
                                                 LicenseTypeId = y.Key.LicenseTypeId
                                            }).ToList();

            // Both lists are concatenated so that one final grouping can add each key's total and
            // available parts together.
            var allProductLicenseList = groupedProductLicenseList.Concat(unAssignedList);

            // Example: rows (P1, T1, 5, assigned) and (P1, T1, 3, unassigned) give 8 from the
            // first pass and 3 from the second, so the merged entry has Total 8 and Available 3. A
            // key with only assigned rows ends with Available 0.
            var finalResult = (from item in allProductLicenseList
                               group new { item } by new { item.ProductName, item.LicenseTypeName, item.ProductId, item.LicenseTypeId })
                                     .Select(LicenseProductAndTypeCountEntity => new LicenseProductAndTypeCountEntity(){
                                                                                           ProductName = LicenseProductAndTypeCountEntity.Key.ProductName,
                                                                                           LicenseTypeName = LicenseProductAndTypeCountEntity.Key.LicenseTypeName,                                                                                           
                                                                                           TotalLicenseCount = LicenseProductAndTypeCountEntity.Sum(x => x.item.TotalLicenseCount),
                                                                                           AvailableLicenseCount = LicenseProductAndTypeCountEntity.Sum(x => x.item.AvailableLicenseCount),
                                                                                           ProductId = LicenseProductAndTypeCountEntity.Key.ProductId,
                                                                                           LicenseTypeId = LicenseProductAndTypeCountEntity.Key.LicenseTypeId
                                     }).ToList();
            // There is one entry per distinct product and license type; IsAssigned is not set on
            // these entries.
            return finalResult;
        }

        public IQueryable<AvailableProductProjection> GetAvailableProductsForAssignment(Expression<Func<License, bool>> condition)
        {
            // Yields one projection per matching license, so a product held by several licenses
            // appears several times; the caller gets an unexecuted query.
            return context.Licenses.Where(condition)
                              .Include(x => x.Product)
                              .Select(x => new AvailableProductProjection() { Name = x.Product.Name, ProductId = x.ProductId });
        }
    }
}
