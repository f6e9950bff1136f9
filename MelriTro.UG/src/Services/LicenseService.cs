/*
 * Manages product licenses within a tenant. Activation codes are checked locally and online, saved
 * and queued. Licenses are assigned, reassigned, transferred between owners and revoked, and
 * client machines check them out and back in. Several read methods list licenses, products,
 * license types and counts. Most methods take the current tenant, user and teamspace from the
 * shared FinxContext. Most writes stage changes with licenseRepository.Update and then call
 * SaveChangesAsync, and when auditing is on a JSON snapshot from a GetLicenseAudit overload goes
 * to auditLogger. Permissions come from GetUsersForPermission with the ManageTenant or
 * ManageLicense name: ManageTenant holders act on the whole tenant, other callers only on licenses
 * they own.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Xml.Linq;
using MelriTro.DAL;
using MelriTro.UG;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using System.Configuration;
using System.ServiceModel;
using MelriTro.Auth;
using MelriTro.UG.ConnectServiceChannel;
using Microsoft.Extensions.Logging.Abstractions;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// Implements ILicenseService over the user, license, license-detail, capability,
    /// tenant-configuration and system-configuration repositories. The FinxContext passed to the
    /// constructor supplies the caller ids that every method reads, and the public methods call
    /// each other: bulk and product-based assignment go through AssignLicense, and
    /// RevokeByLicenseTypeAndProductName combines assignment with RevokeLicense.
    /// </summary>
    public class LicenseService : ILicenseService
    {
        /// <summary>
        /// TenantId, LoggedInUserId and TeamspaceId are nullable and many methods read them with
        /// .Value, which throws when the value is missing. Methods that start with ValidateContext
        /// get a FinxException naming the missing id instead.
        /// </summary>
        private readonly FinxContext finxContext = null;
        private readonly ILicenseRepository licenseRepository = null;
        private readonly IUserRepository userRepository = null;
        private readonly ILogger<LicenseService> logger;
        /// <summary>
        /// Kept alongside the typed logger because each LicensingCryptor created in CheckoutLicense
        /// and CheckInLicenses is built from the factory itself.
        /// </summary>
        private readonly ILoggerFactory loggerFactory = null;
        private readonly ITenantLicConfigurationRepository tenantLicConfigurationRepository = null;
        private readonly ICapabilityRepository capabilityRepository = null;
        private readonly ILicenseDetailsRepository licenseDetailsRepository = null;
        private readonly IAuditLog auditLogger = null;
        /// <summary>
        /// Joins matched capability names in GetCapabilityStringFromWeight, so names A and B become
        /// "A|B".
        /// </summary>
        private const string CAPABILITY_SEPARATOR = "|";
        /// <summary>
        /// Static cache from a capability BaseWeight to its bit mask, 2 to the power (BaseWeight −
        /// 1). It is shared by every LicenseService instance, filled lazily the first time a base
        /// weight is seen, and never cleared, so each mask is computed once per process.
        /// </summary>
        private static Dictionary<long, long> CapabilityBaseWeightMap = new Dictionary<long, long>();


        /// <summary>
        /// Supplies the CloudConnectServiceUrl row that IsConnectOnline connects to.
        /// </summary>
        private ISystemConfigurationRepository systemConfigurationRepository;
        /// <summary>
        /// Settable from outside so a factory can be supplied. While it is null, IsConnectOnline
        /// creates a ServiceFactory and keeps it on this instance for later calls.
        /// </summary>
        public IServiceFactory serviceFactory { get; set; }
        /// <summary>
        /// Provides the local and online code checks, the save, the queueing and the state update
        /// that ActivateLicenses chains in that order.
        /// </summary>
        public IActivationCodeService activationCodeService { get; set; }

        /// <summary>
        /// Constructor for the License Service. Takes dependency of FinxContext-
        /// for each request to capture metadata about the current user and teamspace
        /// </summary>
        /// <param name="finxContext">FinxContext instance containing the request metadata</param>
        /// <param name="activationCodeService">Activation Code Service to take dependency on ActivationCodeService</param>
        /// <param name="licenseRepository">License Repository contains methods to access License entity</param>
        /// <param name="userRepository">User Repository contains methods to access User Entity</param>
        /// <param name="tenantLicConfigurationRepository">TenantLicConfigurationRepository contains method to access TenantLicConfiguration entity</param>
        /// <param name="capabilityRepository">CapabilityRepository contains method to access Capability Entity</param>
        /// <param name="auditLogger"></param>
        /// <param name="licenseDetailsRepository"></param>
        /// <param name="systemConfigurationRepository"></param>
        public LicenseService(ILoggerFactory loggerFactory, FinxContext finxContext,
            IActivationCodeService activationCodeService, ILicenseRepository licenseRepository, IUserRepository userRepository,
            ITenantLicConfigurationRepository tenantLicConfigurationRepository, ICapabilityRepository capabilityRepository,
            ILicenseDetailsRepository licenseDetailsRepository, IAuditLog auditLogger, ISystemConfigurationRepository systemConfigurationRepository)
        {
            // The factory is stored and also used to build the typed logger on the next lines,
            // because LicensingCryptor instances need the factory rather than this class's logger.
            this.loggerFactory = loggerFactory;

            this.finxContext = finxContext;
            this.logger = new Logger<LicenseService>(loggerFactory);

            this.activationCodeService = activationCodeService;
            this.licenseRepository = licenseRepository;
            this.userRepository = userRepository;
            this.tenantLicConfigurationRepository = tenantLicConfigurationRepository;
            this.capabilityRepository = capabilityRepository;
            this.licenseDetailsRepository = licenseDetailsRepository;
            this.auditLogger = auditLogger;
            this.systemConfigurationRepository = systemConfigurationRepository;
        }

        /// <summary>
        /// Asks the cloud connect service whether it is online and returns the answer in Result. A
        /// channel factory is built for the configured URL, CheckIfOnline is called with the
        /// current-state constant, and the factory is closed on success. Any exception on the way
        /// ends in the catch with Result false. That includes a missing configuration row:
        /// SingleOrDefault returns null and reading ConfigValue throws.
        /// </summary>
        public ServiceResponse<bool> IsConnectOnline()
        {
            logger.LogDebug("Entering");

            ChannelFactory<IConnectionService> serviceChannelFactory = null;
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            // Default answer, replaced only by a successful CheckIfOnline call.
            serviceResponse.Result = false;

            if (this.serviceFactory == null)
            {
                logger.LogDebug("Newing up ServiceChannelfactory object");
                this.serviceFactory = new ServiceFactory();
            }

            try
            {
                // SingleOrDefault throws when several rows share this key and returns null when
                // none does. The catch below handles both cases.
                var connectServiceURL = systemConfigurationRepository.Get(x => x.ConfigKey == MelriTro.SharedInfra.Constant.SystemConfigurationkeys.CloudConnectServiceUrl).SingleOrDefault();

                serviceChannelFactory = serviceFactory.GetChannelFactory<IConnectionService>(connectServiceURL.ConfigValue.ToString(), SharedInfraConstants.ConnectionService);
                var serviceChannelClient = serviceFactory.GetChannel<IConnectionService>(serviceChannelFactory);
                logger.LogDebug("Connect service client created");

                serviceResponse.Result = serviceChannelClient.CheckIfOnline(SharedInfraConstants.CurrentState);

                // Close runs only after a successful call. The catch uses Abort instead, because
                // Close on a faulted communication object throws.
                serviceChannelFactory.Close();
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, "Exception occur in IsConnectOnline");

                if (serviceChannelFactory != null)
                {
                    serviceChannelFactory.Abort();
                }

                // An unreachable service is reported as a normal answer with status OK and Result
                // false, so callers must read Result, not the status, to learn connectivity.
                serviceResponse.Result = false;
                serviceResponse.ResponseStatus = ResponseStatus.OK;
            }

            logger.LogDebug("Exiting");

            return serviceResponse;
        }

        #region Activation Methods

        /// <summary>
        /// Begin the Activation process, this takes activation code and activation type asynchronously, then checks on premise if it was
        /// activated earlier into the system. After confirming the code is not used earlier, it invokes validation process of the license from cloud.
        /// If code is valid, then it stores license code in the database and then add it into the internal queue for a background process to complete rest of the
        /// activation process asynchrounously.
        /// </summary>
        /// <param name="model">Activation code, description and license admin</param>
        /// <param name="LoggedInUserId">ID of the logged in User</param>
        /// <param name="TenantId">ID of the current Tenant</param>
        /// <returns>Service Response object that invokes Activation process, it returned back from this method immediately after 
        /// confirming that activation process was queued correctly. For further status of the activation process, there is a different end point</returns>
        public async Task<ServiceResponse<bool>> ActivateLicenses(ActivationFulfillmentModel model, Guid LoggedInUserId, Guid TenantId)
        {
            logger.LogDebug("Entering");

            logger.LogDebug("Check if activation code allowed.");

            // The logged-in user's name is passed later to AddActivationInfoToQueue. If GetSingle
            // finds no user here, the next line throws NullReferenceException.
            User user = await userRepository.GetSingle(x => x.UserId == LoggedInUserId);
            string loggedInUserName = user.UserName;

            // The chosen license admin must exist and be Active. An unknown id or any other state
            // returns BAD_REQUEST with INVALID_LICENSE_ADMIN before the activation code is looked
            // at.
            User licenseAdminUser = await userRepository.GetSingle(x => x.UserId == model.LicenseAdminId && x.State == (int)UserState.Active);
            if (licenseAdminUser == null)
            {
                ServiceResponse<bool> response = new ServiceResponse<bool>();
                response.ResponseStatus = ResponseStatus.BAD_REQUEST;
                response.AddError("INVALID_LICENSE_ADMIN", "Invalid License Admin");
                logger.LogError("Invalid License Admin");

                return response;
            }

            // The admin's second requirement is membership in the list of users holding
            // ManageLicense in this tenant. Without it the method returns BAD_REQUEST and no code
            // check runs.
            List<UsersForPermission> loggedInUserPermission = await userRepository.GetUsersForPermission(Enum.GetName(typeof(EnumAuthorization), EnumAuthorization.ManageLicense), TenantId);
            if (!loggedInUserPermission.Select(x => x.UserId).Contains(model.LicenseAdminId))
            {
                ServiceResponse<bool> response = new ServiceResponse<bool>();
                response.ResponseStatus = ResponseStatus.BAD_REQUEST;
                logger.LogError("LICENSE ADMIN DOES NOT HAVE REQUIRED PERMISSION");
                response.AddError("LICENSE_ADMIN_DOES_NOT_HAVE_REQUIRED_PERMISSION", "License Admin doesn't have required permission");

                return response;
            }

            // The code is trimmed before every check, so surrounding spaces never cause a
            // mismatch. The local check runs first: a code it refuses is returned with that
            // response, errors included, and the cloud is never contacted.
            ServiceResponse<bool> isValidActivationCodeResponse = activationCodeService.CheckIfActivationCodeAllowed(model.ActivationCode.Trim(), TenantId);

            if (!isValidActivationCodeResponse.Result)
            {
                return isValidActivationCodeResponse;
            }

            logger.LogDebug("Activation code is valid checked on premises validation.");

            logger.LogDebug("Checking activation code validity from cloud.");

            //Validate the activation code from the cloud
            ServiceResponse<bool> isValidActivationCodeOnlineResponse = activationCodeService.CheckOnlineValidityOfActivationCode(model.ActivationCode.Trim());

            // A failed online check returns the service's own response. Nothing has been written
            // to the database at this point.
            if (!isValidActivationCodeOnlineResponse.Result)
            {
                return isValidActivationCodeOnlineResponse;
            }

            logger.LogDebug("Activation code is valid.");

            logger.LogDebug("Saving activation code to database");

            //Save the entry in database, if code is valid
            var saveCodeResponse = await activationCodeService.SaveActivationCode(model, LoggedInUserId, TenantId);
            var savedActivationCode = saveCodeResponse.Result;

            // A null saved entity is the only failure signal read from SaveActivationCode. Its
            // errors are passed through with INTERNAL_SERVER_ERROR, and no queueing happens.
            if (savedActivationCode == null)
            {
                ServiceResponse<bool> response = new ServiceResponse<bool>();
                response.Result = false;
                response.Errors = saveCodeResponse.Errors;
                response.ResponseStatus = ResponseStatus.INTERNAL_SERVER_ERROR;
                return response;
            }

            if (auditLogger.IsAuditEnabled())
            {
                // The audit entry is keyed by the new ActivationCodeId and records the saved
                // code's id, code, description, state, type and tenant as new values, with an
                // empty old value.
                string newValues = GetLicenseAudit(saveCodeResponse.Result);
                auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.hub, saveCodeResponse.Result.ActivationCodeId, string.Empty, newValues, "Activate License", EnumActivity.Create);
            }

            logger.LogDebug("Activation code saved to database .");

            //Add the activation code to the queue for further process
            var addCodeToQueueResponse = activationCodeService.AddActivationInfoToQueue(model, savedActivationCode.ActivationCodeId, loggedInUserName, TenantId);

            // When queueing fails, the saved row is kept and its process state is set to
            // FailedToQueue. The failed queue response is still what the caller receives.
            if (!addCodeToQueueResponse.Result)
            {
                logger.LogDebug("Update Activation Code status to FailedToQueue");
                //Update the status of the activation code to FailedToQueue
                await activationCodeService.UpdateActivationProcessState(savedActivationCode, ActivationProcessState.FailedToQueue);

                logger.LogDebug("Activation code deleted from DB.");
            }

            logger.LogDebug("Exiting");
            return addCodeToQueueResponse;
        }

        /// <summary>
        /// Assign License to a user, this method is created s.t. first time license is assigned to the user after the activation process
        /// </summary>
        /// <param name="model">model containg userid and License id to assign the license to</param>
        /// <param name="saveChanges">Option to save changes in the DB, this is done as for bulk assign we want to make changes to few entries and then save all of them in the single transaction</param>
        /// <returns>Return status</returns>
        public async Task<ServiceResponse<bool>> AssignLicense(AssignLicenseModel model, bool saveChanges = true)
        {
            logger.LogDebug("Entering");

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            // A null TenantId switches off the tenant filter in both lookups below, because
            // !tenantId.HasValue makes that part of each predicate true.
            Guid? tenantId = finxContext.TenantId;
            // Only an Active user of the tenant can receive a license. Otherwise Result stays
            // false with INVALID_LICENSE_ASSIGNEE, and ResponseStatus keeps its default.
            User user = await userRepository.GetSingle(x => x.UserId == model.UserId && x.State == (int)UserState.Active && (!tenantId.HasValue || x.TenantId == tenantId));

            if (user != null)
            {
                License license = await licenseRepository.GetSingle(x => x.LicenseId == model.LicenseId && (!tenantId.HasValue || x.TenantId == tenantId));

                if (license == null)
                {
                    logger.LogDebug("No valid license with id (" + model.UserId.ToString() + ") exists in system");
                    serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                    serviceResponse.AddError("INVALID_LICENSE_ID", "Invalid License ID");
                    return serviceResponse;
                }
                // Checks run in a fixed order: existence, expiry, free, then no other license of
                // the same product. The first failure returns BAD_REQUEST with its own error code
                // and leaves the license unchanged. Expiry is compared with UTC now, so a license
                // is refused once ExpiryDate has passed.
                if (license.ExpiryDate < DateTime.UtcNow)
                {
                    logger.LogDebug("License with id (" + model.UserId.ToString() + ") has been expired");
                    serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                    serviceResponse.AddError("LICENSE_HAS_BEEN_EXPIRED", "License has been Expired");
                    return serviceResponse;
                }
                // The license counts as taken if either the flag is set or a User navigation is
                // loaded. A license with IsAssigned false but a linked user is still refused.
                if (license.IsAssigned || license.User != null)
                {
                    logger.LogDebug("License already assigned to other user with is ( " + license.UserId.ToString() + " )");
                    serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                    serviceResponse.AddError("LICENSE_ASSIGNED_TO_OTHER_USER", "License assigned to other User");
                    return serviceResponse;
                }

                // A user may hold only one live assigned license per product. Any assigned, not
                // deactivated, unexpired license with the same ProductId blocks this assignment,
                // whatever its license type.
                var allAssignedLicesesToUser = await licenseRepository.GetAllAsync(x => x.UserId == model.UserId && x.ProductId == license.ProductId && x.IsAssigned == true && x.IsDeactivated == false && x.ExpiryDate > DateTime.UtcNow);
                if (allAssignedLicesesToUser != null && allAssignedLicesesToUser.Count > 0)
                {
                    logger.LogDebug("User already have license for this product");
                    serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                    serviceResponse.AddError("LICENSE_ALREADY_ASSIGNED_TO_USER", "License already assigned to User");
                    return serviceResponse;
                }


                // The old snapshot is taken before the fields change. Taken later, it would record
                // the new assignee as the old value.
                var oldValues = string.Empty;
                if (auditLogger.IsAuditEnabled())
                {
                    oldValues = GetLicenseAudit(license);
                }
                // The assignee is linked through the User navigation rather than through the
                // UserId field, and IsAssigned is set with it so later queries on the flag see the
                // license as taken.
                license.User = user;
                license.IsAssigned = true;

                licenseRepository.Update(license);
                logger.LogDebug("Updating License with new assignee");

                // With saveChanges false the update stays pending in the repository.
                // AssignMutipleLicenseByProductandLicense relies on this to store all its
                // assignments with a single SaveChangesAsync.
                if (saveChanges)
                {
                    await licenseRepository.SaveChangesAsync();
                }

                if (auditLogger.IsAuditEnabled())
                {
                    var newValues = GetLicenseAudit(license);
                    auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.hub, license.LicenseId, oldValues, newValues, "License Assigned", EnumActivity.Create);
                }

                // Result becomes true only after every check passed and the update was staged (and
                // saved when saveChanges is true).
                serviceResponse.Result = true;
            }
            else
            {
                logger.LogDebug("No valid user with id (" + model.UserId.ToString() + ") exists in system");
                serviceResponse.AddError("INVALID_LICENSE_ASSIGNEE", "Invalid License Assignee");
            }

            logger.LogDebug("Exiting Assign license procedure");
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Revoke License for product
        /// </summary>
        /// <param name="model">model containing userid and license id to revoke user from</param>
        /// <returns>return status</returns>
        public async Task<ServiceResponse<bool>> RevokeLicenseForProduct(AssignLicenseModel model)
        {
            logger.LogDebug("Entering");

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            Guid? tenantId = finxContext.TenantId;
            User user = await userRepository.GetSingle(x => x.UserId == model.UserId && x.State == (int)UserState.Active && (!tenantId.HasValue || x.TenantId == tenantId));

            if (user != null)
            {
                // Unlike AssignLicense, this lookup excludes deactivated licenses and does not
                // check expiry.
                License license = await licenseRepository.GetSingle(x => x.LicenseId == model.LicenseId && !x.IsDeactivated && (!tenantId.HasValue || x.TenantId == tenantId));

                if (license == null)
                {
                    logger.LogDebug("No valid license with id (" + model.UserId.ToString() + ") exists in system");
                    serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                    serviceResponse.AddError("INVALID_LICENSE_ID", "Invalid License ID");
                    return serviceResponse;
                }

                // If license was found and is assigned to this user before then remove that license from user but keep assiged flag to false
                else if (license.IsAssigned || license.User != null)
                {
                    // The license is cleared only when the user holds at least one assigned,
                    // active license of the same product. That query is not tied to the license
                    // found above. When it finds nothing, Result is still true but no field
                    // changes.
                    var allAssignedLicesesToUser = await licenseRepository.GetAllAsync(x => x.UserId == model.UserId && x.ProductId == license.ProductId && x.IsAssigned == true && x.IsDeactivated == false);
                    if (allAssignedLicesesToUser != null && allAssignedLicesesToUser.Count > 0)
                    {
                        license.User = null;
                        license.IsAssigned = false;
                        // ModifiedBy reads LoggedInUserId.Value, which throws
                        // InvalidOperationException when the context has no user. This method does
                        // not call ValidateContext first.
                        license.ModifiedBy = finxContext.LoggedInUserId.Value.ToString();
                        license.ModifiedDate = DateTimeOffset.UtcNow.DateTime;
                        licenseRepository.Update(license);
                        logger.LogDebug("Updating License with no assignee");
                    }
                }

                // Result is true whenever both the user and the license were found, including when
                // the license was unassigned and nothing changed.
                serviceResponse.Result = true;
            }
            else
            {
                logger.LogDebug("No valid user with id (" + model.UserId.ToString() + ") exists in system");
                serviceResponse.AddError("INVALID_LICENSE_ASSIGNEE", "Invalid License Assignee");
            }

            logger.LogDebug("Exiting Revoke license procedure");
            logger.LogDebug("Exiting");

            return serviceResponse;
        }

        #endregion

        #region Validate Methods
        /// <summary>
        /// Validates License from on premise and register userconnection to License
        /// </summary>
        /// <param name="licenseModel"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<ICollection<LicenseValidationResult>>> CheckoutLicense(ValidateLicenseModel licenseModel)
        {
            logger.LogDebug("Entering");

            // ValidateContext guarantees that the three .Value reads below do not throw. A missing
            // id raises FinxException first.
            ValidateContext();
            Guid tenantId = finxContext.TenantId.Value;
            Guid teamspaceId = finxContext.TeamspaceId.Value;
            Guid userId = finxContext.LoggedInUserId.Value;

            // The user lookup is not filtered by tenant. An unknown or inactive logged-in user
            // throws INVALID_USER instead of returning an error response.
            User user = await userRepository.GetSingle(x => x.UserId == userId && x.State == (int)UserState.Active);

            if (user == null)
            {
                logger.LogError("INVALID USER");
                throw new FinxException("INVALID_USER", "Invalid User");
            }

            // Only the presence of the tenant's TenantLicConfiguration row is required; its
            // contents are not read in this method.
            TenantLicConfiguration tenantLicConfiguration = await tenantLicConfigurationRepository.GetSingle(x => x.TenantId == tenantId);
            if (tenantLicConfiguration == null)
            {
                logger.LogError("INVALID TENANT MISSING TENANT CONFIGURATION");
                throw new FinxException("INVALID_TENANT_MISSING_TENANT_CONFIGURATION", "Missing Tenant Configuration");
            }
            // Only enabled capabilities are loaded.
            List<Capability> capabilities = (await capabilityRepository.GetAllAsync(x => x.IsEnabled)).ToList();

            if (capabilities == null)
            {
                logger.LogError("INVALID CAPABILITY MASTER DATA");
                throw new FinxException("INVALID_CAPABILITY_MASTER_DATA", "Capability Master Data is Invalid");
            }

            ServiceResponse<ICollection<LicenseValidationResult>> serviceResponse = new ServiceResponse<ICollection<LicenseValidationResult>>();

            //Stored procedure to be invoiked for offline check out
            logger.LogInformation("Checkout license data : " + licenseModel.ToString());
            // The repository performs the checkout for this user name, product family, machine
            // signature, IP address and client version within the teamspace. It returns rows that
            // each carry their own validity flag, message and error code.
            ICollection<CheckedoutLicense> checkoutLicensesDataSet = await this.licenseRepository.CheckoutLicense(user.UserName, licenseModel.ProductFamily, licenseModel.MachineSignature, licenseModel.IPAddress, true, licenseModel.ClientVersion, teamspaceId.ToString());

            ICollection<LicenseValidationResult> validLicenses = new List<LicenseValidationResult>();
            // These strings live outside the loop, but each valid row overwrites the ones it uses
            // before building its own CustomValues, so each result reflects only its own row.
            string clientVersion = string.Empty;
            string productNames = string.Empty;
            string privacyOption = string.Empty;
            string privacyOptionValue = string.Empty;
            string isSecureMode = string.Empty;
            string onPremiseInstall = string.Empty;
            string checkedOutLicenseId = string.Empty;
            string siteIdentifier = string.Empty;

            LicensingCryptor cryptor = new LicensingCryptor(loggerFactory);

            foreach (var checkedOutLicense in checkoutLicensesDataSet)
            {
                // Every returned row produces a result, valid or not. Invalid rows carry only
                // IsValid, Message and ResponseCode, and the remaining fields keep their defaults.
                LicenseValidationResult result = new LicenseValidationResult();
                result.IsValid = checkedOutLicense.IsValid;
                result.Message = checkedOutLicense.MessageText;
                result.ResponseCode = checkedOutLicense.ErrorCode;

                if (result.IsValid)
                {
                    result.CRMLicenseId = checkedOutLicense.CRMLicenseId;
                    char productNamesSeperator = checkedOutLicense.LicensedProductNamesSeperator;
                    // Maintenance counts as valid only while MaintenanceDate is strictly later
                    // than the current UTC time.
                    result.IsMaintenanceValid = checkedOutLicense.MaintenanceDate > DateTime.UtcNow ? true : false;
                    result.LicenseCode = checkedOutLicense.LicenseCode;
                    result.LicenseValidationInstance = DateTime.UtcNow;
                    result.ClientLoginLease = checkedOutLicense.ClientLoginLease;
                    // The client sees the license id only in encrypted form. CheckInLicenses
                    // decrypts the ids the client sends back, with a new LicensingCryptor, to
                    // rebuild the list it passes to the repository.
                    result.LicenseValidationId = cryptor.Encrypt(checkedOutLicense.LicenseID.ToString());
                    checkedOutLicenseId = checkedOutLicense.LicenseID.ToString();
                    result.CreationVersion = checkedOutLicense.CreationVersion;
                    result.LatestVersion = checkedOutLicense.LatestVersion;
                    result.UserFirstName = checkedOutLicense.FirstName;
                    result.ExistingSessionsCount = checkedOutLicense.ExistingSessionCount;
                    result.Capabilities = checkedOutLicense.Capabilities;
                    result.ProductName = checkedOutLicense.ProductName;
                    result.SiteCollectionGUID = checkedOutLicense.SiteCollectionGUID;
                    result.CapabilityWeight = checkedOutLicense.CapabilityWeight.ToString();
                    privacyOption = checkedOutLicense.PrivacyOption;
                    privacyOptionValue = checkedOutLicense.PrivacyOptionValue.ToString();
                    isSecureMode = checkedOutLicense.IsSecureMode.ToString();
                    string customMetadata = (!string.IsNullOrEmpty(checkedOutLicense.CustomMetadata) ? checkedOutLicense.CustomMetadata : string.Empty);
                    // The separator is sent next to CustomMetadata so the client can split that
                    // metadata string.
                    string customMetadataSeperator = "^~";
                    var dict = new Dictionary<string, string>
                    {
                    { "PrivacyOption", privacyOption },
                    { "PrivacyOptionValue", privacyOptionValue },
                    { "IsSecureMode", isSecureMode },
                    { "OnPremiseInstall", onPremiseInstall },
                    {"CustomMetadata",customMetadata },
                    {"CustomMetadataSeparator",customMetadataSeperator},
                    { "UserName", user.UserName }
                    };

                    // Serializes the dictionary as compact XML with one p element per entry,
                    // holding the key in attribute k and the value in attribute v, wrapped in a
                    // single d element. The resulting string is what the client receives as
                    // CustomValues.
                    var xElement = new XElement("d", dict.Select(kvp => new XElement("p", new XAttribute("k", kvp.Key), new XAttribute("v", kvp.Value)))).ToString();
                    result.CustomValues = xElement;
                }
                validLicenses.Add(result);
                // Only valid licenses with current maintenance take part in version tracking. When
                // the client reports a newer version than LatestVersion, the license's version is
                // raised: client 5.2.0 against latest 5.1.3 triggers an update, 5.1.3 against
                // 5.1.3 does not. new Version throws on a string it cannot parse, which aborts the
                // whole checkout.
                if (result.IsValid && result.IsMaintenanceValid)
                {
                    var clientVersionInstance = new Version(licenseModel.ClientVersion);
                    var licenseLatestVersionInstance = new Version(result.LatestVersion);
                    if (clientVersionInstance > licenseLatestVersionInstance)
                    {
                        int updateResult = await licenseRepository.UpdateLicenseVersion(checkedOutLicense.LicenseID.ToString(), licenseModel.ClientVersion);
                        logger.LogInformation("Updated Version for (" + updateResult + ") Licenses");
                    }
                }
            }

            // OK is set even when every row was invalid, because per-license validity is carried
            // inside each result.
            serviceResponse.ResponseStatus = ResponseStatus.OK;
            serviceResponse.Result = validLicenses;

            // A checkout has no single resource, so Guid.Empty is passed as the resource id and
            // all results are serialized as the new value.
            if (auditLogger.IsAuditEnabled())
            {
                string newValues = GetLicenseAudit(validLicenses);
                auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.hub, Guid.Empty, string.Empty, newValues, "License Checkout", EnumActivity.CustomerEdit);
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }


        /// <summary>
        /// Check In licenses, takes machine signature and product code to check out licenses. Multiple productCodes should be seperated by comma(,)
        /// </summary>
        /// <param name="checkinLicenseModel">machine signature, encrypted license ids and product family from client app</param>
        /// <returns></returns>
        public async Task<ServiceResponse<bool>> CheckInLicenses(CheckinLicenseModel checkinLicenseModel)
        {
            logger.LogDebug("Entering");
            logger.LogInformation("Initalizing Checkin process");

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            // A null or empty id list is refused with BAD_REQUEST before anything is decrypted.
            if (checkinLicenseModel.LicenseIds == null || checkinLicenseModel.LicenseIds.Count() == 0)
            {
                logger.LogInformation("No license ids for Check-In. Returning as this is a BAD_REQUEST");
                serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                return serviceResponse;
            }

            LicensingCryptor cryptor = new LicensingCryptor(this.loggerFactory);

            string[] decryptedLicenseIds = new string[checkinLicenseModel.LicenseIds.Count()];
            int index = 0;
            string licenseIds = string.Empty;

            // Each id is decrypted and followed by a semicolon, so decrypted ids x and y become
            // "x;y;" with a trailing separator. This single string is what the repository's
            // CheckInLicense and the audit entry receive.
            foreach (string encryptedLicenseId in checkinLicenseModel.LicenseIds)
            {
                licenseIds += cryptor.Decrypt(encryptedLicenseId) + ";";
                index++;
            }

            logger.LogInformation("Joining License Validation Ids into the format asked by CheckIn SP.");
            logger.LogInformation("Invoking Stored Procedure with parameters : " + checkinLicenseModel.ToString());
            // An exception from decryption or from the repository propagates to the caller.
            // Reaching the lines after this call yields Result true with OK.
            var result = await this.licenseRepository.CheckInLicense(checkinLicenseModel.MachineSignature, licenseIds, checkinLicenseModel.ProductFamily);

            logger.LogInformation("Checkin SP returned successfully");

            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.OK;

            if (auditLogger.IsAuditEnabled())
            {
                string newValues = GetLicenseAudit(checkinLicenseModel.MachineSignature, licenseIds, checkinLicenseModel.ProductFamily);
                auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.hub, Guid.Empty, string.Empty, newValues, "License CheckIn", EnumActivity.CustomerEdit);
            }

            logger.LogDebug("Exiting");

            return serviceResponse;
        }

        #endregion

        #region List Methods

        /// <summary>
        /// Returns License depending upon the user configuration
        /// State == 0, user is not license admin or license owner, return license user owns and has been assigned
        /// State == 1, user is license admin, returns all license for the teamspace
        /// State == 2, user is license owner, returns the licenses user has aquired for the teamspace
        /// Returns all validate and invalid license from teamspace
        /// </summary>
        /// <returns>List of all licenses for which current user is license admin or license owner</returns>
        public ServiceResponse<IQueryable<GetLicenseModel>> GetLicense()
        {
            logger.LogDebug("Entering");

            // The async admin check runs on the thread pool and is waited on with .Result so this
            // synchronous method can use its outcome. A failure inside surfaces as
            // AggregateException.
            Task<ServiceResponse<bool>> isAdminTask = Task.Run(async () => { return await this.IsTenantAdmin(finxContext.LoggedInUserId.Value); });
            ServiceResponse<bool> isAdmin = isAdminTask.Result;

            ServiceResponse<IQueryable<GetLicenseModel>> response = new ServiceResponse<IQueryable<GetLicenseModel>>();
            // A ManageTenant holder gets every license row of the current tenant, anyone else only
            // rows whose LicenseOwnerId is the logged-in user. The result is a deferred
            // IQueryable, so the query runs each time it is enumerated.
            response.Result = licenseDetailsRepository.Get(x => (
                        x.TenantId == finxContext.TenantId.Value &&
                        (isAdmin.Result || x.LicenseOwnerId == finxContext.LoggedInUserId.Value))).Select(x => new GetLicenseModel
                        {
                            LicenseId = x.LicenseId,
                            UserId = x.UserId,
                            ProductName = x.ProductName,
                            ProductId = x.ProductId,
                            LicenseTypeName = x.LicenseTypeName,
                            LicenseTypeId = x.LicenseTypeId,
                            UserAndAdminName = x.OwnerUserName,
                            AssigneName = x.AssigneName != null ? x.AssigneName : "",
                            Module = x.Module,
                            CreatedDate = x.StartDate,
                            ExpiryDate = x.ExpiryDate,
                            MaintenanceDate = x.MaintenanceExpDate,
                            Moves = x.AllowedMoves,
                            CRMLicenseId = x.CRMLicenseId,
                            ModifiedDate = x.ModifiedDate
                        });


            // With Debug logging enabled, this loop runs the query once here, and the caller's
            // enumeration runs it again.
            if (logger.IsEnabled(LogLevel.Debug))
            {
                foreach (var i in response.Result)
                {
                    logger.LogDebug("LicenseId: {0}", i.LicenseId);
                    logger.LogDebug("ProductName: {0}", i.ProductName);
                    logger.LogDebug("UserId: {0}", i.UserId);
                    logger.LogDebug("LicenseTypeName: {0}", i.LicenseTypeName);
                    logger.LogDebug("UserAndAdminName: {0}", i.UserAndAdminName);
                    logger.LogDebug("ExpiryDate: {0}", i.ExpiryDate);
                    logger.LogDebug("MaintenanceDate: {0}", i.MaintenanceDate);
                    logger.LogDebug("Moves: {0}", i.Moves);
                    logger.LogDebug("CRMLicenseId: {0}", i.CRMLicenseId);
                    logger.LogDebug("ModifiedDate: {0}", i.ModifiedDate);
                }
            }

            response.ResponseStatus = ResponseStatus.OK;

            logger.LogDebug("Exiting");

            return response;
        }


        /// <summary>
        /// Returns License depending upon the user configuration
        /// State == 0, user is not license admin or license owner, return license user owns and has been assigned
        /// State == 1, user is license admin, returns all license for the teamspace
        /// State == 2, user is license owner, returns the licenses user has aquired for the teamspace
        /// Returns all validate and invalid license from teamspace
        /// </summary>
        /// <returns>List of all licenses for which current user is license admin or license owner</returns>
        public ServiceResponse<List<TransferLicense>> GetTransferedLicense()
        {
            logger.LogDebug("Entering");

            // Same blocking admin check as in GetLicense, deciding between all tenant licenses and
            // only the caller's own.
            Task<ServiceResponse<bool>> isAdminTask = Task.Run(async () => { return await this.IsTenantAdmin(finxContext.LoggedInUserId.Value); });
            ServiceResponse<bool> isAdmin = isAdminTask.Result;

            List<LicenseProductAndTypeCountEntity> LicenseProductAndTypeCountList = new List<LicenseProductAndTypeCountEntity>();

            List<LicenseProductAndTypeCountEntity> countList4one = new List<LicenseProductAndTypeCountEntity>();

            List<LicenseProductAndTypeCountEntity> countList4zero = new List<LicenseProductAndTypeCountEntity>();

            ServiceResponse<List<GetLicenseModel>> response = new ServiceResponse<List<GetLicenseModel>>();
            ServiceResponse<List<TransferLicense>> response2 = new ServiceResponse<List<TransferLicense>>();

            // Uses the same filter and projection as GetLicense but materializes with ToList,
            // because the rows are grouped several times in memory below. A null assignee name
            // becomes the empty string, and the available count depends on that.
            response.Result = licenseDetailsRepository.Get(x => (
                        x.TenantId == finxContext.TenantId.Value &&
                        (isAdmin.Result || x.LicenseOwnerId == finxContext.LoggedInUserId.Value))).Select(x => new GetLicenseModel
                        {
                            LicenseId = x.LicenseId,
                            UserId = x.UserId,
                            ProductName = x.ProductName,
                            ProductId = x.ProductId,
                            LicenseTypeName = x.LicenseTypeName,
                            LicenseTypeId = x.LicenseTypeId,
                            UserAndAdminName = x.OwnerUserName,
                            AssigneName = x.AssigneName != null ? x.AssigneName : "",
                            Module = x.Module,
                            CreatedDate = x.StartDate,
                            ExpiryDate = x.ExpiryDate,
                            MaintenanceDate = x.MaintenanceExpDate,
                            Moves = x.AllowedMoves,
                            CRMLicenseId = x.CRMLicenseId,
                            ModifiedDate = x.ModifiedDate
                        }).ToList();

            List<GetLicenseModel> getLicenseModel = response.Result;

            List<TransferLicense> transferLicense = new List<TransferLicense>();


            // Produces one TransferLicense per distinct owner name. Grouping is by
            // UserAndAdminName, not by an id.
            var licensesByName = getLicenseModel
             .GroupBy(item => item.UserAndAdminName).Select(x => new TransferLicense
             {
                 UserName = x.Key
             }).ToList();


            foreach (var item in licensesByName)
            {
                TransferLicense transferLicense2 = new TransferLicense();
                transferLicense2.UserName = item.UserName;

                var getLicenseDetails = getLicenseModel.Where(x => x.UserAndAdminName == item.UserName);

                // For the current owner, counts every license per product and license type as
                // TotalLicenseCount, with AvailableLicenseCount 0.
                countList4one = getLicenseDetails

                      .GroupBy(item1 => new { item1.ProductId, item1.ProductName, item1.LicenseTypeName, item1.LicenseTypeId })
                      .Select(y => new LicenseProductAndTypeCountEntity
                      {
                          ProductId = y.Key.ProductId,
                          ProductName = y.Key.ProductName,
                          LicenseTypeName = y.Key.LicenseTypeName,
                          TotalLicenseCount = y.Count(),
                          AvailableLicenseCount = 0,
                          LicenseTypeId = y.Key.LicenseTypeId
                      })
                      .ToList();

                // Counts only the owner's unassigned licenses (empty AssigneName) per product and
                // license type as AvailableLicenseCount, with TotalLicenseCount 0.
                countList4zero = getLicenseDetails
                      .Where(x => x.AssigneName == "")
                      .GroupBy(item1 => new { item1.ProductId, item1.ProductName, item1.LicenseTypeName, item1.LicenseTypeId })
                      .Select(y => new LicenseProductAndTypeCountEntity
                      {
                          ProductId = y.Key.ProductId,
                          ProductName = y.Key.ProductName,
                          LicenseTypeName = y.Key.LicenseTypeName,
                          TotalLicenseCount = 0,
                          AvailableLicenseCount = y.Count(),
                          LicenseTypeId = y.Key.LicenseTypeId
                      })
                      .ToList();

                // Merging both lists and summing per key gives one row per product and type
                // carrying both counts. For example, three licenses of one type with one assigned
                // give entries (3,0) and (0,2), which sum to Total 3, Available 2. A type with no
                // free license has no entry in the second list and ends as (n,0).
                countList4one.AddRange(countList4zero);

                var Test = countList4one.GroupBy(item1 => new { item1.ProductName, item1.LicenseTypeName, item1.ProductId, item1.LicenseTypeId }).Select(LicenseProductAndTypeCountEntity => new LicenseProductAndTypeCountModel
                {
                    ProductName = LicenseProductAndTypeCountEntity.Key.ProductName,
                    LicenseTypeName = LicenseProductAndTypeCountEntity.Key.LicenseTypeName,
                    TotalLicenseCount = LicenseProductAndTypeCountEntity.Sum(x => x.TotalLicenseCount),
                    AvailableLicenseCount = LicenseProductAndTypeCountEntity.Sum(x => x.AvailableLicenseCount),
                    ProductId = LicenseProductAndTypeCountEntity.Key.ProductId,
                    LicenseTypeId = LicenseProductAndTypeCountEntity.Key.LicenseTypeId,
                }).ToList();

                // Each owner entry also carries that owner's full license rows next to the counts.
                transferLicense2.getLicenseModel = getLicenseDetails.ToList();

                transferLicense2.LicenseProductAndTypeCountEntity = Test.AsEnumerable();

                transferLicense.Add(transferLicense2);

            }


            response2.Result = transferLicense;
            return response2;
        }

        /// <summary>
        /// Transfers List of licences to a specified user
        /// Verifies if the licenses are correct, valid and logged in user has permission to transfer the license
        /// </summary>
        /// <param name="licenseID">List of licenses to transfer to a given user</param>
        /// <param name="userId">User ID of the user to whom licenses are to be transfered to.</param>
        /// <returns>List of status of each license transfer attempted</returns>
        public async Task<ServiceResponse<Dictionary<Guid, string>>> TransferLicense(Guid[] licenseID, Guid userId)
        {
            logger.LogDebug("Entering");

            ValidateContext();

            var serviceResponse = new ServiceResponse<Dictionary<Guid, string>>();

            // The target must be an Active account that is not a system account. The tenant is not
            // part of this lookup.
            User checkUser = await userRepository.GetSingle(x => x.UserId == userId && x.State == (int)UserState.Active && x.IsSystemAccount != true);

            if (checkUser == null)
            {
                logger.LogError("Username not found");
                serviceResponse.AddError("User_NotFound", "Username doesn't exists");
                serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                return serviceResponse;
            }

            // ManageTenant holders may transfer any active license of the tenant: not deactivated,
            // not blocked and unexpired. Other callers may transfer only such licenses they
            // currently own.
            List<UsersForPermission> globalAdministratorUsers = await userRepository.GetUsersForPermission(Enum.GetName(typeof(EnumAuthorization), EnumAuthorization.ManageTenant), finxContext.TenantId.Value);

            ICollection<License> licenses;
            if (globalAdministratorUsers.Select(x => x.UserId).Contains((Guid)finxContext.LoggedInUserId))
            {
                logger.LogDebug("The LoggedInUser {0} has ManageTenant Permission", finxContext.LoggedInUserId.Value);
                licenses = await licenseRepository.GetAllAsync(x => x.TenantId == finxContext.TenantId.Value && x.IsDeactivated == false && x.IsBlocked == false && x.ExpiryDate > DateTime.UtcNow);
            }
            else
            {
                logger.LogDebug("The LoggedInUser {0} has ManageLicense Permission", finxContext.LoggedInUserId.Value);
                licenses = await licenseRepository.GetAllAsync(x => x.TenantId == finxContext.TenantId.Value && x.IsDeactivated == false && x.IsBlocked == false && x.ExpiryDate > DateTime.UtcNow && x.LicenseOwnerId == finxContext.LoggedInUserId.Value);
            }

            // The target must itself hold ManageLicense in the tenant, or the method throws
            // FinxException instead of returning an error response. This check runs before any
            // license field is changed.
            List<UsersForPermission> transferUserPermission = await userRepository.GetUsersForPermission(Enum.GetName(typeof(EnumAuthorization), EnumAuthorization.ManageLicense), finxContext.TenantId.Value);
            if (!transferUserPermission.Select(x => x.UserId).Contains(userId))
            {
                logger.LogError("User doesn't have Permission To Be Owner");
                throw new FinxException("User_Not_Have_Permission_To_Be_Owner", "User doesn't have permission to be Owner");
            }

            Dictionary<Guid, string> returnValue = new Dictionary<Guid, string>();
            List<Guid> validLicenseID = licenses.Select(x => x.LicenseId).ToList();
            var oldValues = string.Empty;
            var newvalues = new List<License>();
            // Each requested id gets exactly one entry. Ids outside the allowed set get Invalid
            // License ID, ids the target already owns get Already Transfered To Same User, and the
            // rest get Transfered. A repeated id makes Dictionary.Add throw ArgumentException
            // before SaveChangesAsync runs.
            foreach (var id in licenseID)
            {
                if (validLicenseID.Contains(id))
                {
                    License updateLicense = licenses.Where(x => x.LicenseId == id).FirstOrDefault();
                    if (updateLicense.LicenseOwnerId == userId)
                    {
                        logger.LogWarning("Already Transfered To Same User");
                        returnValue.Add(id, "Already Transfered To Same User");
                    }
                    else
                    {
                        // Only the owner and the modification time change; the assignee (UserId
                        // and IsAssigned) stays as it is.
                        updateLicense.LicenseOwnerId = userId;
                        updateLicense.ModifiedDate = DateTimeOffset.UtcNow.DateTime;
                        returnValue.Add(id, "Transfered");
                        licenseRepository.Update(updateLicense);
                    }
                    if (auditLogger.IsAuditEnabled())
                    {
                        newvalues.Add(updateLicense);
                    }
                }
                else
                {
                    returnValue.Add(id, "Invalid License ID");
                }
            }
            // A single save stores all transfers of the request together.
            await licenseRepository.SaveChangesAsync();
            if (auditLogger.IsAuditEnabled())
            oldValues = GetLicenseAudit(licenses);
            if (auditLogger.IsAuditEnabled())
            {
                // One audit entry with Guid.Empty covers the whole request. Its new values list
                // every valid id that was processed, including the ones already owned by the
                // target.
                var newValues = GetLicenseAudit(newvalues);
                auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.hub, Guid.Empty, oldValues, newValues, "Transfer License", EnumActivity.CustomerEdit);
            }

            serviceResponse.Result = returnValue;
            serviceResponse.ResponseStatus = ResponseStatus.OK;

            logger.LogDebug("Exiting");

            return serviceResponse;

        }


        /// <summary>
        /// Verify if the logged in user is an admin and then revoke license for the given userid
        /// removes the user relation for the licesne which essentially removes the assignment of license to the user for which it was assigned to before.
        /// </summary>
        /// <param name="licenseId"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<Dictionary<Guid, string>>> RevokeLicense(Guid[] licenseId)
        {
            logger.LogDebug("Entering");

            ValidateContext();

            var serviceResponse = new ServiceResponse<Dictionary<Guid, string>>();
            Dictionary<Guid, string> returnValue = new Dictionary<Guid, string>();

            // Uses the same scope rule as TransferLicense: ManageTenant holders act on all active
            // licenses of the tenant, others only on licenses they own. Ids outside that set are
            // reported as Invalid License ID.
            List<UsersForPermission> globalAdministratorUsers = await userRepository.GetUsersForPermission(Enum.GetName(typeof(EnumAuthorization), EnumAuthorization.ManageTenant), finxContext.TenantId.Value);

            ICollection<License> licenses;
            if (globalAdministratorUsers.Select(x => x.UserId).Contains((Guid)finxContext.LoggedInUserId))
            {
                licenses = await licenseRepository.GetAllAsync(x => x.TenantId == finxContext.TenantId.Value && x.IsDeactivated == false && x.IsBlocked == false && x.ExpiryDate > DateTime.UtcNow);
            }
            else
            {
                licenses = await licenseRepository.GetAllAsync(x => x.TenantId == finxContext.TenantId.Value && x.IsDeactivated == false && x.IsBlocked == false && x.ExpiryDate > DateTime.UtcNow && x.LicenseOwnerId == finxContext.LoggedInUserId.Value);
            }

            List<Guid> validLicenseID = licenses.Select(x => x.LicenseId).ToList();
            var oldValues = string.Empty;
            var newValues = new List<License>();
            // Each id gets one outcome: Invalid License ID, License Not Assigned or Assign
            // Revoked. A repeated id reaches License Not Assigned on its second pass, and
            // Dictionary.Add then throws ArgumentException before the save.
            foreach (var id in licenseId)
            {
                if (validLicenseID.Contains(id))
                {
                    License updateLicense = licenses.Where(x => x.LicenseId == id).FirstOrDefault();

                    if (!updateLicense.IsAssigned)
                    {
                        logger.LogWarning("License Not Assigned");

                        returnValue.Add(id, "License Not Assigned");
                    }
                    else
                    {
                        // UserId and IsAssigned are cleared together. This frees the license for
                        // the assignment paths, which pick or accept only licenses with IsAssigned
                        // false.
                        updateLicense.IsAssigned = false;
                        updateLicense.UserId = null;
                        updateLicense.ModifiedBy = finxContext.LoggedInUserId.Value.ToString();
                        updateLicense.ModifiedDate = DateTimeOffset.UtcNow.DateTime;
                        returnValue.Add(id, "Assign Revoked");
                        licenseRepository.Update(updateLicense);
                        logger.LogDebug("LicenseId: {0}", updateLicense.LicenseId);
                        logger.LogDebug("UserId: {0}", updateLicense.UserId);
                        logger.LogDebug("ModifiedBy: {0}", updateLicense.ModifiedBy);
                        logger.LogDebug("ModifiedDate: {0}", updateLicense.ModifiedDate);
                        newValues.Add(updateLicense);
                    }
                }
                else
                {
                    logger.LogWarning("Invalid License ID");
                    returnValue.Add(id, "Invalid License ID");
                }
            }

            // All revocations are saved together after the loop. Ids with no change add nothing to
            // the saved set.
            await licenseRepository.SaveChangesAsync();

            if (auditLogger.IsAuditEnabled())
            oldValues = GetLicenseAudit(licenses);
            if (auditLogger.IsAuditEnabled())
            {
                var newValuesstr = GetLicenseAudit(newValues);
                auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.hub, Guid.Empty, oldValues, newValuesstr, "Revoke License", EnumActivity.CustomerEdit);
            }

            serviceResponse.Result = returnValue;
            serviceResponse.ResponseStatus = ResponseStatus.OK;

            logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// MyInfoLicense Method provides method to retrive license information for all licenses owned by the user
        /// </summary>
        /// <returns>List of MyInfoLicense Model</returns>
        public async Task<ServiceResponse<List<MyInfoLicenseModel>>> MyLicenseInfo(Guid runnerUserId)
        {
            logger.LogDebug("Entering");

            ValidateContext();

            ServiceResponse<List<MyInfoLicenseModel>> serviceResponse = new ServiceResponse<List<MyInfoLicenseModel>>();

            // Enabled capabilities are needed to turn each license's capability weight into the
            // Module string.
            List<Capability> capabilities = (await capabilityRepository.GetAllAsync(x => x.IsEnabled)).ToList();

            List<MyInfoLicenseModel> listOfUserLicense = new List<MyInfoLicenseModel>();


            if (capabilities == null)
            {
                throw new FinxException("INVALID_CAPABILITY_MASTER_DATA", "Capability Master Data is Invalid");
            }

            // Selects licenses assigned to runnerUserId in the current tenant that are enabled and
            // neither deactivated nor blocked. Expired licenses are still included, and Status
            // reports them.
            ICollection<License> userLicenses = await licenseRepository.GetAllValidLicenseForUser(x => x.TenantId == finxContext.TenantId.Value && x.IsAssigned == true && x.UserId == runnerUserId && !x.IsDeactivated && !x.IsBlocked && x.IsEnabled);

            foreach (var license in userLicenses)
            {
                MyInfoLicenseModel myInfoLicenseModel = new MyInfoLicenseModel();

                myInfoLicenseModel.LicenseId = license.LicenseId;

                myInfoLicenseModel.ProductName = license.ProductFamily.Name;
                // Capabilities.Value throws InvalidOperationException when a license has no
                // capability weight. Otherwise the weight becomes a "|"-joined list of names.
                myInfoLicenseModel.Module = GetCapabilityStringFromWeight(capabilities, license.Capabilities.Value);

                // Status stays true up to and including the instant ExpiryDate equals the current
                // UTC time.
                myInfoLicenseModel.Status = license.ExpiryDate >= DateTime.UtcNow ? true : false;

                // The ProductName sent back is the product's name, set here after the family name
                // on the lines above.
                myInfoLicenseModel.ProductName = license.Product.Name;
                myInfoLicenseModel.LicenseName = license.LicenseType.Name;
                myInfoLicenseModel.LicenseType = license.LicenseType.CRMLicenseType;
                myInfoLicenseModel.BaseVersion = license.CreationVersion;
                myInfoLicenseModel.LatestVersion = license.LatestVersion;
                myInfoLicenseModel.IsBlocked = license.IsBlocked;
                myInfoLicenseModel.ExpiryDate = license.ExpiryDate;
                myInfoLicenseModel.MaintenanceExpDate = license.MaintenanceExpDate;
                myInfoLicenseModel.ProductId = license.ProductId;
                myInfoLicenseModel.LicenseTypeId = license.LicenseTypeId;
                listOfUserLicense.Add(myInfoLicenseModel);
            }

            serviceResponse.ResponseStatus = ResponseStatus.OK;

            serviceResponse.Result = listOfUserLicense;

            logger.LogDebug("Exiting");

            return serviceResponse;
        }


        /// <summary>
        /// Shortcut that reports the logged-in user's own licenses. ValidateContext runs here
        /// first, so the .Value read below cannot throw, and it runs again inside the overload.
        /// </summary>
        public async Task<ServiceResponse<List<MyInfoLicenseModel>>> MyLicenseInfo()
        {
            logger.LogDebug("Entering");

            ValidateContext();

            logger.LogDebug("Exiting");

            return await MyLicenseInfo(finxContext.LoggedInUserId.Value);
        }

        /// <summary>
        /// GetProductandLicense Method provides method to retrive all products as well as license as map of each other
        /// Method is being used by License maintenance for adding and editing license where end user can browse through
        /// products and select from license type available within that product
        /// </summary>
        /// <returns>List of LicenseProductAndType</returns>
        public async Task<ServiceResponse<List<LicenseProductAndType>>> GetLicenseProductAndType()
        {
            logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<List<LicenseProductAndType>>();
            serviceResponse.Result = new List<LicenseProductAndType>();

            // The repository returns flat rows pairing a product with a license type for the
            // tenant. They are regrouped by product name below.
            var LicenseProductAndType = await licenseRepository.GetLicenseProductAndType(finxContext.TenantId.Value);

            if (LicenseProductAndType != null && LicenseProductAndType.Count > 0)
            {
                // Products are keyed by name. Rows with the same product name merge into one entry
                // whose ProductId comes from the first matching row.
                var uniqueProducts = LicenseProductAndType.Select(x => x.Product).Distinct();

                foreach (var Products in uniqueProducts)
                {
                    LicenseProductAndType LicenseProductAndTypeList = new LicenseProductAndType();
                    List<LicenseTypes> LicenseProductAndTypeDetails = new List<LicenseTypes>();
                    List<LicenseTypes> LicenseProductAndTypeDetailsResponse = new List<LicenseTypes>();

                    LicenseProductAndTypeList.ProductId = LicenseProductAndType.Where(x => x.Product == Products).Select(x => x.ProductId).FirstOrDefault();
                    LicenseProductAndTypeList.ProductName = Products;

                    LicenseProductAndTypeDetails = LicenseProductAndType.Where(x => x.Product == Products).Select(x => new LicenseTypes
                    {
                        LicenseType = x.LicenseType,
                        LicenseTypeId = x.LicenseTypeId
                    }).Distinct().ToList();

                    // License types are then deduplicated by name, each keeping the first id seen.
                    // For example, rows (P, Std, id1), (P, Std, id2) and (P, Pro, id3) give
                    // product P with Std mapped to id1 and Pro mapped to id3.
                    List<string> AllLicenseTypeInAProduct = LicenseProductAndTypeDetails.Select(y => y.LicenseType).Distinct().ToList();

                    foreach (var uniqueLicenseType in AllLicenseTypeInAProduct)
                    {
                        LicenseTypes licenseTypes = new LicenseTypes();
                        licenseTypes.LicenseType = uniqueLicenseType;
                        licenseTypes.LicenseTypeId = LicenseProductAndTypeDetails.Where(x => x.LicenseType == uniqueLicenseType).Select(y => y.LicenseTypeId).FirstOrDefault();
                        LicenseProductAndTypeDetailsResponse.Add(licenseTypes);
                    }

                    LicenseProductAndTypeList.LicenseTypes = LicenseProductAndTypeDetailsResponse;

                    serviceResponse.Result.Add(LicenseProductAndTypeList);
                }

                serviceResponse.ResponseStatus = ResponseStatus.OK;
            }

            // OK is set whether or not rows were found, so a tenant without licenses gets an empty
            // list with OK.
            serviceResponse.ResponseStatus = ResponseStatus.OK;

            logger.LogDebug("Exiting");
            return serviceResponse;

        }

        /// <summary>
        /// GetProductandLicenseCount Method provides method to retrive all products as well as license as map of each other with total count and 
        /// available license count
        /// </summary>
        /// <returns>List of LicenseProductAndTypeCount</returns>
        public async Task<ServiceResponse<List<LicenseProductAndTypeCount>>> GetLicenseProductAndTypeCount()
        {
            logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<List<LicenseProductAndTypeCount>>();
            serviceResponse.Result = new List<LicenseProductAndTypeCount>();

            // Whether the caller holds ManageTenant is passed to the repository together with the
            // tenant and user ids.
            var Isadmin = await IsTenantAdmin(finxContext.LoggedInUserId.Value);

            var LicenseProductAndTypeCount = await licenseRepository.GetLicenseProductAndTypeCount(finxContext.TenantId.Value, finxContext.LoggedInUserId.Value, Isadmin.Result);

            if (LicenseProductAndTypeCount != null && LicenseProductAndTypeCount.Count > 0)
            {
                // Each repository row produces one output row whose fields come from the first row
                // with the same ProductId and LicenseTypeId. For unique pairs this is a plain
                // copy. A pair that appears twice produces two identical rows carrying the first
                // one's counts.
                foreach (var LicenseType in LicenseProductAndTypeCount)
                {
                    LicenseProductAndTypeCount LicenseProductAndTypeCountList = new LicenseProductAndTypeCount();

                    LicenseProductAndTypeCountList.ProductName = LicenseProductAndTypeCount.Where(x=>x.LicenseTypeId == LicenseType.LicenseTypeId && x.ProductId == LicenseType.ProductId).Select(x => x.ProductName).FirstOrDefault();
                    LicenseProductAndTypeCountList.LicenseTypeName = LicenseProductAndTypeCount.Where(x => x.LicenseTypeId == LicenseType.LicenseTypeId && x.ProductId == LicenseType.ProductId).Select(x => x.LicenseTypeName).FirstOrDefault();
                    LicenseProductAndTypeCountList.TotalLicenseCount = LicenseProductAndTypeCount.Where(x => x.LicenseTypeId == LicenseType.LicenseTypeId && x.ProductId == LicenseType.ProductId).Select(x => x.TotalLicenseCount).FirstOrDefault();
                    LicenseProductAndTypeCountList.AvailableLicenseCount = LicenseProductAndTypeCount.Where(x => x.LicenseTypeId == LicenseType.LicenseTypeId && x.ProductId == LicenseType.ProductId).Select(x => x.AvailableLicenseCount).FirstOrDefault();
                    LicenseProductAndTypeCountList.ProductId = LicenseProductAndTypeCount.Where(x => x.LicenseTypeId == LicenseType.LicenseTypeId && x.ProductId == LicenseType.ProductId).Select(x => x.ProductId).FirstOrDefault();
                    LicenseProductAndTypeCountList.LicenseTypeId = LicenseProductAndTypeCount.Where(x => x.LicenseTypeId == LicenseType.LicenseTypeId && x.ProductId == LicenseType.ProductId).Select(x => x.LicenseTypeId).FirstOrDefault();

                    serviceResponse.Result.Add(LicenseProductAndTypeCountList);
                }

                serviceResponse.ResponseStatus = ResponseStatus.OK;
            }

            serviceResponse.ResponseStatus = ResponseStatus.OK;

            logger.LogDebug("Exiting");
            return serviceResponse;

        }

        /// <summary>
        /// GetUnAssignedUsers Method is method to retrive all users who are not assigned where products are assigned
        /// product assignment part of license maintenance where users are allocated products
        /// </summary>
        /// <param name="ProductId">ProductId</param>
        /// <returns>List of UnAssignedUserModel</returns>
        public async Task<ServiceResponse<List<UnAssignedUserModel>>> GetUnAssignedUsers(Guid ProductId)
        {
            logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<List<UnAssignedUserModel>>();
            serviceResponse.Result = new List<UnAssignedUserModel>();

            // Collects the users who hold an assigned, unexpired license for this product. The
            // query has no tenant filter.
            var userIdList = await licenseRepository.Get(x => x.IsAssigned == true && x.ExpiryDate > DateTime.UtcNow && x.ProductId == ProductId).Select(x => x.UserId).ToListAsync();

            logger.LogDebug("Get Unassigned UserId list successfully");

            // When nobody holds the product, every Active non-system user is returned; otherwise
            // those holders are excluded. Both branches map the users through the shared UGMap
            // AutoMapper configuration.
            if (userIdList.Count == 0)
            {
                var users = await userRepository.Get(x => x.State == (int)UserState.Active && x.IsSystemAccount != true).ToListAsync();
                serviceResponse.Result = UGMap.mapper.Map<List<User>, List<UnAssignedUserModel>>(users);
            }
            else
            {
                var users = await userRepository.Get(x => !userIdList.Contains(x.UserId) && x.State == (int)UserState.Active && x.IsSystemAccount != true).ToListAsync();

                serviceResponse.Result = UGMap.mapper.Map<List<User>, List<UnAssignedUserModel>>(users);
            }

            logger.LogDebug("Get  All Users Successfully");

            serviceResponse.ResponseStatus = ResponseStatus.OK;

            logger.LogDebug("Exiting");

            return serviceResponse;
        }


        /// <summary>
        /// GetAssignedUser Method provides method to retrive all users who are assigned where products are assigned
        /// product assignment part of license maintenance where users are allocated with products
        /// </summary>
        /// <param name="ProductId">ProductId</param>
        /// <returns>List of AssignedUserModel</returns>

        public async Task<ServiceResponse<List<AssignedUserModel>>> GetAssignedUsers(Guid ProductId)
        {
            logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<List<AssignedUserModel>>();
            serviceResponse.Result = new List<AssignedUserModel>();

            // Uses the same holder query as GetUnAssignedUsers: assigned, unexpired licenses of
            // this product.
            var userIdList = await licenseRepository.Get(x => x.IsAssigned == true && x.ExpiryDate > DateTime.UtcNow && x.ProductId == ProductId).Select(x => x.UserId).ToListAsync();

            // With no holders, the result stays an empty list with OK.
            if (userIdList.Count > 0)
            {
                var users = await userRepository.Get(x => userIdList.Contains(x.UserId) && x.State == (int)UserState.Active && x.IsSystemAccount != true).ToListAsync();

                foreach (var user in users)
                {
                    AssignedUserModel assi = new AssignedUserModel();
                    assi.DisplayName = user.DisplayName;
                    // LicenseId comes from the first entry of the user's AssignedLicenses
                    // collection. A user with no entry there makes FirstOrDefault return null and
                    // this line throw.
                    assi.LicenseId = user.AssignedLicenses.FirstOrDefault().LicenseId;
                    assi.FirstName = user.FirstName;
                    assi.LastName = user.LastName;
                    assi.UserName = user.UserName;
                    assi.UserId = user.UserId;
                    assi.Email = user.Email;

                    serviceResponse.Result.Add(assi);
                }
            }

            serviceResponse.ResponseStatus = ResponseStatus.OK;
            logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Lists the non-foundation products the caller can assign licenses for. ManageTenant
        /// holders see products of all licenses, others only products of licenses they own. The
        /// projections are deduplicated and mapped to ProductTypeForUser.
        /// </summary>
        public async Task<ServiceResponse<List<ProductTypeForUser>>> GetAvailableProductsForAssignment()
        {
            logger.LogDebug("Entering");

            ServiceResponse<List<ProductTypeForUser>> serviceResponse = new ServiceResponse<List<ProductTypeForUser>>();
            serviceResponse.Result = new List<ProductTypeForUser>();

            // Membership in the tenant's ManageTenant list is tested inline here, the same way
            // IsTenantAdmin tests it.
            var isManageTenant = await userRepository.GetUsersForPermission(Enum.GetName(typeof(EnumAuthorization), EnumAuthorization.ManageTenant), finxContext.TenantId.Value);

            List<AvailableProductProjection> products = new List<AvailableProductProjection>();


            List<UsersForPermission> checkuser = new List<UsersForPermission>();

            if (isManageTenant != null && isManageTenant.Count() > 0)
            {
                checkuser = isManageTenant.Where(x => x.UserId == finxContext.LoggedInUserId.Value).ToList();
            }

            if (checkuser != null && checkuser.Count() > 0)
            {
                logger.LogDebug("LoggedIn user" + finxContext.LoggedInUserId.ToString() + " has ManageTenant Permission");

                // Foundation products are never offered for assignment, in either branch.
                products = await licenseRepository.GetAvailableProductsForAssignment(x => x.Product.IsFoundation == false).Distinct().ToListAsync();
            }
            else
            {
                logger.LogDebug("LoggedIn user" + finxContext.LoggedInUserId.ToString() + "is not having ManageTenant Permission");

                products = await licenseRepository.GetAvailableProductsForAssignment(x => x.LicenseOwnerId == finxContext.LoggedInUserId && x.Product.IsFoundation == false).Distinct().ToListAsync();
            }

            serviceResponse.Result = UGMap.mapper.Map<List<AvailableProductProjection>, List<ProductTypeForUser>>(products);

            serviceResponse.ResponseStatus = ResponseStatus.OK;

            logger.LogDebug("Exiting");

            return serviceResponse;
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Validate the FinxContext is set or not, we verify if UserId, TeamspaceId and TenantId is set
        /// </summary>
        private void ValidateContext()
        {
            logger.LogDebug("Entering");

            // Checks run in the order user, teamspace, tenant, and the first missing one throws.
            // An error therefore names only one id even when several are absent.
            if (!finxContext.LoggedInUserId.HasValue)
            {
                logger.LogError("UserID is required.");
                throw new FinxException("USER_ID_REQUIRED", "User ID Required");
            }

            if (!finxContext.TeamspaceId.HasValue)
            {
                logger.LogError("TeamSpaceId is required.");
                throw new FinxException("TEAMSPACE_ID_REQUIRED", "Teamspace ID Required");
            }
            if (!finxContext.TenantId.HasValue)
            {
                logger.LogError("TenantId is required.");
                throw new FinxException("TENANT_ID_REQUIRED", "Tenant ID Required");
            }

            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Util method to convert the bit-wise weight to the comma seperated string names representation
        /// </summary>
        /// <param name="capabilities">List of all capabilities as per data in the database</param>
        /// <param name="weight">the capability bit-wise weight</param>
        /// <returns></returns>
        private string GetCapabilityStringFromWeight(List<Capability> capabilities, long weight)
        {
            // Turns a capability bit field into the names of the capabilities whose bits are set,
            // joined with CAPABILITY_SEPARATOR.
            logger.LogDebug("Entering");

            long weightTobeCompared = 0;

            ICollection<string> capabilitieNames = new List<string>();

            // Capabilities are tested in list order, which is also the order their names appear in
            // the result.
            foreach (var capability in capabilities)
            {
                // Each base weight's mask is computed once and then read from the static cache.
                if (!CapabilityBaseWeightMap.ContainsKey(capability.BaseWeight))
                {
                    CapabilityBaseWeightMap[capability.BaseWeight] = GetTwoToThePowerOfWeight(capability.BaseWeight);
                }
                weightTobeCompared = CapabilityBaseWeightMap[capability.BaseWeight];
                // A capability is included when its mask shares a bit with weight. For example,
                // weight 5 (binary 101) with base weights 1, 2 and 3 gives masks 1, 2 and 4. 5&1
                // and 5&4 are non-zero and 5&2 is zero, so the first and third names are joined as
                // "first|third".
                if ((weightTobeCompared & weight) > 0)
                {
                    capabilitieNames.Add(capability.Name);
                }
                weightTobeCompared = 0;
            }

            // When nothing matches, the result is the empty string.
            string capabilityString = String.Join(CAPABILITY_SEPARATOR, capabilitieNames);

            logger.LogDebug("CapabilityStringFromWeight is; {0}", capabilityString);
            logger.LogDebug("Exiting");

            return capabilityString;
        }

        /// <summary>
        /// Utility method to revoke assigned license on users deleation
        /// </summary>
        /// <param name="userIds">userids for which license is assigned</param>
        /// <returns></returns>
        public async Task<bool> RevokeAssignedLicenseOnUsersDeletion(Guid[] userIds)
        {
            logger.LogDebug("Entering");

            // Finds the tenant's licenses currently assigned to any of the given users.
            // UserId.Value is part of the query expression, so it is translated into the database
            // query rather than evaluated in memory.
            var licensesBasedOnUser = await licenseRepository.Get(x => x.TenantId == finxContext.TenantId.Value && userIds.Contains(x.UserId.Value) && x.IsAssigned == true).ToListAsync();
            var licensesBasedOnUsernewvalues = new List<License>();
            foreach (var licenese in licensesBasedOnUser)
            {
                // Both UserId and IsAssigned are cleared and the change is staged with Update.
                // This method calls no SaveChangesAsync. AssignMutipleLicenseByProductandLicense
                // calls it and then runs SaveChangesAsync on the same licenseRepository at its
                // end.
                licenese.UserId = null;
                licenese.IsAssigned = false;
                licenese.ModifiedDate = DateTime.UtcNow;
                licenese.ModifiedBy = finxContext.LoggedInUserId.Value.ToString();
                licenseRepository.Update(licenese);
                if (auditLogger.IsAuditEnabled())
                {
                    licensesBasedOnUsernewvalues.Add(licenese);
                }
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("About to revoke LiceneseId: {0}", licenese.LicenseId);
                    logger.LogDebug("IsAssigned: {0}", licenese.LicenseId);
                }
            }
            if (auditLogger.IsAuditEnabled())
            {
                var oldValues = GetLicenseAudit(licensesBasedOnUser);
                var newValues = GetLicenseAudit(licensesBasedOnUsernewvalues);
                auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.hub, Guid.Empty, oldValues, newValues, "License Revoked", EnumActivity.CustomerEdit);
            }
            logger.LogDebug("Exiting");

            // Returns true in every case, including when no license matched.
            return true;
        }

        /// <summary>
        /// Util method to convert the bit value to the (2 ^ weight) to get the bit wise weight of a capability
        /// </summary>
        /// <param name="weight">bit-wise weight of the capability</param>
        /// <returns></returns>
        private long GetTwoToThePowerOfWeight(long weight)
        {
            // Computes a capability's bit mask from its 1-based base weight.
            logger.LogDebug("Entering");

            // Base weight 1 gives 1, 3 gives 4 and 10 gives 512. Base weight 0 gives 0.5, which
            // the cast truncates to 0, so that capability never matches any weight.
            var weightInBit = (long)(Math.Pow(2, weight - 1));

            logger.LogDebug("TwoToThePowerOfWeight is: {0}", weightInBit);
            logger.LogDebug("Exiting");
            return weightInBit;
        }



        /// <summary>
        /// Result is true only when userId is among the tenant's ManageTenant holders. A null or
        /// empty holder list leaves it false, and ResponseStatus keeps its default.
        /// </summary>
        private async Task<ServiceResponse<bool>> IsTenantAdmin(Guid userId)
        {
            logger.LogDebug("Entering");

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            string permission = Enum.GetName(typeof(EnumAuthorization), EnumAuthorization.ManageTenant);
            List<UsersForPermission> isManageTenant = await userRepository.GetUsersForPermission(permission, finxContext.TenantId.Value);

            List<UsersForPermission> checkuser = new List<UsersForPermission>();
            if (isManageTenant != null && isManageTenant.Count() > 0)
            {
                logger.LogDebug("ManageTenant is not null.");

                checkuser = isManageTenant.Where(x => x.UserId == userId).ToList();

                if (checkuser != null && checkuser.Count() > 0)
                {
                    logger.LogDebug("User exist is having Manage Tenant permission.");

                    serviceResponse.Result = true;
                }
            }

            logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Returns the tenant's Active users among the given ids, with only id, name and display
        /// name. Unknown, inactive or other-tenant ids are absent from the result, and
        /// BulkAssignLicense reports those as not existing.
        /// </summary>
        private async Task<List<UserModel>> GetAllUsersByUserId(Guid[] userids)
        {
            logger.LogDebug("Entering");

            var lstUser = await userRepository.Get(x => (x.TenantId == finxContext.TenantId && userids.Contains(x.UserId) && x.State == (int)UserState.Active))
                .Select(x => new UserModel
                {
                    UserId = x.UserId,
                    UserName = x.UserName,
                    DisplayName = x.DisplayName
                }).ToListAsync();

            logger.LogDebug("Exiting");

            return lstUser;

        }

        /// <summary>
        /// Loads the licenses of one product currently flagged as assigned to any of the users.
        /// Expired and deactivated licenses are kept and the tenant is not filtered, so
        /// BulkAssignLicense can find an expired assignment and release it before assigning anew.
        /// </summary>
        private async Task<List<License>> GetAssignedLicensesWithoutCriteria(IEnumerable<Guid> users, Guid productId)
        {
            logger.LogDebug("Entering");

            var licenseOfSameProductAssignedToUser = await licenseRepository.Get(x => x.ProductId == productId  && users.Contains(x.UserId.Value) && x.IsAssigned == true).ToListAsync();

            logger.LogDebug("Exiting");

            return licenseOfSameProductAssignedToUser;
        }
        /// <summary>
        /// Assigns to userid the first free license of the given product and type in the tenant:
        /// unassigned, unexpired, not deactivated and enabled. The change is saved at once. When no
        /// license is free, Status is "No License Found", which BulkAssignLicense matches exactly
        /// to stop further attempts, so that text must stay in sync. Any exception during the
        /// update or save gives Status UnAssigned.
        /// </summary>
        private async Task<UserLicenseStatus> AssignLicense(Guid productId, Guid licenseTypeId, Guid userid)
        {
            logger.LogDebug("Entering");

            var oldValues = string.Empty;
            UserLicenseStatus userLicenseStatus = new UserLicenseStatus();

            Guid? tenantId = finxContext.TenantId;
            // There is no ordering, so which free license is picked is left to the database.
            var nextValidLicense = await licenseRepository.Get(x => x.ProductId == productId && x.LicenseTypeId == licenseTypeId
                 && x.IsAssigned == false && x.ExpiryDate > DateTime.UtcNow && x.IsDeactivated == false && x.IsEnabled == true
                 && (!tenantId.HasValue || x.TenantId == tenantId)).FirstOrDefaultAsync();
            logger.LogDebug("About to get the next license");
            if (auditLogger.IsAuditEnabled() && nextValidLicense != null)
            {
                oldValues = GetLicenseAudit(nextValidLicense);
            }
            if (nextValidLicense != null)
            {
                try
                {
                    logger.LogDebug("next license is not null");
                    nextValidLicense.UserId = userid;
                    nextValidLicense.IsAssigned = true;
                    nextValidLicense.ModifiedBy = finxContext.LoggedInUserId.Value.ToString();
                    nextValidLicense.ModifiedDate = DateTimeOffset.UtcNow.DateTime;
                    licenseRepository.Update(nextValidLicense);
                    // Saving here, once per user, commits each BulkAssignLicense assignment before
                    // the next user's free license is looked up, so the same license is not picked
                    // twice.
                    await licenseRepository.SaveChangesAsync();
                    userLicenseStatus.Status = "Assigned";
                    userLicenseStatus.Message = "License Assigned Successfully";
                    logger.LogDebug("license assigned successfully.");
                    if (auditLogger.IsAuditEnabled())
                    {
                        var newValues = GetLicenseAudit(nextValidLicense);
                        auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.hub, nextValidLicense.LicenseId, oldValues, newValues, "License Assigned", EnumActivity.CustomerEdit);
                    }
                }
                catch (Exception)
                {
                    logger.LogError("Unable to assign license to the user:{0}.", userid);
                    userLicenseStatus.Status = "UnAssigned";
                    userLicenseStatus.Message = "License could not ne assigned";
                }
            }
            else
            {
                logger.LogDebug("License not found in the database ");
                userLicenseStatus.Status = "No License Found";
                userLicenseStatus.Message = "UnAssigned";
            }

            logger.LogDebug("Exiting");

            return userLicenseStatus;
        }

    
        /// <summary>
        /// Builds the snapshot used as old and new audit values for a single license. A missing
        /// User navigation gives an empty UserName.
        /// </summary>
        private string GetLicenseAudit(License license)
        {
            var getLicenseAudit = new
            {
                UserName = license.User == null ? "" : license.User.DisplayName,
                UserId = license.UserId,
                Assigned = license.IsAssigned,
                Moves = license.AllowedMoves,
                LicenseID = license.LicenseId
            };



            return JsonConvert.SerializeObject(getLicenseAudit);
        }

        /// <summary>
        /// The collection form leaves out LicenseID, so its entries differ only by assignee, flag
        /// and moves.
        /// </summary>
        private string GetLicenseAudit(ICollection<License> liceneses)
        {
            var newValue = liceneses.Select(x => new
            {
                UserName = x.User == null ? "" : x.User.DisplayName,
                UserId = x.UserId,
                Assigned = x.IsAssigned,
                Moves = x.AllowedMoves
            });

            return JsonConvert.SerializeObject(newValue);
        }

        /// <summary>
        /// Snapshot of a saved activation code, used by ActivateLicenses as the new audit value.
        /// </summary>
        private string GetLicenseAudit(ActivationCode activationCode)
        {
            var getLicenseAudit = new
            {
                ActivationCodeId = activationCode.ActivationCodeId,
                Code = activationCode.Code,
                Description = activationCode.Description,
                State = activationCode.State,
                Type = activationCode.Type,
                Tenant = activationCode.Tenant
            };

            return JsonConvert.SerializeObject(getLicenseAudit);
        }

        private string GetLicenseAudit(ActivationFulfillmentModel activationCode)
        {
            var getLicenseAudit = new
            {
                Activation = activationCode.ActivationCode,
                Description = activationCode.Description,
                LicenseAdminId = activationCode.LicenseAdminId
            };

            return JsonConvert.SerializeObject(getLicenseAudit);
        }

        /// <summary>
        /// Check-in audit record holding the joined decrypted id string exactly as passed to the
        /// repository.
        /// </summary>
        private string GetLicenseAudit(string clientSignature, string licenseIds, string productFamily)
        {
            var getLicenseAudit = new
            {
                MachineSignature = clientSignature,
                LicenseIds = licenseIds,
                ProductFamily = productFamily,
            };
            return JsonConvert.SerializeObject(getLicenseAudit);
        }

        private string GetLicenseAudit(List<MyInfoLicenseModel> myInfoLicenseModels)
        {

            var newValue = myInfoLicenseModels.Select(license => new
            {
                LicenseId = license.LicenseId,
                Status = license.Status,
                ProductName = license.ProductName,
                LicenseName = license.LicenseName,
                LicenseType = license.LicenseType,
                ProductId = license.ProductId,
                LicenseTypeId = license.LicenseTypeId

            });

            return JsonConvert.SerializeObject(newValue);
        }

        /// <summary>
        /// Records only the license and user ids of an assignment request. The product-based
        /// assignment methods use it as the new value.
        /// </summary>
        private string GetLicenseAudit(AssignLicenseModel license)
        {
            var newValue = new
            {
                LicenseId = license.LicenseId,
                UserId = license.UserId
            };

            return JsonConvert.SerializeObject(newValue);
        }

        private string GetLicenseAudit(LicenseValidationResult license)
        {
            var newValue = new
            {
                LicenseCode = license.LicenseCode,
                LicenseType = license.LicenseType,
                Message = license.Message,
                IsValid = license.IsValid,
                ProductName = license.ProductName,
                UserName = license.UserFirstName
            };

            return JsonConvert.SerializeObject(newValue);

        }

        /// <summary>
        /// Checkout audit record, one entry per result, including each result's capability weight
        /// string.
        /// </summary>
        private string GetLicenseAudit(ICollection<LicenseValidationResult> licenseValidationResults)
        {
            var newValue = licenseValidationResults.Select(x => new
            {
                Message = x.Message,
                LicenseCode = x.LicenseCode,
                ProductName = x.ProductName,
                CRMLicenseID = x.CRMLicenseId,
                LicenseType = x.LicenseType,
                UserName = x.UserFirstName,
                CapabilityWeight = x.CapabilityWeight,
            });

            return JsonConvert.SerializeObject(newValue);
        }
        #endregion
        /// <summary>
        /// Does Following
        ///     1. Find out license, if there are any license, which are already owned by the user, and are un-assigned, assign them and mark isAssigned active
        ///     2. Reduce count of license moves, if assigned it means activating them will reduce one move, as once it is assigned, it can ot be assigned to anyone else without revocking it
        ///     3. Bulk Assign list of users, one license will be assigned to one user
        ///     4. Users are identified by user id
        ///     5. License are identified by license key
        /// </summary>
        /// <param name="model">
        /// List of Users : id is the Guid of the user to which license is supposed to be assigned
        /// </param>
        /// <returns></returns>
        public async Task<ServiceResponse<List<UserLicenseStatus>>> BulkAssignLicense(BulkAssignLicenseModel model)
        {
            logger.LogDebug("Entering");

            ServiceResponse<List<UserLicenseStatus>> serviceResponse = new ServiceResponse<List<UserLicenseStatus>>();

            List<UserLicenseStatus> lstUserLicenseStatus = new List<UserLicenseStatus>();
            // get user ids and their display names
            List<UserModel> lstUser = await GetAllUsersByUserId(model.UserId);

            // A size mismatch means some ids were not found or were repeated. Only ids absent from
            // lstUser get an UnAssigned entry, and these entries come first in the result list.
            if (lstUser.Count() != model.UserId.Count())
            {
                lstUserLicenseStatus.AddRange(model.UserId
                    .Where(p => !lstUser.Any(p2 => p2.UserId == p))
                    .Select(x => new UserLicenseStatus { UserId = x, Message = "Username doesn't exists", Status = "UnAssigned" }));
            }

            // Existing assignments of this product for all found users are loaded once, before any
            // new assignment is made in the loop.
            var assignedLicense = await GetAssignedLicensesWithoutCriteria(lstUser.Select(x => x.UserId), model.ProductId);

            // Once one user gets No License Found, later users are marked without further queries,
            // because no license becomes free inside this loop.
            bool isNextLicenseAvailable = true;

            foreach (UserModel user in lstUser)
            {
                UserLicenseStatus userLicenseStatus = new UserLicenseStatus { UserId = user.UserId, UserName = user.UserName, DisplayName = user.DisplayName };
                logger.LogDebug("About to assign license to user: {0}", user.UserId);

                if (isNextLicenseAvailable)
                {
                    logger.LogDebug("isNextLicenseAvailable: {0}", isNextLicenseAvailable);

                    // There are three cases. No existing assignment of this product leads to a new
                    // assignment. An expired one is released and then replaced. An unexpired one
                    // is reported as already assigned.
                    var isLicenseAssigned = assignedLicense.Where(x => x.UserId == user.UserId).FirstOrDefault();
                    if (isLicenseAssigned == null)
                    {
                        logger.LogDebug("LicenseAssigned is null.");

                        var userLicenseStatusResponse = await AssignLicense(model.ProductId, model.LicenseTypeId, user.UserId);
                        userLicenseStatus.Status = userLicenseStatusResponse.Status;
                        userLicenseStatus.Message = userLicenseStatusResponse.Message;
                    }
                    else if (isLicenseAssigned.ExpiryDate < DateTime.UtcNow)
                    {
                        logger.LogDebug("Assigned License is expired.");

                        // The expired license is released in memory and staged with Update on the
                        // same repository whose SaveChangesAsync the following AssignLicense call
                        // runs.
                        isLicenseAssigned.UserId = null;
                        isLicenseAssigned.IsAssigned = false;
                        isLicenseAssigned.ModifiedBy = finxContext.LoggedInUserId.Value.ToString();
                        isLicenseAssigned.ModifiedDate = DateTimeOffset.UtcNow.DateTime;
                        licenseRepository.Update(isLicenseAssigned);

                        var userLicenseStatusResponse = await AssignLicense(model.ProductId, model.LicenseTypeId, user.UserId);
                        userLicenseStatus.Status = userLicenseStatusResponse.Status;
                        userLicenseStatus.Message = userLicenseStatusResponse.Message;
                    }
                    else
                    {
                        logger.LogDebug("License is already assigned.");
                        userLicenseStatus.Status = "UnAssigned";
                        userLicenseStatus.Message = "License already assigned to User";
                    }
                    // For example, with three users and one free license, the first gets Assigned
                    // and the second gets Status No License Found, which clears the flag. The
                    // third then gets Status UnAssigned with Message No License Found.
                    if (userLicenseStatus.Status == "No License Found")
                    {
                        logger.LogDebug("License not found in database.");
                        isNextLicenseAvailable = false;
                    }
                }
                else
                {
                    logger.LogDebug("License not found in database.");
                    userLicenseStatus.Status = "UnAssigned";
                    userLicenseStatus.Message = "No License Found";
                }
                lstUserLicenseStatus.Add(userLicenseStatus);
            }

            logger.LogDebug("Exiting");

            serviceResponse.Result = lstUserLicenseStatus;
            return serviceResponse;
        }

        /// <summary>
        /// Assigns to UserId one free license of the given product and type, picked by the same
        /// criteria as the private AssignLicense overload. The license is handed to the public
        /// AssignLicense, which repeats its own checks and saves. The method first refuses a user
        /// who has any unexpired license of the product, whatever its type or assignment flag.
        /// </summary>
        public async Task<ServiceResponse<bool>> AssignLicenseByProductandLicense(GetLicenseProductAndType assignLicenseModel, Guid UserId)
        {
            logger.LogDebug("Entering");

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            // Runs synchronously with ToList on the repository query, unlike the awaited lookups
            // elsewhere.
            var licenseOfSameProductAssignedToUser = licenseRepository.Get(x => x.ProductId == assignLicenseModel.ProductId && x.UserId == UserId && x.ExpiryDate > DateTime.UtcNow).ToList();

            if (licenseOfSameProductAssignedToUser != null && licenseOfSameProductAssignedToUser.Count > 0)
            {
                logger.LogDebug("User already have license for this product");
                serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                serviceResponse.AddError("LICENSE_ALREADY_ASSIGNED_TO_USER", "License already assigned to User");
                return serviceResponse;
            }

            Guid? tenantId = finxContext.TenantId;
            var license = licenseRepository.Get(x => x.ProductId == assignLicenseModel.ProductId && x.LicenseTypeId == assignLicenseModel.LicenseTypeId && x.IsAssigned == false && x.ExpiryDate > DateTime.UtcNow && x.IsDeactivated == false && x.IsEnabled == true && (!tenantId.HasValue || x.TenantId == tenantId)).FirstOrDefault();

            if (license != null)
            {
                AssignLicenseModel assignLicenseData = new AssignLicenseModel();
                assignLicenseData.LicenseId = license.LicenseId;
                assignLicenseData.UserId = UserId;

                var response = await AssignLicense(assignLicenseData);

                // A refusal from AssignLicense is passed on only through its status; its errors
                // are not copied and Result stays false.
                if (!response.Result)
                {
                    serviceResponse.Result = false;
                    serviceResponse.ResponseStatus = response.ResponseStatus;
                    return serviceResponse;
                }

                if (auditLogger.IsAuditEnabled())
                {
                    var oldvalues = GetLicenseAudit(license);
                    var newValues = GetLicenseAudit(assignLicenseData);
                    auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.hub, license.LicenseId, oldvalues, newValues, "License Assigned", EnumActivity.Create);
                }
            }
            else
            {
                // When no license is free, the method returns INVALID_LICENSE with ResponseStatus
                // left at its default.
                logger.LogDebug("No valid license with id exists in system");
                serviceResponse.AddError("INVALID_LICENSE", "Invalid License");
                serviceResponse.Result = false;
                return serviceResponse;
            }

            serviceResponse.Result = true;

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Replaces the user's assignments. Licenses currently assigned to UserId are released
        /// first, then one license per requested product and type is assigned without saving. A
        /// single SaveChangesAsync at the end stores the changes.
        /// </summary>
        public async Task<ServiceResponse<bool>> AssignMutipleLicenseByProductandLicense(GetLicenseProductAndType[] assignLicenseModels, Guid UserId)
        {
            logger.LogDebug("Entering");

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            //To Remove Old assignments liceneses from the user profile
            Guid[] userIds = { UserId };
            // Releases every license currently assigned to UserId in the tenant before the new
            // assignments are made.
            await RevokeAssignedLicenseOnUsersDeletion(userIds);

            foreach (GetLicenseProductAndType assignLicenseModel in assignLicenseModels)
            {
                var licenseOfSameProductAssignedToUser = licenseRepository
                    .Get(x => x.ProductId == assignLicenseModel.ProductId
                           && x.LicenseTypeId == assignLicenseModel.LicenseTypeId
                           &&  x.UserId == UserId
                           && x.ExpiryDate > DateTime.UtcNow)
                     .ToList();

                // An entry is skipped only when the user already has an unexpired license of the
                // same product and type. Other types of the same product do not cause a skip.
                if (licenseOfSameProductAssignedToUser != null && licenseOfSameProductAssignedToUser.Count > 0)
                {
                    logger.LogDebug("User already have license for this product.");
                    continue;
                }

                Guid? tenantId = finxContext.TenantId;
                var license = licenseRepository.Get(x => x.ProductId == assignLicenseModel.ProductId && x.LicenseTypeId == assignLicenseModel.LicenseTypeId
                       && x.IsAssigned == false && x.ExpiryDate > DateTime.UtcNow && x.IsDeactivated == false && x.IsEnabled == true
                       && (!tenantId.HasValue || x.TenantId == tenantId)).FirstOrDefault();

                if (license != null)
                {
                    AssignLicenseModel assignLicenseData = new AssignLicenseModel();
                    assignLicenseData.LicenseId = license.LicenseId;
                    assignLicenseData.UserId = UserId;

                    // saveChanges false defers the write to the single save after the loop.
                    var response = await AssignLicense(assignLicenseData, false);

                    if (!response.Result)
                    {
                        serviceResponse.Result = false;
                        serviceResponse.ResponseStatus = response.ResponseStatus;
                        // A failing entry returns at once, so the final SaveChangesAsync is never
                        // reached for that request.
                        return serviceResponse;
                    }
                    if (auditLogger.IsAuditEnabled())
                    {
                        var oldvalues = GetLicenseAudit(license);
                        var newValues = GetLicenseAudit(assignLicenseData);
                        auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.hub, license.LicenseId, oldvalues, newValues, "License Assigned", EnumActivity.Create);
                    }
                }
                else
                {
                    logger.LogDebug("No valid license with id exists in system");
                    serviceResponse.AddError("INVALID_LICENSE", "Invalid License");
                    serviceResponse.Result = false;
                    return serviceResponse;
                }
            }
            await licenseRepository.SaveChangesAsync();
            serviceResponse.Result = true;

            logger.LogDebug("Exiting");
            return serviceResponse;
        }


        /// <summary>
        /// Reconciles a user's licenses with a wanted set of products. Products already held are
        /// kept, missing ones are assigned through AssignLicenseByProductandLicense, and held
        /// products not in the wanted set are revoked through RevokeLicense. For example, holding
        /// P1 and P2 while wanting P2 and P3 keeps P2, assigns P3 and revokes the license of P1.
        /// </summary>
        public async Task<ServiceResponse<bool>> RevokeByLicenseTypeAndProductName(List<GetLicenseProductAndType> assignLicenseModel, List<MyInfoLicenseModel> userLicenses, Guid UserId)
        {
            logger.LogDebug("Entering");

            // Working list of held product ids. Wanted products that match are removed from it,
            // leaving the ones to revoke.
            var productIdsAssigned = userLicenses.Select(x => x.ProductId).ToList();

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;


            foreach (GetLicenseProductAndType currentLicenseToAssignModel in assignLicenseModel)
            {
                // Check if product id already exists (have license for this product)
                if (productIdsAssigned.Contains(currentLicenseToAssignModel.ProductId))
                {
                    //user already have license for this product
                    //Existing licenses, donot assign anything
                    productIdsAssigned.Remove(currentLicenseToAssignModel.ProductId);
                    continue;
                }

                // Result stays true whatever this assignment returns.
                var response = await AssignLicenseByProductandLicense(currentLicenseToAssignModel, UserId);
            }

            serviceResponse.Result = true;
            if (productIdsAssigned.Count > 0)
            {
                var licensesToDelete = userLicenses.Where(x => productIdsAssigned.Contains(x.ProductId)).Select(y => y.LicenseId).ToArray();
                // revoke assigned licenses
                var response2 = await RevokeLicense(licensesToDelete);
                serviceResponse.Result = true;
                // ResponseStatus is taken from RevokeLicense, which sets OK when it completes.
                serviceResponse.ResponseStatus = response2.ResponseStatus;
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Reassign license To User
        /// </summary>
        /// <param name="model">model containing userid and license id to revoke user from</param>
        /// <returns>return status</returns>
        public async Task<ServiceResponse<bool>> ReassignLicense(AssignLicenseModel model)
        {
            logger.LogDebug("Entering");

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            Guid? tenantId = finxContext.TenantId;
            User user = await userRepository.GetSingle(x => x.UserId == model.UserId && x.State == (int)UserState.Active && (!tenantId.HasValue || x.TenantId == tenantId));
            var oldValues = string.Empty;

            if (user != null)
            {
                // A null TenantId drops the tenant filter, as in AssignLicense.
                License license = await licenseRepository.GetSingle(x => x.LicenseId == model.LicenseId && (!tenantId.HasValue || x.TenantId == tenantId));

                if (license == null)
                {
                    logger.LogDebug("No valid license with id (" + model.UserId.ToString() + ") exists in system");
                    serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                    serviceResponse.AddError("INVALID_LICENSE_ID", "Invalid License ID");
                    return serviceResponse;
                }
                // Each reassignment spends one move. A license with AllowedMoves 2 drops to 1
                // below, and at 0 or less it is refused with
                // LICENSE_COULDNOT_BE_ASSIGNED_ANY_FURTHER.
                if (license.AllowedMoves <= 0)

                {
                    logger.LogDebug(" License Could not be assigned any further");
                    serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                    serviceResponse.AddError("LICENSE_COULDNOT_BE_ASSIGNED_ANY_FURTHER", "Licnse could not be Assigned any further, Moves Completed");
                    return serviceResponse;
                }

                // Same one-license-per-product rule as AssignLicense: any assigned, active,
                // unexpired license of this product held by the user blocks the reassignment.
                var allAssignedLicesesToUser = await licenseRepository.GetAllAsync(x => x.UserId == model.UserId && x.ProductId == license.ProductId && x.IsAssigned == true && x.IsDeactivated == false && x.ExpiryDate > DateTime.UtcNow);
                if (allAssignedLicesesToUser != null && allAssignedLicesesToUser.Count > 0)
                {
                    logger.LogDebug("User already have license for this product");
                    serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                    serviceResponse.AddError("LICENSE_ALREADY_ASSIGNED_TO_USER", "License already assigned to User");
                    return serviceResponse;
                }

                if (auditLogger.IsAuditEnabled())
                    oldValues = GetLicenseAudit(license);

                // The assignee, the move count and the flag change together and are stored by the
                // single save below.
                license.User = user;
                license.AllowedMoves = license.AllowedMoves - 1;
                license.IsAssigned = true;

                licenseRepository.Update(license);
                logger.LogDebug("Updating License with new assignee");
                await licenseRepository.SaveChangesAsync();

                if (auditLogger.IsAuditEnabled())
                {
                    var newValues = GetLicenseAudit(license);
                    auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.hub, license.LicenseId, oldValues, newValues, "License Reassign", EnumActivity.CustomerEdit);
                }

                serviceResponse.Result = true;
            }
            else
            {
                logger.LogDebug("No valid user with id (" + model.UserId.ToString() + ") exists in system");
                serviceResponse.AddError("INVALID_LICENSE_ASSIGNEE", "Invalid License Assignee");
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

    }
}
