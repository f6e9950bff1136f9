/*
 * Manages per-user SAP credential records, scoped by the tenant, teamspace and logged-in user ids
 * held in FinxContext. Create and UpdateUserCreds share one flow: look up the connection's logon
 * type and auth options for the current teamspace, require a username and password when that logon
 * type calls for them, encrypt password fields not flagged as encrypted, then save through the
 * repository. When auditing is on, they also record JSON snapshots built by the private
 * GetAuditSapCredValues overloads. The read methods return repository queries projected to output
 * models, and execution is deferred until the caller enumerates them.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.DAL.Projections;
using SAPProjection = MelriTro.SharedInfra.Models.SAPProjection;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// Several methods read .Value on the FinxContext ids (TenantId, TeamspaceId, LoggedInUserId),
    /// so those must be set before any call; lookups compare names exactly, with only Create and
    /// UpdateUserCreds trimming the incoming name.
    /// </summary>
    public class SAPCredentialsService: ISAPCredentialsService
    {
        private readonly ISapCredentialsRepository sapCredsRepository = null;
        /// <summary>
        /// Supplies the tenant, teamspace and user ids that filter every lookup and are stamped on
        /// new and modified records.
        /// </summary>
        private FinxContext finxContext;
        private ILogger<SAPCredentialsService> logger;
        /// <summary>
        /// Used only to encrypt PassWord and SAPPassWord with SharedInfraConstants.EncryptionKey
        /// before they are stored.
        /// </summary>
        private IEncryption encryption = null;
		/// <summary>
		/// IsAuditEnabled is checked before building any snapshot, so the JSON serialization for
		/// audit happens only when auditing is on.
		/// </summary>
		private readonly IAuditLog AuditLogger = null;
        public SAPCredentialsService(ISapCredentialsRepository sapCredsRepository, FinxContext finxContext, ILogger<SAPCredentialsService> logger, IEncryption encryption,IAuditLog auditLogger)
        {
            this.sapCredsRepository = sapCredsRepository;
            this.finxContext = finxContext;
            this.logger = logger;
            this.encryption = encryption;
			AuditLogger = auditLogger;
		}
        /// <summary>
        /// Returns the new record's generated UserCredsId with status Created. Only SapServerCreds
        /// requests go through the connection lookup, duplicate check, credential validation and
        /// encryption; any other ConnectionType is mapped and saved as sent.
        /// </summary>
        public async Task<ServiceResponse<Guid>> Create(SapCredsPost sapServerConfig_Model)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<Guid>();
            if (sapServerConfig_Model.ConnectionType == SapCredsType.SapServerCreds)
            {
                // A null result means the trimmed name matches no connection in the current
                // teamspace, which is reported as NotAllowed rather than NotFound.
                SapServerLogonType authDetails = sapCredsRepository.GetSAPServerAuthType(x => x.ConnectionName == sapServerConfig_Model.ConnectionName.Trim(), finxContext.TeamspaceId);
                if (authDetails == null)
                {
                    serviceResponse.AddError("SAP_NotFound", String.Format("Credentials for Connection Name {0} cannot be added as the Connection does not exist or is unlinked to teamspace", sapServerConfig_Model.ConnectionName));
                    serviceResponse.ResponseStatus = ResponseStatus.NotAllowed;
                    return serviceResponse;
                }
                // AuthType is turned into its string form and parsed back. Enum.TryParse also
                // accepts numeric strings, so an AuthType of 3 becomes "3" and then enum value 3.
                // The bool result is ignored, so an unparsable value leaves authTypeEnum at its
                // default (zero).
                Enum.TryParse(authDetails.AuthType.ToString(), out EnumSapAuthType authTypeEnum);
                // AuthOptions is stored as JSON text and parsed only when present; the
                // SAPEnterprisePortal and SncLogonWithUserPasswod cases below read keys from it.
                var authOptions = authDetails.AuthOptions != null ? JObject.Parse(authDetails.AuthOptions) : null;

                // Uniqueness is per connection name, tenant and user, so each user may hold one
                // credential per connection while other users hold their own.
                var Credexist = await sapCredsRepository.GetSingle(x => x.ConnectionName == sapServerConfig_Model.ConnectionName.Trim() && x.TenantId == finxContext.TenantId && x.UserId == finxContext.LoggedInUserId);

                if (Credexist != null)
                {
                    serviceResponse.AddError("SAP_ConnectionDetails_Duplicate", String.Format("Credentials already exists for serverName : {0}", sapServerConfig_Model.ConnectionName));
                    // NotAcceptable separates a duplicate from a missing connection, which returns
                    // NotAllowed.
                    serviceResponse.ResponseStatus = ResponseStatus.NotAcceptable;
                    return serviceResponse;
                }
                if (sapServerConfig_Model != null && sapServerConfig_Model.ConnectionDetail != null)
                {
                    // Login and SingleSignOn always need SAPUserName and SAPPassWord.
                    // SAPEnterprisePortal needs them only when EP_Logon_Using is 1, and
                    // SncLogonWithUserPasswod only when SNC_logon_with_user_password reads "True".
                    // SingleSignOnTicket and any other value need neither. Example: options
                    // {"EP_Logon_Using": 1} with an empty SAPPassWord is rejected, while a value
                    // of 2 passes.
                    switch (authTypeEnum)
                    {
                        case EnumSapAuthType.Login:
                        case EnumSapAuthType.SingleSignOn:
                            if (string.IsNullOrEmpty(sapServerConfig_Model.ConnectionDetail.SAPUserName) || string.IsNullOrEmpty(sapServerConfig_Model.ConnectionDetail.SAPPassWord))
                            {
                                serviceResponse.AddError("SAP_ConnectionDetails_Inadequate", "Missing Username or password for SAP Credentials");
                                serviceResponse.ResponseStatus = ResponseStatus.NotAllowed;
                                return serviceResponse;
                            }
                                break;
                        case EnumSapAuthType.SAPEnterprisePortal:
                            // Convert.ToInt32 takes both the JSON number 1 and the string "1". A
                            // missing key gives a null token, which converts to 0, so no
                            // credential check is made.
                            if (Convert.ToInt32(authOptions["EP_Logon_Using"]) == 1)
                            {
                                if (string.IsNullOrEmpty(sapServerConfig_Model.ConnectionDetail.SAPUserName) || string.IsNullOrEmpty(sapServerConfig_Model.ConnectionDetail.SAPPassWord))
                                {
                                    serviceResponse.AddError("SAP_ConnectionDetails_Inadequate", "Missing Username or password for SAP Credentials");
                                    serviceResponse.ResponseStatus = ResponseStatus.NotAllowed;
                                    return serviceResponse;
                                }
                            }
                            break;
                        case EnumSapAuthType.SncLogonWithUserPasswod:
                            // Compared as text, ignoring case, so a JSON boolean true (whose
                            // ToString is "True") and the string "true" both turn the check on.
                            if (authOptions["SNC_logon_with_user_password"].ToString().Equals("True", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (string.IsNullOrEmpty(sapServerConfig_Model.ConnectionDetail.SAPUserName) || string.IsNullOrEmpty(sapServerConfig_Model.ConnectionDetail.SAPPassWord))
                                {
                                    serviceResponse.AddError("SAP_ConnectionDetails_Inadequate", "Missing Username or password for SAP Credentials");
                                    serviceResponse.ResponseStatus = ResponseStatus.NotAllowed;
                                    return serviceResponse;
                                }
                            }
                            break;
                        case EnumSapAuthType.SingleSignOnTicket:
                            break;
                    }

                    // Encryption runs after validation, so the emptiness checks see the plaintext.
                    // When IsEncrypted is true, the values are taken as already encrypted and
                    // stored unchanged. Each password field is handled on its own, and null fields
                    // are skipped.
                    if (!sapServerConfig_Model.IsEncrypted && sapServerConfig_Model.ConnectionDetail != null)
                    {
                        if (sapServerConfig_Model.ConnectionDetail.PassWord != null)
                        {
                            sapServerConfig_Model.ConnectionDetail.PassWord = encryption.EncryptString(sapServerConfig_Model.ConnectionDetail.PassWord, SharedInfraConstants.EncryptionKey);
                        }
                        if (sapServerConfig_Model.ConnectionDetail.SAPPassWord != null)
                        {
                            sapServerConfig_Model.ConnectionDetail.SAPPassWord = encryption.EncryptString(sapServerConfig_Model.ConnectionDetail.SAPPassWord, SharedInfraConstants.EncryptionKey);
                        }
                    }
                }

            }
            // Mapping happens after encryption, so the entity carries the encrypted values. The
            // lines below then overwrite the ownership and timestamp fields, whatever the mapper
            // set.
            var sapServerConfiguration = UGMap.mapper.Map<SapCredsPost, SapCreds>(sapServerConfig_Model);
            // Creator and modifier are the same user, with one shared UTC timestamp.
            sapServerConfiguration.ModifiedBy = sapServerConfiguration.CreatedBy = finxContext.LoggedInUserId;
            sapServerConfiguration.CreatedDate = sapServerConfiguration.ModifiedDate = DateTime.UtcNow;
            sapServerConfiguration.TenantId = finxContext.TenantId.Value;
            sapServerConfiguration.UserId = finxContext.LoggedInUserId;
            // The id is generated here rather than by the store, and it is what the caller gets
            // back.
            sapServerConfiguration.UserCredsId = Guid.NewGuid();

            // The instance returned by Add replaces the local one, so the id read below comes from
            // the repository's copy.
            sapServerConfiguration = sapCredsRepository.Add(sapServerConfiguration);
            await sapCredsRepository.SaveChangesAsync();
            // Audit runs only after a successful save. Its new-values snapshot comes from the
            // request model after encryption, and the resource id passed is default(Guid).
            if(AuditLogger.IsAuditEnabled())
			{
                string newValues = GetAuditSapCredValues(sapServerConfig_Model);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.SapCreds, default(Guid), "", newValues, "", EnumActivity.Create);
            } 

            serviceResponse.Result = sapServerConfiguration.UserCredsId;

            logger.LogInformation("The SAP creds are added {0}:", serviceResponse.Result);
            serviceResponse.ResponseStatus = ResponseStatus.Created;
            logger.LogDebug("Exiting");
            return serviceResponse;

        }
        /// <summary>
        /// Matches exact names within the current tenant across all users, not only the caller's,
        /// and hands every match to DeleteRange. Returns Ok with true however many records matched,
        /// including none.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteByConnectionName(string[] names)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<bool>();

            // names.Contains is part of the query expression, so the name filter is applied by the
            // database query rather than in memory.
            var sapServerDal = await sapCredsRepository.Get(x => x.TenantId == finxContext.TenantId && names.Contains(x.ConnectionName)).ToListAsync();
            if (sapServerDal != null)
            {
                sapCredsRepository.DeleteRange(sapServerDal);
            }
            serviceResponse.ResponseStatus = ResponseStatus.Ok;
            serviceResponse.Result = true;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// All-or-nothing delete of the caller's own credentials: it proceeds only if the match
        /// count equals the number of ids given. Example: ids [A, B, C] where C belongs to another
        /// user gives 2 matches against 3, so nothing is deleted. A repeated id such as [A, A]
        /// gives 1 against 2 and is also rejected.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteBulkCreds(Guid[] usercredsid)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<bool>();
            List<SapCreds> sapServerDal = await sapCredsRepository.Get(x => x.TenantId == finxContext.TenantId && x.UserId==finxContext.LoggedInUserId && usercredsid.Contains(x.UserCredsId)).ToListAsync();
            if (sapServerDal != null && sapServerDal.Count == usercredsid.Length)
            {
                string oldValues = String.Empty;
                // The old-values snapshot is taken before DeleteRange, while the entities are
                // still in hand; it lists connection names only.
                if(AuditLogger.IsAuditEnabled())
				{
                    oldValues = GetAuditSapCredValues(sapServerDal);
                }
                sapCredsRepository.DeleteRange(sapServerDal);
                await sapCredsRepository.SaveChangesAsync();
                if (AuditLogger.IsAuditEnabled())
                {
                    // Only old values are recorded for a delete, again against default(Guid).
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.SapCreds, default(Guid), oldValues, "", "", EnumActivity.Delete);
                }
                    serviceResponse.Result = true;
                logger.LogInformation("The SAP creds are deleted {0}:", serviceResponse.Result);
                serviceResponse.ResponseStatus = ResponseStatus.Ok;
            }
            else
            {
                // Any count mismatch, including ids that do not exist at all, ends here as
                // NotAllowed with nothing removed.
                serviceResponse.ResponseStatus = ResponseStatus.NotAllowed;
                serviceResponse.AddError("SAP_ConnectionDetails_Mismatch", "Missing Username or password for SAP Credentials");
                logger.LogError("SAP_ConnectionDetails_Inadequate", System.Array.Empty<string>());
            }
            logger.LogDebug("Exiting");
            return serviceResponse;

        }
        /// <summary>
        /// Lists the caller's credentials for the current teamspace and tenant. The stored
        /// ConnectionDetail string, with passwords as stored, is returned as ConnectionDetailStr,
        /// and the numeric ConnectionType is cast to SapCredsType.
        /// </summary>
        public ServiceResponse<IQueryable<SapCredsGet>> GetAllSapCred()
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<IQueryable<SapCredsGet>>();
            serviceResponse.Result = (sapCredsRepository.GetUserAllCredsTeamspace(finxContext.TeamspaceId.Value, finxContext.TenantId.Value, finxContext.LoggedInUserId.Value).Select(s => new SapCredsGet()
            {
                UserCredsId = s.UserCredsId.ToString(),
                ConnectionName = s.ConnectionName,
                ConnectionDetailStr = s.ConnectionDetail,
                CredsType = (SapCredsType)s.ConnectionType,
                CreatedBy = s.CreatedBy,
                CreatedDate = s.CreatedDate,
                ModifiedBy = s.ModifiedBy,
                ModifiedDate = s.ModifiedDate,
                ServerTypeId = s.ServerTypeId.Value,
                AuthType = s.AuthType,
                AuthOptions = s.AuthOptions
            }));
            serviceResponse.ResponseStatus = ResponseStatus.Ok;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Passes only the logged-in user id to the repository, so any narrowing by tenant or
        /// teamspace comes from GetUserAllCreds itself; the projection matches GetAllSapCred.
        /// </summary>
        public ServiceResponse<IQueryable<SapCredsGet>> GetAllSapCredTeamspaces()
        {
            logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<IQueryable<SapCredsGet>>();
            serviceResponse.Result = (sapCredsRepository.GetUserAllCreds(finxContext.LoggedInUserId.Value).Select( s=> new SapCredsGet()
            {
                UserCredsId = s.UserCredsId.ToString(),
                ConnectionName = s.ConnectionName,
                ConnectionDetailStr = s.ConnectionDetail,
                CredsType = (SapCredsType)s.ConnectionType,
                CreatedBy = s.CreatedBy,
                CreatedDate = s.CreatedDate,
                ModifiedBy =s.ModifiedBy,
                ModifiedDate= s.ModifiedDate,
                ServerTypeId = s.ServerTypeId.Value,
                AuthType = s.AuthType,
                AuthOptions = s.AuthOptions

            }));
            serviceResponse.ResponseStatus = ResponseStatus.Ok;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Reduces whatever GetServerWithoutCreds returns for the teamspace, tenant and user to
        /// name, AuthType and AuthOptions. These are the same fields Create uses to decide which
        /// inputs a new credential needs.
        /// </summary>
        public ServiceResponse<IQueryable<SAPProjection>> GetConnectionWithoutCreds()
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<IQueryable<SAPProjection>>();
            serviceResponse.Result = sapCredsRepository.GetServerWithoutCreds(finxContext.TeamspaceId.Value, finxContext.TenantId.Value,finxContext.LoggedInUserId.Value).
                Select(s => new SAPProjection()
                {
                    ConnectionName = s.ConnectionName,
                    AuthType = s.AuthType,
                    AuthOptions = s.AuthOptions
                });
            serviceResponse.ResponseStatus = ResponseStatus.Ok;
            logger.LogDebug("Exiting");
            return serviceResponse;

        }

        /// <summary>
        /// Looks up by the given userID, not the logged-in user, plus the exact connection name
        /// within the current tenant; no match gives NotFound with an error code.
        /// </summary>
        public async Task<ServiceResponse<SapCredsGet>> GetCredsByUserID(Guid userID,string connectionName)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<SapCredsGet>();
            var isExistWithName = await sapCredsRepository.GetSingle(x => x.UserId == userID && x.ConnectionName == connectionName && x.TenantId == finxContext.TenantId);
            if (isExistWithName == null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("SAP_ConnectionDetails_DoesNotExist", "SAP Connection Does not   Exist");
                logger.LogError("SAP_ConnectionDetails_DoesNotExist", System.Array.Empty<string>());
            }
            else
            {
                serviceResponse.Result = UGMap.mapper.Map<SapCreds, SapCredsGet>(isExistWithName);
                // Set explicitly from the raw stored ConnectionDetail, replacing whatever the
                // mapper put there.
                serviceResponse.Result.ConnectionDetailStr = isExistWithName.ConnectionDetail;
                logger.LogInformation("Get creds by user ID: {0}", serviceResponse.Result.ConnectionName);
                serviceResponse.ResponseStatus = ResponseStatus.Ok;
            }
            logger.LogDebug("Exiting");
            return serviceResponse;

        }
            /// <summary>
            /// Replaces the ConnectionDetail of one credential owned by the caller in the current
            /// tenant. The record's connection name is not changed; ConnectionName in the request
            /// only selects the logon type used for validation.
            /// </summary>
            public async Task<ServiceResponse<bool>> UpdateUserCreds(Guid userCredsId, SapCredsPut sapCredsPut)
        {
            logger.LogDebug("Entering");
            // Defaults used when no ConnectionName is sent. A request without a name is therefore
            // checked as Login, which needs both a username and a password whenever
            // ConnectionDetail is present.
            var authTypeEnum = EnumSapAuthType.Login;
            JObject authOptions = null;
            
            var serviceResponse = new ServiceResponse<bool>();

            if (!string.IsNullOrEmpty(sapCredsPut.ConnectionName))
            {
                SapServerLogonType authDetails = sapCredsRepository.GetSAPServerAuthType(x => x.ConnectionName == sapCredsPut.ConnectionName.Trim(), finxContext.TeamspaceId);
                if (authDetails == null)
                {
                    serviceResponse.AddError("SAP_NotFound", "SAP Connection Does not   Exist");
                    serviceResponse.ResponseStatus = ResponseStatus.NotAllowed;
                    return serviceResponse;
                }
                Enum.TryParse(authDetails.AuthType.ToString(), out authTypeEnum);
                authOptions = authDetails.AuthOptions != null ? JObject.Parse(authDetails.AuthOptions) : null;
            }
            else
            {
                // An empty name is normalised to null; the lookup above is skipped in that case.
                sapCredsPut.ConnectionName = null;
            }

            // The connection lookup runs first, so an unknown connection name returns NotAllowed
            // before the ownership check is reached.
            var isExist = await sapCredsRepository.GetSingle(x => x.UserCredsId == userCredsId && x.TenantId == finxContext.TenantId && x.UserId == finxContext.LoggedInUserId);
            if (isExist == null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("SAP_ConnectionDetails_Duplicate", "SAP Connection Does not   Exist");
                return serviceResponse;
            }

            if (sapCredsPut != null && sapCredsPut.ConnectionDetail != null)
            {
                switch (authTypeEnum)
                {
                    case EnumSapAuthType.Login:
                    case EnumSapAuthType.SingleSignOn:
                        if (string.IsNullOrEmpty(sapCredsPut.ConnectionDetail.SAPUserName) || string.IsNullOrEmpty(sapCredsPut.ConnectionDetail.SAPPassWord))
                        {
                            serviceResponse.AddError("SAP_ConnectionDetails_Inadequate", "Missing Username or password for SAP Credentials");
                            serviceResponse.ResponseStatus = ResponseStatus.NotAllowed;
                            return serviceResponse;
                        }
                        break;
                    case EnumSapAuthType.SAPEnterprisePortal:
                        if (Convert.ToInt32(authOptions["EP_Logon_Using"]) == 1)
                        {
                            if (string.IsNullOrEmpty(sapCredsPut.ConnectionDetail.SAPUserName) || string.IsNullOrEmpty(sapCredsPut.ConnectionDetail.SAPPassWord))
                            {
                                serviceResponse.AddError("SAP_ConnectionDetails_Inadequate", "Missing Username or password for SAP Credentials");
                                serviceResponse.ResponseStatus = ResponseStatus.NotAllowed;
                                return serviceResponse;
                            }
                        }
                        break;
                    case EnumSapAuthType.SncLogonWithUserPasswod:
                        if (authOptions["SNC_logon_with_user_password"].ToString().Equals("True", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (string.IsNullOrEmpty(sapCredsPut.ConnectionDetail.SAPUserName) || string.IsNullOrEmpty(sapCredsPut.ConnectionDetail.SAPPassWord))
                            {
                                serviceResponse.AddError("SAP_ConnectionDetails_Inadequate", "Missing Username or password for SAP Credentials");
                                serviceResponse.ResponseStatus = ResponseStatus.NotAllowed;
                                return serviceResponse;
                            }
                        }
                        break;
                    case EnumSapAuthType.SingleSignOnTicket:
                        break;
                }

                // As in Create, values flagged IsEncrypted are stored as sent, and only non-null
                // password fields are encrypted.
                if (!sapCredsPut.IsEncrypted && sapCredsPut.ConnectionDetail != null)
                {

                    if (sapCredsPut.ConnectionDetail.PassWord != null)
                    {
                        sapCredsPut.ConnectionDetail.PassWord = encryption.EncryptString(sapCredsPut.ConnectionDetail.PassWord, SharedInfraConstants.EncryptionKey);
                    }
                    if (sapCredsPut.ConnectionDetail.SAPPassWord != null)
                    {
                        sapCredsPut.ConnectionDetail.SAPPassWord = encryption.EncryptString(sapCredsPut.ConnectionDetail.SAPPassWord, SharedInfraConstants.EncryptionKey);
                    }

                }

            }
            // The old snapshot must be taken here, because isExist is the same object modified
            // just below.
            string oldValues = String.Empty;
                if(AuditLogger.IsAuditEnabled())
			{
                oldValues = GetAuditSapCredValues(isExist);
            }

            isExist.ModifiedBy = finxContext.LoggedInUserId;
            isExist.ModifiedDate = DateTime.UtcNow;
            // The whole detail is replaced, not merged. A null ConnectionDetail serializes to the
            // JSON text "null".
            isExist.ConnectionDetail = Newtonsoft.Json.JsonConvert.SerializeObject(sapCredsPut.ConnectionDetail);
            // There is no explicit update call: SaveChangesAsync persists the changes only because
            // GetSingle returns an entity the repository's context tracks.
            await sapCredsRepository.SaveChangesAsync();
            if(AuditLogger.IsAuditEnabled())
			{
                string newValues = GetAuditSapCredValues(isExist);
                // Update audits use SapCredsUpdate as the resource type, with before and after
                // snapshots of the stored detail string.
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.SapCredsUpdate, default(Guid), oldValues, newValues, "", EnumActivity.Update);

            }
            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Ok;
            logger.LogInformation("The sap creds are updated : {0}", serviceResponse.Result);
            logger.LogDebug("Exiting");
            return serviceResponse;

        }
        /// <summary>
        /// The request-model snapshot holds the name and the ConnectionDetail object, so it is
        /// serialized as nested JSON.
        /// </summary>
        private string GetAuditSapCredValues(SapCredsPost sap)
        {
            var auditSap = new
            {
                Name = sap.ConnectionName,
                ConnectionDetailStr = sap.ConnectionDetail
            };
            return Newtonsoft.Json.JsonConvert.SerializeObject(auditSap);
        }
        /// <summary>
        /// The entity's ConnectionDetail is already a JSON string, so it appears in the snapshot as
        /// an escaped string value; the name is left out.
        /// </summary>
        private string GetAuditSapCredValues(SapCreds sap)
        {
            var auditSap = new
            {
                ConnectionDetailStr = sap.ConnectionDetail
            };
            return Newtonsoft.Json.JsonConvert.SerializeObject(auditSap);
        }
        /// <summary>
        /// Each entry carries only the connection name, giving a JSON array with one object per
        /// deleted credential.
        /// </summary>
        private string GetAuditSapCredValues(List<SapCreds> sapcreds)
        {
            var auditsap = sapcreds.Select(sap => new
            {
                Name = sap.ConnectionName
            });
            return Newtonsoft.Json.JsonConvert.SerializeObject(auditsap);
        }
    }
}
