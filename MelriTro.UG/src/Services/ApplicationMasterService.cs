/*
 * Looks up one application-wide parameter by key through the injected repository. It returns the
 * parameter, mapped to GetApplicationMasterModel, inside a ServiceResponse with status OK, or a
 * NotFound response carrying an error when no row matches.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Data.Entity;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.DAL;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// Application Param Master Service to get application global variable values
    /// </summary>
    public class ApplicationMasterService : IApplicationMasterService
    {
        private readonly ILogger<ApplicationMasterService> Logger;
        private readonly IApplicationMasterRepository applicationMasterDal = null;
        private readonly FinxContext finxContext = null;

        /// <summary>
        /// The arguments are stored without null checks, so a null repository or logger surfaces
        /// only when GetApplicationMasterByKey runs.
        /// </summary>
        public ApplicationMasterService(IApplicationMasterRepository appMastertDal, FinxContext finxContext, ILogger<ApplicationMasterService> Logger)
        {
            this.applicationMasterDal = appMastertDal;
            this.finxContext = finxContext;
            this.Logger = Logger;
        }

        /// <summary>
        /// Get the default value of an Application global param by its key
        /// </summary>
        /// <param name="key">Key of the global param</param>
        /// <returns>The global param, or a not found response</returns>
        public async Task<ServiceResponse<GetApplicationMasterModel>> GetApplicationMasterByKey(string key)
        {
            Logger.LogDebug("Get app master default by key start executing");
            var serviceResponse = new ServiceResponse<GetApplicationMasterModel>();

            // SingleOrDefaultAsync yields null when no row has the key and throws when more than
            // one does, so each key must match at most one row.
            var response = await this.applicationMasterDal.Get(x => x.Key.Equals(key)).SingleOrDefaultAsync();
            // A missing key is reported through the response instead of an exception, with the
            // same text used as error code and message; the closing debug log is skipped on this
            // path.
            if (response == null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("No_Defaults_Found", "No_Defaults_Found");
                return serviceResponse;
            }

            // The conversion uses the static mapper held by UGMap rather than an injected one.
            GetApplicationMasterModel defaults = UGMap.mapper.Map<ApplicationMaster, GetApplicationMasterModel>(response);

            serviceResponse.ResponseStatus = ResponseStatus.OK;
            serviceResponse.Result = defaults;
            Logger.LogDebug("Get app master finished executing");
            return serviceResponse;
        }
    }
}
