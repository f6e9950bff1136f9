/*
 * Deletes data items by first checking that an active, latest script record exists for the
 * solution, library and current teamspace. It then marks the given items for deletion, logs that,
 * and saves the changes. Each failure path returns NotFound rather than throwing.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : INewDataItemService
    {
        #region Public Methods
        public async Task<ServiceResponse<bool>> DeleteDataFiles(Guid[] DataItemIds, Guid libraryId, Guid SolutionId)
        {
            var response = new ServiceResponse<bool>();
            var IdArray = new StringBuilder();

            // The lookup also filters on the teamspace from finxContext, so ids that belong to
            // another teamspace find no match.
            var ScriptFile = await fileInfoScriptRepository.GetSingle(x =>
                   x.ScriptId == SolutionId && x.StoreId == libraryId && x.TeamspaceId == finxContext.TeamspaceId &&
                   x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active);

            // An empty id array is handled like a missing script: zero ids never reach
            // MarkForDeletion and return NotFound.
            if (ScriptFile != null && DataItemIds.Length > 0)
            {

                bool markedDeleted = await MarkForDeletion(DataItemIds);
                if (!markedDeleted)
                {
                    response.ResponseStatus = ResponseStatus.NotFound;
                    return response;
                }
                // Logging and saving run only after marking succeeds, and SaveChangesAsync is
                // awaited last.
                await LogMarkForDeletion(DataItemIds.ToList());
                await fileInfoDataFileRepository.SaveChangesAsync();
                // Success is set only when markedDeleted is true.
                response.ResponseStatus = ResponseStatus.Success;


            }
            else
            {
                response.ResponseStatus = ResponseStatus.NotFound;
            }

            return response;
        }
        
       
        #endregion
    }
}
