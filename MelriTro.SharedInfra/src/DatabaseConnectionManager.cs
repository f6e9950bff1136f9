/*
 * Manages the stored database connection records of the current tenant and teamspace, and uses
 * them to reach the external databases they describe. The create, read, update and delete methods
 * go through the connection repository and filter by the tenant or teamspace ids held in the
 * shared context. On write they encrypt passwords with one fixed key and clear the fields the
 * chosen connection type doesn't use. The metadata and query methods find a record by trimmed name
 * and tenant, decrypt its password and build a connection string. For Windows-specific credentials
 * they open the connection under an impersonated token that is released afterward. When auditing
 * is enabled, changes are recorded as JSON snapshots of the records, with the password left out.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra.Enums;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MelriTro.SharedInfra.Services;
using MelriTro.DAL.Projections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Collections;
using System.Data;
using System.Data.Entity;
using System.Data.OleDb;
using System.Data.Odbc;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace MelriTro.SharedInfra
{
    /// <summary>
    /// Class to manage Databases
    /// </summary>
    public class DatabaseConnectionManager: IDatabaseConnectionManager
    {
        /// <summary>
        /// Logger variable
        /// </summary>
        private readonly ILogger<DatabaseConnectionManager> logger;

        /// <summary>
        /// Context related information
        /// </summary>
        private readonly IConnectionRepository conRepository = null;
        /// <summary>
        /// Ambient request context that supplies TenantId, TeamspaceId and LoggedInUserId for every
        /// repository filter and for the created and modified stamps. Where the code reads .Value
        /// on these ids, a missing id throws instead of filtering on null.
        /// </summary>
        private readonly FinxContext finxContext = null;
        /// <summary>
        /// Encrypts passwords on write and decrypts them before connection strings are built,
        /// always with SharedInfraConstants.EncryptionKey. Records written here can therefore be
        /// read back only with that same key.
        /// </summary>
        private IEncryption encryption = null;
        /// <summary>
        /// Checked before each audit snapshot is built and again before each audit write; when
        /// auditing is disabled, no JSON is produced.
        /// </summary>
        private readonly IAuditLog auditLogger = null;
        /// <summary>
        /// Turns a username, password and domain into a Windows token, returning IntPtr.Zero on
        /// failure, and runs a using block under that token. Each token obtained here is released
        /// through the static Impersonator.CloseHandle.
        /// </summary>
        private IImpersonator impersonator = null;

        /// <summary>
        /// A table name as the schema query takes it: one name, or names joined by dots, each plain or quoted
        /// in brackets, double quotes or backquotes, so that nothing but the name goes into the query.
        /// </summary>
        private static readonly Regex tableNamePattern = new Regex(@"^(?:[\w$#@]+|\[[^\]]+\]|""[^""]+""|`[^`]+`)(?:\.(?:[\w$#@]+|\[[^\]]+\]|""[^""]+""|`[^`]+`))*\z");

        /// <summary>
        /// Class constructor
        /// </summary>
        public DatabaseConnectionManager(IConnectionRepository conRepository, FinxContext finxContext, ILogger<DatabaseConnectionManager> logger, IEncryption encryption, IAuditLog auditLog, IImpersonator impersonator)
        {
            // Only dependencies are kept, so each call reads the tenant, teamspace and user from
            // finxContext at the moment it runs.
            this.conRepository = conRepository;
            this.finxContext = finxContext;
            this.logger = logger;
            this.encryption = encryption;
            this.auditLogger = auditLog;
            this.impersonator = impersonator;
        }

        /// <summary>
        /// Method to fetch all Databases
        /// </summary>
        /// <returns>List of databases with their complete info</returns>
        public ServiceResponse<IQueryable<DatabaseModel>> GetDatabases()
        {
            logger.LogDebug("Entering");
            ServiceResponse<IQueryable<DatabaseModel>> response = new();
            // Returns only tenant-wide connections: rows of the current tenant with scope id 0
            // whose scope reference is the tenant id itself. The password is projected as stored,
            // which is its encrypted form when it was saved through AddDatabase or UpdateDatabase.
            response.Result = conRepository.Get(x => x.TenantId == finxContext.TenantId && x.ScopeRefId == finxContext.TenantId && x.ScopeId == 0, 0).Select(x => new DatabaseModel
            {
                ConnectionName = x.ConnectionName,
                ScopeId = x.ScopeId,
                ScopeRefId = x.ScopeRefId,
                ConnectionType = x.ConnectionType,
                ServerName = x.ServerName,
                AuthenticationType = x.AuthenticationType,
                DatabaseName = x.DatabaseName,
                AppliesToComposer = x.AppliesToComposer,
                AppliesToSQL = x.AppliesToSQL,
                Domain = x.Domain,
                Username = x.Username,
                Password = x.Password,
                ConnectionString = x.ConnectionString,
                ModifiedDate = x.ModifiedDate,
                ModifiedBy = x.ModifiedBy,
                CreatedBy = x.CreatedBy,
                CreatedDate = x.CreatedDate,
                TenantId = x.TenantId
            }).AsQueryable();

            response.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");

            return response;
        }

        public ServiceResponse<IQueryable<DatabaseModel>> GetDatabasesTeamspace()
        {
            logger.LogDebug("Entering");
            ServiceResponse<IQueryable<DatabaseModel>> response = new();
            var teamspaceId = new Guid(finxContext.TeamspaceId.ToString());
            // Combines two levels. It takes tenant-wide connections (scope 0, reference equal to
            // the tenant id) and the current teamspace's connections (scope 1, reference equal to
            // the teamspace id) that also belong to the current tenant. The projection matches
            // GetDatabases field for field.
            response.Result = conRepository.GetConnectionTeamspace(x => ((x.ScopeId == 0 && x.ScopeRefId == finxContext.TenantId) || (x.ScopeId == 1 && x.ScopeRefId == finxContext.TeamspaceId && x.TenantId == finxContext.TenantId)), 0, 1, teamspaceId).Select(x => new DatabaseModel
            {
                ConnectionName = x.ConnectionName,
                ScopeId = x.ScopeId,
                ScopeRefId = x.ScopeRefId,
                ConnectionType = x.ConnectionType,
                ServerName = x.ServerName,
                AuthenticationType = x.AuthenticationType,
                DatabaseName = x.DatabaseName,
                AppliesToComposer = x.AppliesToComposer,
                AppliesToSQL = x.AppliesToSQL,
                Domain = x.Domain,
                Username = x.Username,
                Password = x.Password,
                ConnectionString = x.ConnectionString,
                ModifiedDate = x.ModifiedDate,
                ModifiedBy = x.ModifiedBy,
                CreatedBy = x.CreatedBy,
                CreatedDate = x.CreatedDate,
                TenantId = x.TenantId


            }).AsQueryable();

            response.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");

            return response;
        }


        /// <summary>
        /// Method to add new Database
        /// </summary>
        /// <param name="data"></param>
        /// <returns>Returns if the database has been created successfully</returns>
        public async Task<ServiceResponse<DatabaseModel>> AddDatabase(DatabaseModel data)
        {
            logger.LogDebug("Entering");
            ServiceResponse<DatabaseModel> response = new();

            //Check databaseName already exists
            var database = conRepository.Get(x => x.ConnectionName == data.ConnectionName.Trim() && x.TenantId == (Guid)finxContext.TenantId).FirstOrDefault();

            if (database != null)
            {
                logger.LogError($"Connection {data.ConnectionName} already exists");
                response.ResponseStatus = ResponseStatus.Conflict;
                response.AddError("Connection_Name_Duplicate", "Connection_Name_Duplicate");
                return response;
            }

            string oldValues = string.Empty;
            // The password is encrypted before ResetFieldValues runs. For connection types or
            // authentication modes that don't use a password, the reset then sets it back to null,
            // so no password is stored.
            data.Password = !string.IsNullOrEmpty(data.Password) ? encryption.EncryptString(data.Password, SharedInfraConstants.EncryptionKey) : null;
            ResetFieldValues(data);
            // The caller's model is mapped after the reset, so the fields it cleared reach the
            // entity as nulls.
            database = SharedInfraMap.mapper.Map<DatabaseModel, MelriTro.DAL.Databases>(data);
            database.ConnectionName = database.ConnectionName.Trim();
            // The created and modified stamps share one UtcNow reading, so a new row starts with
            // identical values.
            database.CreatedDate = database.ModifiedDate = DateTime.UtcNow;
            database.TenantId = finxContext.TenantId.Value;
            // The creator and modifier come from the context, never from the incoming model.
            database.CreatedBy = database.ModifiedBy = finxContext.LoggedInUserId.Value;
            database = conRepository.Add(database);
            // The row is saved before the audit entry is written, so an audit is recorded only for
            // a row that was stored. For a creation, the old-values side of the audit is the empty
            // string.
            await conRepository.SaveChangesAsync();

            //audit log
            if (auditLogger.IsAuditEnabled())
            {
                // The snapshot is taken from the entity after the save and leaves the password
                // out.
                string newValues = GetDatabasesAuditValues(database);
                auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Databases, Guid.NewGuid(), oldValues, newValues, $"creating connection with name {database.ConnectionName}", activity: EnumActivity.Create);
            }

            logger.LogInformation("Newly created Connection: " + data.ConnectionName);

            response.ResponseStatus = ResponseStatus.Created;
            // Returns the caller's own model, not the stored entity. By this point that model
            // holds the encrypted password and any fields the reset cleared.
            response.Result = data;

            logger.LogDebug("Exiting");
            return response;

        }

        /// <summary>
        /// Method to update Database
        /// </summary>
        /// <param name="data"></param>
        /// <returns>Returns if the database has been updated successfully</returns>
        public async Task<ServiceResponse<DatabaseModel>> UpdateDatabase(DatabaseModel data)
        {
            logger.LogDebug("Entering");
            ServiceResponse<DatabaseModel> response = new();

            // get the Database
            var database = conRepository.Get(x => x.ConnectionName == data.ConnectionName.Trim() && x.TenantId == (Guid)finxContext.TenantId).FirstOrDefault();

            if (database == null)
            {
                logger.LogError($"Connection {data.ConnectionName} doesn't exist");
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("Connection_NotFound", $"Connection Name {data.ConnectionName} not found");
                return response;
            }

            string oldValues = string.Empty;
            // The old snapshot has to be taken before the field assignments below, because the
            // found object is changed in place.
            if (auditLogger.IsAuditEnabled())
            {
                oldValues = GetDatabasesAuditValues(database);
            }

            //map only specific values to avoid null values for not mapped properties
            ResetFieldValues(data);
            // Copies only the connection fields; name, scope, tenant and creation stamps stay as
            // stored. Because data was reset first, fields the new type doesn't use overwrite the
            // old values with null.
            database.ConnectionType = data.ConnectionType;
            database.ServerName = data.ServerName;
            database.AuthenticationType = data.AuthenticationType;
            database.Domain = data.Domain;
            database.Username = data.Username;
            // Every update replaces the stored password. A null or empty password in the request
            // clears it, so the plain password has to be sent again to keep it.
            database.Password = !string.IsNullOrEmpty(data.Password) ? encryption.EncryptString(data.Password, SharedInfraConstants.EncryptionKey) : null;
            database.DatabaseName = data.DatabaseName;
            database.ConnectionString = data.ConnectionString;
            database.AppliesToComposer = data.AppliesToComposer;
            database.AppliesToSQL = data.AppliesToSQL;
            database.ModifiedDate = DateTime.UtcNow;
            database.ModifiedBy = finxContext.LoggedInUserId.Value;
            // update db
            conRepository.Update(database);

            //audit log
            if (auditLogger.IsAuditEnabled())
            {
                // Unlike AddDatabase, the audit entry here is written before the changes are
                // saved.
                string newvalues = GetDatabasesAuditValues(database);
                auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Databases, Guid.NewGuid(), oldValues, newvalues, $"updating connection with name {database.ConnectionName}", activity: EnumActivity.Update);
            }

            await conRepository.SaveChangesAsync();
            logger.LogInformation("Updated Connection: " + data.ConnectionName);

            response.ResponseStatus = ResponseStatus.Success;
            response.Result = data;

            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Method to Return the Connection details based on the Connection Name
        /// </summary>
        /// <param name="connectionName"></param>
        /// <returns></returns>
        public async Task<Databases> GetConnectionDetails(string connectionName)
        {
            logger.LogInformation("Get Connection Details for " + connectionName);

            // Trims only the requested name, matching how AddDatabase stores names. The lookup is
            // tenant-wide and ignores scope.
            return await conRepository.GetSingle(x => x.ConnectionName == connectionName.Trim() && x.TenantId == (Guid)finxContext.TenantId);
        }

        /// <summary>
        /// Method to delete Database
        /// </summary>
        /// <param name="conName"></param>
        /// <returns>Returns if the database has been deleted successfully</returns>
        public async Task<ServiceResponse<bool>> DeleteDatabases(string[] conName)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> response = new();

            // An empty array returns Success with Result left at its default false, and nothing is
            // deleted.
            if (conName.Count() == 0)
            {
                response.ResponseStatus = ResponseStatus.Success;
                return response;
            }

            // Matches only tenant-level rows, that is scope 0 with the tenant as reference. Names
            // are compared exactly, without trimming.
            var dbObj = await conRepository.Get(x => x.ScopeId == 0 && x.ScopeRefId == finxContext.TenantId && conName.Contains(x.ConnectionName)).ToListAsync();

            // Deletion is all-or-nothing: every requested name must resolve to a row. For example,
            // ["A","B"] with only A present finds 1 row; 1 ≠ 2, so the result is BadRequest and
            // nothing is removed. A repeated name such as ["A","A"] also finds one row and fails
            // the same way.
            if (dbObj != null && dbObj.Count.Equals(conName.Count()))
            {
                string oldvalues = string.Empty;
                if (auditLogger.IsAuditEnabled())
                {
                    // The snapshot must be taken before the delete, while the rows still exist;
                    // the new-values side of this audit is empty.
                    oldvalues = GetDatabasesAuditValues(dbObj);
                }

                // All matched rows are removed in a single SaveChangesAsync, so they are deleted
                // together.
                conRepository.DeleteRange(dbObj);
                await conRepository.SaveChangesAsync();

                //audit log
                if (auditLogger.IsAuditEnabled())
                {
                    auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Databases, Guid.NewGuid(), oldvalues, string.Empty, "Deleting Database connections", activity: EnumActivity.Delete);
                }

                // Aggregate has at least one element here, because the row count equals the length
                // of a non-empty request.
                logger.LogInformation("Delete Connections: " + dbObj.Select(x => x.ConnectionName).Aggregate((a, b) => a + ", " + b));

                response.Result = true;
                response.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                logger.LogWarning("Connection Mismatch");
                response.ResponseStatus = ResponseStatus.BadRequest;
                response.AddError("Connection_Mismatch", "Connections do not match");
            }

            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Method to delete Database at teamspace level
        /// </summary>
        /// <param name="conName"></param>
        /// <returns>Returns if the database has been deleted successfully</returns>
        public async Task<ServiceResponse<bool>> DeleteDatabasesAtTeamspace(string[] conName)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> response = new();

            if (conName.Count() == 0)
            {
                response.ResponseStatus = ResponseStatus.Success;
                return response;
            }

            // Matches only teamspace-level rows, that is scope 1 referencing the current
            // teamspace; the tenant id is not part of this filter. The same all-or-nothing count
            // check as in DeleteDatabases follows.
            var dbObj = await conRepository.Get(x => x.ScopeId == 1 && x.ScopeRefId == finxContext.TeamspaceId && conName.Contains(x.ConnectionName)).ToListAsync();
            if (dbObj != null && dbObj.Count.Equals(conName.Count()))
            {
                string oldvalues = string.Empty;
                if (auditLogger.IsAuditEnabled())
                {
                    oldvalues = GetDatabasesAuditValues(dbObj);
                }

                conRepository.DeleteRange(dbObj);
                await conRepository.SaveChangesAsync();

                //audit log
                if (auditLogger.IsAuditEnabled())
                {
                    auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Databases, Guid.NewGuid(), oldvalues, string.Empty, "Deleting Database connections", activity: EnumActivity.Delete);
                }

                logger.LogInformation("Delete Connections: " + dbObj.Select(x => x.ConnectionName).Aggregate((a, b) => a + ", " + b));

                response.Result = true;
                response.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                logger.LogWarning("Connection Mismatch");
                response.ResponseStatus = ResponseStatus.BadRequest;
                response.AddError("Connection_Mismatch", "Connections do not match");
            }

            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Tests unsaved input and uses data.Password exactly as given, without decryption. It
        /// returns Success with Result true only when a SqlConnection to the server and catalog
        /// opens. Any failure yields NotFound with Test_Connection_Failed and a false Result.
        /// </summary>
        public ServiceResponse<bool> TestConnection(DatabaseModel data)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> response = new ServiceResponse<bool>();

            // Example: ServerName "srv" and DatabaseName "db" give "Data Source=srv;Initial
            // Catalog=db". With SQL authentication and user u, password p, this becomes "Data
            // Source=srv;Initial Catalog=db;User ID=u;Password=p". The values are concatenated
            // exactly as they are.
            string connectionString = @"Data Source=" + data.ServerName + ";" + "Initial Catalog=" + data.DatabaseName;
            bool isTestSucceed = false;

            // Modes other than WindowsSpecific open under the service's own identity. SQL mode
            // adds credentials to the string, and every other such mode, such as WindowsAppPool,
            // uses integrated security for the process account.
            if (data.AuthenticationType != (int)SqlAuthenticationType.WindowsSpecific)
            {
                if (data.AuthenticationType == (int)SqlAuthenticationType.SQL)
                {
                    connectionString = connectionString + ";User ID=" + data.Username + ";Password=" + data.Password;
                }
                else
                {
                    connectionString = connectionString + ";Integrated Security = SSPI";
                }

                try
                {
                    var sqlConnection = new SqlConnection(connectionString);
                    sqlConnection.Open();
                    logger.LogInformation("Sql Connection Opened");
                    isTestSucceed = true;
                    response.ResponseStatus = ResponseStatus.Success;
                    sqlConnection.Close();
                    logger.LogInformation("Sql Connection Closed");
                }
                catch
                {
                    // Any exception from opening is caught and turned into a NotFound response;
                    // the exception detail is neither logged nor returned.
                    logger.LogError($"Connection {data.ConnectionName} test failed.");
                    response.ResponseStatus = ResponseStatus.NotFound;
                    response.AddError("Test_Connection_Failed", $"Test connection failed for {data.ConnectionName}.");
                    return response;
                }
            }
            else
            {
                logger.LogInformation($"Testing connection for impersonation");
                connectionString = connectionString + ";Integrated Security = SSPI";

                // Windows-specific credentials are exchanged for a token; the connection then uses
                // integrated security while running as that user.
                var tokenHandle = impersonator.GetWindowsTokenForImpersonation(data.Username, data.Password, data.Domain);
                if (tokenHandle != IntPtr.Zero)
                {
                    // The finally releases the token handle first, and leaving the using block
                    // then ends the impersonation. Both happen on the early return from the catch
                    // as well.
                    using (impersonator.Impersonate(tokenHandle))
                    {
                        try
                        {
                            var conn = new SqlConnection(connectionString);

                            conn.Open();
                            isTestSucceed = true;
                            response.ResponseStatus = ResponseStatus.Success;
                            conn.Close();
                        }
                        catch (Exception)
                        {
                            logger.LogError($"Connection {data.ConnectionName} test failed.");
                            response.ResponseStatus = ResponseStatus.NotFound;
                            response.AddError("Test_Connection_Failed", $"Test connection failed for {data.ConnectionName}.");
                            return response;
                        }
                        finally
                        {
                            Impersonator.CloseHandle(tokenHandle);
                        }

                    }
                }
                else
                {
                    // A zero token means the credentials couldn't be logged on, so no connection
                    // is attempted.
                    logger.LogError($"Impersonation failed.");
                    response.ResponseStatus = ResponseStatus.NotFound;
                    response.AddError("Test_Connection_Failed", $"Test connection failed for {data.ConnectionName}.");
                    return response;
                }
            }

            // Every failure path has already returned, so reaching this line means the open
            // succeeded.
            response.Result = isTestSucceed;
            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Lists the table and view names of a connection found by trimmed name in the tenant. Only
        /// SQL-type connections are queried; any other type falls through and returns Success with
        /// an empty list.
        /// </summary>
        public async Task<ServiceResponse<List<string>>> GetDatabaseTableList(string connectionName)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<string>> response = new();

            // The set drops repeated names, such as one table name in two schemas, so each name
            // appears once. The list is built from the set's enumeration and is not sorted.
            HashSet<string> retSet = new HashSet<string>();
            string connectionString = string.Empty;

            var dbObj = await conRepository.GetSingle(x => x.ConnectionName == connectionName.Trim() && x.TenantId == (Guid)finxContext.TenantId);

            if (dbObj == null)
            {
                logger.LogError($"Connection {connectionName} doesn't exist");
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("Connection_NotFound", $"Connection Name {connectionName} not found");
                return response;
            }

            if (dbObj.ConnectionType.Equals((int)(SqlConnectionType.SQL)))
            {
                if (dbObj.AuthenticationType.Equals((int)(SqlAuthenticationType.SQL)))
                {
                    // SQL authentication needs the stored password decrypted before
                    // Utils.GetConnectionString receives it. The authentication type is passed as
                    // the enum member's name.
                    connectionString = Utils.GetConnectionString(dbObj.ServerName, ((SqlAuthenticationType)dbObj.AuthenticationType).ToString(), dbObj.Username, encryption.DecryptString(dbObj.Password, SharedInfraConstants.EncryptionKey), dbObj.DatabaseName);

                    try
                    {
                        GetTableNameUsingConnectionSting(connectionName, retSet, connectionString);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError($"Connection {dbObj.ConnectionName}failed. Error:{ex.Message}");
                        response.ResponseStatus = ResponseStatus.NotFound;
                        // Errors from connecting or reading the schema become NotFound, and the
                        // exception message is returned to the caller.
                        response.AddError("Connection Failed", ex.Message);
                        return response;
                    }
                }
                else if (dbObj.AuthenticationType.Equals((int)(SqlAuthenticationType.WindowsSpecific)))
                {
                    // In Windows-specific mode the connection string carries no credentials. The
                    // decrypted credentials are used only to obtain the token the schema read runs
                    // under.
                    connectionString = Utils.GetConnectionString(dbObj.ServerName, ((SqlAuthenticationType)dbObj.AuthenticationType).ToString(), null, null, dbObj.DatabaseName);

                    var tokenHandle = impersonator.GetWindowsTokenForImpersonation(dbObj.Username, encryption.DecryptString(dbObj.Password, SharedInfraConstants.EncryptionKey), dbObj.Domain);

                    if (tokenHandle != IntPtr.Zero)
                    {
                        using (impersonator.Impersonate(tokenHandle))
                        {
                            try
                            {
                                GetTableNameUsingConnectionSting(connectionName, retSet, connectionString);
                            }
                            catch (Exception ex)
                            {
                                logger.LogError($"Connection {dbObj.ConnectionName}failed. Error:{ex.Message}");
                                response.ResponseStatus = ResponseStatus.NotFound;
                                response.AddError("Connection Failed", ex.Message);
                                return response;
                            }
                            finally
                            {
                                // Released whether the schema read succeeded or threw, before the
                                // impersonation scope is disposed.
                                Impersonator.CloseHandle(tokenHandle);
                            }

                        }
                    }
                    else
                    {
                        logger.LogError($"Connection {dbObj.ConnectionName}failed. Error:Token_Not_Found_For_Provided_credentials");
                        response.ResponseStatus = ResponseStatus.NotFound;
                        response.AddError("Token_Not_Found_For_Provided_credentials", "Token_Not_Found_For_Provided_credentials");
                        return response;
                    }
                }
                else
                {
                    // The remaining modes connect with no username or password in the string,
                    // under the service's own identity.
                    connectionString = Utils.GetConnectionString(dbObj.ServerName, ((SqlAuthenticationType)dbObj.AuthenticationType).ToString(), null, null, dbObj.DatabaseName);

                    try
                    {
                        GetTableNameUsingConnectionSting(connectionName, retSet, connectionString);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError($"Connection {dbObj.ConnectionName}failed. Error:{ex.Message}");
                        response.ResponseStatus = ResponseStatus.NotFound;
                        response.AddError("Connection Failed", ex.Message);
                        return response;
                    }
                }

            }

            List<string> retList = new List<string>(retSet);

            logger.LogDebug("Exiting");
            response.ResponseStatus = ResponseStatus.Success;
            response.Result = retList;
            return response;
        }

        //open database connection
        public ServiceResponse<bool> OpenConnection(string connectionString, int connectionType = 1, bool impersonation = false)
        {
            // connectionType 1 opens a SqlConnection, 2 an ODBC connection and 3 an OLE DB
            // connection. Any other value makes no connection and returns a response whose Result
            // is left false. A failed open is rethrown, so it reaches the caller as an exception,
            // not as a response.
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            try
            {
                if (connectionType == 1)
                {
                    // Both branches open the connection the same way. The flag only decides
                    // whether the inner catch marks the response NotFound before rethrowing, and
                    // that response is never returned because the exception propagates.
                    if (!impersonation)
                    {
                        var conn = new SqlConnection(connectionString);
                        conn.Open();
                        logger.LogInformation("Sql Connection Opened");
                        response.Result = true;
                        response.ResponseStatus = ResponseStatus.Success;
                        conn.Close();
                        logger.LogInformation("Sql Connection Closed");
                    }
                    else
                    {
                        try
                        {
                            var conn = new SqlConnection(connectionString);
                            conn.Open();
                            response.ResponseStatus = ResponseStatus.Success;
                            response.Result = true;
                            conn.Close();
                        }
                        catch (Exception)
                        {
                            response.Result = false;
                            response.ResponseStatus = ResponseStatus.NotFound;
                            throw;
                        }
                    }

                }
                else if (connectionType == 2)
                {
                    var conn = new OdbcConnection(connectionString);

                    var command = new OdbcCommand { Connection = conn };
                    conn.Open();
                    logger.LogInformation("ODBC Connection Opened");
                    response.Result = true;
                    response.ResponseStatus = ResponseStatus.Success;
                    conn.Close();
                    logger.LogInformation("ODBC Connection Closed");
                }
                else if (connectionType == 3)
                {
                    var conn = new OleDbConnection(connectionString);
                    var command = new OleDbCommand();
                    conn.Open();
                    logger.LogInformation("OLEDB Connection Opened");
                    response.Result = true;
                    response.ResponseStatus = ResponseStatus.Success;
                    conn.Close();
                    logger.LogInformation("OLEDB Connection Closed");
                }
            }
            catch
            {
                // Result is set to false and the exception is rethrown, so callers receive the
                // exception itself.
                response.Result = false;
                throw;
            }
            return response;
        }

        /// <summary>
        /// Method to Return the Column list based on the Connection Name and table Name
        /// </summary>
        /// <param name="connectionName"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<List<string>>> GetColumnList(string connectionName, string table)
        {
            // Follows the same lookup, branching and impersonation pattern as
            // GetDatabaseTableList. It collects the column names of one table into a List, which
            // can hold repeated names.
            logger.LogDebug("Entering");
            ServiceResponse<List<string>> response = new();

            List<string> retList = new List<string>();
            string connectionString = string.Empty;

            var dbObj = await conRepository.GetSingle(x => x.ConnectionName == connectionName.Trim() && x.TenantId == (Guid)finxContext.TenantId);

            if (dbObj == null)
            {
                logger.LogError($"Connection {connectionName} doesn't exist");
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("Connection_NotFound", $"Connection Name {connectionName} not found");
                return response;
            }

            if (dbObj.ConnectionType.Equals((int)(SqlConnectionType.SQL)))
            {
                if (dbObj.AuthenticationType.Equals((int)(SqlAuthenticationType.SQL)))
                {
                    try
                    {
                        // Unlike the table listing, decryption and string building sit inside the
                        // try here, so a decryption failure is also reported as Connection Failed.
                        connectionString = Utils.GetConnectionString(dbObj.ServerName, ((SqlAuthenticationType)dbObj.AuthenticationType).ToString(), dbObj.Username, encryption.DecryptString(dbObj.Password, SharedInfraConstants.EncryptionKey), dbObj.DatabaseName);
                        GetColumnForTableUsingConnectionString(table, retList, connectionString, dbObj);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError($"Failed to fetch columns of table {table} using connection name {dbObj.ConnectionName}. Error:{ex.Message}");
                        response.ResponseStatus = ResponseStatus.NotFound;
                        response.AddError("Connection Failed", ex.Message);
                        return response;
                    }
                }
                else if (dbObj.AuthenticationType.Equals((int)(SqlAuthenticationType.WindowsSpecific)))
                {
                    connectionString = Utils.GetConnectionString(dbObj.ServerName, ((SqlAuthenticationType)dbObj.AuthenticationType).ToString(), null, null, dbObj.DatabaseName);

                    var tokenHandle = impersonator.GetWindowsTokenForImpersonation(dbObj.Username, encryption.DecryptString(dbObj.Password, SharedInfraConstants.EncryptionKey), dbObj.Domain);

                    if (tokenHandle != IntPtr.Zero)
                    {
                        using (impersonator.Impersonate(tokenHandle))
                        {
                            try
                            {
                                GetColumnForTableUsingConnectionString(table, retList, connectionString, dbObj);
                            }
                            catch (Exception ex)
                            {
                                logger.LogError($"Failed to fetch columns of table {table} using connection name {dbObj.ConnectionName}. Error:{ex.Message}");
                                response.ResponseStatus = ResponseStatus.NotFound;
                                response.AddError("Connection Failed", ex.Message);
                                return response;
                            }
                            finally
                            {
                                Impersonator.CloseHandle(tokenHandle);
                            }

                        }
                    }
                    else
                    {
                        logger.LogError($"Connection {dbObj.ConnectionName}failed. Error:Token_Not_Found_For_Provided_credentials");
                        response.ResponseStatus = ResponseStatus.NotFound;
                        response.AddError("Token_Not_Found_For_Provided_credentials", "Token Not found.");
                        return response;
                    }
                }
                else
                {
                    connectionString = Utils.GetConnectionString(dbObj.ServerName, ((SqlAuthenticationType)dbObj.AuthenticationType).ToString(), null, null, dbObj.DatabaseName);
                    try
                    {
                        GetColumnForTableUsingConnectionString(table, retList, connectionString, dbObj);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError($"Failed to fetch columns of table {table} using connection name {dbObj.ConnectionName}. Error:{ex.Message}");
                        response.ResponseStatus = ResponseStatus.NotFound;
                        response.AddError("Connection Failed", ex.Message);
                        return response;
                    }
                }

            }

            // Connection types other than SQL reach this line with an empty list and Success.
            response.ResponseStatus = ResponseStatus.Success;
            response.Result = retList;
            logger.LogDebug("Exiting");
            return response;
        }


        /// <summary>
        /// Runs a batch of steps against an ODBC or OLE DB connection inside one transaction, using
        /// the stored ConnectionString as it is. Other connection types do nothing and return null.
        /// Success returns the DataTable of the last reader step, or true when no step read rows.
        /// Any failure rolls back and rethrows.
        /// </summary>
        public async Task<object> DatabaseConnectionManagerOperation(string connectionName, DatabaseQueryModel[] databaseQueryModel)
        {
            object result = null;
            bool flagExecuteReader = false;
            logger.LogDebug("Entering");

            // get the Database
            logger.LogInformation("Get Connection Details for " + connectionName);

            var databases = await conRepository.GetSingle(x => x.ConnectionName == connectionName.Trim() && x.TenantId == (Guid)finxContext.TenantId);

            string connectionString;

            // A record without a stored ConnectionString is treated like a missing record; both
            // throw Database_Plugin_ConnectionStringFetchIssue. SQL-type records have their
            // connection string cleared by ResetFieldValues, so they end up here.
            if (databases != null && !string.IsNullOrEmpty(databases.ConnectionString))
            {
                connectionString = databases.ConnectionString;
            }
            else
            {
                logger.LogError($"Failure in retrieving Connection String from Databases in ODBC Query Plugin");
                string theExceptionMessage = string.Format($"Database_Plugin_ConnectionStringFetchIssue");
                throw new Exception(theExceptionMessage);
            }

            if (databases.ConnectionType == (int)SqlConnectionType.ODBC)
            {
                var conn = new OdbcConnection(connectionString);
                var cmd = new OdbcCommand { Connection = conn };
                try
                {
                    conn.Open();
                    // One transaction covers every step, so a failure in any step rolls back the
                    // steps before it.
                    cmd.Transaction = conn.BeginTransaction();
                    if (databaseQueryModel != null)
                    {
                        for (int i = 0; i < databaseQueryModel.Length; i++)
                        {
                            // For each step the parameters are cleared and the command type is
                            // reset to Text, so nothing carries over from the previous step.
                            cmd.Parameters.Clear();
                            cmd.CommandType = CommandType.Text;
                            if (databaseQueryModel[i].IsStoredProc == true)
                            {
                                cmd.CommandType = CommandType.StoredProcedure;
                            }
                            if (databaseQueryModel[i].QueryParameters != null)
                            {
                                for (int j = 0; j < databaseQueryModel[i].QueryParameters.Length; j++)
                                {
                                    // Each value is converted by WorkflowFunctions.ConvertObject
                                    // using its declared type. ODBC and OLE DB bind parameters by
                                    // position, so the list order must match the placeholders in
                                    // the query.
                                    cmd.Parameters.AddWithValue(databaseQueryModel[i].QueryParameters[j].ParameterName, WorkflowFunctions.ConvertObject(databaseQueryModel[i].QueryParameters[j].ParameterValue, databaseQueryModel[i].QueryParameters[j].ParameterType));
                                }
                            }

                            // A step whose query trims to empty is skipped, although its
                            // parameters were already built. A null QueryString throws, which
                            // rolls back the whole batch.
                            var theQuery = databaseQueryModel[i].QueryString.Trim();
                            if (theQuery.Length > 0)
                            {
                                cmd.CommandText = theQuery;

                                if (databaseQueryModel[i].ExecuteReader == true)
                                {
                                    flagExecuteReader = true;
                                    // Each reader step replaces result, so only the last reader's
                                    // table is returned. For example, steps [insert, select A,
                                    // select B] return B's rows, and [insert, update] return true.
                                    // Load reads the rows before the next step runs.
                                    var readerValue = cmd.ExecuteReader();
                                    DataTable response = new DataTable();
                                    response.Load(readerValue);
                                    result = response;
                                }
                                else
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        // In the ODBC branch the commit sits inside the null check, so a null
                        // array leaves result null and commits nothing.
                        cmd.Transaction.Commit();
                        result = flagExecuteReader ? result : true;
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError("Exception thrown: {0}", ex.ToString());
                    // Rolls back only when a transaction was begun, which isn't the case if Open
                    // itself failed. Because the exception is rethrown, the false assigned to
                    // result is never returned.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    result = false;
                    throw;
                }
                finally
                {
                    // The connection is closed in every case, after either commit or rollback.
                    conn.Close();
                }
            }
            else if (databases.ConnectionType == (int)SqlConnectionType.OLEDB)
            {
                var conn = new OleDbConnection(connectionString);
                var cmd = new OleDbCommand { Connection = conn };
                try
                {
                    conn.Open();
                    cmd.Transaction = conn.BeginTransaction();
                    if (databaseQueryModel != null)
                    {
                        for (int i = 0; i < databaseQueryModel.Length; i++)
                        {
                            cmd.Parameters.Clear();
                            cmd.CommandType = CommandType.Text;
                            if (databaseQueryModel[i].IsStoredProc == true)
                            {
                                cmd.CommandType = CommandType.StoredProcedure;
                            }
                            if (databaseQueryModel[i].QueryParameters != null)
                            {
                                for (int j = 0; j < databaseQueryModel[i].QueryParameters.Length; j++)
                                {
                                    cmd.Parameters.AddWithValue(databaseQueryModel[i].QueryParameters[j].ParameterName, WorkflowFunctions.ConvertObject(databaseQueryModel[i].QueryParameters[j].ParameterValue, databaseQueryModel[i].QueryParameters[j].ParameterType));
                                }
                            }

                            var theQuery = databaseQueryModel[i].QueryString.Trim();
                            if (theQuery.Length > 0)
                            {
                                cmd.CommandText = theQuery;

                                if (databaseQueryModel[i].ExecuteReader == true)
                                {
                                    flagExecuteReader = true;
                                    var readerValue = cmd.ExecuteReader();
                                    DataTable response = new DataTable();
                                    response.Load(readerValue);
                                    result = response;
                                }
                                else
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    // In the OLE DB branch the commit runs whether or not an array was given, so a
                    // null array commits an empty transaction and returns true.
                    cmd.Transaction.Commit();
                    result = flagExecuteReader ? result : true;
                }

                catch (Exception ex)
                {
                    logger.LogError("Exception thrown: {0}", ex.ToString());
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    result = false;
                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
            logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// Returns a Hashtable that maps each column name of the table to its DataColumn. It reads
        /// through the stored ODBC or OLE DB connection string with FillSchema, which fetches
        /// column types and keys but no rows. A missing record or empty connection string throws as
        /// in DatabaseConnectionManagerOperation.
        /// </summary>
        public async Task<Hashtable> GetTableSchema(string tableName, string connectionName)
        {

            // get the Database
            logger.LogInformation("Get Connection Details for " + connectionName);

            var databases = await conRepository.GetSingle(x => x.ConnectionName == connectionName.Trim() && x.TenantId == (Guid)finxContext.TenantId);

            string connectionString;

            if (databases != null && !string.IsNullOrEmpty(databases.ConnectionString))
            {
                connectionString = databases.ConnectionString;
            }
            else
            {
                logger.LogError($"Failure in retrieving Connection String from Databases in ODBC Query Plugin");
                string theExceptionMessage = string.Format($"Database_Plugin_ConnectionStringFetchIssue");
                throw new Exception(theExceptionMessage);
            }

            Hashtable hashTable = new Hashtable();
            DataTable objDataTable = new DataTable();
            DataSet objDataSet = new DataSet();
            // The name is validated before it is concatenated into the select. For example,
            // "dbo.[Order Details]" passes, while "Orders;x" fails and throws Invalid table name.
            // A null name makes IsMatch throw.
            if (!tableNamePattern.IsMatch(tableName))
            {
                throw new Exception(string.Format("Invalid table name: {0}", tableName));
            }
            if (databases.ConnectionType == (int)SqlConnectionType.ODBC)
            {
                var adaptor = new OdbcDataAdapter("select * from " + tableName, connectionString);
                // FillSchema names the resulting table after tableName, which is why the lookup
                // below uses the same string.
                adaptor.FillSchema(objDataSet, SchemaType.Source, tableName);
            }
            else if (databases.ConnectionType == (int)SqlConnectionType.OLEDB)
            {
                var adaptor = new OleDbDataAdapter("select * from " + tableName, connectionString);
                adaptor.FillSchema(objDataSet, SchemaType.Source, tableName);
            }

            // For a connection type other than ODBC or OLE DB no table is filled, so the lookup
            // returns null and the loop throws.
            objDataTable = objDataSet.Tables[tableName];
            foreach (DataColumn objDataColumn in objDataTable.Columns)
            {
                // Column names are unique within one DataTable, so Add doesn't meet duplicate keys
                // here.
                hashTable.Add(objDataColumn.ColumnName, objDataColumn);
            }

            return hashTable;
        }



        /// <summary>
        /// Method to get database audit values
        /// </summary>
        /// <param name="database"></param>
        /// <returns>returns db audit values</returns>
        private string GetDatabasesAuditValues(Databases database)
        {
            // The snapshot leaves the password out. Null or empty strings become "", and a missing
            // AuthenticationType becomes -1; an ODBC row, whose authentication type the reset
            // cleared, is audited as -1.
            var minifiedDatabases = new
            {
                database.ConnectionName,
                database.ConnectionType,
                ServerName = SanitizeString(database.ServerName),
                AuthenticationType = !database.AuthenticationType.HasValue ? -1 : database.AuthenticationType.Value,
                DatabaseName = SanitizeString(database.DatabaseName),
                Domain = SanitizeString(database.Domain),
                Username = SanitizeString(database.Username),
                ConnectionString = SanitizeString(database.ConnectionString),
                database.AppliesToSQL,
                database.AppliesToComposer
            };

            // Serialized with Newtonsoft.Json's default settings into a single JSON object.
            string jsonPayload = JsonConvert.SerializeObject(minifiedDatabases);

            return jsonPayload;
        }

        /// <summary>
        /// Method to get databases audit values
        /// </summary>
        /// <param name="databases"></param>
        /// <returns>returns databases audit values</returns>
        private string GetDatabasesAuditValues(List<Databases> databases)
        {
            // Builds the same shape for each row and serializes the rows as one JSON array in list
            // order; the delete methods record this as the old values.
            var minifiedDatabases = databases.Select(database => new
            {
                database.ConnectionName,
                database.ConnectionType,
                ServerName = SanitizeString(database.ServerName),
                AuthenticationType = !database.AuthenticationType.HasValue ? -1 : database.AuthenticationType.Value,
                DatabaseName = SanitizeString(database.DatabaseName),
                Domain = SanitizeString(database.Domain),
                Username = SanitizeString(database.Username),
                ConnectionString = SanitizeString(database.ConnectionString),
                database.AppliesToSQL,
                database.AppliesToComposer
            });

            string jsonPayload = JsonConvert.SerializeObject(minifiedDatabases);

            return jsonPayload;
        }

        /// <summary>
        /// Method to prevent currupt values in audit values
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string SanitizeString(string input)
        {
            // Keeps nulls out of the audit JSON: null and "" both serialize as "".
            return !string.IsNullOrEmpty(input) ? input : string.Empty;
        }
        /// <summary>
        /// Method to clear unused values based on connection type
        /// </summary>
        /// <param name="data"></param>
        private DatabaseModel ResetFieldValues(DatabaseModel data)
        {
            logger.LogDebug("Entering");
            // Changes the given model in place and returns the same instance, so callers see the
            // cleared fields even when they ignore the return value. SQL connections drop the
            // connection string. SQL authentication then drops only the domain, WindowsAppPool
            // drops domain, username and password, and other modes such as WindowsSpecific keep
            // all three.
            if (data.ConnectionType == (int)SqlConnectionType.SQL)
            {
                data.ConnectionString = null;
                if (data.AuthenticationType == (int)SqlAuthenticationType.SQL)
                {
                    data.Domain = null;
                }
                else if (data.AuthenticationType == (int)SqlAuthenticationType.WindowsAppPool)
                {
                    data.Domain = null;
                    data.Username = null;
                    data.Password = null;
                }
            }
            else
            {
                // Any non-SQL type is described only by its connection string, so server,
                // database, authentication type and credentials are all cleared.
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
        /// GetTableNameUsingConnectionSting using SQL Connection String
        /// </summary>
        /// <param name="connectionName"></param>
        /// <param name="retSet"></param>
        /// <param name="connectionString"></param>
        private void GetTableNameUsingConnectionSting(string connectionName, HashSet<string> retSet, string connectionString)
        {

            // The connection is opened for each call and disposed by the using block, including
            // when a schema read throws.
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                connection.Open();
                // Tables and views come from two separate schema collections; these collection
                // names are plain strings that SqlConnection.GetSchema also accepts.
                DataTable dtTable = connection.GetSchema(OdbcMetaDataCollectionNames.Tables);

                foreach (DataRow rowTable in dtTable.Rows)
                {
                    // Adding a name that is already present changes nothing, so a view with the
                    // same name as a table adds no second entry.
                    retSet.Add(rowTable.Field<string>("table_name"));
                }

                DataTable dtView = connection.GetSchema(OdbcMetaDataCollectionNames.Views);

                foreach (DataRow rowTable in dtView.Rows)
                {
                    retSet.Add(rowTable.Field<string>("table_name"));
                }


                logger.LogInformation("Returning the tables/views present in the Database with Connection Name : " + connectionName);
            }
        }
        /// <summary>
        /// GetColumnForTableUsingConnectionString
        /// </summary>
        /// <param name="table"></param>
        /// <param name="retList"></param>
        /// <param name="connectionString"></param>
        /// <param name="dbObj"></param>
        private void GetColumnForTableUsingConnectionString(string table, List<string> retList, string connectionString, Databases dbObj)
        {
            using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                connection.Open();
                // The restrictions are catalog, owner and table: the connection's database, any
                // schema (null) and the given table. Same-named tables in several schemas
                // therefore all contribute columns, which can repeat names.
                DataTable dt = connection.GetSchema(OdbcMetaDataCollectionNames.Columns, new string[] { dbObj.DatabaseName, null, table });

                foreach (DataRow row in dt.Rows)
                {
                    // Names are appended in the order of the schema rows, and no sorting is
                    // applied here.
                    retList.Add(row.Field<string>("column_name"));
                }

                logger.LogInformation("Returning the Columns (using SQL Authentication) with Table Name : " + table);
            }
        }

    }
}
