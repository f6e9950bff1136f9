/*
 * Checks whether a set of data items may be deleted from one library. The library must be active
 * and belong to the current tenant and teamspace. If it is found, the item ids are joined into a
 * comma-separated string and sent with the data-file item level to the script repository, and its
 * answer becomes the result. If not, the response is marked as failed and Result is left unset.
 */
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace MelriTro.FR.Services
{
    public partial class DataStoreService : IDataStoreService
    {
        public async Task<ServiceResponse<bool>> ValidateDeleteFile(Guid[] DataItemIds, Guid libraryId)
        {
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            StringBuilder str = new StringBuilder();
            // State Active limits the lookup to active libraries, and the tenant and teamspace match
            // keeps callers inside their own scope.
            var lib = libraryRepository.Get(x => x.id == libraryId
                                                 && x.TeamspaceId == finxContext.TeamspaceId
                                                 && x.TenantId == finxContext.TenantId
                                                 && x.State == (int)DAL.Entities.Constants.State.Active);
            if (lib != null)
            {
                // An empty id array leaves the string empty, and the repository is still called
                // with it.
                if (DataItemIds.Length > 0)
                {
                    // The first id is written without a comma, so ids A, B and C give "A,B,C" with
                    // no leading or trailing separator.
                    str = str.Append(DataItemIds[0]);
                    for (int i = 1; i < DataItemIds.Length; i++)
                    {
                        str = str.Append(",").Append(DataItemIds[i].ToString());
                    }
                }
                response.Result = await iFileInfoScriptRepository.ValidateDeleteItem(str.ToString(), Convert.ToInt32(ItemLevel.DataFile));
                response.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                response.ResponseStatus = ResponseStatus.Failure;
            }
            return response;
        }
    }
}
