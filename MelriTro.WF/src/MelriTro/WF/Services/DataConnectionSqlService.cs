/*
 * Runs a SQL query against a configured external database and returns its rows as a DataTable.
 * GetSqlDataConnectionMarkup serves the form-load path and wraps the table with the connection
 * name. GetAsyncDataConnectionResult serves the on-demand filtered path and returns the table
 * directly. Both build a connection string from the Databases record, using a SQL login with the
 * decrypted stored password when AuthenticationType is 1, and the WIN mode with no user name or
 * password otherwise. When the type is 2, the query runs under a Windows token obtained for the
 * stored user, domain and decrypted password, and that token handle is then closed.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Xml;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Services;
using MelriTro.WF.Interfaces;
using MelriTro.WF.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.Workflow.Shared.Models.Forms;


namespace MelriTro.WF.Services
{
    public class DataConnectionSqlService : IDataConnectionSqlService
    {
        /// <summary>
        /// AuthenticationType codes read from the Databases record. Any other value gets a WIN
        /// connection string and no impersonation.
        /// </summary>
        private const int SqlAuthentication = 1;
        private const int WindowsUserAuthentication = 2;

        private readonly FinxContext _finxContext;
        private readonly ILogger<DataConnectionSqlService> _logger;
        private readonly IWFDataConnectionSql _dataConnectionDALLayer;
        private readonly IEncryption _encryption;

        public DataConnectionSqlService(FinxContext finxContext, ILogger<DataConnectionSqlService> logger,
            IWFDataConnectionSql dataConnectionDALLayer, IEncryption encryption)
        {
            _finxContext = finxContext;
            _dataConnectionDALLayer = dataConnectionDALLayer;
            _encryption = encryption;
            _logger = logger;
        }

        /// <summary>
        /// connectionName is only copied into the result so the caller can match it to its node.
        /// dataConnectionNode and currentNamespaceManager are not read here.
        /// </summary>
        public async Task<DataConnectionResult> GetSqlDataConnectionMarkup(Databases connectionDetails, string query, string connectionName, XmlNode dataConnectionNode, XmlNamespaceManager currentNamespaceManager)
        {
            _logger.LogDebug("Entering");
            DataTable result = null;
            if (connectionDetails == null)
            {
                _logger.LogError("DataConnection_NotFound");
                throw new WorkflowException("DataConnection_NotFound", "DataConnection_NotFound");
            }
            var connectionString = string.Empty;
           
            if (connectionDetails.AuthenticationType == SqlAuthentication)
            {
                connectionString = Utils.GetConnectionString(connectionDetails.ServerName,
                                                                "SQL",
                                                                connectionDetails.Username,
                                                                _encryption.DecryptString(connectionDetails.Password, SharedInfraConstants.EncryptionKey),
                                                                connectionDetails.DatabaseName); 
            }
            else
            {
                connectionString = Utils.GetConnectionString(connectionDetails.ServerName,
                                                                "WIN",
                                                               string.Empty,
                                                              string.Empty,
                                                                connectionDetails.DatabaseName);
            }
            // Type 2 reuses the WIN connection string built above and runs the query under the
            // stored Windows account.
            if (connectionDetails.AuthenticationType == WindowsUserAuthentication)
            {
                Impersonator oImpersonator = new Impersonator();

                var userToken = oImpersonator.GetWindowsTokenForImpersonation(connectionDetails.Username, _encryption.DecryptString(connectionDetails.Password, SharedInfraConstants.EncryptionKey), connectionDetails.Domain);
                // A zero token means no Windows logon token was obtained. This path then throws
                // Invalid_Login_Creds before any query runs.
                if (userToken != IntPtr.Zero)
                {
                    // Impersonation starts inside the Task.Run delegate, so it applies on the
                    // thread that actually runs the query.
                    await Task.Run(
                          () =>
                          {
                              try
                              {
                                  using (HostingEnvironment.Impersonate(userToken))
                                  {
                                      result = _dataConnectionDALLayer.GetSqlData(connectionString, query);
                                  }
                              }
                              catch
                              {
                                  throw;
                              }
                              finally
                              {
                                  // The token is closed whether or not the query succeeds, after
                                  // the impersonation scope has been disposed.
                                  Impersonator.CloseHandle(userToken);
                              }
                          });
                }
                else
                {
                    _logger.LogError("Login Credentials are invalid");
                    throw new WorkflowException("Invalid_Login_Creds", "Login Credentials are invalid");
                }
            }
            else
            {
                // The delegate assigns result, and the await completes it before result is read
                // below.
                await Task.Run(
                      () =>
                      {
                          result = _dataConnectionDALLayer.GetSqlData(connectionString, query);
                      });
            }
            _logger.LogDebug("Exiting");
            return new DataConnectionResult
            {
                DataConnectionName = connectionName,
                DataResult = result
            };
        }

        /// <summary>
        /// Runs on the calling thread and follows the same connection-string rules as
        /// GetSqlDataConnectionMarkup. For type 2, a zero token throws nothing here. The query is
        /// skipped and null is returned.
        /// </summary>
        public DataTable GetAsyncDataConnectionResult(Databases connectionDetails, string query)
        {
            _logger.LogDebug("Entering");
            if (connectionDetails == null)
            {
                _logger.LogError("DataConnection_NotFound");
                throw new WorkflowException("DataConnection_NotFound", "DataConnection_NotFound");
            }
            var connectionString = string.Empty;
            DataTable result = null;

            if (connectionDetails.AuthenticationType == SqlAuthentication)
            {
                connectionString = Utils.GetConnectionString(connectionDetails.ServerName,
                                                                "SQL",
                                                                connectionDetails.Username,
                                                                _encryption.DecryptString(connectionDetails.Password, SharedInfraConstants.EncryptionKey),
                                                                connectionDetails.DatabaseName);
            }
            else
            {
                connectionString = Utils.GetConnectionString(connectionDetails.ServerName,
                                                                "WIN",
                                                                string.Empty,
                                                               string.Empty,
                                                                connectionDetails.DatabaseName);
            }

            if (connectionDetails.AuthenticationType == WindowsUserAuthentication)
            {
                Impersonator oImpersonator = new Impersonator();

                var userToken = oImpersonator.GetWindowsTokenForImpersonation(connectionDetails.Username, _encryption.DecryptString(connectionDetails.Password, SharedInfraConstants.EncryptionKey), connectionDetails.Domain);
                if (userToken != IntPtr.Zero)
                {
                    try
                    {
                        // The impersonation scope covers only the query call. The handle is
                        // released in the finally block below, whether or not the query succeeds.
                        using (HostingEnvironment.Impersonate(userToken))
                        {
                            result = _dataConnectionDALLayer.GetSqlData(connectionString, query);
                        }
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        Impersonator.CloseHandle(userToken);
                    }
                }
            }
            else
            {
                result = _dataConnectionDALLayer.GetSqlData(connectionString, query);
            }
            _logger.LogDebug("Exiting");
            return result;
        }
    }
}
