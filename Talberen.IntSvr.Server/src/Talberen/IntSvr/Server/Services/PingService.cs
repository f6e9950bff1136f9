/*
 * Answers heartbeat calls with fixed text and checks whether an SAP system can be reached.
 * TestSAPConnection builds a LogonInformation in one of two ways: from a stored connection looked
 * up by name plus the logged-in user's saved credentials, or from logon options sent in the
 * request. Any non-empty credential, language or Windows value in the request then replaces what
 * was built. The result is turned into an execution string by DataPreparator and passed to the
 * shared SapConnectionHandler, whose boolean answer becomes the response. Any exception along the
 * way becomes a failed response instead of being thrown.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Threading.Tasks;
using Talberen.Core.ServerHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
using Talberen.IntSvr.Business;
using Talberen.IntSvr.Business.DataPreparator;

namespace Talberen.IntSvr.Server.Services
{
    /// <summary>
    /// Service to perform the operations related to finx server heart beat. 
    /// </summary>
    public class PingService : IPingService
    {
        private readonly ISAPService iSAPService = null;
        private readonly ISAPCredentialsService sapCredsService = null;
        private readonly FinxContext finxContext = null;
        private readonly IEncryption encryption = null;
        #region Private Fields

        /// <summary>
        /// One handler is created per service instance and is used by every TestSAPConnection call
        /// on that instance.
        /// </summary>
        private SapConnectionHandler connectionHandler = new SapConnectionHandler();

        #endregion

        #region Public Properties
        /// <summary>
        /// Setting this swaps the handler that TestSAPConnection uses, so a different test
        /// implementation can be plugged in.
        /// </summary>
        public SapConnectionHandler ConnectionHandler
        {
            get { return connectionHandler; }
            set { connectionHandler = value; }
        } 
        #endregion

        public PingService(ISAPService SAPService, ISAPCredentialsService sapCredsService, FinxContext finxContext, IEncryption encryption)
        {
            iSAPService = SAPService;
            this.sapCredsService = sapCredsService;
            this.finxContext = finxContext; this.encryption = encryption;
        }

        #region Business Methods

        /// <summary>
        /// Returns the server version text
        /// </summary> 
        public async Task<ServiceResponse<string>> GetServerVersion()
        {
            var serviceResponse = new ServiceResponse<string>();
            // This response carries only Result; ResponseStatus is left at its default.
            serviceResponse.Result = "Finx Server 13.0";
            return serviceResponse;
        }

        /// <summary>
        /// Answers that the service is up.
        /// </summary>
        public async Task<ServiceResponse<string>> TestService()
        {
            var serviceResponse = new ServiceResponse<string>();
            serviceResponse.Result = "Finx Server is running";
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            return serviceResponse;
        }

        /// <summary>
        /// Test SAP connection
        /// </summary> 
        public async Task<ServiceResponse<bool>> TestSAPConnection(SAPServerConfigurationTestConnection sapServerConfiguration)
        {
            // Starts with default values; each path below sets both Result and ResponseStatus
            // before returning.
            ServiceResponse<bool> respose = new ServiceResponse<bool>();

            try
            {
                LogonInformation information = new LogonInformation();

                // The stored connection is used only when no inline options are sent and a name is
                // given. Any other request takes the else branch, which reads LogonOptions, so a
                // request with neither ends in the catch block as a failed test.
                if (sapServerConfiguration.LogonOptions == null && !string.IsNullOrEmpty(sapServerConfiguration.ConnectionName))
                {
                    var result = await iSAPService.GetByConnectionNameSAPAdmin(sapServerConfiguration.ConnectionName);
                    // If no stored connection matches, information keeps its defaults and only the
                    // request overrides below fill it.
                    if (result != null)
                    {
                        // LoggedInUserId.Value throws when no user is logged in; the catch block
                        // reports that as a failed test.
                        ServiceResponse<SapCredsGet> sapCredsDet = await sapCredsService.GetCredsByUserID(finxContext.LoggedInUserId.Value, sapServerConfiguration.ConnectionName);
                        SapCredsGet sapCreds = sapCredsDet?.Result;

                        // A null credentials response leaves sapCreds null, which is passed on
                        // unchanged.
                        information = DataPreparator.Instance.GetLogonInformation(result.Result, sapCreds);
                    }
                }
                else
                {
                    information.SapServerInformation.SystemNo = sapServerConfiguration.LogonOptions.InstanceNo;
                    information.SapServerInformation.ApplicationServerHost = sapServerConfiguration.LogonOptions.ApplicationServerHost;
                    information.SapServerInformation.Client = sapServerConfiguration.Client;
                    information.SapServerInformation.MsgLogonGroup = sapServerConfiguration.LogonOptions.LogonGroup;
                    information.SapServerInformation.MessageServerHost = sapServerConfiguration.LogonOptions.MessageServerHost;
                    information.SapServerInformation.MessageServerPort = sapServerConfiguration.LogonOptions.MessageServerPort;
                    // The enum's integer value is stored as the SSO type.
                    information.SapServerInformation.SSOType = Convert.ToInt32(sapServerConfiguration.AuthType);
                    information.SapServerInformation.SystemName = sapServerConfiguration.SystemId;

                    if (sapServerConfiguration.AuthType == EnumSapAuthType.ActivateSNC)
                    {
                        information.SapServerInformation.SSODetails.SNCQOP = sapServerConfiguration.AuthOptions.SNCQOP.ToString();
                        information.SapServerInformation.SSODetails.SNCPartnerName = sapServerConfiguration.AuthOptions.SNCName;
                        information.SapServerInformation.SSODetails.SNCWithUserPassword = sapServerConfiguration.AuthOptions.SNC_logon_with_user_password.ToString();
                        information.SapServerInformation.SSODetails.SNCMyName = sapServerConfiguration.AuthOptions.User;
                        // The SNC library path comes from application settings, not from the
                        // request.
                        information.SapServerInformation.SNCLibPath = ConfigurationManager.AppSettings["SNCLibPath"];
                    }
                    else if (sapServerConfiguration.AuthType == EnumSapAuthType.SAPEnterprisePortal)
                    {
                        // The enum is cast to byte so its number, not its name, is stored as text.
                        information.SapServerInformation.SSODetails.EpLogonUsing = ((byte)sapServerConfiguration.AuthOptions.EP_Logon_Using).ToString();
                        information.SapServerInformation.SSODetails.EpUrl = sapServerConfiguration.AuthOptions.EPURL;
                    }

                    if (sapServerConfiguration.AuthType == EnumSapAuthType.ActivateSNC || (sapServerConfiguration.AuthType == EnumSapAuthType.SAPEnterprisePortal && sapServerConfiguration.AuthOptions.EP_Logon_Using == EnumEPLogonUsing.SPNego))
                    {
                        information.WindowCreds.UserName = sapServerConfiguration.WinUsername != null ? $"{sapServerConfiguration.WinDomain}\\{sapServerConfiguration.WinUsername}" : null;
                        information.WindowCreds.Password =  (sapServerConfiguration.WinPassword != null) ? sapServerConfiguration.WinPassword : null;
                    }
                }

                // Each override keeps the earlier value unless the request supplies a non-empty
                // one, so a request can change only the password of a stored connection.
                information.ServerCredentials.UserName = !string.IsNullOrEmpty(sapServerConfiguration.UserName) ? sapServerConfiguration.UserName : information.ServerCredentials.UserName;
                information.ServerCredentials.Password = !string.IsNullOrEmpty(sapServerConfiguration.Password) ? sapServerConfiguration.Password : information.ServerCredentials.Password;

                information.SapServerInformation.SAPLogonLanguage = !string.IsNullOrEmpty(sapServerConfiguration.Language) ? sapServerConfiguration.Language : information.SapServerInformation.SAPLogonLanguage;
                information.WindowCreds.Domain = !string.IsNullOrEmpty(sapServerConfiguration.WinDomain) ? sapServerConfiguration.WinDomain : information.WindowCreds.Domain;
                // This runs on both paths, so a stored connection also gets the domain-qualified
                // Windows user when the request names one.
                information.WindowCreds.UserName = !string.IsNullOrEmpty(sapServerConfiguration.WinUsername) ? $"{ sapServerConfiguration.WinDomain}\\{sapServerConfiguration.WinUsername}" : information.WindowCreds.UserName;
                information.WindowCreds.Password = !string.IsNullOrEmpty(sapServerConfiguration.WinPassword) ? sapServerConfiguration.WinPassword : information.WindowCreds.Password;

                // Everything gathered above is serialized here; the two extra arguments are passed
                // as null.
                string executionInformation = DataPreparator.Instance.GetExecInfo(information, null, null);

                // The handler's boolean becomes the result; a false return still counts as a
                // successful call.
                respose.Result = connectionHandler.TestConnection(executionInformation);
                respose.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                // An exception from the lookup, the building steps or the test itself is reported
                // as Result false with status Failed and the error code "Test_Connection_Failed",
                // carrying the exception message.
                respose.Result = false;
                respose.ResponseStatus = ResponseStatus.Failed;
                respose.AddError("Test_Connection_Failed", ex.Message);
            }

            return respose;
        }
        #endregion
    }
}
