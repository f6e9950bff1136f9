/*
 * Marks a set of solutions for deletion, after checking that the given library is active in the
 * caller's teamspace, and records an audit entry for them. Pending changes are committed only when
 * marking and auditing both report success; otherwise the response is BadRequest. The library id
 * serves only as a gate and is not passed on.
 */
using Microsoft.Extensions.Logging;
using Microsoft.OData.Edm;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices.FR;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MelriTro.FR.Services
{
    public partial class SolutionService : ISolutionService
    {
        public async Task<ServiceResponse<bool>> DeleteLibrary(Guid[] SolutionIDs, Guid libraryId)
        {
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            StringBuilder error = new StringBuilder();

            // Any id that is not active in the context's current teamspace yields null here, and
            // so BadRequest.
            FrLibrary library = await libraryRepository.GetSingle(x => x.id == libraryId && x.TeamspaceId == (Guid?)finxContext.TeamspaceId && x.State == (int?)DAL.Entities.Constants.State.Active);

            if (library != null && SolutionIDs.Length > 0)
            {

                // Changes are saved and OK is returned only when marking and auditing both succeed.
                bool isSpecNameValidationVerified = await MarkForDeletion(SolutionIDs);

                // This runs even when marking returned false, because both results are checked
                // only afterwards.
                bool isAuditTrailCreated = await LogMarkForDeletion(SolutionIDs.ToList());

                if (isSpecNameValidationVerified && isAuditTrailCreated)
                {
                    await iFileInfoScriptRepository.SaveChangesAsync();

                    serviceResponse.ResponseStatus = ResponseStatus.OK;
                }
                else
                {
                    serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                }
            }
            else
            {
                // Reached for an unknown or inactive library and for an empty ID array alike.
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
            }

            return serviceResponse;
        }
    }
}
