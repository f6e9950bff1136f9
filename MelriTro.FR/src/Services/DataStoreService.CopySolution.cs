/*
 * Copies a stored reference-data solution into a new solution in the given library. It loads the
 * latest script-file record that matches the caller's teamspace and tenant, the library id and the
 * requested solution id. Each of that record's script files has its blob content added again and
 * gets new meta info under one freshly generated solution id. These are combined with the source's
 * scope, schema type, SSID and reference schema columns, plus the caller's name, category and
 * description, into a new file-info record that is saved.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Unity;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Extensions;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;

namespace MelriTro.FR.Services
{
    public partial class DataStoreService : IDataStoreService
    {
        public async Task<ServiceResponse<bool>> CopyReferenceDataSolution(ReferenceDataCopySolutionPost publishSchema, Guid libraryId)
        {
            Logger.LogDebug($"Entering");
            // Starts as BadRequest so the early return for a missing solution id reports that
            // status without further changes.
            ServiceResponse<bool> response = new ServiceResponse<bool>
            {
                ResponseStatus = ResponseStatus.BadRequest
            };

            if (string.IsNullOrEmpty(publishSchema.SolutionId))
            {
                Logger.LogInformation($"Solution id is null");
                Logger.LogDebug($"Exiting");
                response.AddError("Soluiton_ID_Missing", "Soluiton_ID_Missing");
                return response;
            }

            // The Guid constructor throws FormatException for a non-empty id that is not a valid
            // GUID, and nothing here catches it.
            Guid solutionGuid = new Guid(publishSchema.SolutionId);
            // IsLatest limits the match to the current version of the source solution, and the
            // teamspace and tenant filters keep the lookup within the caller's context.
            var fileInfoProperty = await iFileInfoScriptRepository.GetSingle(x =>
              x.TeamspaceId == finxContext.TeamspaceId && x.TenantId == finxContext.TenantId
              && x.StoreId == libraryId && x.ScriptId == solutionGuid && x.IsLatest);

            if (fileInfoProperty != null)
            {
                List<FR_MetaInfo_ScriptFiles> metaScriptFiles = new List<FR_MetaInfo_ScriptFiles>();
                // This one id is shared by every copied script's meta info and by the new
                // file-info record, so they all link to the copy rather than to the source.
                Guid newScriptSolutionId = Guid.NewGuid();

                List<DataSourceSchemaColumns> referenceSchemaColumns = new List<DataSourceSchemaColumns>();
                referenceSchemaColumns.AddRange(GetReferenceSchemaColumnsFromSolution(fileInfoProperty.FR_FileInfo_ReferenceSchemaInfo, false));

                var dataStoreSolutionPost = new DataStoreSolutionPost
                {
                    Scope = fileInfoProperty.Scope,
                    Category = publishSchema.SchemaCategory,
                    Description = publishSchema.SchemaDescription,
                    Name = publishSchema.SchemaName,
                    ReferenceSchema = referenceSchemaColumns
                };

                // A source with no script files still produces a new file-info record, with an
                // empty meta list.
                foreach (var fileScript in fileInfoProperty.ScriptFiles)
                {
                    var script_id = AddScriptBlob(fileScript.FR_FileBlob_ScriptFiles.FileContent);
                    var fr_meta_script_files = AddScriptMetaInfo(script_id, 1, publishSchema.SchemaName, publishSchema.SchemaDescription, newScriptSolutionId, (BlobType)fileScript.BlobType);
                    metaScriptFiles.Add(fr_meta_script_files);
                }

                var fr_file_dataStoreSolution = AddScriptFileInfo(finxContext, metaScriptFiles, dataStoreSolutionPost, libraryId, newScriptSolutionId, (ReferenceSchemaType)fileInfoProperty.ReferenceSchemaType, fileInfoProperty.SSID, 1);

                // Success is set before saving; if SaveChangesAsync throws, the exception
                // propagates and this response is never returned.
                response.ResponseStatus = ResponseStatus.Success;

                iFileInfoScriptRepository.Add(fr_file_dataStoreSolution);
                await iFileInfoScriptRepository.SaveChangesAsync();
            }
            else
            {
                Logger.LogInformation($"Solution not found");
                response.ResponseStatus = ResponseStatus.NotFound;
                Logger.LogDebug($"Exiting");
                response.AddError("ScriptFile_NOT_FOUND", "ScriptFile_NOT_FOUND");
                return response;
            }
            Logger.LogDebug($"Exiting");

            return response;
        }
    }
}
