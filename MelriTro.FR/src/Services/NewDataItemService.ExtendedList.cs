using AutoMapper;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Query;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.CommonFunctions;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : INewDataItemService
    {
        public async Task<ServiceResponse<JObject>> GetSolutionDataItemsExtendedAsync(
           FinxContext finxContext,
           Guid StoreId,
           Guid SolutionId,
           HttpRequestMessage httpRequestMessage)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<JObject>();
            var dictionary = new Dictionary<string, Type>();
            Dictionary<string, PropertyCustomAttributeBuilderInfo> oneEntityCustomAttributes = null;
            JArray jArray = null;
            string customFields = string.Empty;

            // SingleOrDefaultAsync throws when more than one latest active script matches the
            // solution.
            var fileInfoScriptData = await fileInfoScriptRepository.Get(
                x => x.TenantId == finxContext.TenantId &&
                x.TeamspaceId == finxContext.TeamspaceId &&
                x.ScriptId == SolutionId &&
                x.IsLatest == true &&
                x.State == (int)DAL.Entities.Constants.State.Active)
                .Select(x => new { x.PropertyPromotionMetadata, x.RowVersion })
                .SingleOrDefaultAsync();

            if (fileInfoScriptData == null)
            {
                Logger.LogError("Script File not found: {0}", SolutionId);
                response.ResponseStatus = ResponseStatus.Bad_Request;
                response.AddError("ScriptFile_NOT_FOUND", "ScriptFile_NOT_FOUND");
                return response;
            }

            // Each RowVersion byte is appended in decimal with no separator, so bytes 1,23 and
            // 12,3 both give "123". The view name therefore changes whenever the script row's
            // version changes, and a new dynamic type is built under the new name.
            var vers = string.Empty;
            foreach (byte itemData in fileInfoScriptData.RowVersion)
            {
                vers += itemData.ToString();
            }

            // Example: a solution id with dashes removed, followed by version digits such as
            // "00000000000007D1" rendered byte by byte as "000000007209".
            var viewName = "DataFileView_" + SolutionId.ToString().Replace("-", "") + vers;

            //Promoted
            var promotionString = fileInfoScriptData.PropertyPromotionMetadata;
            if (!string.IsNullOrEmpty(promotionString))
            {
                jArray = JArray.Parse(promotionString);
            }

            if (jArray != null && jArray.Count() > 0)
            {
                foreach (var data in jArray)
                {
                    // Only entries whose displayContent reads "True", ignoring case, become
                    // columns. Each entry has to carry displayContent, dataType, RuntimeId and
                    // value, or the casts and Value.ToString() throw.
                    var displayContent = ((JValue)data["displayContent"]).Value.ToString();
                    if (string.Equals(displayContent, "True", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var datatypeNumber = int.Parse(((JValue)data["dataType"]).Value.ToString());
                        var typeString = ((ComposerDataType)datatypeNumber).ToString();

                        // Dictionary.Add throws on a duplicate RuntimeId. Because the base
                        // properties are added to the same dictionary later, a RuntimeId that
                        // matches a DataFileListItemWithUser property name also throws.
                        dictionary.Add(
                            key: ((JValue)data["RuntimeId"]).Value.ToString(),
                            value: SharedInfra.CommonFunctions.CommonFunctions.TypeNameTOSystemType(typeString));

                        // A decimal uses the maximum SQL Server precision, with scale fixed at 2,
                        // so values of any length fit. A value of length 1 or 0 falls through to
                        // the plain type with no precision.
                        var lenght = ((JValue)data["value"]).Value.ToString().Length;
                        // Square brackets inside the RuntimeId are doubled, so the name stays one
                        // quoted identifier within the custom column list.
                        var columnName = QuoteSqlIdentifier(((JValue)data["RuntimeId"]).Value.ToString());
                        if (string.Equals(typeString, "decimal", StringComparison.InvariantCultureIgnoreCase) && lenght > 1)
                        {
                            customFields = customFields + " "
                                + columnName
                                + " " + SharedInfra.CommonFunctions.CommonFunctions.SystemTypeToDbType(typeString)
                                + "(38,2),";
                        }
                        else
                        {
                            customFields = customFields + " "
                            + columnName
                            + " " + SharedInfra.CommonFunctions.CommonFunctions.SystemTypeToDbType(typeString)
                            + ",";
                        }
                    }
                }

                // Drops the comma left by the last column. If no entry is displayed, customFields
                // stays empty.
                customFields = customFields.TrimEnd(',');

            }

            //Dynamic types
            var oneEntityKeyCustomAttributeBuilderInfo = new PropertyCustomAttributeBuilderInfo(typeof(KeyAttribute))
            {
                AttributeConstructorInfo = typeof(KeyAttribute).GetConstructor(new Type[] { }),
                ConstructorParameters = new object[] { },
                Properties = new System.Reflection.PropertyInfo[] { },
                PropertyValues = new object[] { },
            };

            List<Dictionary<string, PropertyCustomAttributeBuilderInfo>> types = new List<Dictionary<string, PropertyCustomAttributeBuilderInfo>>();

            // FileId is marked with [Key], so both the OData model and the Entity Framework model
            // have a key for the dynamic type.
            oneEntityCustomAttributes = new Dictionary<string, PropertyCustomAttributeBuilderInfo>
                            {
                                { "FileId", oneEntityKeyCustomAttributeBuilderInfo }
                            };

            var properties = typeof(DataFileListItemWithUser).GetProperties();

            foreach (var property in properties)
            {
                dictionary.Add(property.Name, property.PropertyType);
            }

            types.Add(oneEntityCustomAttributes);
            // The type name is the version-stamped view name, so types built for different script
            // versions have different names.
            Type dynamicType = DynamicTypeBuilder.Instance.BuildType(viewName, dictionary, types, false);


            //Model
            ODataConventionModelBuilder oDataConventionModelBuilder = new ODataConventionModelBuilder();
            var entity = oDataConventionModelBuilder.AddEntityType(dynamicType);
            oDataConventionModelBuilder.AddEntitySet(viewName, entity);
            // An OData model with only the dynamic type lets the caller's $filter, $orderby, $top,
            // $skip and $count be parsed against the promoted fields.
            var model = oDataConventionModelBuilder.GetEdmModel();

            //Odata
            var odataQueryContext = new ODataQueryContext(model, dynamicType, new Microsoft.AspNet.OData.Routing.ODataPath());
            ODataQueryOptions queryOptions = new ODataQueryOptions(odataQueryContext, httpRequestMessage);

            //Custom view
            var modelBuilder = new System.Data.Entity.DbModelBuilder();
            MethodInfo method = modelBuilder.GetType().GetMethod("Entity").MakeGenericMethod(new Type[] { dynamicType });
            object entityTypeConfiguration = method.Invoke(modelBuilder, new object[] { });
            // The dynamic entity is mapped to DataItemDetailsViewExtended so the generated SQL
            // selects from that view.
            entityTypeConfiguration.GetType().GetMethod("ToTable", BindingFlags.Public | BindingFlags.Instance, Type.DefaultBinder, new Type[] { typeof(string) }, null).Invoke(entityTypeConfiguration, new object[] { "DataItemDetailsViewExtended" });
            DbContext finxDataContext = fileInfoDataFileRepository.CreateNewDBContext(modelBuilder);

            IQueryable set = finxDataContext.Set(dynamicType);
            // The default tenant, store and solution restrictions are applied before the caller's
            // options, so the options only narrow that base set.
            var customFieldQuery = NewDataItemService.CreateDefaultQuery(finxContext, StoreId, SolutionId, set);
            set = set.Provider.CreateQuery(customFieldQuery);

            var queryApplied = (IQueryable)queryOptions.ApplyTo(set);
            var dbQueryExtended = (System.Data.Entity.Infrastructure.DbQuery)queryApplied;
            var sql2 = dbQueryExtended.Sql;

            // Reaches the non-public _internalQuery and _objectQuery fields of the Entity
            // Framework query to read the parameter values that go with the generated SQL text.
            // Those values have to be passed again because the SQL is rewritten and run as a raw
            // query.
            var _internalQueryProperty = dbQueryExtended.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.Name.Equals("_internalQuery")).FirstOrDefault();
            var _internalQueryPrivateProp = _internalQueryProperty.GetValue(dbQueryExtended);
            var _objectQueryProperty = _internalQueryPrivateProp.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.Name.Equals("_objectQuery")).FirstOrDefault();
            var _objectQueryPrivateProp = _objectQueryProperty.GetValue(_internalQueryPrivateProp) as System.Data.Entity.Core.Objects.ObjectQuery;
            var customView = "DataItemDetailsViewExtended";
            // The SQL generated for the dynamic entity is rewritten with the promoted columns and
            // view name before it runs, so the text that executes is not the text Entity Framework
            // produced.
            var query = ManipulateQuery(jArray, customFields, customView, sql2);

            var parameters = new List<SqlParameter>();
            foreach (var item in _objectQueryPrivateProp.Parameters)
            {
                parameters.Add(new SqlParameter(item.Name, item.Value));
            }

            var rawResultItems = finxDataContext.Database.SqlQuery(queryApplied.ElementType, query, parameters.ToArray());
            // .Result blocks until the query finishes, even though the method is async.
            var resultItems2 = rawResultItems.ToListAsync().Result;
            
            //Serialization
            string json = JsonConvert.SerializeObject(resultItems2);
            // The rows are serialized and parsed back so they can sit in the JObject as plain
            // JSON.
            JArray toConvert = JArray.Parse(json);
            var value = new JObject();
            value.Add("@odata.context", httpRequestMessage.RequestUri);
            if (queryOptions.Count != null)
            {
                // The count is built from ordering and paging options only, so filter options are
                // left out of this query; sorting and $top/$skip remain in the SQL that gets
                // counted.
                var allowedOptions = AllowedQueryOptions.OrderBy | AllowedQueryOptions.Top | AllowedQueryOptions.Skip;
                var queryApplied2 = (IQueryable)queryOptions.ApplyTo(set, allowedOptions);
                var dbQueryExtended2 = (System.Data.Entity.Infrastructure.DbQuery)queryApplied2;
                var sql4 = dbQueryExtended2.Sql;

                var _internalQueryProperty2 = dbQueryExtended2.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.Name.Equals("_internalQuery")).FirstOrDefault();
                var _internalQueryPrivateProp2 = _internalQueryProperty2.GetValue(dbQueryExtended2);
                var _objectQueryProperty2 = _internalQueryPrivateProp2.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.Name.Equals("_objectQuery")).FirstOrDefault();
                var _objectQueryPrivateProp2 = _objectQueryProperty2.GetValue(_internalQueryPrivateProp2) as System.Data.Entity.Core.Objects.ObjectQuery;
                var query2 = ManipulateQuery(jArray, customFields, customView, sql4);

                // Counts only: the text between the first "SELECT" and the first "FROM [" is
                // replaced by Count(1), so the count query keeps the FROM, joins and WHERE of the
                // paged query. This depends on the generated SQL having that shape; if "FROM ["
                // comes before "SELECT", Substring gets a negative length and throws.
                var selectPosition = query2.IndexOf("SELECT");
                var fromPosition = query2.IndexOf("FROM [");
                var query3 = query2.Replace(query2.Substring(selectPosition + 6, fromPosition - (selectPosition + 6)), " Count(1) ");

                var parameters2 = new List<SqlParameter>();
                foreach (var item in _objectQueryPrivateProp2.Parameters)
                {
                    parameters2.Add(new SqlParameter(item.Name, item.Value));
                }

                var rawResultItems2 = finxDataContext.Database.SqlQuery(typeof(int), query3, parameters2.ToArray());
                var resultItems3 = rawResultItems2.ToListAsync().Result;
                // An empty count result gives FirstOrDefault 0, which is then reported as the
                // count.
                value.Add("@odata.count", Convert.ToInt64(resultItems3.FirstOrDefault()));
            }

            value.Add("value", toConvert);


            response.ResponseStatus = ResponseStatus.Success;
            response.Result = value;

            Logger.LogDebug("Exiting");
            return response;
        }

#if FR_OTHER_VERSION // left out: nothing calls it; it reads FR_FileInfo_Data and DataFileListItem/FR_FileInfo_DataFiles members that exist nowhere (another version)
        public async Task<ServiceResponse<object>> GetDataItemById(
           FinxContext finxContext,
           Guid LibraryId,
           Guid SolutionId,
           Guid ItemId)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<object>();
            var dataFileListItems = Enumerable.Empty<DataFileListItem>().ToList();

            Expression<Func<FR_FileInfo_Data, bool>> dataFileS = y =>
                                    y.TenantId == finxContext.TenantId &&
                                    y.TeamspaceId == finxContext.TeamspaceId &&
                                    y.LibraryId == LibraryId &&
                                    y.SolutionId == SolutionId &&
                                    y.FileId == ItemId &&
                                    y.State == 0 &&
                                    y.IsLatest == true;

            // The filter includes FileId, so this normally returns at most one item. No match
            // still succeeds, with an empty list.
            dataFileListItems = await fileInfoDataFileRepository.Get(dataFileS)
            .Select(x => new DataFileListItem
            {
                Comments = x.Comments,
                FileId = x.FileId,
                Hash = x.Hash,
                HashAlgorithm = x.HashAlgorithm,
                IsLatest = x.IsLatest,
                LastUpdatedBy = x.CreatedBy,
                LastUpdatedUserId = x.CreatedBy,
                OriginIP = x.OriginIP,
                RowVersion = x.RowVersion,
                Signature = x.Signature,
                Size = x.Size,
                State = x.State,
                TagsVersionConsensus = x.TagsVersionConsensus,
                Version = x.Version,
                VersionText = x.VersionText,
                LastUpdatedOnUtc = x.TagsVersionConsensusDataSourceID,
            }).ToListAsync();
            
            response.ResponseStatus = ResponseStatus.Success;
            response.Result = dataFileListItems;
            Logger.LogDebug("Exiting");
            return response;
        }
#endif

        private static string QuoteSqlIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
