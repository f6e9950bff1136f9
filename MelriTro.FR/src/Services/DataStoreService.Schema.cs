/*
 * Creates and updates reference-data solutions, stored as script file records scoped to the
 * current tenant, teamspace and library. Both public flows append a hidden BigInt column named
 * R_H_ID to the posted schema. They then serialize the schema to JSON and pass it, with generated
 * script properties, to the integration server schema service to build an RFQ file blob.
 * CreateSolution writes a version-1 record whose meta info holds the RFQ blob and, for query
 * solutions, the query blob. UpdateSchema either adds a new version beside an active production
 * record or rewrites an in-review draft in place, including its schema column list, and each flow
 * ends with one SaveChangesAsync on the script file repository.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;

namespace MelriTro.FR.Services
{
    public partial class DataStoreService : IDataStoreService
    {
        /// <summary>
        /// Loads every record with the given file name in the library for the current tenant and
        /// teamspace, then picks a path. When an active latest record exists and no in-review draft
        /// does, a new version record is added; when a draft exists, that draft is rewritten. When
        /// no record exists, NotFound is returned without saving; when a path completes, Success
        /// with true is returned, and any exception is logged and rethrown.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateSchema(UpdateSchemaModel updateSchemaPost, string name, Guid libraryId)
        {
            Logger.LogDebug("Entering");
            // Holds the new query blob; it is only assigned on the production path for Query
            // solutions and is read when building the query meta info.
            FR_FileBlob_ScriptFiles qsqBlobProd = null;
            var serviceResponse = new ServiceResponse<bool>();
            try
            {
                var newSchemaPost = new DataStoreSolutionPost();
                // Starts as ValidationFailed and is replaced with Success after the found branch,
                // or with NotFound when no record matches.
                serviceResponse.ResponseStatus = ResponseStatus.ValidationFailed;
                FR_FileInfo_ScriptFiles scriptFile = null;
                var solutionCollection = await iFileInfoScriptRepository.GetAllAsync(
                    x => x.TeamspaceId == finxContext.TeamspaceId
                         && x.TenantId == finxContext.TenantId
                         && x.StoreId == libraryId
                         && x.FileName == name);
                if (solutionCollection != null && solutionCollection.Any())
                {
                    // Production is the first record that is Active and flagged IsLatest; the
                    // draft is the first record in review. The status is cast to a nullable int,
                    // so a record without a status matches neither.
                    var productionScript = solutionCollection.FirstOrDefault(x => (int?)x.Status == (int)EntityCommonState.Active
                     && x.IsLatest);
                    var draftScript = solutionCollection.FirstOrDefault(x => (int?)x.Status == (int)EntityCommonState.InReview);
                    Logger.LogInformation("Solution schema found");
                    // A draft takes precedence: whenever one exists the second branch runs, even
                    // if a production record also exists. If neither is found, both branches are
                    // skipped but the response is still marked Success and saved.
                    if (productionScript != null && draftScript == null)
                    {
                        scriptFile = productionScript;
                        // The production record is flagged as no longer the latest published
                        // reference solution before the new version is added beside it.
                        scriptFile.IsLatestPublishedRefernceSolution = false;
                        // Adds the hidden R_H_ID column to the caller's own schema list, so the
                        // same list, now including that column, is serialized below and stored on
                        // the new version.
                        var schemaColumn = GetReferenceDataHiddenIdColumnForModel(updateSchemaPost.ReferenceSchema);
                        if (schemaColumn != null)
                            updateSchemaPost.ReferenceSchema.Add(schemaColumn);

                        // Carries the production record's scope, category, description and name
                        // together with the posted schema, so the new version keeps the
                        // descriptive fields of the version it follows.
                        var schemaInfo = new DataStoreSolutionPost
                        {
                            Scope = scriptFile.Scope,
                            Category = scriptFile.Category,
                            Description = scriptFile.Description,
                            Name = scriptFile.FileName,
                            ReferenceSchema = updateSchemaPost.ReferenceSchema
                        };
                        newSchemaPost.ScriptId = scriptFile.ScriptId;
                        newSchemaPost.ReferenceSchema = updateSchemaPost.ReferenceSchema;
                        // Script properties for the RFQ file use the Query, Manual and Blob
                        // settings with the record's file name and an empty description.
                        var scriptProps = GetScriptProps("Query", scriptFile.FileName, "", "Manual", "Blob");
                        var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(updateSchemaPost.ReferenceSchema);
                        // CreateRFQFile returns a task; reading Result waits until the RFQ output,
                        // and with it the blob used below, is available.
                        var response = iIntegrationServerSchemaService.CreateRFQFile(newSchemaPost, scriptProps, jsonString);
                        var rfqScriptBlob = response.Result.ReferenceDataFileBlob;
                        scriptFile = productionScript;
                        // The new version is one above the production version, so version 3 yields
                        // 4; the cast back to short is needed because the addition produces an
                        // int.
                        var newVersion = (short)(scriptFile.Version + 1);
                        var fRMetaInfoScriptFiles = new List<FR_MetaInfo_ScriptFiles>();
                        // The RFQ blob is always built on this path, while the query blob is only
                        // built when the posted solution is a Query.
                        var rfqBlob = AddScriptBlob(rfqScriptBlob);
                        if (updateSchemaPost.SolutionType == ReferenceSchemaType.Query)
                        {
                            qsqBlobProd = AddScriptBlob(updateSchemaPost.FileBlob);
                        }
                        var scriptId = scriptFile.ScriptId;
                        // Finds the RFQ meta info of the current production version, for example
                        // version 3, to reuse its file name and description; the new meta info
                        // entries themselves are created with newVersion.
                        var metaInfoFile = await iFileMetaInfoScriptFileRepository.
                            GetSingle(x => x.ScriptId == scriptFile.ScriptId && x.Version == scriptFile.Version
                            && x.BlobType == (int)BlobType.Rfq);
                        // When the production version has no RFQ meta info, the list stays empty
                        // and the new file info record is added without meta info entries, even
                        // though blobs were built above.
                        if (metaInfoFile != null)
                        {
                            if (updateSchemaPost.SolutionType == ReferenceSchemaType.Query)
                            {
                                // The query script meta info is created with newVersion.
                                var fRMetaInfoQueryScript = AddScriptMetaInfo(qsqBlobProd, newVersion, metaInfoFile.FileName,
                                    metaInfoFile.Description, scriptId, BlobType.Query);
                                fRMetaInfoScriptFiles.Add(fRMetaInfoQueryScript);
                            }
                            var fRMetaInfoRfqScript = AddScriptMetaInfo(rfqBlob, newVersion,
                                metaInfoFile.FileName, metaInfoFile.Description, scriptId, BlobType.Rfq);
                            fRMetaInfoScriptFiles.Add(fRMetaInfoRfqScript);
                        }

                        // The new record reuses the production ScriptId and SSID, so both versions
                        // share one ScriptId and differ by Version. It is only added to the
                        // repository here and is persisted by the save after the branches.
                        var fRFileInfoScriptFiles = AddScriptFileInfo(finxContext, fRMetaInfoScriptFiles, schemaInfo,
                            scriptFile.StoreId, scriptId, updateSchemaPost.SolutionType, scriptFile.SSID, newVersion);
                        iFileInfoScriptRepository.Add(fRFileInfoScriptFiles);
                    }
                    else if (draftScript != null)
                    {
                        // Draft path: the existing draft is updated instead of creating a new
                        // version, so its ScriptId and Version stay unchanged.
                        scriptFile = draftScript;
                        var schemaColumn = GetReferenceDataHiddenIdColumnForModel(updateSchemaPost.ReferenceSchema);
                        if (schemaColumn != null)
                            updateSchemaPost.ReferenceSchema.Add(schemaColumn);
                        newSchemaPost.ScriptId = scriptFile.ScriptId;
                        newSchemaPost.ReferenceSchema = updateSchemaPost.ReferenceSchema;
                        var scriptProps = GetScriptProps("Query", scriptFile.FileName, "", "Manual", "Blob");
                        var jsonSring = Newtonsoft.Json.JsonConvert.SerializeObject(updateSchemaPost.ReferenceSchema);
                        var response = iIntegrationServerSchemaService.CreateRFQFile(newSchemaPost, scriptProps, jsonSring);
                        // The draft's existing RFQ entry is located by blob type so its content
                        // can be overwritten in place with the new RFQ output.
                        var rfqBlob = scriptFile.ScriptFiles.FirstOrDefault(x => x.BlobType == (int)BlobType.Rfq);

                        if (updateSchemaPost.SolutionType == ReferenceSchemaType.Query)
                        {
                            // For Query solutions, the stored query blob content is replaced with
                            // the posted file blob.
                            var qsqBlob = scriptFile.ScriptFiles.FirstOrDefault(x => x.BlobType == (int)BlobType.Query);
                            qsqBlob.FR_FileBlob_ScriptFiles.FileContent = updateSchemaPost.FileBlob;
                        }
                        rfqBlob.FR_FileBlob_ScriptFiles.FileContent = response.Result.ReferenceDataFileBlob;
                        // The current column list is captured before the navigation collection is
                        // replaced, so stored columns can still be matched by name in the loop.
                        var dataStoreSchemaColumns = draftScript.FR_FileInfo_ReferenceSchemaInfo;
                        scriptFile.ModifiedDate = DateTime.UtcNow;
                        scriptFile.ModifiedBy = finxContext.LoggedInUserId.Value;
                        scriptFile.IsLatest = false;
                        scriptFile.IsLatestPublishedRefernceSolution = true;
                        // The column collection is rebuilt from the posted schema: matching
                        // columns are updated and kept, new names get new rows, and stored columns
                        // absent from the post are left out. For example, stored A and B with
                        // posted A and C yields A updated, C created and B not included.
                        scriptFile.FR_FileInfo_ReferenceSchemaInfo = new List<FR_FileInfo_ReferenceSchemaInfo>();
                        foreach (var item in updateSchemaPost.ReferenceSchema)
                        {
                            // Columns are matched by exact FieldName, and the first match is the
                            // one updated.
                            var existingDataStoreColumn = dataStoreSchemaColumns
                                                .FirstOrDefault(x => x.FieldName == item.FieldName);
                            if (existingDataStoreColumn != null)
                            {
                                existingDataStoreColumn.FieldLength = item.FieldLength;
                                existingDataStoreColumn.FieldType = item.FieldType;
                                existingDataStoreColumn.AllowNulls = item.AllowNulls;
                                existingDataStoreColumn.ModifiedBy = finxContext.LoggedInUserId.Value;
                                existingDataStoreColumn.ModifiedDate = DateTime.UtcNow;
                                existingDataStoreColumn.FieldName = item.FieldName;
                                existingDataStoreColumn.MappedTo = item.MappedTo;
                                existingDataStoreColumn.CalculatedColumn = item.CalculatedColumn;
                                // IsVisible and IsReadOnly are nullable in the model. When a
                                // column leaves them unset, the stored values are kept.
                                existingDataStoreColumn.IsVisible = item.IsVisible ?? existingDataStoreColumn.IsVisible;
                                existingDataStoreColumn.IsReadOnly = item.IsReadOnly ?? existingDataStoreColumn.IsReadOnly;
                                existingDataStoreColumn.FieldFormula = item.FieldFormula;
                            }
                            else
                            {
                                // A posted column with no stored match gets a fresh Id and the
                                // draft's ScriptId; its CreatedDate is copied from the draft
                                // record rather than set to the current time.
                                existingDataStoreColumn = new FR_FileInfo_ReferenceSchemaInfo
                                {
                                    Id = Guid.NewGuid(),
                                    ScriptId = scriptFile.ScriptId,
                                    FieldLength = item.FieldLength,
                                    FieldType = item.FieldType,
                                    AllowNulls = item.AllowNulls,
                                    MappedTo = item.MappedTo,
                                    ModifiedBy = finxContext.LoggedInUserId.Value,
                                    ModifiedDate = DateTime.UtcNow,
                                    CreatedBy = finxContext.LoggedInUserId.Value,
                                    CreatedDate = scriptFile.CreatedDate,
                                    FieldName = item.FieldName,
                                    CalculatedColumn = item.CalculatedColumn,
                                    IsVisible = item.IsVisible.Value,
                                    IsReadOnly = item.IsReadOnly.Value,
                                    FieldFormula = item.FieldFormula
                                };
                            }
                            // Both updated and newly created columns go into the fresh collection,
                            // which becomes the draft's full column set.
                            scriptFile.FR_FileInfo_ReferenceSchemaInfo.Add(existingDataStoreColumn);
                        }
                    }
                    serviceResponse.Result = true;
                    serviceResponse.ResponseStatus = ResponseStatus.Success;

                    // One save commits whichever branch ran: the added version record or the
                    // in-place draft changes.
                    await iFileInfoScriptRepository.SaveChangesAsync();
                }
                else
                {
                    // No record with this name exists in the library, so nothing is saved and the
                    // response is returned early.
                    serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                    serviceResponse.Result = false;
                    Logger.LogError("Solution_NOT_FOUND", $"Solution {name} does not exists");
                    return serviceResponse;
                }


            }
            catch (Exception ex)
            {
                // The response is filled with the error, but the exception is rethrown, so callers
                // receive the exception rather than this response.
                serviceResponse.ResponseStatus = ResponseStatus.InternalServerError;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel { Message = ex.Message });
                Logger.LogError($"Exception occured while updating the solution: ", ex.ToString());
                throw;
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Returns the DataStoreSolutionSchemaColums for element type
        /// </summary>
        /// <param name="schemaColumns"></param>
        /// <returns></returns>
        public DataSourceSchemaColumns GetReferenceDataHiddenIdColumnForModel(List<DataSourceSchemaColumns> schemaColumns)
        {
            // Builds the hidden identifier column added to posted schemas: a non-nullable BigInt
            // named R_H_ID that is invisible, read-only and not calculated, with an empty formula.
            // Its MappedTo value comes from GetMappedColumnForReferenceIdColumn applied to the
            // existing columns. A new instance is returned on each call, never null.
            DataSourceSchemaColumns dataStoreColumn;
            var mappedTo = GetMappedColumnForReferenceIdColumn(schemaColumns);
            dataStoreColumn = new DataSourceSchemaColumns
            {
                FieldType = "BigInt",
                AllowNulls = false,
                MappedTo = mappedTo,
                FieldName = "R_H_ID",
                IsVisible = false,
                IsReadOnly = true,
                CalculatedColumn = false,
                FieldFormula = ""
            };
            return dataStoreColumn;
        }

        /// <summary>
        /// Returns the DataStoreSolutionSchemaColums for entity
        /// </summary>
        /// <param name="scriptFile"></param>
        /// <param name="schemaColumns"></param>
        /// <returns></returns>
        public FR_FileInfo_ReferenceSchemaInfo GetReferenceDataHiddenIdColumnForEntity(
                FR_FileInfo_ScriptFiles scriptFile, List<FR_FileInfo_ReferenceSchemaInfo> schemaColumns)
        {
            return null;
        }


        /// <summary>
        /// Creates version 1 of a new solution in the given library. A name already used there for
        /// the current tenant and teamspace returns DuplicateError, and a missing library returns
        /// NotFound; otherwise the file info record with its meta info and blobs is added and
        /// saved, and Created with true is returned.
        /// </summary>
        public async Task<ServiceResponse<object>> CreateSolution(DataStoreSolutionPost soultionSchema, Guid libraryId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<object>()
            {
                ResponseStatus = ResponseStatus.ValidationFailed
            };
            try
            {
                var scriptProps = new XDocument();
                var jsonSring = string.Empty;
                DownloadSchemaOutputmodel outputModel = null;
                FR_MetaInfo_ScriptFiles fR_MetaInfo_queryScript = null;
                // One new ScriptId is shared by the file info record and each meta info entry
                // created below.
                var scriptId = Guid.NewGuid();
                // The duplicate check compares the trimmed posted name against stored file names
                // within the same library, teamspace and tenant.
                var isExist = await iFileInfoScriptRepository.GetSingle(x => x.FileName == soultionSchema.Name.Trim()
                && x.StoreId == libraryId && x.TeamspaceId == finxContext.TeamspaceId && x.TenantId == finxContext.TenantId);
                if (isExist != null)
                {
                    if (Logger.IsEnabled(LogLevel.Information))
                    {
                        Logger.LogInformation("Solution with name " + soultionSchema.Name + " is not null");
                        Logger.LogInformation("Solution Name " + soultionSchema.Name + " already exists under LibraryId ");
                        Logger.LogInformation("Setting the Response Status to Conflict");
                    }
                    serviceResponse.AddError("SolutionName_Duplicate", "Solution Name " + soultionSchema.Name + " already exists under LibraryId "
                        + libraryId.ToString());
                    serviceResponse.ResponseStatus = ResponseStatus.DuplicateError;
                    Logger.LogError("Solution Name " + soultionSchema.Name + " already exists under TenantId ");
                    return serviceResponse;
                }
                // The hidden R_H_ID column is appended before serialization, so it is part of both
                // the RFQ file and the stored schema.
                var schemaColumn = GetReferenceDataHiddenIdColumnForModel(soultionSchema.ReferenceSchema);
                if (schemaColumn != null)
                    soultionSchema.ReferenceSchema.Add(schemaColumn);
                // Query solutions use SapDownload properties with the result file name and also
                // store the posted query blob as version-1 Query meta info. Manual and
                // ExcelTemplate solutions use Query and Manual properties with the solution name
                // and store no query blob.
                if (soultionSchema.SolutionType == ReferenceSchemaType.Query)
                {
                    Logger.LogDebug("Creating solution from query script");
                    scriptProps = GetScriptProps("SapDownload", soultionSchema.ResultFileName, soultionSchema.Description, "Query", "Blob");
                    jsonSring = Newtonsoft.Json.JsonConvert.SerializeObject(soultionSchema.ReferenceSchema);
                    outputModel = iIntegrationServerSchemaService.CreateRFQFile(soultionSchema, scriptProps, jsonSring).Result;
                    Logger.LogDebug("RFQ file created from the schema");
                    var qsqBlob = AddScriptBlob(soultionSchema.FileBlob);
                    fR_MetaInfo_queryScript = AddScriptMetaInfo(qsqBlob, 1, soultionSchema.Name, soultionSchema.Description,
                        scriptId, BlobType.Query);
                }
                else if (soultionSchema.SolutionType == ReferenceSchemaType.Manual || soultionSchema.SolutionType == ReferenceSchemaType.ExcelTemplate)
                {
                    Logger.LogDebug("Creating solution from excel template/Manually");
                    scriptProps = GetScriptProps("Query", soultionSchema.Name, soultionSchema.Description, "Manual", "Blob");
                    jsonSring = Newtonsoft.Json.JsonConvert.SerializeObject(soultionSchema.ReferenceSchema);
                    outputModel = iIntegrationServerSchemaService.CreateRFQFile(soultionSchema, scriptProps, jsonSring).Result;
                    Logger.LogDebug("RFQ file created from the schema");
                }
                var fRMetaInfoScriptFiles = new List<FR_MetaInfo_ScriptFiles>();

                // outputModel is null only when the solution type matched neither branch above, in
                // which case no RFQ meta info is created.
                if (outputModel != null)
                {
                    var rfqBlob = AddScriptBlob(outputModel.ReferenceDataFileBlob);
                    var fRMetaInfoRfqScript = AddScriptMetaInfo(rfqBlob, 1, soultionSchema.Name,
                           soultionSchema.Description, scriptId, BlobType.Rfq);
                    fRMetaInfoScriptFiles.Add(fRMetaInfoRfqScript);
                }
                // The RFQ entry is added first and the query entry second, so the list order is
                // RFQ then Query when both exist.
                if (fR_MetaInfo_queryScript != null)
                    fRMetaInfoScriptFiles.Add(fR_MetaInfo_queryScript);

                // The library's ChildSSID is stored on the new record. If the library is not
                // found, no record is added and NotFound is returned.
                var lib = await libraryRepository.GetSingle(x => x.id == libraryId);
                if (lib != null)
                {
                    FR_FileInfo_ScriptFiles fR_FileInfo_ScriptFiles;
                    // The stored solution type follows the posted type, and any type other than
                    // Query or ExcelTemplate is recorded as Manual.
                    if (soultionSchema.SolutionType == ReferenceSchemaType.Query)
                    {
                        fR_FileInfo_ScriptFiles = AddScriptFileInfo(finxContext, fRMetaInfoScriptFiles, soultionSchema, libraryId, scriptId,
                            ReferenceSchemaType.Query, lib.ChildSSID, 1);
                    }
                    else if (soultionSchema.SolutionType == ReferenceSchemaType.ExcelTemplate)
                    {
                        fR_FileInfo_ScriptFiles = AddScriptFileInfo(finxContext, fRMetaInfoScriptFiles, soultionSchema, libraryId, scriptId,
                            ReferenceSchemaType.ExcelTemplate, lib.ChildSSID, (short)1);
                    }
                    else
                    {
                        fR_FileInfo_ScriptFiles = AddScriptFileInfo(finxContext, fRMetaInfoScriptFiles, soultionSchema, libraryId, scriptId,
                            ReferenceSchemaType.Manual, lib.ChildSSID, 1);
                    }

                    iFileInfoScriptRepository.Add(fR_FileInfo_ScriptFiles);
                }
                else
                {
                    // Returning here skips SaveChangesAsync, so the blobs and meta info built
                    // above are not persisted even though the RFQ file was already generated.
                    serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                    serviceResponse.Result = false;
                    return serviceResponse;
                }
                // Nothing is written before this save, since both the duplicate and library checks
                // return before it.
                await iFileInfoScriptRepository.SaveChangesAsync();
                serviceResponse.ResponseStatus = ResponseStatus.Created;
                serviceResponse.Result = true;
            }
            catch (Exception ex)
            {
                // The response is filled with the error, but the rethrow means callers receive the
                // exception instead of this response.
                serviceResponse.ResponseStatus = ResponseStatus.InternalServerError;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel { Message = ex.Message });
                Logger.LogError($"Exception occured while creating the solution: ", ex.ToString());
                Logger.LogDebug("ExitingCreateSolution");
                throw;
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;

        }

    }
}
