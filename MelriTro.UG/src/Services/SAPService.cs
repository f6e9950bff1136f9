/*
 * Manages SAP server connection configurations for the current tenant and teamspace, reading and
 * writing SapServerConfiguration rows through the repository, with tenant, teamspace and user ids
 * taken from the shared FinxContext. Create and both update methods first run the same logon and
 * auth validation, then store LogonOptions and AuthOptions as JSON strings on the row. Create and
 * the admin update also blank the logon fields that the chosen logon type does not use. Each write
 * is committed by awaiting the repository's SaveChangesAsync, and audit entries are written only
 * after that commit when auditing is enabled. Reads select rows by tenant scope or teamspace scope
 * and either project them to SAPServerConfigurationGetAll or map them to
 * SAPServerConfigurationGet.
 */
using AutoMapper;
using Microsoft.AspNet.OData.Query;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Projections;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using SAPProjection = MelriTro.DAL.Projections.SAPProjection;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// Implements ISAPService and reports validation and lookup failures through ResponseStatus and
    /// Errors on the returned ServiceResponse rather than through exceptions, so callers must
    /// inspect the status.
    /// </summary>
    public class SAPService : ISAPService
    {
        /// <summary>
        /// Repository over SapServerConfiguration rows. Each write method stages its changes here
        /// and awaits SaveChangesAsync before it reports success.
        /// </summary>
        private readonly ISAPRepository _sapRepository = null;

        /// <summary>
        /// Per-request context whose TenantId, TeamspaceId and LoggedInUserId scope the queries and
        /// stamp the created and modified fields. Several methods read these through .Value, so
        /// they must be set whenever those methods run.
        /// </summary>
        private readonly FinxContext finxContext = null;

        private readonly ILogger<SAPService> _logger;

        /// <summary>
        /// Tells whether the current teamspace is the system app. Create uses it to keep user apps
        /// inside their own teamspace, and UpdateSAPAdmin refuses any caller that is not the system
        /// app.
        /// </summary>
        private readonly ITeamSpaceService teamSpaceService;

        /// <summary>
        /// Used only by the two delete methods, to remove stored credentials for the deleted
        /// connection names before the repository commit.
        /// </summary>
        private readonly ISAPCredentialsService sapCredentialService = null;

        /// <summary>
        /// Used only by the two delete methods, to remove policies tied to the deleted connection
        /// names before the repository commit.
        /// </summary>
        private readonly IPolicyService policyService;

        /// <summary>
        /// Each write method checks IsAuditEnabled before serializing anything for the audit, so no
        /// audit text is built when auditing is off.
        /// </summary>
        private readonly IAuditLog AuditLogger = null;

        public SAPService(ISAPRepository sapRepository, FinxContext finxContext, ILogger<SAPService> Logger, ITeamSpaceService teamSpaceService,
                          ISAPCredentialsService sapCredentialService, IPolicyService policyService, IAuditLog auditLogger)
        {
            _sapRepository = sapRepository;
            this.finxContext = finxContext;
            this._logger = Logger;
            this.teamSpaceService = teamSpaceService;
            this.sapCredentialService = sapCredentialService;
            this.policyService = policyService;
            this.AuditLogger = auditLogger;
        }

      
        /// <summary>
        /// Creates a connection only after three gates pass in order: the teamspace scope check,
        /// the duplicate-name check within the tenant, and logon/auth validation. Any failure
        /// returns at once with nothing added to the repository. On success, Result and Identifier
        /// hold the connection name and the status is Created.
        /// </summary>
        public async Task<ServiceResponse<string>> Create(SAPServerConfigurationPost sapServer)
        {
            _logger.LogDebug(LoggingConstants.Entering);

            ServiceResponse<string> serviceResponse = new ServiceResponse<string>();

            // A caller that is not the system app may create a teamspace-scope connection only for
            // its own teamspace. For example, a user app in teamspace T that asks for ScopeId
            // Teamspace with ScopeRefId U, where U is not T, is rejected here. Requests with any
            // other ScopeId pass this check.
            if (!teamSpaceService.IsSystemApp(finxContext.TeamspaceId.Value, finxContext.TenantId.Value) && sapServer.ScopeId == EnumScope.Teamspace && sapServer.ScopeRefId != finxContext.TeamspaceId.Value)
            {
                serviceResponse.AddError("User_App_Trying_To_Make_SAP_With_Different_ScopeRefId", "User_App_Trying_To_Make_SAP_With_Different_ScopeRefId");
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                _logger.LogError("User App Trying To Make SAP With Different ScopeRefId");
                return serviceResponse;
            }

            // Names are unique per tenant regardless of scope, so a row with the same name under
            // any scope in this tenant blocks creation. The incoming name is trimmed before the
            // comparison, so " ERP1 " is checked as "ERP1".
            SapServerConfiguration isExist = await _sapRepository.GetSingle(x => x.ConnectionName == sapServer.ConnectionName.Trim() && x.TenantId == finxContext.TenantId);

            if (isExist != null)
            {
                if (_logger.IsEnabled(LogLevel.Information))
                {
                    _logger.LogInformation("Sap Server with name " + sapServer.ConnectionName + " is not null");
                    _logger.LogInformation("Connection Name " + sapServer.ConnectionName + " already exists under TenantId " );
                    _logger.LogInformation("Setting the Response Status to Conflict");
                }
                serviceResponse.AddError("SAP_ConnectionName_Under_Account_Duplicate", "Connection Name " + sapServer.ConnectionName + " already exists under TenantId " + finxContext.TenantId);
                // Conflict lets callers tell a duplicate name apart from validation failures,
                // which use Error.
                serviceResponse.ResponseStatus = ResponseStatus.Conflict;
                _logger.LogError("Connection Name " + sapServer.ConnectionName + " already exists under TenantId ");
                return serviceResponse;
            }

            // Validation runs after the existence checks, so a duplicate name is reported as
            // Conflict even when the options are also invalid. The validator's error list is
            // passed through unchanged.
            ServiceResponse<string> serviceErrors = ValidateLogonTypeAndAuthType(sapServer);

            if (serviceErrors.Errors.Count() > 0)
            {
                if (_logger.IsEnabled(LogLevel.Debug))
                {
                    foreach (ErrorModel error in serviceErrors.Errors)
                    {
                        _logger.LogDebug($"{error.ErrorCode + " | " + error.Message}");
                    }
                }
                serviceResponse.Errors = serviceErrors.Errors;
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                _logger.LogError("Error While validating LogonOptions And AuthOptions ");
                return serviceResponse;
            }

            // The mapper copies the request onto a new entity. The options columns hold JSON text,
            // so whatever the mapper put there is cleared here and replaced below with serialized
            // values.
            SapServerConfiguration _sapServerConfiguration = UGMap.mapper.Map<SAPServerConfigurationPost, SapServerConfiguration>(sapServer);
            _sapServerConfiguration.LogonOptions = null;
            _sapServerConfiguration.AuthOptions = null;
            // On creation, the creator and the modifier are the same user and share one UTC
            // timestamp. TenantId always comes from the context, never from the request.
            _sapServerConfiguration.CreatedBy = _sapServerConfiguration.ModifiedBy = finxContext.LoggedInUserId.Value;
            _sapServerConfiguration.CreatedDate = _sapServerConfiguration.ModifiedDate = DateTime.UtcNow;
            _sapServerConfiguration.TenantId = finxContext.TenantId.Value;

            // Strips the fields of the logon type that was not chosen, so the stored JSON keeps
            // only the relevant ones. For SAPServer, the message server host, port and logon group
            // are cleared; for other types, the application server host and instance number are
            // cleared. LogonOptions cannot be null for SAPServer here because the validator
            // rejects that case; other types are null-checked.
            if (sapServer.LogonType == EnumLogonType.SAPServer)
            {
                sapServer.LogonOptions.MessageServerHost = null;
                sapServer.LogonOptions.MessageServerPort = null;
                sapServer.LogonOptions.LogonGroup = null;
            }
            else if (sapServer.LogonOptions != null)
            {
                sapServer.LogonOptions.ApplicationServerHost = null;
                sapServer.LogonOptions.InstanceNo = null;
            }

            // For a logon type the validator does not check, such as AutoDetectRFCSwitch,
            // LogonOptions may be null, and Json.NET then writes the text null into the column.
            _sapServerConfiguration.LogonOptions = JsonConvert.SerializeObject(sapServer.LogonOptions);

            // Without AuthOptions the column stays null from the clearing above, while AuthType
            // keeps the value the mapper copied.
            if (sapServer.AuthOptions != null)
                _sapServerConfiguration.AuthOptions = JsonConvert.SerializeObject(sapServer.AuthOptions);

            // Add returns the entity that is later saved and serialized for the audit, so the
            // local variable is replaced with it.
            _sapServerConfiguration = _sapRepository.Add(_sapServerConfiguration);

            // The field-by-field dump is built only when Information logging is on, which skips
            // all these string concatenations otherwise.
            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("About to Save the SapServerConfiguration Object in database");
                _logger.LogInformation("ConnectionName: " + _sapServerConfiguration.ConnectionName);
                _logger.LogInformation("TenantId: " + _sapServerConfiguration.TenantId);
                _logger.LogInformation("AuthType: " + _sapServerConfiguration.AuthType);
                _logger.LogInformation("Client: " + _sapServerConfiguration.Client);
                _logger.LogInformation("CreatedBy: " + _sapServerConfiguration.CreatedBy);
                _logger.LogInformation("CreatedDate: " + _sapServerConfiguration.CreatedDate);
                _logger.LogInformation("Description: " + _sapServerConfiguration.Description);
                _logger.LogInformation("LogonType: " + _sapServerConfiguration.LogonType);
                _logger.LogInformation("ModifiedDate: " + _sapServerConfiguration.ModifiedDate);
                _logger.LogInformation("ScopeId: " + _sapServerConfiguration.ScopeId);
                _logger.LogInformation("ScopeRefName: " + _sapServerConfiguration.ScopeRefName);
                _logger.LogInformation("ServerTypeId: " + _sapServerConfiguration.ServerTypeId);
                _logger.LogInformation("SncMode: " + _sapServerConfiguration.SncMode);
                _logger.LogInformation("ModifiedDate: " + _sapServerConfiguration.SystemId);
                _logger.LogInformation("LogonOptions: " + _sapServerConfiguration.LogonOptions);
                _logger.LogInformation("AuthOptions: " + _sapServerConfiguration.AuthOptions);
            }

            // Nothing reaches the database before this call. If it throws, the response is never
            // marked Created and no audit entry is written.
            await _sapRepository.SaveChangesAsync();

            // Result and Identifier both carry the connection name as mapped from the request,
            // which is how the caller identifies the new row.
            serviceResponse.Result = _sapServerConfiguration.ConnectionName;
            serviceResponse.Identifier = _sapServerConfiguration.ConnectionName;
            serviceResponse.ResponseStatus = ResponseStatus.Created;
            _logger.LogDebug(LoggingConstants.Exiting);

            // The audit records the whole saved entity as the new value with an empty old value.
            // It runs after the commit, so only persisted creations are logged.
            if (AuditLogger.IsAuditEnabled())
            {
                string sSappostValuesToString = JsonConvert.SerializeObject(_sapServerConfiguration);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.SAPConnectionRunner, Guid.Empty, "", sSappostValuesToString, "Creating SAP Server", EnumActivity.Create);
            }

            return serviceResponse;
        }

        /// <summary>
        /// Lists the connections a teamspace can see: tenant-scope rows of this tenant plus
        /// teamspace-scope rows of the given teamspace, with the caller's OData query applied on
        /// top. The options arrive as object and are cast to ODataQueryOptions, so any other type
        /// throws InvalidCastException.
        /// </summary>
        public async Task<ServiceResponse<List<object>>> GetSAPTeamSpaceRunner(object odataQueryOptions, Guid teamSpaceId)
        {
            _logger.LogDebug(LoggingConstants.Entering);
            ServiceResponse<List<object>> serviceResponse = new ServiceResponse<List<object>>();

            // Because && binds tighter than ||, the TenantId test applies only to the teamspace
            // branch; the first branch relies on ScopeRefId equalling the tenant id. The
            // projection runs before ApplyTo, so OData filters and ordering act on
            // SAPServerConfigurationGetAll properties. ToListAsync then executes the combined
            // query.
            serviceResponse.Result = await ((ODataQueryOptions)odataQueryOptions).ApplyTo(_sapRepository.GetSAPRunner(x => x.ScopeId == 0 && x.ScopeRefId == finxContext.TenantId
                                                                         || x.ScopeId == (int)EnumScope.Teamspace
                                                                         && x.ScopeRefId == teamSpaceId
                                                                         && x.TenantId == finxContext.TenantId, 0, 1, teamSpaceId)
                                                                         .Select(s => new SAPServerConfigurationGetAll
                                                                         {
                                                                             Client = s.Client,
                                                                             SncMode = s.SncMode,
                                                                             ConnectionName = s.ConnectionName,
                                                                             ScopeRefName = s.ScopeRefName,
                                                                             ScopeId = (EnumScope)s.ScopeId,
                                                                             ScopeRefId = s.ScopeRefId,
                                                                             ServerTypeId = s.ServerTypeId,
                                                                             SystemId = s.SystemId,
                                                                             TenantId = s.TenantId,
                                                                             LogonOptionsStr = s.LogonOptions,
                                                                             AuthOptionsStr = s.AuthOptions
                                                                         }))
                                                                         .AsQueryable().ToListAsync();

            serviceResponse.ResponseStatus = ResponseStatus.OK;
            _logger.LogDebug(LoggingConstants.Exiting);
            return serviceResponse;
        }

        /// <summary>
        /// Updates any connection in the tenant, whatever its scope, and is allowed only from the
        /// system app. The steps run in this order: system-app check, lookup, validation, capture
        /// of old audit values, overwrite, commit, then audit.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateSAPAdmin(SAPServerConfigurationPut sapServer)
        {
            _logger.LogDebug(LoggingConstants.Entering);
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            string oldValues = String.Empty;
            // A null request gives an empty name, which the lookup then searches for instead of
            // dereferencing sapServer.
            string sapIdentifier = sapServer != null ? sapServer.ConnectionName : String.Empty;

            if (!teamSpaceService.IsSystemApp(finxContext.TeamspaceId.Value, finxContext.TenantId.Value))
            {
                serviceResponse.AddError("To_Update_SAPServer_From_UserApp_try_Another_Source", "To_Update_SAPServer_From_UserApp_try_Another_Source");
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                _logger.LogError("To Update SAPServer From UserApp try Another Source");
                return serviceResponse;
            }
            // Matches by trimmed name and tenant only, so a teamspace-scope row with that name is
            // found as well. This method never changes the connection name itself.
            SapServerConfiguration isExist = await _sapRepository.GetSingle(x => x.ConnectionName == sapIdentifier.Trim() && x.TenantId == finxContext.TenantId );
            if (isExist == null)
            {
                serviceResponse.AddError("SAP_NotFound", "SAP_NotFound");
                _logger.LogError("Connection Name " + sapIdentifier.Trim() + " doesn't exists under TenantId " + finxContext.TenantId);
                serviceResponse.AddError("SAP_NotFound", "SAP_NotFound");
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = false;
                return serviceResponse;
            }

            // Runs after the lookup, so an unknown name is reported as SAP_NotFound even when the
            // options are also invalid.
            ServiceResponse<string> serviceErrors = ValidateLogonTypeAndAuthType(sapServer);

            if (serviceErrors.Errors.Count() > 0)
            {
                if (_logger.IsEnabled(LogLevel.Debug))
                {
                    foreach (ErrorModel error in serviceErrors.Errors)
                    {
                        _logger.LogDebug($"{error.ErrorCode + " | " + error.Message}");
                    }
                }
                serviceResponse.Errors = serviceErrors.Errors;
                serviceResponse.Result = false;
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                _logger.LogError("Error While validating LogonOptions And AuthOptions ");
                return serviceResponse;
            }

            // The "old" audit value is built from the stored row before it is changed,
            // so it records what is overwritten.
            if(AuditLogger.IsAuditEnabled())
            {
                oldValues = GetSAPServerValues(isExist);
            }

            // Overwrites the editable fields on the fetched row. ConnectionName, scope, tenant and
            // the Created fields keep their stored values.
            isExist.ServerTypeId = (int)sapServer.ServerTypeId;
            isExist.Client = sapServer.Client;
            isExist.SystemId = sapServer.SystemId;
            isExist.Description = sapServer.Description;
            isExist.SncMode = sapServer.SncMode;
            // AuthOptions and AuthType are reset here and set again only when AuthOptions is
            // supplied. A request without AuthOptions therefore leaves AuthType at 0 and the
            // column null, even if the row had auth settings before.
            isExist.AuthOptions = null;
            isExist.ModifiedBy = finxContext.LoggedInUserId.Value;
            isExist.ModifiedDate = DateTime.UtcNow;
            isExist.AuthType = 0;
            isExist.LogonType = (int)sapServer.LogonType;

            // Same clearing as in Create. LogonOptions is non-null for SAPServer because
            // validation would otherwise have failed.
            if (sapServer.LogonType == EnumLogonType.SAPServer)
            {
                sapServer.LogonOptions.MessageServerHost = null;
                sapServer.LogonOptions.MessageServerPort = null;
                sapServer.LogonOptions.LogonGroup = null;
            }
            else if (sapServer.LogonOptions != null)
            {
                sapServer.LogonOptions.ApplicationServerHost = null;
                sapServer.LogonOptions.InstanceNo = null;
            }

            isExist.LogonOptions = JsonConvert.SerializeObject(sapServer.LogonOptions);

            // For example, AuthType X509 with AuthOptions carrying a Partner stores X509 and the
            // options JSON. AuthType Default with AuthOptions supplied also stores both, because
            // the validator checks options only for non-Default types.
            if (sapServer.AuthOptions!=null)
            {
                isExist.AuthType = (int)sapServer.AuthType;
                isExist.AuthOptions = JsonConvert.SerializeObject(sapServer.AuthOptions);
            }

            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("About to Save the SapServerConfiguration Object in database");
                _logger.LogInformation("ConnectionName: " + isExist.ConnectionName);
                _logger.LogInformation("TenantId: " + isExist.TenantId);
                _logger.LogInformation("AuthType: " + isExist.AuthType);
                _logger.LogInformation("Client: " + isExist.Client);
                _logger.LogInformation("CreatedBy: " + isExist.CreatedBy);
                _logger.LogInformation("CreatedDate: " + isExist.CreatedDate);
                _logger.LogInformation("Description: " + isExist.Description);
                _logger.LogInformation("LogonType: " + isExist.LogonType);
                _logger.LogInformation("ModifiedDate: " + isExist.ModifiedDate);
                _logger.LogInformation("ScopeId: " + isExist.ScopeId);
                _logger.LogInformation("ScopeRefName: " + isExist.ScopeRefName);
                _logger.LogInformation("ServerTypeId: " + isExist.ServerTypeId);
                _logger.LogInformation("SncMode: " + isExist.SncMode);
                _logger.LogInformation("ModifiedDate: " + isExist.SystemId);
                _logger.LogInformation("LogonOptions: " + isExist.LogonOptions);
                _logger.LogInformation("AuthOptions: " + isExist.AuthOptions);
            }

            // Commits the changes made to isExist. The audit below is written only if this call
            // succeeds.
            await _sapRepository.SaveChangesAsync();

            // The new values are read from the row after saving, through the same seven-field copy
            // used for the old values, so both audit strings hold the same set of fields.
            if (AuditLogger.IsAuditEnabled())
            {
                var sSappostValuesToString = GetSAPServerValues(isExist);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.SAPConnectionRunner, Guid.Empty, oldValues, sSappostValuesToString, "Updating SAP Server", EnumActivity.Update);
            }
            
            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.OK;
            _logger.LogDebug(LoggingConstants.Exiting);
            return serviceResponse;
        }

        /// <summary>
        /// Serializes a reduced copy of a request model that holds only the server type, system id,
        /// description, and the logon and auth settings.
        /// </summary>
        private string GetSAPServerValues(SAPServerConfigurationPut sapServer)
        {
            var oldvaluesobject = new SAPServerConfigurationPut
            {
                ServerTypeId = sapServer.ServerTypeId,
                SystemId = sapServer.SystemId,
                Description = sapServer.Description,
                AuthOptions = sapServer.AuthOptions,
                AuthType = sapServer.AuthType,
                LogonType = sapServer.LogonType,
                LogonOptions = sapServer.LogonOptions
            };

            return JsonConvert.SerializeObject(oldvaluesobject);
        }

        /// <summary>
        /// Copies seven fields of a row into a fresh entity and serializes it, so the audit text
        /// carries the server type, system id, description, and the logon and auth values.
        /// Connection name, client, SNC mode, tenant and timestamps are not taken from the row.
        /// </summary>
        private string GetSAPServerValues(SapServerConfiguration sapServer)
        {
            var oldvaluesobject = new SapServerConfiguration
            {
                ServerTypeId = sapServer.ServerTypeId,
                SystemId = sapServer.SystemId,
                Description = sapServer.Description,
                AuthOptions = sapServer.AuthOptions,
                AuthType = sapServer.AuthType,
                LogonType = sapServer.LogonType,
                LogonOptions = sapServer.LogonOptions
            };

            return JsonConvert.SerializeObject(oldvaluesobject);
        }

        /// <summary>
        /// Updates a teamspace-scope connection of the given teamspace. Unlike UpdateSAPAdmin it
        /// has no system-app check, and it cannot reach tenant-scope rows. Failures return Error
        /// with Result false.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateSAPRunner(Guid teamSpaceId, SAPServerConfigurationPut sapServer)
        {
            _logger.LogDebug(LoggingConstants.Entering);
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            string oldValues = String.Empty;
            string sapIdentifier = sapServer != null ? sapServer.ConnectionName : String.Empty;
            // All four conditions must hold, so a tenant-scope row, or a row of another teamspace
            // with the same name, yields SAP_NotFound_At_TeamSpace.
            SapServerConfiguration isExist = await _sapRepository.GetSingle(x => x.ConnectionName == sapIdentifier.Trim() && x.TenantId == finxContext.TenantId && x.ScopeRefId == teamSpaceId && x.ScopeId == (int)EnumScope.Teamspace);
         
            if (isExist == null)
            {
                _logger.LogError("Connection Name " + sapIdentifier.Trim() + " doesn't exists under this TeamSpace Level under TeamspaceId " + teamSpaceId);
                serviceResponse.AddError("SAP_NotFound_At_TeamSpace", "SAP_NotFound_At_TeamSpace");
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = false;
                return serviceResponse;
            }

            ServiceResponse<string> serviceErrors = ValidateLogonTypeAndAuthType(sapServer);

            if (serviceErrors.Errors.Count() > 0)
            {
                if (_logger.IsEnabled(LogLevel.Debug))
                {
                    foreach (ErrorModel error in serviceErrors.Errors)
                    {
                        _logger.LogDebug($"{error.ErrorCode + " | " + error.Message}");
                    }
                }
                serviceResponse.Errors = serviceErrors.Errors;
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = false;
                _logger.LogError("Error While validating LogonOptions And AuthOptions ");
                return serviceResponse;
            }

            // Old values are captured before the row is changed, as in UpdateSAPAdmin.
            if (AuditLogger.IsAuditEnabled())
            {
                oldValues = GetSAPServerValues(isExist);
            }

            // Same field overwrite as UpdateSAPAdmin, except that LogonOptions is serialized as
            // received, so fields of the logon type that was not chosen are kept in the JSON.
            isExist.ServerTypeId = (int)sapServer.ServerTypeId;
            isExist.Client = sapServer.Client;
            isExist.SystemId = sapServer.SystemId;
            isExist.Description = sapServer.Description;
            isExist.SncMode = sapServer.SncMode;
            isExist.AuthOptions = null;
            isExist.ModifiedBy = finxContext.LoggedInUserId.Value;
            isExist.ModifiedDate = DateTime.UtcNow;
            isExist.LogonType = (int)sapServer.LogonType;
            isExist.AuthType = 0;
            isExist.LogonOptions = JsonConvert.SerializeObject(sapServer.LogonOptions);

            // AuthType is taken from the request only when AuthOptions is present; otherwise it
            // stays 0 and the column stays null.
            if (sapServer.AuthOptions!=null)
            {
                isExist.AuthType = (int)sapServer.AuthType;
                isExist.AuthOptions = JsonConvert.SerializeObject(sapServer.AuthOptions);
            }

            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("About to Save the SapServerConfiguration Object in database");
                _logger.LogInformation("ConnectionName: " + isExist.ConnectionName);
                _logger.LogInformation("TenantId: " + isExist.TenantId);
                _logger.LogInformation("AuthType: " + isExist.AuthType);
                _logger.LogInformation("Client: " + isExist.Client);
                _logger.LogInformation("CreatedBy: " + isExist.CreatedBy);
                _logger.LogInformation("CreatedDate: " + isExist.CreatedDate);
                _logger.LogInformation("Description: " + isExist.Description);
                _logger.LogInformation("LogonType: " + isExist.LogonType);
                _logger.LogInformation("ModifiedDate: " + isExist.ModifiedDate);
                _logger.LogInformation("ScopeId: " + isExist.ScopeId);
                _logger.LogInformation("ScopeRefName: " + isExist.ScopeRefName);
                _logger.LogInformation("ServerTypeId: " + isExist.ServerTypeId);
                _logger.LogInformation("SncMode: " + isExist.SncMode);
                _logger.LogInformation("ModifiedDate: " + isExist.SystemId);
                _logger.LogInformation("LogonOptions: " + isExist.LogonOptions);
                _logger.LogInformation("AuthOptions: " + isExist.AuthOptions);
            }

            await _sapRepository.SaveChangesAsync();

            // Old and new values both come from the seven-field copy, taken before and after the
            // overwrite.
            if (AuditLogger.IsAuditEnabled())
            {
                var sSappostValuesToString = GetSAPServerValues(isExist);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.SAPConnectionRunner, Guid.Empty, oldValues, sSappostValuesToString, "Updating SAP Server Runner", EnumActivity.Update);
            }

            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.OK;
            _logger.LogDebug(LoggingConstants.Exiting);
            return serviceResponse;
        }

        /// <summary>
        /// Finds one connection by name anywhere in the tenant, passing the context teamspace to
        /// the repository, and maps the first match to SAPServerConfigurationGet. If nothing
        /// matches, the status is NotFound with an SAP_NotFound error and Result is not set.
        /// </summary>
        public async Task<ServiceResponse<SAPServerConfigurationGet>> GetByConnectionNameSAPAdmin(string connectionName)
        {
            _logger.LogDebug(LoggingConstants.Entering);
            ServiceResponse<SAPServerConfigurationGet> serviceResponse = new ServiceResponse<SAPServerConfigurationGet>();
            // new Guid(TeamspaceId.ToString()) builds the Guid by parsing the context value's
            // text, so it throws FormatException if that text is not a valid Guid.
            SAPProjection isExistWithName = await _sapRepository.GetSAPRunner(x => x.ConnectionName == connectionName.Trim() && x.TenantId == finxContext.TenantId, 0, 1, new Guid(finxContext.TeamspaceId.ToString())).FirstOrDefaultAsync();

            if (isExistWithName == null)
            {
                _logger.LogError("SAP Server with Name " + connectionName + " doesNot exists");
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("SAP_NotFound", "SAP Server with Name " + connectionName + " doesn't exists");
            }
            else
            {
                serviceResponse.Result = UGMap.mapper.Map<SAPProjection, SAPServerConfigurationGet>(isExistWithName);
                serviceResponse.ResponseStatus = ResponseStatus.OK;
                _logger.LogDebug(LoggingConstants.Exiting);
            }
            _logger.LogDebug(LoggingConstants.Exiting);
            return serviceResponse;
        }

        /// <summary>
        /// Same kind of lookup, limited to what the teamspace can see: the name must match, and the
        /// row must be either tenant-scope for this tenant or teamspace-scope for the given
        /// teamspace.
        /// </summary>
        public async Task<ServiceResponse<SAPServerConfigurationGet>> GetByConnectionNameSAPRunner(string connectionName, Guid teamSpaceId)
        {
            _logger.LogDebug(LoggingConstants.Entering);
            ServiceResponse<SAPServerConfigurationGet> serviceResponse = new ServiceResponse<SAPServerConfigurationGet>();
            // The parentheses make the name test apply to both scope branches. Inside them, &&
            // binds tighter than ||, which keeps the TenantId test on the teamspace branch only.
            SAPProjection isExistWithName = await _sapRepository.GetSAPRunner(x => x.ConnectionName == connectionName.Trim() && (x.ScopeId == (int)EnumScope.Tenant && x.ScopeRefId == finxContext.TenantId
                                                                                  || x.ScopeId == (int)EnumScope.Teamspace 
                                                                                  && x.ScopeRefId == teamSpaceId 
                                                                                  && x.TenantId == finxContext.TenantId), 0, 1, teamSpaceId).FirstOrDefaultAsync();

            if (isExistWithName == null)
            {
                _logger.LogError("SAP Server with Name " + connectionName + " doesn't exists");
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("SAP_NotFound", "SAP_NotFound");
            }
            else
            {
                serviceResponse.Result = UGMap.mapper.Map<SAPProjection, SAPServerConfigurationGet>(isExistWithName);
                serviceResponse.ResponseStatus = ResponseStatus.OK;
            }
            _logger.LogDebug(LoggingConstants.Exiting);
            return serviceResponse;
        }

        /// <summary>
        /// Deletes tenant-level connections by name on an all-or-nothing basis: the rows, their
        /// credentials and their policies are removed only if the matched row count equals the
        /// number of names.
        /// </summary>
        public async Task<ServiceResponse<bool>> Delete(string[] name)
        {
            _logger.LogDebug(LoggingConstants.Entering);
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            // An empty array returns OK without querying or deleting anything.
            if(name.Count() == 0)
            {
                serviceResponse.ResponseStatus = ResponseStatus.OK;
                return serviceResponse;
            }

            // ToList runs the query here, so the count can be compared and the same rows can be
            // deleted and audited afterwards.
            var sapServerDal = _sapRepository.Get(x => x.ScopeId == 0 && x.ScopeRefId == finxContext.TenantId && name.Contains(x.ConnectionName)).ToList();

            // The check fails when any name has no matching row or appears twice. For example,
            // names ["A","B"] with only A stored find 1 row, and 1 ≠ 2, so nothing is deleted and
            // SAP_ConnectionDetails_Mismatch is returned; ["A","A"] also finds 1 row and fails.
            if (sapServerDal != null && sapServerDal.Count.Equals(name.Count()))
            {
                // Rows are passed to DeleteRange first, then credentials and policies are removed
                // by the two service calls, and the repository commit comes last.
                _sapRepository.DeleteRange(sapServerDal);
                await sapCredentialService.DeleteByConnectionName(name);
                policyService.DeletePoliciesByConnectionName(name);
                await _sapRepository.SaveChangesAsync();

                // Writes one audit entry per deleted row, with the full row serialized as the old
                // value and an empty new value.
                if (AuditLogger.IsAuditEnabled())
                {
                    foreach (var sap in sapServerDal)
                    {
                        string sSappostValuesToString = JsonConvert.SerializeObject(sap);
                        AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.SAPConnectionRunner, Guid.Empty, sSappostValuesToString, "", "Deleting SAP Server Runner", EnumActivity.Delete);
                    }
                }

                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.OK;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.AddError("SAP_ConnectionDetails_Mismatch", "SAP_ConnectionDetails_Mismatch");
            }

            _logger.LogDebug(LoggingConstants.Exiting);
            return serviceResponse;
        }

        /// <summary>
        /// Same all-or-nothing delete for teamspace-level rows, matched on ScopeId 1 and the
        /// context's TeamspaceId.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteAtteamSpace(Guid teamspaceId, string[] name)
        {
            _logger.LogDebug(LoggingConstants.Entering);
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            if (name.Count() == 0)
            {
                serviceResponse.ResponseStatus = ResponseStatus.OK;
                return serviceResponse;
            }

            var sapServerDal = _sapRepository.Get(x => x.ScopeId == 1 && x.ScopeRefId == finxContext.TeamspaceId && name.Contains(x.ConnectionName)).ToList();

            // Same rule as in Delete: the matched row count must equal the number of names,
            // otherwise nothing changes and SAP_ConnectionDetails_Mismatch is returned.
            if (sapServerDal != null && sapServerDal.Count.Equals(name.Count()))
            {
                _sapRepository.DeleteRange(sapServerDal);
                await sapCredentialService.DeleteByConnectionName(name);
                policyService.DeletePoliciesByConnectionName(name);
                await _sapRepository.SaveChangesAsync();

                if (AuditLogger.IsAuditEnabled())
                {
                    foreach (var sap in sapServerDal)
                    {
                        string sSappostValuesToString = JsonConvert.SerializeObject(sap);
                        AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.SAPConnectionRunner, Guid.Empty, sSappostValuesToString, "", "Deleting at teamspace", EnumActivity.Delete);
                    }
                }

                serviceResponse.Result = true;
                _logger.LogDebug("SAP Server deleted successfully.");
                serviceResponse.ResponseStatus = ResponseStatus.OK;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.AddError("SAP_ConnectionDetails_Mismatch", "SAP_ConnectionDetails_Mismatch");
            }

            _logger.LogDebug(LoggingConstants.Exiting);
            return serviceResponse;
        }

        /// <summary>
        /// Returns the tenant-scope connections of the current tenant as a query that has not yet
        /// run. The database is hit only when the caller enumerates it, so callers can add
        /// filtering or paging first.
        /// </summary>
        public ServiceResponse<IQueryable<SAPServerConfigurationGetAll>> GetSAPServers()
        {
            ServiceResponse<IQueryable<SAPServerConfigurationGetAll>> serviceResponse = new ServiceResponse<IQueryable<SAPServerConfigurationGetAll>>();
            // The enum casts in the projection turn the stored integer columns into the typed
            // values the list model exposes.
            serviceResponse.Result = _sapRepository.Get(x =>x.TenantId == finxContext.TenantId && x.ScopeRefId == finxContext.TenantId && x.ScopeId == (int)EnumScope.Tenant, 0).Select(s => new SAPServerConfigurationGetAll
            {
                ConnectionName = s.ConnectionName,
                ScopeId = (EnumScope)s.ScopeId,
                ScopeRefName = s.ScopeRefName,
                ScopeRefId = s.ScopeRefId,
                ServerTypeId = s.ServerTypeId,
                AuthType = (EnumSapAuthType)s.AuthType,
                SystemId = s.SystemId,
                Client = s.Client,
                Description = s.Description,
                LogonType = (EnumLogonType)s.LogonType,
                SncMode = s.SncMode,
                CreatedBy = s.CreatedBy,
                CreatedDate = s.CreatedDate,
                ModifiedBy = s.ModifiedBy,
                ModifiedDate = s.ModifiedDate,
                TenantId = s.TenantId,
                LogonOptionsStr = s.LogonOptions,
                AuthOptionsStr = s.AuthOptions
            }).AsQueryable();

            return serviceResponse;
        }

        /// <summary>
        /// Lists the connections visible to the context's teamspace: tenant-scope rows of the
        /// tenant plus that teamspace's rows. It uses the same filter shape as
        /// GetSAPTeamSpaceRunner, but takes the teamspace from the context.
        /// </summary>
        public ServiceResponse<IQueryable<SAPServerConfigurationGetAll>> GetSAPTeamSpace()
        {
            _logger.LogDebug(LoggingConstants.Entering);
            ServiceResponse<IQueryable<SAPServerConfigurationGetAll>> serviceResponse = new ServiceResponse<IQueryable<SAPServerConfigurationGetAll>>();
            // ToList executes the database query here, and AsQueryable wraps the in-memory list,
            // so any operators the caller adds later run in memory rather than in the database.
            // Convert.ToInt32 gives the enum's integer value, just as the casts elsewhere do.
            serviceResponse.Result = _sapRepository.GetSAPRunner(x => x.ScopeId == 0 && x.ScopeRefId == finxContext.TenantId 
                                                                 || x.ScopeId == Convert.ToInt32(EnumScope.Teamspace)
                                                                 && x.ScopeRefId == finxContext.TeamspaceId  
                                                                 && x.TenantId == finxContext.TenantId, 0, 1, new Guid(finxContext.TeamspaceId.ToString()))
                                                                 .Select(s => new SAPServerConfigurationGetAll
                                                                 {
                                                                     ConnectionName = s.ConnectionName,
                                                                     ScopeRefName = s.ScopeRefName,
                                                                     ScopeId = (EnumScope)s.ScopeId,
                                                                     ScopeRefId = s.ScopeRefId,
                                                                     ServerTypeId = s.ServerTypeId,
                                                                     SystemId = s.SystemId,
                                                                     Client = s.Client,
                                                                     Description = s.Description,
                                                                     SncMode = s.SncMode,
                                                                     AuthType = (EnumSapAuthType)s.AuthType,
                                                                     LogonType = (EnumLogonType)s.LogonType,
                                                                     CreatedBy = s.CreatedBy,
                                                                     CreatedDate = s.CreatedDate,
                                                                     ModifiedBy = s.ModifiedBy,
                                                                     ModifiedDate = s.ModifiedDate,
                                                                     TenantId = s.TenantId,
                                                                     LogonOptionsStr = s.LogonOptions,
                                                                     AuthOptionsStr = s.AuthOptions
                                                                 }
                                                                 ).AsQueryable().ToList().AsQueryable();

            serviceResponse.ResponseStatus = ResponseStatus.OK;
            _logger.LogDebug(LoggingConstants.Exiting);
            return serviceResponse;
        }

        /// <summary>
        /// Collects every missing-field error for the logon type and the auth type instead of
        /// stopping at the first, so a caller sees all the problems at once. Both the Post and the
        /// Put models are passed in here as SAPLogonAndAuthOptions.
        /// </summary>
        private ServiceResponse<string> ValidateLogonTypeAndAuthType(SAPLogonAndAuthOptions sapServerConfig_Model)
        {
            _logger.LogDebug(LoggingConstants.Entering);
            ServiceResponse<string> serviceResponse = new ServiceResponse<string>();

            // A logon type outside the three listed cases adds no logon errors.
            switch (sapServerConfig_Model.LogonType)
            {
                case EnumLogonType.SAPServer:
                    // The break leaves the switch early, so the field checks below never
                    // dereference a null LogonOptions; a missing options object gives one error
                    // instead of several.
                    if (sapServerConfig_Model.LogonOptions==null)
                    {
                        _logger.LogError("LogonOptions are required");
                        serviceResponse.AddError("Logon_Options_Are_Required", "Logon_Options_Are_Required");
                        break;
                    }

                    // Null and empty are rejected, but whitespace is not. For example,
                    // ApplicationServerHost "" with InstanceNo null adds two errors.
                    if (String.IsNullOrEmpty(sapServerConfig_Model.LogonOptions.ApplicationServerHost))
                    {
                        _logger.LogError("ApplicationServerHost is required");
                        serviceResponse.AddError("ApplicationServerHost_Is_Required", "ApplicationServerHost_Is_Required");
                    }
                    if (String.IsNullOrEmpty(sapServerConfig_Model.LogonOptions.InstanceNo))
                    {
                        _logger.LogError("InstanceNo is required");
                        serviceResponse.AddError("InstanceNo_Is_Required", "InstanceNo_Is_Required");
                    }
                    break;
                case EnumLogonType.SAPLogonGroup:
                    if (sapServerConfig_Model.LogonOptions == null)
                    {
                        _logger.LogError("LogonOptions are required");
                        serviceResponse.AddError("Logon_Options_Are_Required", "Logon_Options_Are_Required");
                        break;
                    }
                    if (String.IsNullOrEmpty(sapServerConfig_Model.LogonOptions.LogonGroup))
                    {
                        _logger.LogError("LogonGroup is required");
                        serviceResponse.AddError("LogonGroup_Is_required", "LogonGroup_Is_required");
                    }
                    // Convert.ToString turns the value into text whatever its type, so a missing
                    // host or port ends up as null or empty text and is reported.
                    if (String.IsNullOrEmpty(Convert.ToString(sapServerConfig_Model.LogonOptions.MessageServerHost)))
                    {
                        _logger.LogError("MessageServerHost is required");
                        serviceResponse.AddError("MessageServerHost_Is_Required", "MessageServerHost_Is_Required");
                    }
                    if (String.IsNullOrEmpty(Convert.ToString(sapServerConfig_Model.LogonOptions.MessageServerPort)))
                    {
                        _logger.LogError("MessageServerPost is required");
                        serviceResponse.AddError("MessageServerPort_Is_Required", "MessageServerPort_Is_Required");
                    }
                    break;
                // AutoDetectRFCSwitch requires no logon fields, so a null LogonOptions passes
                // here.
                case EnumLogonType.AutoDetectRFCSwitch:
                    break;
            }

            // Default authentication needs no options; every other auth type requires AuthOptions.
            if (sapServerConfig_Model.AuthType != EnumSapAuthType.Default)
            {
                if (sapServerConfig_Model.AuthOptions==null)
                {
                    serviceResponse.AddError("AuthOptions_Are_Required", "AuthOptions_Are_Required");
                    _logger.LogError("AuthOptions are required");
                }
                // Each case checks AuthOptions for null first, so a missing object yields only
                // AuthOptions_Are_Required. For example, SiteMinder with null AuthOptions adds one
                // error, while AuthOptions with an empty SMURL adds SiteMinder_URL_Is_Required.
                switch (sapServerConfig_Model.AuthType)
                {
                    case EnumSapAuthType.ActivateSNC:
                        if (sapServerConfig_Model.AuthOptions!=null && String.IsNullOrEmpty(sapServerConfig_Model.AuthOptions.SNCName))
                        {
                            serviceResponse.AddError("SNCName_Is_Required", "SNCName_Is_Required");
                            _logger.LogError("SNCName is required");
                        }
                        break;
                    case EnumSapAuthType.SAPEnterprisePortal:
                        if (sapServerConfig_Model.AuthOptions!=null && String.IsNullOrEmpty(sapServerConfig_Model.AuthOptions.EPURL))
                        {
                            serviceResponse.AddError("Enterprise_Portal_URL_Is_Required", "Enterprise_Portal_URL_Is_Required");
                            _logger.LogError("Enterprise Portal URL is required");
                        }
                        break;
                    case EnumSapAuthType.SiteMinder:
                        if (sapServerConfig_Model.AuthOptions!=null && String.IsNullOrEmpty(sapServerConfig_Model.AuthOptions.SMURL))
                        {
                            serviceResponse.AddError("SiteMinder_URL_Is_Required", "SiteMinder_URL_Is_Required");
                            _logger.LogError("SiteMinder URL is required");
                        }
                        break;
                    case EnumSapAuthType.X509:
                        // X509, SAPSSO and CyberSafeSSO all require Partner, but each reports it
                        // under its own error code.
                        if (sapServerConfig_Model.AuthOptions!=null && String.IsNullOrEmpty(sapServerConfig_Model.AuthOptions.Partner))
                        {
                            serviceResponse.AddError("X509_Partner_Is_Required", "X509_Partner_Is_Required");
                            _logger.LogError("X509 Partner is required");
                        }
                        break;
                    case EnumSapAuthType.SAPSSO:
                        if (sapServerConfig_Model.AuthOptions != null && String.IsNullOrEmpty(sapServerConfig_Model.AuthOptions.Partner))
                        {
                            serviceResponse.AddError("SAP_SSO_Partner_Is_Required", "SAP_SSO_Partner_Is_Required");
                            _logger.LogError("SAP SSO Partner is required");
                        }
                        break;
                    case EnumSapAuthType.CyberSafeSSO:
                        if (sapServerConfig_Model.AuthOptions != null && String.IsNullOrEmpty(sapServerConfig_Model.AuthOptions.Partner))
                        {
                            serviceResponse.AddError("CyberSafe_SSO_Partner_Is_Required", "CyberSafe_SSO_Partner_Is_Required");
                            _logger.LogError("CyberSafe SSO Partner is required");
                        }
                        break;
                    case EnumSapAuthType.Default:
                        break;
                }
            }

            // The response carries only Errors; the callers treat any error as a failed
            // validation.
            _logger.LogDebug(LoggingConstants.Exiting);
            return serviceResponse;
        }
    }
}
