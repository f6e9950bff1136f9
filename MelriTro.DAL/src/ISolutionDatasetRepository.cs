/*
 * Extends the solution dataset repository with access to the context, a way to build a new one
 * from a model builder, async deletes by filter, a metadata lookup by names, and methods that
 * return strings for updating and deleting dataset data.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    public interface ISolutionDatasetRepository : IRepository<FR_SolutionDataset>
    {
        FinxDbContext GetFinxDbContext();
        System.Data.Entity.DbContext CreateNewDBContext(System.Data.Entity.DbModelBuilder dbModelBuilder);
        Task<bool> DeleteAsync(Expression<Func<FR_SolutionDataset, bool>> condition);
        FR_SolutionDataset GetSolutionDatasetMetadata(string teamspaceName, string libraryName, string solutionName);
        /// <summary>
        /// Returns a string rather than executing anything; filterQuery may be omitted, as in
        /// DeleteDatasetDataQuery.
        /// </summary>
        string UpdateDatasetDataQuery(Guid StoreId, Guid datasetId, JObject properties, string filterQuery = "");
        Task<bool> DeleteFieldsAsync(Expression<Func<FR_SolutionDataset, bool>> condition);
        string DeleteDatasetDataQuery(Guid StoreId, Guid datasetId, JObject properties, string filterQuery = "");
    }
}
