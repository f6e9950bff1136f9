/*
 * Builds host details for a host name: the name is echoed back, the authentication mode comes from
 * the AuthType app setting, and the model is wrapped in a SUCCESS response.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using System.Configuration;

namespace MelriTro.UG.Services
{
    public class HostDetailsService : IHostDetailsService
    {
        private readonly ILogger<HostDetailsService> logger;
        private readonly IHostDetailsRepository HostDetailsRepository = null; 
        public HostDetailsService(IHostDetailsRepository HostDetailsRepository,
            ILogger<HostDetailsService> logger)
        {
            this.HostDetailsRepository = HostDetailsRepository;
            this.logger = logger;
        }

        public async Task<ServiceResponse<HostDetailModel>> GetByHostName(string hostname)
        {
            ServiceResponse<HostDetailModel> response = new ServiceResponse<HostDetailModel>();
            HostDetailModel hostDetailModel = new HostDetailModel();
            hostDetailModel.HostName = hostname;
            // AppSettings returns null when the key is missing from the application's
            // configuration file.
            var AuthType = ConfigurationManager.AppSettings["AuthType"];
            // Uppercasing makes the match case-insensitive, so "windows" or "Windows" selects
            // WINDOWS, and a missing or empty setting also defaults to WINDOWS.
            if (string.IsNullOrEmpty(AuthType) || AuthType.ToUpperInvariant() == "WINDOWS")
            {
                hostDetailModel.AuthType = (short)enumAuthMode.WINDOWS;
            }
            else
            {
                // Any other value, such as "OAuth" or a misspelling, selects OAUTH.
                hostDetailModel.AuthType = (short)enumAuthMode.OAUTH;
            }

            response.ResponseStatus = ResponseStatus.SUCCESS;
            response.Result = hostDetailModel;
            return response;
            }
    }
}
