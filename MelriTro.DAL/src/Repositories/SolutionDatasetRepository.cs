namespace MelriTro.DAL.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using MelriTro.DAL.Entities;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Solution Dataset Repository class
    /// </summary>
    public class SolutionDatasetRepository : Repository<FR_SolutionDataset>, ISolutionDatasetRepository
    {
        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="finxDbContext">context</param>
        public SolutionDatasetRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }

        /// <summary>
        /// Get the DB context
        /// </summary>
        /// <returns>FinxDbContext</returns>
        public FinxDbContext GetFinxDbContext()
        {
            return context;
        }

        /// <summary>
        /// Creates a new DB context
        /// </summary>
        /// <param name="dbModelBuilder">DbModelBuilder</param>
        /// <returns>DbContext</returns>
        public DbContext CreateNewDBContext(DbModelBuilder dbModelBuilder)
        {
            Database.SetInitializer<DbContext>(null);
            return new DbContext("name=FinxDB", dbModelBuilder.Build(context.Database.Connection).Compile());
        }

        /// <summary>
        /// Delete data from solutionDataset
        /// </summary>
        /// <param name="condition">condition</param>
        /// <returns>boolean</returns>
        public async Task<bool> DeleteAsync(Expression<Func<FR_SolutionDataset, bool>> condition)
        {
            // fetch the script id from FR_SolutionDataset, return is list of Guid
            List<Guid> ScriptIds = await context.FR_SolutionDataset.Where(condition).Select(x => x.DatasetId).ToListAsync();

            // condition to get ids to set due to FR_RefereceData which does not have datasetId but ScriptId
            if (!(ScriptIds is null))
            {
                // Remove the data from FR_FileInfo_ReferenceSchemaInfo where all the 'ScriptId' matched from the previous list
                context.DataStoreSchemaColumns.RemoveRange(context.DataStoreSchemaColumns.Where(x => ScriptIds.Contains(x.ScriptId)));
            }

            context.FR_SolutionDataset.RemoveRange(context.FR_SolutionDataset.Where(condition));
            return true;
        }

        /// <summary>
        /// Delete fields from solutionDataset
        /// </summary>
        /// <param name="condition">condition</param>
        /// <returns>boolean</returns>
        public async Task<bool> DeleteFieldsAsync(Expression<Func<FR_SolutionDataset, bool>> condition)
        {
            // fetch the script id from FR_SolutionDataset, return is list of Guid
            List<Guid> ScriptIds = await context.FR_SolutionDataset.Where(condition).Select(x => x.DatasetId).ToListAsync();

            // condition to get ids to set due to FR_RefereceData which does not have datasetId but ScriptId
            if (!(ScriptIds is null))
            {
                // Remove the data from FR_FileInfo_ReferenceSchemaInfo where all the 'ScriptId' matched from the previous list
                context.DataStoreSchemaColumns.RemoveRange(context.DataStoreSchemaColumns.Where(x => ScriptIds.Contains(x.ScriptId)));
            }
            return true;
        }

        /// <summary>
        /// Create Query to update Properties into Dataset Data
        /// </summary>
        /// <param name="StoreId">storeId</param>
        /// <param name="datasetId">datasetId</param>        
        /// <param name="properties">properties</param>
        /// <param name="filterQuery">filterQuery</param>
        /// <returns>query in string</returns>
        public string UpdateDatasetDataQuery(Guid StoreId, Guid datasetId, JObject properties, string filterQuery = "")
        {
            string updateQuery = string.Empty;
            string DataPropertyQuery = string.Empty;
            string DataPropertyValueQuery = string.Empty;
            string DataProperty = "Data";
            string Query = string.Empty;
            if (properties != null)
            {
                foreach (var item in properties.Children())
                {
                    var itemProp = (JProperty)item;
                    DataPropertyQuery += "JSON_MODIFY(";
                }

                DataPropertyQuery += DataProperty;

                foreach (var item in properties.Children())
                {
                    var itemProp = (JProperty)item;
                    DataPropertyValueQuery += ",'$." + itemProp.Name.Replace("'", "''") + "','" + itemProp.Value?.ToString().Replace("'", "''") + "')";
                }

                DataPropertyQuery += DataPropertyValueQuery;
            }

            Query = "Update FR_FileInfo_ReferenceData SET DATA= {0} where IsLatest = 1 and StoreId ='{1}' and ScriptId= '{2}'";
            if (!string.IsNullOrEmpty(filterQuery))
            {
                Query += " and {3}";
            }
            updateQuery = string.Format(Query, DataPropertyQuery, StoreId.ToString(), datasetId.ToString(), filterQuery);
            return updateQuery;
        }

        /// <summary>
        /// Create Query to delete Properties from Dataset Data
        /// </summary>
        /// <param name="StoreId">storeId</param>
        /// <param name="datasetId">datasetId</param>        
        /// <param name="properties">properties</param>
        /// <param name="filterQuery">filterQuery</param>
        /// <returns>query in string</returns>
        public string DeleteDatasetDataQuery(Guid StoreId, Guid datasetId, JObject properties, string filterQuery = "")
        {
            string updateQuery = string.Empty;
            string DataPropertyValueQuery = string.Empty;
            string Query = string.Empty;

            Query = "delete from FR_FileInfo_ReferenceData where IsLatest = 1 and StoreId ='{1}' and ScriptId= '{2}'";
            if (!string.IsNullOrEmpty(filterQuery))
            {
                Query += " and {3}";
            }

            updateQuery = string.Format(Query, DataPropertyValueQuery, StoreId.ToString(), datasetId.ToString(), filterQuery);
            return updateQuery;
        }

        /// <summary>
        /// The named dataset of the named library in the named teamspace, with its columns; null
        /// when there is none.
        /// </summary>
        public FR_SolutionDataset GetSolutionDatasetMetadata(string teamspaceName, string libraryName, string solutionName)
        {
            return (from dataset in context.FR_SolutionDataset.Include(x => x.FR_FileInfo_ReferenceSchemaInfo).Where(x => x.Name == solutionName)
                    join library in context.FrLibraries.Where(x => x.Name == libraryName) on dataset.LibraryId equals library.id
                    join teamspace in context.TeamSpace.Where(x => x.Name == teamspaceName) on dataset.TeamspaceId equals teamspace.TeamSpaceId
                    select dataset).FirstOrDefault();
        }
    }
}
