/*
 * Applies edits to the tenant-wide (APP_GLOBAL) application default records of the current tenant
 * and reads one of them back. UpdateGlobalDefault edits a batch of existing records by id,
 * encrypting mail server passwords and invalidating the incoming or outgoing email settings cache
 * keys as it goes. UpdateGlobalDefaultByKey edits one record found by key and category, with extra
 * steps for some keys: branding images, an LDAP test with password encryption, or queuing a
 * logging/auditing job. It also records before and after values for the audit log. Both methods
 * change the entities that applicationDefaultDal returns and then persist them with one
 * SaveChangesAsync call.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.Caching;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Common;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Scheduler;
using static System.Data.Entity.QueryableExtensions;


namespace MelriTro.UG.Services
{
    /// <summary>
    /// Applications Default Services
    /// </summary>
   
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        /// <summary>
        /// Updates Global Default
        /// </summary>
        /// <param name="updateApplicationsModel"></param>
        /// <param name="enumResource"></param>
        /// <returns>Service Response with GetApplicationDefaults model</returns>
        public async Task<ServiceResponse<List<GetApplicationDefaults>>> UpdateGlobalDefault(UpdateApplicationDefaults[] updateApplicationsModel, byte enumResource)
        {
            logger.LogDebug("Entering");

            ServiceResponse<List<GetApplicationDefaults>> serviceResponse = new ServiceResponse<List<GetApplicationDefaults>>();
            List<ApplicationDefaults> response = new List<ApplicationDefaults>();
            List<ApplicationDefaults> returnResponse = new List<ApplicationDefaults>();
            List<string> listOfUpdatedCachedKeys = new List<string>();
            // Loads every global record of the tenant once; the loop below changes these entities
            // directly, and the single SaveChangesAsync at the end persists them.
            response = applicationDefaultDal.Get(x => x.ResourceType == (byte)EnumResourceType.APP_GLOBAL && x.TenantId == finxContext.TenantId).ToList();
            //Get all Ids of the data that the client has sent in the request
            IEnumerable<ApplicationDefaultsProjection> applicationDefaultsIdsInInput = updateApplicationsModel.Select(x => new ApplicationDefaultsProjection { ApplicationDefaultsId = x.ApplicationDefaultsId });

            // Get all Ids of the data that is in the Database
            IEnumerable<ApplicationDefaultsProjection> responseIdsInDatabase = response.Select(x => new ApplicationDefaultsProjection { ApplicationDefaultsId = x.ApplicationDefaultsId });

            // Get all the ids from the databse and list of input data
            IEnumerable<Guid> applicationDefaultIdsInDB = responseIdsInDatabase.Select(x => x.ApplicationDefaultsId);
            // These sequences are deferred LINQ queries, so unwantedIds is evaluated again each
            // time Count() is called on it below.
            IEnumerable<Guid> applicationDefaultIdsInList = applicationDefaultsIdsInInput.Select(x => x.ApplicationDefaultsId);

            // Check if the input list has any type which is not present in the DB
            IEnumerable<Guid> unwantedIds = applicationDefaultIdsInList.Where(x => !applicationDefaultIdsInDB.Contains(x));

            // Rejects the request if the tenant has no global records, if the input has more
            // entries than the database, or if any input id is unknown. For example, 3 stored
            // records and 2 known ids pass. One unknown id fails. Input ids [a, a, b] against 2
            // records fail on count even though every id is known.
            if ((!((response.Count >= applicationDefaultsIdsInInput.Count() && (unwantedIds.Count() == 0)))) ||
                (response.Count == 0))
            {
                serviceResponse.ResponseStatus = ResponseStatus.InvalidRequest;
                serviceResponse.AddError("Request_Not_Valid", "Your Request cannot be processed as there is some unwanted data in your Request");
                logger.LogInformation("Unwanted data in the Request:{0}" + unwantedIds?.ToString());
                return serviceResponse;
            }

            foreach (UpdateApplicationDefaults input in updateApplicationsModel)
            {
                // A throw here leaves the method before SaveChangesAsync, so changes made to
                // earlier entries in this call are not saved by this method.
                if (!Enum.IsDefined(typeof(EnumKeyCategory), (int)input.Category))
                {
                    throw new FinxException("INVALID_CATEGORY_TYPE", "Category Type for the TeamSpace is not valid");
                }
                // First() finds a match because the check above proved that every input id exists
                // in response.
                var obj = response.Where(x => x.ApplicationDefaultsId == input.ApplicationDefaultsId).First();
                // SolutionId is copied for every entry, whatever its category.
                obj.SolutionId = input.SolutionId;
                if (input.Category == (byte)EnumKeyCategory.EmailSetting)
                {
                    logger.LogInformation("Calling AddEmailKeysToInvalidateCache..");
                    // Adds at most one cache key per mail direction to the shared list, based on
                    // KeyName; other email key names add nothing.
                    GenerateEmailKeysToBeInvalidatedInCache(listOfUpdatedCachedKeys, input);
                    // For these two keys, KeyValue must be a JSON object that deserializes to
                    // string pairs. Only KeyValue is replaced here and obj.Key keeps its stored
                    // value. If there is no Password property, the value is stored re-serialized
                    // but otherwise unchanged.
                    if ((input.KeyName == "IncomingMailServerSettings") || (input.KeyName == "OutgoingMailServerSettings"))
                    {
                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(input.KeyValue);
                        if (dict.ContainsKey("Password"))
                        {
                            // Encrypts the password with the shared constant key before it is
                            // stored, so the database holds only the encrypted form.
                            dict["Password"] = encryption.EncryptString(dict["Password"].ToString(), SharedInfraConstants.EncryptionKey);
                        }
                        obj.KeyValue = JsonConvert.SerializeObject(dict);
                    }
                    else
                    {
                        obj.Key = input.KeyName;
                        obj.KeyValue = input.KeyValue;
                    }
                }
                else
                {
                    obj.Key = input.KeyName;
                    obj.KeyValue = input.KeyValue;
                }
                obj.ModifiedBy = (Guid)(finxContext.LoggedInUserId);
                obj.ModifiedDate = DateTime.UtcNow;

                returnResponse.Add(obj);
                logger.LogInformation("Calling InvalidateCacheKeys..");
                // Runs inside the loop over the whole accumulated list, so a key added by an
                // earlier entry is invalidated again on each later pass. This happens before
                // SaveChangesAsync is called.
                InvalidateCacheKeys(listOfUpdatedCachedKeys);
            }

            // One save commits the changes to all entries together.
            await applicationDefaultDal.SaveChangesAsync();
            List<GetApplicationDefaults> defaults = new List<GetApplicationDefaults>();
            // Converts each updated entity with the shared AutoMapper instance, in input order.
            returnResponse.ForEach(x => defaults.Add(UGMap.mapper.Map<ApplicationDefaults, GetApplicationDefaults>(x)));

            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = defaults;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Updates Global Default By Key
        /// </summary>
        /// <param name="updateApplicationsModel"></param>
        /// <param name="enumResource"></param>
        /// <param name="category"></param>
        /// <param name="key"></param>
        /// <returns>Service Response with GetApplicationDefaults model</returns>
        public async Task<ServiceResponse<GetApplicationDefaults>> UpdateGlobalDefaultByKey(UpdateCompanyBrandingDefaults updateApplicationsModel, byte enumResource, byte category, string key)
        {
            logger.LogDebug("Entering");
            ServiceResponse<GetApplicationDefaults> serviceResponse = new ServiceResponse<GetApplicationDefaults>();
            ApplicationDefaults response = new ApplicationDefaults();
            // SingleOrDefaultAsync returns null when no record matches and throws if more than one
            // record has this key and category.
            response = await applicationDefaultDal.Get(x => x.ResourceType == (byte)EnumResourceType.APP_GLOBAL && x.TenantId == finxContext.TenantId
            && x.Key == key && x.KeyCategory == category).SingleOrDefaultAsync();

            //Get AuditData
            string oldValues = string.Empty;
            // Old values are captured before any change so that the audit entry written after the
            // save can compare before and after.
            if (AuditLogger.IsAuditEnabled())
            {
                oldValues = GetAuditApplicationDefaultValues(response);
            }

            if (response == null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.InvalidRequest;
                serviceResponse.AddError("Request_Not_Valid", "The Request you are trying to make cannot be processed as the data is not valid");
                logger.LogError("Unwanted data in the Request");
                return serviceResponse;
            }

            //If Item is Company Logo then updated in the database as image.
            if (key.Equals(EnumTenantPreference.CompanyBranding.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                // A null logo leaves the stored image untouched. An empty string sends a null
                // image value, and any other value must be valid base64 or Convert throws
                // FormatException.
                if (updateApplicationsModel.CompanyLogo != null)
                {
                    UpdateImageTemplate updateCompanyImage = new UpdateImageTemplate();
                    // StoreType 1 is used for the company logo and 2 for the header logo.
                    updateCompanyImage.StoreType = 1;
                    updateCompanyImage.ImageValue = updateApplicationsModel.CompanyLogo != string.Empty ? Convert.FromBase64String(updateApplicationsModel.CompanyLogo) : null;
                    await imageRep.UpdateImage(updateCompanyImage);
                }
                if (updateApplicationsModel.HeaderLogo != null)
                {
                    UpdateImageTemplate updateHeaderImage = new UpdateImageTemplate();
                    updateHeaderImage.StoreType = 2;
                    updateHeaderImage.ImageValue = updateApplicationsModel.HeaderLogo != string.Empty ? Convert.FromBase64String(updateApplicationsModel.HeaderLogo) : null;
                    await imageRep.UpdateImage(updateHeaderImage);
                }
                response.KeyValue = updateApplicationsModel.KeyValue;
            }

            //If it is AD Settings then test the connection.
            else if (key.Equals(EnumTenantPreference.ADSettings.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                // The JSON must contain all six properties read below; a missing one gives a null
                // token, and ToString on it throws.
                JObject json = JObject.Parse(updateApplicationsModel.KeyValue);

                //Check the connection of AD Settings. 
                bool ldapSuccess = TestADLdapConnection(json["ServerName"].ToString(),
                    json["Username"].ToString(),
                    json["Password"].ToString(),
                    json["Domain"].ToString(),
                    json["OrganizationalUnit"].ToString(),
                    json["UseAppPool"].ToString());

                //If Ldap connection fails then make the api call fails as there is issue in the data.
                if (!ldapSuccess)
                {
                    // Returns before anything is saved, so a failed LDAP test leaves the stored
                    // settings unchanged.
                    serviceResponse.ResponseStatus = ResponseStatus.Error;
                    serviceResponse.AddError("LDAP_Connection_Failed", "LDAP Connection failed due to invalid LDAP Settings");
                    logger.LogError("LDAP Settings invalid");
                    return serviceResponse;
                }
                // The connection test above used the plaintext password; only the encrypted value
                // is written back into the JSON that is stored.
                if (json["Password"] != null)
                {
                    string password = json["Password"].ToString() ;                 
					password = encryption.EncryptString(password, SharedInfraConstants.EncryptionKey);
                    //Setting the encrpyted password
                    json["Password"] = password;
                }
                // Stores the re-serialized JObject, so whitespace and formatting may differ from
                // what the client sent.
                response.KeyValue = json.ToString();
            }
            else if (key.Equals(EnumTenantPreference.LoggingAuditing.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                JObject jsonArr = JObject.Parse(updateApplicationsModel.KeyValue);


                // Enum.Parse accepts a member name or a numeric string and throws
                // ArgumentException for any other text. The resulting integer level goes into the
                // job data.
                EnumLogging enumLogLevel = (EnumLogging)Enum.Parse(typeof(EnumLogging), jsonArr["EnableLogging"].ToString());
                int logLevel = (int)enumLogLevel;
                string path = jsonArr["DestinationPathForLogFiles"].ToString();
                string fileSize = jsonArr["FileSize"].ToString();
                string maxRollingCount = jsonArr["MaxRollingFileCount"].ToString();


                // execute this job immeidately.
                JobModel job = ScheduleAuditingLoggingJob(false, logLevel, fileSize, maxRollingCount, path);
                // The job is handed to jobManager before the record is saved, so it is queued even
                // if the later save fails.
                await jobManager.AddJob(job, true, (byte)JobExecutionType.All);
                logger.LogInformation("Added job for logging auditing settings");
                response.KeyValue = updateApplicationsModel.KeyValue;

            }
            else if (key.Equals(EnumTenantPreference.EmailSettings.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                // execute this job immeidately.
                JArray json = JArray.Parse(updateApplicationsModel.KeyValue);
                // KeyValue for email settings must be a JSON array; only the first element's
                // EnableAuditing value is read.
                string enableAuditing = json[0]["EnableAuditing"].ToString();
                // With audit set to true, only EnableAuditing is put into the job data and the
                // other arguments are ignored.
                JobModel job = ScheduleAuditingLoggingJob(true, 0, "", "", "", enableAuditing);
                await jobManager.AddJob(job, true, (byte)JobExecutionType.All);
                response.KeyValue = updateApplicationsModel.KeyValue;
            }
            else
            {
                response.KeyValue = updateApplicationsModel.KeyValue;
            }

            // These fields are set for every branch. Key and KeyCategory are rewritten with the
            // lookup values, so the stored key takes the caller's letter case.
            response.SolutionId = updateApplicationsModel.SolutionId;
            response.KeyCategory = category;

            response.Key = key;
            response.ModifiedBy = finxContext.LoggedInUserId;
            response.ModifiedDate = DateTime.UtcNow;
            await applicationDefaultDal.SaveChangesAsync();
            //Audit New Values
            if (AuditLogger.IsAuditEnabled())
            {
                // New values are read after the save, so the audit entry reflects what was
                // persisted.
                string newValues = GetAuditApplicationDefaultValues(response);
                AuditLogger.Audit(finxContext.LoggedInUserId, MelriTro.SharedInfra.Enums.EnumResourceType.ApplicationDefaults, response.ApplicationDefaultsId,
                    oldValues, newValues, "Application Default Updated for key " + key, MelriTro.SharedInfra.Enums.EnumActivity.Update);

            }
            var defaults = UGMap.mapper.Map<ApplicationDefaults, GetApplicationDefaults>(response);

            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = defaults;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }



        /// <summary>
        /// Builds a LoggingAuditingJob model; the audit flag chooses between an auditing payload
        /// and a logging payload (level, file size, rolling count, path). Each call gets a fresh
        /// random JobId, and CreatedBy is also a new random Guid rather than the logged-in user.
        /// StartDate is the current UTC time.
        /// </summary>
        private JobModel ScheduleAuditingLoggingJob(bool audit, int loggingLevel = 0, string fileSize = "", string maxRollingCount = "", string path = "", string enableAuditing = "")
        {
            Dictionary<object, object> data = new Dictionary<object, object>();
            if (audit)
            {
                data.Add("EnableAuditing", enableAuditing);
            }
            else
            {
                data.Add("EnableLogging", loggingLevel.ToString());
                data.Add("FileSize", fileSize);
                data.Add("MaxRollingFileCount", maxRollingCount);
                data.Add("Path", path);
            }

            JobModel job = new JobModel();
            job.ClassName = "LoggingAuditingJob";
            job.JobId = Guid.NewGuid();
            job.Type = "LoggingAuditing";
            job.JobData = data;
            job.CreatedBy = Guid.NewGuid();
            job.StartDate = DateTime.UtcNow;
            job.JobName = "LoggingAuditingJob";
            job.Comments = "Logging Auditing Settings updated.";
            job.ScheduleType = SchedulerJobType.AUDIT_LOG_JOB;
            logger.LogInformation("Added job for auditing settings");
            return job;
        }
        /// <summary>
        /// Generates keys to be invalidated in cache for incoming and outgoing mail server setting.
        /// </summary>
        /// <param name="listOfUpdatedCachedKeys"></param>
        /// <param name="input"></param>
        private void GenerateEmailKeysToBeInvalidatedInCache(List<string> listOfUpdatedCachedKeys, UpdateApplicationDefaults input)
        {
            // Builds cache keys from the current tenant id and the cache entity only, so every
            // incoming-mail key name maps to the same cache key. The Contains checks keep each key
            // once in the list across the batch.
            logger.LogDebug("Entering");
            //if incoming mail settings
            if ((input.KeyName == "EmailApprovalAccount") || (input.KeyName == "IncomingMailServerSettings") || (input.KeyName == "IncomingMailServerType"))
            {
                logger.LogDebug("Invalidate IncomingMailServerSettings cache for database key {0}", input.KeyName);
                //generating the key to invalidate in cache
                string key = cacheKeyGenerator.GenerateKey(finxContext.TenantId.ToString(), string.Empty, string.Empty, CacheEntity.IncomingEmailSettings);
                if (!listOfUpdatedCachedKeys.Contains(key))
                {
                    logger.LogDebug("Key added to invalidate :{0}", key);
                    listOfUpdatedCachedKeys.Add(key);
                }
            }
            //if outgoing mail settings
            else if ((input.KeyName == "OutgoingMailServerType") || (input.KeyName == "OutgoingMailServerSettings") || (input.KeyName == "FromAddress"))
            {
                logger.LogInformation("Invalidate OutgoingMailServerSettings cache for  database key {0}", input.KeyName);
                //generating the key to invalidate in cache
                string key = cacheKeyGenerator.GenerateKey(finxContext.TenantId.ToString(), string.Empty, string.Empty, CacheEntity.OutgoingEmailSettings);

                if (!listOfUpdatedCachedKeys.Contains(key))
                {
                    logger.LogDebug("Key added to invalidate :{0}", key);
                    listOfUpdatedCachedKeys.Add(key);
                }
            }
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Deletes plugin key
        /// </summary>
        /// <param name="pluginKeys"></param>
        /// <returns>True or False based on entity availability</returns>
        public bool DeletePluginKey(List<Guid> pluginKeys)
        {
            // Returns true only when every requested id matches a record of the current tenant,
            // and passes those records to DeleteRange. Duplicate ids make the counts differ: [a,
            // a] finds one record against a count of 2, so it returns false. An empty list finds 0
            // records against 0 ids and returns true.
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            bool rtnResponse = false;
            List<ApplicationDefaults> response = applicationDefaultDal.Get(x => (x.TenantId == finxContext.TenantId && pluginKeys.Contains(x.ApplicationDefaultsId))).ToList();
            if (response != null && response.Count.Equals(pluginKeys.Count()))
            {
                applicationDefaultDal.DeleteRange(response);
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                rtnResponse = true;
            }
            else
            {
                rtnResponse = false;
                serviceResponse.ResponseStatus = ResponseStatus.InvalidRequest;
                serviceResponse.AddError("Plugin_Name_NotFound ", "Plugin you are trying to access does not exists");
            }
            logger.LogDebug("Exiting");
            return rtnResponse;
        }


        /// <summary>
        ///  Invalidates cache keys.
        ///  </summary>
        /// <param name="listOfUpdatedCachedKeys"></param>
        private void InvalidateCacheKeys(List<string> listOfUpdatedCachedKeys)
        {
            // Invalidates each key in list order through cacheService; an empty list does nothing.
            logger.LogInformation("Entering");
            foreach (var updatedECachedKey in listOfUpdatedCachedKeys)
            {
                logger.LogDebug("Invalidating cache key {0}", updatedECachedKey);
                cacheService.Invalidate(updatedECachedKey);
                logger.LogDebug("cache key {0} Invalidated", updatedECachedKey);
            }
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Get Default Authorization Filds
        /// </summary>
        /// <returns></returns>
        public async Task<ServiceResponse<GetAuthorizationField>> GetDefaultsOfAuthorizationFields()
        {
            logger.LogDebug("Entering");
            ServiceResponse<GetAuthorizationField> serviceResponse = new ServiceResponse<GetAuthorizationField>();
            // Requires a current teamspace, because .Value on a null TeamspaceId throws
            // InvalidOperationException.
            var data = await applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value &&
              x.ResourceType == (byte)EnumResourceType.APP_GLOBAL && x.KeyCategory == (byte)EnumKeyCategory.Authorization && x.Scope == (byte)EnumApplicationDefaultsScope.Tenant && x.Key == "authorizationfields").ToListAsync();
            // SingleOrDefault throws if more than one record matches. If none matches, reading
            // KeyValue from the null result throws NullReferenceException.
            var dataKeyValue = data.SingleOrDefault().KeyValue;
            FinxSerializer ser = new FinxSerializer();
            logger.LogInformation("Fetching Authorization Field Values" + dataKeyValue);
            // Deserializes the stored KeyValue into the authorization field model that is returned
            // as the result.
            GetAuthorizationField GetAuthorizationField = ser.FinxDeserialize<GetAuthorizationField>(dataKeyValue);
            serviceResponse.Result = GetAuthorizationField;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

    }
}
