/*
 * Manages database connection definitions: listing, adding, updating and deleting them, reading
 * their tables and columns, and testing whether a definition can actually connect. Most public
 * methods log entry and exit, hand the work to the injected database connection manager, and
 * return its ServiceResponse as it comes back. TestConnection holds most of the class's own logic.
 * It builds a connection string from the model's server, database and credentials, chooses SQL
 * login, impersonated Windows identity or the process's integrated security, and turns any open
 * failure into an Error response instead of letting the exception escape. Private helpers read
 * schema collections over SqlConnection and build JSON audit snapshots of connection records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using Newtonsoft.Json;

namespace MelriTro.UG.Services
{
    public class ConnectionService:IConnectionsService
    {
        /// <summary>
        /// Receives the Entering/Exiting debug traces around each delegated call and the
        /// informational messages that name the connection being created, updated or examined.
        /// </summary>
        private readonly ILogger<ConnectionService> logger;

        // Instance of connection repository
        readonly IConnectionRepository conRepository = null;
        readonly FinxContext finxContext = null;
        IEncryption encryption = null;
        readonly IAuditLog auditLogger = null;

        /// <summary>
        /// Used by TestConnection to get a Windows token from the model's username, password and
        /// domain, and to run the connection test under that identity.
        /// </summary>
        IImpersonator impersonator = null;
        /// <summary>
        /// Nearly every public method delegates here: listing, saving, deleting, schema lookups and
        /// the connection opening inside TestConnection all go through it.
        /// </summary>
        IDatabaseConnectionManager databaseConnectionManager = null;
        /// <summary>
        /// ConnectionService contructor which is initializes the object
        /// </summary>
        /// <param name="conRepository"></param>
        public ConnectionService(IConnectionRepository conRepository, FinxContext finxContext, ILogger<ConnectionService> logger, IEncryption encryption, IAuditLog auditLog, IImpersonator impersonator
            , IDatabaseConnectionManager databaseConnectionManager)
        {
            // Dependencies are stored as given, so a null one shows up only when a method first
            // uses it.
            this.conRepository = conRepository;
            this.finxContext = finxContext;
            this.logger = logger;
            this.encryption = encryption;
            this.auditLogger = auditLog;
            this.impersonator = impersonator;
            this.databaseConnectionManager = databaseConnectionManager;
        }

        #region Database Connection

        /// <summary>
        /// This service method used to get the list of connections from the database
        /// </summary>
        /// <returns>Returns a list of DatabaseModel containing connection</returns>
        public ServiceResponse<IQueryable<DatabaseModel>> GetDatabases()
        {
            logger.LogDebug("Entering");
            // The empty response created here is replaced by the manager's result, so status,
            // errors and data all come from the manager.
            ServiceResponse<IQueryable<DatabaseModel>> serviceResponse = new ServiceResponse<IQueryable<DatabaseModel>>();
            serviceResponse = databaseConnectionManager.GetDatabases();
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// This service method used to get the list of connections from the database used in Teamspace UI
        /// </summary>
        /// <returns>Returns a list of DatabaseModel containing connection</returns>
        public ServiceResponse<IQueryable<DatabaseModel>> GetDatabasesTeamspace()
        {
            logger.LogDebug("Entering");
            ServiceResponse<IQueryable<DatabaseModel>> serviceResponse = new ServiceResponse<IQueryable<DatabaseModel>>();
            // Same delegation as GetDatabases, but to the manager's Teamspace listing.
            serviceResponse = databaseConnectionManager.GetDatabasesTeamspace();
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// To insert a new connection 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<DatabaseModel>> AddDatabase(DatabaseModel data)
        {
            logger.LogDebug("Entering"); ServiceResponse<DatabaseModel> serviceResponse = new ServiceResponse<DatabaseModel>();
            serviceResponse = await databaseConnectionManager.AddDatabase(data);
            // The name is logged after the await, so the message appears whenever the manager call
            // completes without throwing, whatever status it returned.
            logger.LogInformation("Newly created Connection: " + data.ConnectionName);
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// To Update a exsting connection 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<DatabaseModel>> UpdateDatabase(DatabaseModel data)
        {
            logger.LogDebug("Entering"); ServiceResponse<DatabaseModel> serviceResponse = new ServiceResponse<DatabaseModel>();
            serviceResponse = await databaseConnectionManager.UpdateDatabase(data);
            // As with AddDatabase, this is logged once the awaited update returns, regardless of
            // the response status.
            logger.LogInformation("Updated Connection: " + data.ConnectionName);
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// To delete a Connection
        /// </summary>
        /// <param name="conName"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<bool>> DeleteDatabases(string[] conName)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            // If no connection name is supplied there is nothing to delete
            if (conName.Count() == 0)
            {
                // An empty array returns Success without calling the manager, and Result is left
                // as it was created. Callers must pass a non-null array, because Count() throws on
                // null.
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                return serviceResponse;
            }

            // All requested names go to the manager in one call, so one response covers the whole
            // batch.
            serviceResponse = await databaseConnectionManager.DeleteDatabases(conName);
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// To delete a Connection
        /// </summary>
        /// <param name="conName"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<bool>> DeleteDatabasesAtTeamspace(string[] conName)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            // If no connection name is supplied there is nothing to delete
            if (conName.Count() == 0)
            {
                // Same empty-array rule as DeleteDatabases: nothing is sent to the manager and
                // Success is returned.
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                return serviceResponse;
            }

            serviceResponse = await databaseConnectionManager.DeleteDatabasesAtTeamspace(conName);
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// To test the connection of particular connector
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ServiceResponse<bool> TestConnection(DatabaseModel data)
        {
            logger.LogDebug("Entering");
            // Each branch below either replaces this with the manager's response or marks it as
            // Error. If ConnectionType is none of SQL, OLEDB or ODBC, no branch runs and this
            // response is returned with Result false.
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();


            // Connection String with Connection Type = 1
            SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();
            // Server and database are set first because every SQL Server branch builds on them.
            // Null model values become empty strings, so the builder never receives null.
            connectionStringBuilder.DataSource = data.ServerName ?? string.Empty;
            connectionStringBuilder.InitialCatalog = data.DatabaseName ?? string.Empty;
            string connectionString = connectionStringBuilder.ConnectionString;
            // Becomes true only after OpenConnection returns without throwing. At the end it is
            // written into Result, overriding whatever Result the manager's response carried.
            bool isConnectionSuccessful = false;
            if (data.ConnectionType == (Int32)SqlConnectionType.SQL)
            {
                if (data.AuthenticationType == (int)SqlAuthenticationType.SQL)
                {
                    // With SQL login, the user and password go into the connection string itself.
                    connectionStringBuilder.UserID = data.Username ?? string.Empty;
                    connectionStringBuilder.Password = data.Password ?? string.Empty;
                    // ConnectionString is read again because the builder reflects only the keys
                    // set so far; the earlier string had no credentials.
                    connectionString = connectionStringBuilder.ConnectionString;
                    try
                    {
                        // Test connection string
                        serviceResponse = databaseConnectionManager.OpenConnection(connectionString, 1, false);
                        isConnectionSuccessful = true;
                    }
                    catch
                    {
                        // Any exception from opening becomes an Error response. For a connection
                        // named Sales the message reads "Test connection failed for Sales."
                        serviceResponse.ResponseStatus = ResponseStatus.Error;
                        serviceResponse.AddError("Test_Connection_Failed", string.Format("Test connection failed for {0}.", data.ConnectionName));
                        return serviceResponse;
                    }
                }
                else if (data.AuthenticationType == (int)SqlAuthenticationType.WindowsSpecific)
                {
                    logger.LogInformation("Testing connection for impersonation");
                    // For Windows-specific authentication the string uses integrated security. The
                    // identity comes from impersonating the model's username, password and domain,
                    // not from credentials in the string.
                    connectionStringBuilder.IntegratedSecurity = true;
                    connectionString = connectionStringBuilder.ConnectionString;
                    IntPtr winToken = impersonator.GetWindowsTokenForImpersonation(data.Username, data.Password, data.Domain);
                    // A zero handle means no token was obtained, so the else branch returns an
                    // error without trying to connect.
                    if (winToken != IntPtr.Zero)
                    {
                        
                        // The connection is opened inside the impersonation scope so that
                        // integrated security authenticates as the impersonated user. The third
                        // argument is true only on this path.
                        using (impersonator.Impersonate(winToken))
                        {
                            // The finally block closes the token handle whether the open succeeds
                            // or the catch returns early. It runs inside the using block, so the
                            // handle is closed before the impersonation scope is disposed.
                            try
                            {
                                try
                                {
                                    //For testing the connection after gettting the impersonation token
                                    serviceResponse = databaseConnectionManager.OpenConnection(connectionString, 1, true);
                                    isConnectionSuccessful = true;
                                }
                                catch (Exception ex)
                                {
                                    // The error code and message match the other branches.
                                    serviceResponse.ResponseStatus = ResponseStatus.Error;
                                    serviceResponse.AddError("Test_Connection_Failed", string.Format("Test connection failed for {0}.", data.ConnectionName));
                                    return serviceResponse;
                                }
                            }
                            finally
                            {
                                //Closing the handler for the winToken
                                Impersonator.CloseHandle(winToken);
                            }
                        }
                    }
                    else
                    {
                        // This path fails before any connection attempt, so the only trace of the
                        // cause is this log entry.
                        logger.LogError("Impersonation failed.");
                        serviceResponse.ResponseStatus = ResponseStatus.Error;
                        serviceResponse.AddError("Test_Connection_Failed", string.Format("Test connection failed for {0}.", data.ConnectionName));
                        return serviceResponse;
                    }
                }
                else
                {
                    // Integrated security under the service account
                    connectionStringBuilder.IntegratedSecurity = true;
                    // Any other authentication type falls here, including WindowsAppPool and a
                    // null AuthenticationType. It uses integrated security under the process's own
                    // identity, and the model's username and password are not used.
                    connectionString = connectionStringBuilder.ConnectionString;
                    try
                    {
                        // Test connection string
                        serviceResponse = databaseConnectionManager.OpenConnection(connectionString, 1, false);
                        isConnectionSuccessful = true;
                    }
                    catch
                    {
                        serviceResponse.ResponseStatus = ResponseStatus.Error;
                        serviceResponse.AddError("Test_Connection_Failed", string.Format("Test connection failed for {0}.", data.ConnectionName));
                        return serviceResponse;
                    }
                }
            }
            else if (data.ConnectionType == (Int32)SqlConnectionType.OLEDB || data.ConnectionType == (Int32)SqlConnectionType.ODBC)
            {
                // Check connection 
                try
                {
                    // Test connection
                    serviceResponse = databaseConnectionManager.OpenConnection(data.ConnectionString, data.ConnectionType, false);
                    isConnectionSuccessful = true;
                }
                catch
                {
                    // For OLEDB and ODBC, the stored ConnectionString is passed as is, together
                    // with the model's ConnectionType. Server, database and credential fields play
                    // no part in these tests, and a failure is reported the same way as in the SQL
                    // Server branches.
                    serviceResponse.ResponseStatus = ResponseStatus.Error;
                    serviceResponse.AddError("Test_Connection_Failed", string.Format("Test connection failed for {0}.", data.ConnectionName));
                    return serviceResponse;
                }
            }
            serviceResponse.Result = isConnectionSuccessful;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// This method will return the connection details
        /// </summary>
        /// <param name="connectionName"></param>
        /// <returns></returns>
        public async Task<Databases> GetConnectionDetails(string connectionName)
        {
           
            // Unlike the other reads, the manager's Databases entity comes back unwrapped, with no
            // ServiceResponse status or errors around it.
            logger.LogInformation("Get Connection Details for " + connectionName);

            return await databaseConnectionManager.GetConnectionDetails(connectionName);
        }

        /// <summary>
        /// To Return the all the table names of the particulare connection name supplied
        /// </summary>
        /// <param name="connectionName"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<List<string>>> GetDatabaseTableList(string connectionName)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<string>> serviceResponse = new ServiceResponse<List<string>>();
            // Only the connection name is passed; finding and opening that connection is left to
            // the manager.
            serviceResponse = await databaseConnectionManager.GetDatabaseTableList(connectionName);
            logger.LogDebug("Exiting");
            return serviceResponse;

        }

        /// <summary>
        /// To Return the all the column names of the particulare table name supplied
        /// </summary>
        /// <param name="connectionName"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<List<string>>> GetColumnList(string connectionName, string table)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<string>> serviceResponse = new ServiceResponse<List<string>>();
            // Column lookup is keyed by connection name plus table name, with no connection string
            // supplied by the caller.
            serviceResponse = await databaseConnectionManager.GetColumnList(connectionName, table);
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// To Reset the values of connection fields on change of connecion type.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private DatabaseModel ResetFieldValues(DatabaseModel data)
        {
            // The model is changed in place and the same instance is returned. SQL Server keeps
            // server, database and credentials but drops ConnectionString. Within that, SQL
            // authentication drops Domain, WindowsAppPool drops Domain, Username and Password, and
            // other authentication types such as WindowsSpecific keep all three. Any other
            // connection type keeps only ConnectionString and clears every SQL Server field,
            // including AuthenticationType.
            logger.LogDebug("Entering");
            // If SQL Server 
            if (data.ConnectionType == (Int32)SqlConnectionType.SQL)
            {
                data.ConnectionString = null;
                // On change of authentication type reset the fields 
                if (data.AuthenticationType == (Int32)SqlAuthenticationType.SQL)
                {
                    // SQL authentication needs no domain
                    data.Domain = null;
                }
                else if (data.AuthenticationType == (Int32)SqlAuthenticationType.WindowsAppPool)
                {
                    // Trusted connection uses no credentials
                    data.Domain = null;
                    data.Username = null;
                    data.Password = null;
                }
            }
            else
            {
                // For other than SQL Server connection type
                // Reset connection motheods which are not used
                data.AuthenticationType = null;
                data.DatabaseName = null;
                data.ServerName = null;
                data.Domain = null;
                data.Username = null;
                data.Password = null;
            }
            logger.LogDebug("Exiting");
            return data;
        }

        /// <summary>
        /// Opens the connection and adds names from the Tables and Views schema collections to the
        /// caller's set. The set is appended to, not cleared, so a name already present or found in
        /// both collections is kept once. Open or schema errors propagate to the caller, and the
        /// connection is disposed when the using block exits.
        /// </summary>
        private void GetTableNameUsingConnectionSting(string connectionName, HashSet<string> retSet, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                // Get the Tables
                DataTable schemaTable = conn.GetSchema("Tables");

                foreach (DataRow row in schemaTable.Rows)
                {
                    retSet.Add(row.Field<string>("table_name"));
                }

                // Get the Views
                schemaTable = conn.GetSchema("Views");

                foreach (DataRow row in schemaTable.Rows)
                {
                    retSet.Add(row.Field<string>("table_name"));
                }
                logger.LogInformation("Returning the tables/views present in the Database with Connection Name : " + connectionName); 
            }
        }

        /// <summary>
        /// Appends the columns of one table to the caller's list, reading the Columns collection
        /// restricted by catalog (the record's DatabaseName) and table name. The null owner slot
        /// leaves the schema unrestricted, so same-named tables in different schemas all
        /// contribute, and repeated names stay in the list.
        /// </summary>
        private void GetColumnForTableUsingConnectionString(string table, List<string> retList, string connectionString, Databases dbObj)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                    conn.Open();

                    // Get the Columns
                    DataTable schemaTable = conn.GetSchema("Columns", new string[] { dbObj.DatabaseName, null, table });

                    foreach (DataRow row in schemaTable.Rows)
                    {
                        retList.Add(row.Field<string>("column_name"));
                    }
                    logger.LogInformation("Returning the Columns (using SQL Authentication) with Table Name : " + table);

            }
        }

        /// <summary>
        /// Builds the JSON audit snapshot of one connection. Password is not included, null strings
        /// become empty strings, and a null AuthenticationType is written as -1. For example, a
        /// record with no server and no authentication type serializes with "ServerName":"" and
        /// "AuthenticationType":-1.
        /// </summary>
        private string GetDatabasesAuditValues(Databases database)
        {
            var databaseValue = new
            {
                ConnectionName = database.ConnectionName,
                ConnectionType = database.ConnectionType,
                ServerName = SanitizeString(database.ServerName),
                AuthenticationType = database.AuthenticationType == null ? -1 : database.AuthenticationType,
                DatabaseName = SanitizeString(database.DatabaseName),
                Domain = SanitizeString(database.Domain),
                Username = SanitizeString(database.Username),
                ConnectionString = SanitizeString(database.ConnectionString),
                AppliesToSQL = database.AppliesToSQL,
                AppliesToComposer = database.AppliesToComposer
            };

            return JsonConvert.SerializeObject(databaseValue);
        }

        /// <summary>
        /// List form of the same snapshot: one object per record, in list order, serialized as a
        /// JSON array, so an empty list gives "[]". Its field mapping matches the single-record
        /// overload field for field.
        /// </summary>
        private string GetDatabasesAuditValues(List<Databases> databases)
        {
            var databaseValue = (from database in databases
                                 select
                                        new
                                        {
                                            ConnectionName = database.ConnectionName,
                                            ConnectionType = database.ConnectionType,
                                            ServerName = SanitizeString(database.ServerName),
                                            AuthenticationType = database.AuthenticationType == null ? -1 : database.AuthenticationType,
                                            DatabaseName = SanitizeString(database.DatabaseName),
                                            Domain = SanitizeString(database.Domain),
                                            Username = SanitizeString(database.Username),
                                            ConnectionString = SanitizeString(database.ConnectionString),
                                            AppliesToSQL = database.AppliesToSQL,
                                            AppliesToComposer = database.AppliesToComposer
                                        }
                                 ).ToList();

            return JsonConvert.SerializeObject(databaseValue);

        }

        /// <summary>
        /// Maps null or empty to an empty string and returns any other input unchanged, including
        /// whitespace, so these audit fields are never null in the JSON.
        /// </summary>
        private string SanitizeString(string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                return input;
            }

            return string.Empty;
        }

        #endregion
    }
}
