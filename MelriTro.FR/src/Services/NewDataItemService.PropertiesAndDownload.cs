/*
 * Updates, looks up, validates and downloads data-file records through fileInfoDataFileRepository
 * and fileInfoScriptRepository, scoping queries by the tenant, teamspace and user held in
 * finxContext. A property change either edits the current row in place or adds a new version row
 * and marks the old one as not latest; one SaveChangesAsync then commits both rows together.
 * Metadata updates copy known keys from a string dictionary onto the latest active row. Two static
 * helpers build query pieces: one rewrites SQL text so promoted properties are read from JSON, the
 * other builds a Where call over a queryable whose element type is known only at run time.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.DAL.Entities;

using System.Text;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Extensions;

using System.Net.Http;
using System.Web;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.IServices;
using System.Data.Entity.Core;
using MelriTro.FR.Constant;
using System.Collections.Concurrent;
using MelriTro.SharedInfra.Models;
using System.Data;
using System.Reflection;
using MelriTro.QMS;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : INewDataItemService
    {
        /// <summary>
        /// Applies fileProperties either to the current row or to a new version of it, then saves.
        /// With IsSystemUpdate the row is edited in place and Result is whatever
        /// fileProperties.Update returns; otherwise Result is the new version row.
        /// </summary>
        public async Task<ServiceResponse<dynamic>> UpdateDataFileProperties(FileProperties fileProperties, bool IsSystemUpdate, byte[] fileBlob = null)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<dynamic> response = new ServiceResponse<dynamic>();
            // This is an unboxing cast, so it throws if the "StoreId" value is null or is not a
            // Guid.
            System.Guid StoreId = (Guid)fileProperties["StoreId"].Value;

            if (IsSystemUpdate == true)
            {
                response.ResponseStatus = ResponseStatus.Success;
                response.Result = fileProperties.Update(fileProperties.DbObject);
                var DbObj = (FR_FileInfo_DataFiles)fileProperties.DbObject;
                DbObj.ModifiedDate = DateTime.UtcNow;
                DbObj.ModifiedBy = finxContext.LoggedInUserId;
            }
            else
            {
                // Versioned path: the existing row stays as history and a copy of it becomes the
                // new latest row.
                var ExistingDbObject = (FR_FileInfo_DataFiles)fileProperties.DbObject;
                var Datafile = new FR_FileInfo_DataFiles();
                // Copies the existing row's values into the new entity through reflection. Only
                // properties with non-virtual getters are copied, so virtual properties stay unset
                // on the copy; this is why supporting documents are reattached further down.
                foreach (var prop in typeof(FR_FileInfo_DataFiles).GetProperties())
                {
                    if (!(prop.GetGetMethod().IsVirtual))
                    {
                        prop.SetValue(Datafile, prop.GetValue(ExistingDbObject));
                    }
                }
                // The blob is written through the existing row's blob navigation, not the new
                // copy's.
                if (fileBlob != null)
                    ExistingDbObject.FR_FileBlob_DataFiles.FileContent = fileBlob;
                ExistingDbObject.IsLatest = false;
                // The new row gets the next version. For example, version 3 gives a copy with
                // version 4 while the old row keeps 3 and has IsLatest set to false.
                // Convert.ToInt16 throws OverflowException if the sum is greater than 32767.
                Datafile.Version = Convert.ToInt16(ExistingDbObject.Version + 1);
                // Runs after the copy so the incoming values replace the copied ones. The modified
                // fields are set afterwards, so they win over anything Update wrote.
                fileProperties.Update(Datafile);
                Datafile.ModifiedDate = DateTime.UtcNow;
                Datafile.ModifiedBy = finxContext.LoggedInUserId;
                Datafile.FR_FileInfo_SupportingDocuments = ExistingDbObject.FR_FileInfo_SupportingDocuments;

                // The new row is added and the old row is marked as modified before the single
                // save below, so both changes are committed together.
                fileInfoDataFileRepository.Add(Datafile);
                fileInfoDataFileRepository.Update(ExistingDbObject);

                response.Result = Datafile;
            }
            await fileInfoDataFileRepository.SaveChangesAsync();
            Logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Copies task metadata onto the latest, active, not-yet-completed data file in the
        /// caller's tenant and teamspace. The row is changed only when IsSystemUpdate is true.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateTaskDataFileMetadata(System.Guid StoreId, System.Guid DataFileID, Dictionary<string, string> metaData, bool IsSystemUpdate)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            Logger.LogDebug("Invoking await iFileInfoDataFileRepository");
            var result = (await fileInfoDataFileRepository.GetSingle(x => x.TenantId == finxContext.TenantId
                                                          && x.TeamspaceId == finxContext.TeamspaceId
                                                          && x.IsLatest == true
                                                          && x.StoreId == StoreId
                                                          && x.DataFileID == DataFileID
                                                          && x.MovedToCompleted == false
                                                          && x.State == (int)DAL.Entities.Constants.State.Active
                                                          ));
            Logger.LogDebug("Got the Result");
            // If no row matches, the method returns ItemNotFound with the error shown and saves
            // nothing.
            if (result != null)
            {
                Logger.LogDebug("Result not null");
                if (IsSystemUpdate == true)
                {
                    // Keys that are missing leave their fields unchanged, and keys not listed here
                    // are ignored. Each conversion throws on bad input: new Guid throws
                    // FormatException, Convert.ToBoolean accepts only "true" or "false" in any
                    // letter case, and Convert.ToByte throws OverflowException above 255.
                    if (metaData.ContainsKey("SAPClient"))
                    {
                        result.SapClient = metaData["SAPClient"];
                    }
                    if (metaData.ContainsKey("ReviewerId"))
                    {
                        result.ReviewerId = new Guid(metaData["ReviewerId"]);
                    }
                    if (metaData.ContainsKey("SAPSystemId"))
                    {
                        result.SapSystemId = metaData["SAPSystemId"];
                    }
                    if (metaData.ContainsKey("SystemPost"))
                    {
                        result.SystemPost = Convert.ToBoolean(metaData["SystemPost"]);
                    }
                    if (metaData.ContainsKey("Autorun"))
                    {
                        result.Autorun = Convert.ToBoolean(metaData["Autorun"]);
                    }
                    if (metaData.ContainsKey("AutoRuntime"))
                    {
                        var AutoRunTime = metaData["AutoRuntime"];
                        // RoundtripKind keeps the kind the string states: a trailing "Z" gives a
                        // Utc value, an offset gives a converted Local value, and neither gives
                        // Unspecified.
                        result.AutoRunTime = DateTime.Parse(AutoRunTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                    }
                    if (metaData.ContainsKey("AutoRunAfterReview"))
                    {
                        result.AutoRunAfterReview = Convert.ToBoolean(metaData["AutoRunAfterReview"]);
                    }
                    if (metaData.ContainsKey("Comments"))
                    {
                        result.Comments = Convert.ToString(metaData["Comments"]);
                    }
                    if (metaData.ContainsKey("SAPConnectionName"))
                    {
                        result.SapConnectionName = Convert.ToString(metaData["SAPConnectionName"]);
                    }
                    if (metaData.ContainsKey("AutoRunStatus"))
                    {
                        result.AutoRunStatus = Convert.ToByte(metaData["AutoRunStatus"]);
                    }
                    if (metaData.ContainsKey("AutoRunMessage"))
                    {
                        result.AutoRunMessage = Convert.ToString(metaData["AutoRunMessage"]);
                    }
                    if (metaData.ContainsKey("ErrorRows"))
                    {
                        result.ErrorRows = Convert.ToInt32(metaData["ErrorRows"]);
                    }
                    if (metaData.ContainsKey("TotalRows"))
                    {
                        result.TotalRows = Convert.ToInt32(metaData["TotalRows"]);
                    }

                    // The audit fields are always stamped, even when no known key was present.
                    result.ModifiedBy = finxContext.LoggedInUserId;
                    result.ModifiedDate = DateTime.UtcNow;
                    fileInfoDataFileRepository.Update(result);

                    Logger.LogDebug("Invoking await SaveChangesAsync");
                    // A failed save is logged at debug level and then rethrown to the caller.
                    try
                    {
                        await fileInfoDataFileRepository.SaveChangesAsync();
                    }
                    catch(Exception ex)
                    {
                        // Logs the message, stack trace, inner message and source at debug level
                        // before rethrowing, so the caller still gets the original exception.
                        Logger.LogDebug(ex.Message);
                        Logger.LogDebug(ex.StackTrace);
                        if (ex.InnerException != null)
                            Logger.LogDebug(ex.InnerException.Message);
                        Logger.LogDebug(ex.Source);
                        throw;
                    }
                    
                    Logger.LogDebug("SaveChangesAsync  Completed");
                    response.ResponseStatus = ResponseStatus.Success;
                    response.Result = true;
                    Logger.LogDebug("Exiting UpdateTaskDataFileMetadata");
                    return response;
                }
                else
                {
                    // Nothing is changed or saved here; the caller gets the response with its
                    // default status and a Result of false.
                    Logger.LogDebug("IsSystemUpdate is false");
                    return response;
                }
            }
            else
            {
                Logger.LogDebug("Result is null");
                response.ResponseStatus = ResponseStatus.ItemNotFound;
                response.AddError("ScriptFile_NOT_FOUND", string.Format("ScriptFile with TeamSpace: {0}, StoreId: {1} and ScriptId: {2} doesn't exist", finxContext.TeamspaceId, StoreId, DataFileID));
                Logger.LogDebug("Exiting");
                return response;
            }
        }
        /// <summary>
        /// Returns a new response without reading or changing any data, so Result keeps the bool
        /// default of false.
        /// </summary>
        public async Task<ServiceResponse<bool>> CompleteTransactionDataFileOperation(FinxContext finxContext, Guid StoreId, Guid DataFileID, DataFileStatus dataFileStatus)
        {

            Logger.LogDebug("Entering");
            var response = new ServiceResponse<bool>();
            Logger.LogDebug("Exiting");
            return response;
        }
        /// <summary>
        /// Runs synchronously. TenantId and TeamspaceId are read with .Value, so a context without
        /// either one throws InvalidOperationException. The return is Success with the repository
        /// result, or ItemNotFound.
        /// </summary>
        public ServiceResponse<dynamic> GetDataFileByIdAsync(FinxContext finxContext, System.Guid SolutionId, System.Guid ItemId)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<dynamic>();

            var result = fileInfoDataFileRepository.GetDataFileById(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, SolutionId, ItemId);

            if (result != null)
            {
                response.ResponseStatus = ResponseStatus.Success;
                response.Result = result;
                Logger.LogDebug("Exiting");
                return response;
            }

            response.ResponseStatus = ResponseStatus.ItemNotFound;
            response.AddError("DataFile_NOT_FOUND", string.Format("DataFile with TeamSpace: {0}, SolutionId: {1}, DataFileId: {2} doesn't exist", finxContext.TeamspaceId, SolutionId, ItemId));
            Logger.LogDebug("Exiting");
            return response;

        }
        /// <summary>
        /// Rewrites generated SQL so that promoted properties are read from the row's
        /// PropPromotionValues JSON instead of from the view. Searching for "[View] AS " is
        /// case-sensitive, and the replacement text writes "as" in lower case.
        /// </summary>
        private static string ManipulateQuery(JArray properties, string withclause, string DataFileViewName, string applyqueryOpts)
        {
            // Finds the alias that follows "[View] AS ". With the view named DataView and the text
            // "[DataView] AS [Extent1]", the start index skips the 13 characters of "[DataView]
            // AS" plus one space. The length is the index of the first ']' in " [Extent1]", which
            // is 9, so aliasTemp is "[Extent1]", brackets included.
            var aliasTemp = applyqueryOpts.Substring(applyqueryOpts.IndexOf("[" + DataFileViewName + "] AS ") + ("[" + DataFileViewName + "] AS").Length + 1, applyqueryOpts.Substring(applyqueryOpts.IndexOf("[" + DataFileViewName + "] AS") + ("[" + DataFileViewName + "] AS").Length).IndexOf(']'));
            var result = applyqueryOpts;
            // With no promoted column, no join is added and the query is left as it is.
            if (!string.IsNullOrWhiteSpace(withclause))
                result = result.Replace("[" + DataFileViewName + "] AS " + aliasTemp, "[" + DataFileViewName + "] as " + aliasTemp + " OUTER APPLY OPENJSON(PropPromotionValues) WITH(" + withclause + ") as [Prop]");
            // With a null or empty array, no column references are redirected.
            if (properties != null && ((JToken)properties).Children().Count() > 0)
            {
                foreach (JToken propertyDataFileMapping in properties)
                {
                    // Redirects each mapped column, for example "[Extent1].[Amount]" becomes
                    // "[Prop].[Amount]". Each array element must carry a RuntimeId value.
                    result = result.Replace(aliasTemp + ".[" + ((JValue)propertyDataFileMapping["RuntimeId"]).Value + "]", "[Prop].[" + ((JValue)propertyDataFileMapping["RuntimeId"]).Value + "]");
                }
            }

            return result;
        }
        /// <summary>
        /// Builds a Where call over dbset whose predicate requires every one of six fields to
        /// match. The column StoreId is compared with SolutionId, and ScriptStoreId with StoreId.
        /// Only the call expression is returned; nothing runs until a query provider builds a query
        /// from it.
        /// </summary>
        private static MethodCallExpression CreateDefaultQuery(FinxContext finxContext, Guid StoreId, Guid SolutionId, IQueryable dbset)
        {
            // The element type is known only at run time, so the lambda is built by hand.
            // Expression.Property throws if the type has no property with one of these names, and
            // Expression.Equal throws if the property's type does not match the type of its
            // constant.
            ParameterExpression parameter = System.Linq.Expressions.Expression.Parameter(dbset.ElementType, "s");
            BinaryExpression tenentEqualExp = System.Linq.Expressions.Expression.Equal(
                                                System.Linq.Expressions.Expression.Property(parameter, "TenantId"),
                                                System.Linq.Expressions.Expression.Constant(finxContext.TenantId)
                                              );
            BinaryExpression teamSpaceEqualExp = System.Linq.Expressions.Expression.Equal(
                                                System.Linq.Expressions.Expression.Property(parameter, "TeamspaceId"),
                                                System.Linq.Expressions.Expression.Constant(finxContext.TeamspaceId)
                                              );
            BinaryExpression scriptIdEqualExp = System.Linq.Expressions.Expression.Equal(
                                                System.Linq.Expressions.Expression.Property(parameter, "StoreId"),
                                                System.Linq.Expressions.Expression.Constant(SolutionId)
                                              );

            BinaryExpression scriptStoreIdEqualExp = System.Linq.Expressions.Expression.Equal(
                                                System.Linq.Expressions.Expression.Property(parameter, "ScriptStoreId"),
                                                System.Linq.Expressions.Expression.Constant(StoreId)
                                              );
            BinaryExpression userIdEqualExp = System.Linq.Expressions.Expression.Equal(
                                                System.Linq.Expressions.Expression.Property(parameter, "UserId"),
                                                System.Linq.Expressions.Expression.Constant(finxContext.LoggedInUserId)
                                              );

            BinaryExpression IsLatestEqualExp = System.Linq.Expressions.Expression.Equal(
                                                System.Linq.Expressions.Expression.Property(parameter, "IsLatest"),
                                                System.Linq.Expressions.Expression.Constant(true)
                                              );


            // On bool operands Expression.And is a logical AND without short-circuiting. The six
            // comparisons are joined as ((tenant AND teamspace) AND (store AND script store)) AND
            // (user AND latest).
            var andConditon = System.Linq.Expressions.Expression.And(
                                                System.Linq.Expressions.Expression.And(
                                                System.Linq.Expressions.Expression.And(tenentEqualExp, teamSpaceEqualExp),
                                                System.Linq.Expressions.Expression.And(scriptIdEqualExp, scriptStoreIdEqualExp)
                                                ), System.Linq.Expressions.Expression.And(userIdEqualExp, IsLatestEqualExp)
                                              );

            LambdaExpression predicate = System.Linq.Expressions.Expression.Lambda(andConditon, parameter);


            // Calls Queryable.Where<T> with T set to the run-time element type, on top of dbset's
            // existing expression, so the filter is added to whatever that query already holds.
            MethodCallExpression whereCallExpression = System.Linq.Expressions.Expression.Call(
                                                      typeof(Queryable),
                                                      "Where",
                                                      new Type[] { dbset.ElementType },
                                                      dbset.Expression,
                                                      predicate);

            return whereCallExpression;
        }
        /// <summary>
        /// Counts the latest rows in the same tenant, teamspace and library whose Title matches,
        /// and reports a duplicate when the count is one or more. Rows of any state are counted.
        /// </summary>
        public async Task<bool> IsDuplicateTitle(FinxContext finxContext, System.Guid LibraryId, string Title)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> response = new ServiceResponse<object>();

            var result = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptStoreId == LibraryId && x.Title == Title && x.IsLatest == true).CountAsync();
            return (result > 0);
        }
        public ServiceResponse<DownloadDataFile> DownloadFileByIdAsync(Guid solutionId, Guid ItemId)
        {
            Logger.LogDebug("Entering");
            DownloadDataFile response = null;
            // Here .Result is the ServiceResponse's Result property, not a task result. It is null
            // when the lookup found nothing.
            object result = GetDataFileByIdAsync(finxContext, solutionId, ItemId).Result;

            var serviceResult = new ServiceResponse<DownloadDataFile>();

            if (result != null)
            {
                // Maps the dynamic repository result onto DataFileProjectionEnt with the shared
                // mapper and takes its first data file. If that list is empty, the method still
                // returns Success, but with a null Result.
                var productEnt = FRMap.mapper.Map<dynamic, DataFileProjectionEnt>(result);
                DataFileWithFileEnt dataFile = productEnt.DataFile.FirstOrDefault();
                if (dataFile != null)
                {
                    // The cast to DataFileEnt is what gives access to Title, which becomes the
                    // download name, while FileContent becomes the download bytes.
                    response = new DownloadDataFile { ItemName = ((DataFileEnt)dataFile).Title, ItemBlob = dataFile.FileContent };
                }
            }
            else
            {
                serviceResult.ResponseStatus = ResponseStatus.FileNotFound;
                serviceResult.AddError("ScriptFile_NOT_FOUND", "ScriptFile_NOT_FOUND");
                return serviceResult;
            }

            serviceResult.ResponseStatus = ResponseStatus.Success;
            serviceResult.Result = response;
            Logger.LogDebug("Exiting");
            return serviceResult;
        }
        /// <summary>
        /// Returns an XML declaration followed by an empty Attachments root element.
        /// </summary>
        private string ReturnDefaultAttachmentXml()
        {
            string XRoot = "<?xml version=\"1.0\"?>" +
                           "<Attachments></Attachments>";
            return XRoot;
        }
        /// <summary>
        /// Validates deletion only when the latest published reference solution exists for this
        /// solution, library and teamspace. Otherwise the result is FileNotFound with Result left
        /// at false.
        /// </summary>
        public async Task<ServiceResponse<bool>> ValidateDeleteItemAsync(System.Guid[] DataItemIds, System.Guid libraryId, System.Guid solutionid)
        {
            var response = new ServiceResponse<bool>();
            StringBuilder IdArray = new StringBuilder();
            var ScriptFile = fileInfoScriptRepository.Get(x => x.ScriptId == solutionid &&
                                                        x.StoreId == libraryId &&
                                                        x.TeamspaceId == finxContext.TeamspaceId &&
                                                        x.IsLatestPublishedRefernceSolution == true);
            if (ScriptFile != null && ScriptFile.Any())
            {
                // Joins the ids into a comma-separated string, for example three ids give "a,b,c".
                // An empty array sends an empty string to the repository.
                if (DataItemIds.Length > 0)
                {
                    IdArray.Append(DataItemIds[0]);
                    for (int i = 1; i < DataItemIds.Length; i++)
                    {
                        IdArray.Append(",").Append(DataItemIds[i].ToString());
                    }
                }
                // The item level is passed as its integer value so the repository knows the ids
                // refer to data files.
                response.Result = await fileInfoDataFileRepository.ValidateDeleteItem(IdArray.ToString(), Convert.ToInt32(ItemLevel.DataFile));
                response.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                response.ResponseStatus = ResponseStatus.FileNotFound;
            }

            return response;
        }
        /// <summary>
        /// Hands the ids to the repository as a list and returns its answer. A null array makes
        /// ToList throw ArgumentNullException.
        /// </summary>
        public async Task<bool> MarkForDeletion(System.Guid[] Id)
        {
            return await fileInfoDataFileRepository.MarkForDeletion(Id.ToList());
        }
    }
}
