/*
 * Two async service operations on a solution's script data. The first loads the latest active
 * script record for a teamspace, library and solution, merges caller-supplied display settings
 * into the promoted-property JSON stored on it, and saves it. The second runs stored procedures to
 * read the logged-in user's permissions on a solution and, if asked, on its library, returning
 * them in a dictionary keyed by scope. Both report Success with a result, or NotFound with an
 * error code.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Extensions;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using ResponseStatus = MelriTro.SharedInfra.ResponseStatus;

namespace MelriTro.FR.Services
{
    public partial class SolutionService : ISolutionService
    {
        /// <summary>
        /// Updates the Custom Properties for a Permissioned User of a Solution
        /// </summary>
        /// <param name="finxContext">An instance of the FinxContext - Client Information Strings</param>
        /// <param name="LibraryId">Guid instance of a Library ID</param>
        /// <param name="SolutionId">Guid instance of a Solution ID</param>
        /// <param name="pPFProperties">Collection of property promotion fields</param>
        /// <returns>Returns a service response for PutPropertyPromotion</returns>
        public async Task<ServiceResponse<List<PutPPF>>> UpdateCustomFields(FinxContext finxContext, Guid LibraryId, Guid SolutionId, List<PutPPF> pPFProperties)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<List<PutPPF>> serviceResponse = new ServiceResponse<List<PutPPF>>();

            // TeamspaceId is read with .Value, so a context without a teamspace throws here before
            // any lookup.
            FR_FileInfo_ScriptFiles scriptFiles = await this.iFileInfoScriptRepository.GetSingle(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.StoreId == LibraryId && x.ScriptId == SolutionId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active);
            if (scriptFiles != null)
            {
                var ExistingProp = JsonConvert.DeserializeObject<List<PropertyPromotionFields>>(scriptFiles.PropertyPromotionMetadata);

                foreach (var prop in pPFProperties)
                {
                    // Entries are matched on RuntimeId: each stored entry with that id gets the
                    // new values, and submitted entries with no match are ignored rather than
                    // added. If two submitted entries share an id, the later one wins. Only
                    // displayContent and displayTask are copied; a submitted sync value is not
                    // applied.
                    foreach (var item in ExistingProp.Where(x => x.RuntimeId == prop.RuntimeId))
                    {
                        item.displayContent = prop.displayContent;
                        item.displayTask = prop.displayTask;
                    }
                }
                // The whole list is re-serialized over the old JSON, and the entity from GetSingle
                // is stamped and saved in place.
                scriptFiles.PropertyPromotionMetadata = JsonConvert.SerializeObject(ExistingProp);
                scriptFiles.ModifiedBy = finxContext.LoggedInUserId;
                scriptFiles.ModifiedDate = DateTime.UtcNow;
                await this.iFileInfoScriptRepository.SaveChangesAsync();
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                // The response holds the full stored list, not just the submitted entries. For
                // example, with stored A and B and submitted A and C, it returns A updated and B
                // unchanged, and C is dropped.
                var UpdatedFields = ExistingProp.Select(x => new PutPPF
                {
                    displayContent = x.displayContent,
                    displayTask = x.displayTask,
                    RuntimeId = x.RuntimeId,
                    sync = x.sync
                }).ToList();
                serviceResponse.Result = UpdatedFields;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Solution_NOT_FOUND", "Script File does not exists");
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Get To Get Permissions If any Permission for a associated Solution
        /// </summary>
        public async Task<ServiceResponse<Dictionary<string, SolutionPermissionModel>>> GetUserSolutionPermissionPermissionsAsync(FinxContext finxContext, Guid StoreId, Guid SolutionId, bool ProvideLibPerm)
        {
            this.Logger.LogDebug("Entering");
            var response = new ServiceResponse<Dictionary<string, SolutionPermissionModel>>();

            // Four parameters scope the search to the caller's teamspace, library, solution and
            // user id as principal.
            string procedureName = "[dbo].[Proc_FinxSearchSolutionPermissions]";
            var param = new SqlParameter[] {
                                  new SqlParameter("@TeamspaceId",finxContext.TeamspaceId),
                                  new SqlParameter("@LibraryId",StoreId),
                                  new SqlParameter("@SolutionId",SolutionId),
                                  new SqlParameter("@PrincipalId",finxContext.LoggedInUserId)
              };
            List<SolutionPermissionModel> SolPerms = await this.iFileInfoScriptRepository.ExecuteReaderCommand<SolutionPermissionModel>(storedProcedureName: procedureName, prm: param);
            // The library query runs only when the solution query returns rows, so an empty
            // solution result is NotFound even if library permissions exist.
            if (SolPerms.Any())
            {
                Dictionary<string, SolutionPermissionModel> Dic = new Dictionary<string, SolutionPermissionModel>();
                if (ProvideLibPerm)
                {
                    // procedureName is reused for the second procedure, which is filtered by
                    // teamspace and library only, not by user.
                    procedureName = "[dbo].[Proc_FinxGetLibraryPermission]";
                    var param2 = new SqlParameter[] {
                                  new SqlParameter("@TeamspaceId",finxContext.TeamspaceId),
                                  new SqlParameter("@LibraryId",StoreId)
              };
                    List<SolutionPermissionModel> LibPerms = await this.iFileInfoScriptRepository.ExecuteReaderCommand<SolutionPermissionModel>(storedProcedureName: procedureName, prm: param2);
                    if (LibPerms.Any()) {
                        // The "LibraryPermission" key appears only when ProvideLibPerm is true and
                        // rows come back, and only the first row is kept.
                        Dic.Add("LibraryPermission", LibPerms.FirstOrDefault());
                    }
                }                
                // On success the "Solution" key is always present, holding just the first returned
                // row.
                Dic.Add("Solution", SolPerms.FirstOrDefault());
                response.Result = Dic;
                response.ResponseStatus=ResponseStatus.Success;
            }
            else
            {
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("Not_Found", "No Effective Permission found for UserId in the specific LibraryId");
            }
            
            this.Logger.LogDebug("Exiting");
            // The response is already built, so Task.Run only wraps that same object in a
            // completed task.
            return await Task.Run(()=> response);
        }
    }
}
