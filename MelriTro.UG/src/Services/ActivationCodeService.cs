/*
 * Records and drives the activation of codes for a tenant. CheckIfActivationCodeAllowed and
 * SaveActivationCode gate and create an ActivationCode row in the Starting state. The work then
 * goes either to the queue through AddActivationInfoToQueue or inline through
 * ProvisionOnPremiseOrder. The inline path fetches encrypted license text through a WCF channel
 * whose URL comes from system configuration, decrypts it, checks its farm id and MD5 checksum,
 * hands the order XML to the order processor, and saves the row's State after each step.
 * GetLicenseXML stores its channel factory in a field so that ProvisionOnPremiseOrder's catch
 * block can abort it.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.CommonFunctions;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.UG.ConnectServiceChannel;
using MelriTro.UG.OrderProcessing;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// Activation Code Service
    /// </summary>
    public class ActivationCodeService : IActivationCodeService
    {
        /// <summary>
        /// Supplies the current tenant id used by GetActivationCodes and
        /// CheckOnlineValidityOfActivationCode; the other public methods take the tenant as a
        /// parameter instead.
        /// </summary>
        private readonly FinxContext finxContext;
        private readonly IActivationCodeRepository activationCodeRepository;
        private readonly IFinxQueueSender<QueueMessage> sender;
        private readonly ILogger<ActivationCodeService> logger;
        /// <summary>
        /// Kept so IsLicenseFileTampered can build a LicensingCryptor with its own loggers.
        /// </summary>
        private readonly ILoggerFactory loggerFactory;
        private readonly IServiceFactory serviceFactory;
        /// <summary>
        /// Written by GetLicenseXML on each call and read by ProvisionOnPremiseOrder when an
        /// exception escapes, so it may still hold a factory from an earlier call.
        /// </summary>
        private ChannelFactory<IConnectionService> channelFactory;
        private ISystemConfigurationRepository systemConfigurationRepository;
        private IOrderProcessor orderProcessor;

        /// <summary>
        /// Constructor having repositories, queue sender and factories as parameters
        /// </summary>
        public ActivationCodeService(IActivationCodeRepository activationCodeRepository, FinxContext finxContext
            , IFinxQueueSender<QueueMessage> sender, ILoggerFactory loggerFactory, IServiceFactory serviceFactory, FinxContext finixContext
            , IOrderProcessor orderProcessor, ISystemConfigurationRepository systemConfigurationRepository)
        {
            this.finxContext = finxContext;
            this.activationCodeRepository = activationCodeRepository;
            this.sender = sender;
            this.loggerFactory = loggerFactory;
            // The logger is built from the injected factory rather than injected directly.
            this.logger = new Logger<ActivationCodeService>(loggerFactory);
            this.finxContext = finxContext;
            this.serviceFactory = serviceFactory;
            this.orderProcessor = orderProcessor;
            this.systemConfigurationRepository = systemConfigurationRepository;
        }

        /// <summary>
        /// Check activation code allowed
        /// </summary>
        /// <returns></returns>
        public ServiceResponse<bool> CheckIfActivationCodeAllowed(string code, Guid tenantId)
        {
            var serviceResponse = new ServiceResponse<bool>();
            // These states count as an attempt that is running or has succeeded. States not
            // listed, such as FailedToCreateLicense or LicenseFileTemperedOrInvalid, do not block,
            // so a code whose earlier attempts all ended that way may be tried again.
            var states = new int[] { (int)ActivationProcessState.Starting, (int)ActivationProcessState.SentToCrm, (int)ActivationProcessState.FailedToSendToCRM
            , (int)ActivationProcessState.LicenseFileWriteFailed,(int)ActivationProcessState.LicenseCreated,(int)ActivationProcessState.Completed };
            var result = this.activationCodeRepository.GetActivationByCodeForStates(code, tenantId, states);
            // A null result and an empty list are both treated as having no blocking record.
            if (result == null || result.Count == 0)
            {
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                // One matching record in any listed state makes the code unavailable. For example,
                // a row saved by SaveActivationCode in Starting blocks a second submission of the
                // same code for the same tenant.
                serviceResponse.Result = false;
                serviceResponse.AddError("ACTIVATION_CODE_ALREADY_IN_USE_OR_USED", "Either the activation already used or is currently in use.");
                serviceResponse.ResponseStatus = ResponseStatus.Error;
            }
            return serviceResponse;
        }

        /// <summary>
        /// Gets a list of Used Activation Code Identifiers
        /// </summary>
        /// <returns></returns>
        public ServiceResponse<IQueryable<GetActivationCodeModel>> GetActivationCodes()
        {
            var response = new ServiceResponse<IQueryable<GetActivationCodeModel>>();
            // Rows are filtered to the context's tenant. The projection reads ActivatedByUser for
            // the name fields and casts the stored State number back to ActivationProcessState.
            response.Result = this.activationCodeRepository.Get(x => x.TenantId == this.finxContext.TenantId).Select(x => new GetActivationCodeModel
            {
                ActivationCodeId = x.ActivationCodeId,
                Code = x.Code,
                Status = (ActivationProcessState)x.State,
                Description = x.Description,
                ActivatedBy = x.ActivatedBy,
                FirstName = x.ActivatedByUser.FirstName,
                LastName = x.ActivatedByUser.LastName,
                ActivatedOn = x.ActivatedOn,
                ModifiedOn = x.ModifiedOn,
                Summary = x.Summary
            }).AsQueryable();
            // Success is set unconditionally, so a tenant with no rows gets an empty sequence, not
            // an error.
            response.ResponseStatus = ResponseStatus.Success;
            this.logger.LogDebug("User Service layer Get Odata Method completed");
            return response;
        }


        /// <summary>
        /// Creates the tracking row for a new activation attempt in the Starting state and returns
        /// the saved entity. Its ActivationCodeId is what callers pass on to the queue or to
        /// ProvisionOnPremiseOrder.
        /// </summary>
        public async Task<ServiceResponse<ActivationCode>> SaveActivationCode(ActivationFulfillmentModel activationFulfillmentModel, Guid LoggedInUserId, Guid tenantID)
        {
            var response = new ServiceResponse<ActivationCode>();
            try
            {
                ActivationCode _activationCode = new ActivationCode();
                // The id is generated here, not by the database, so it is known before the save
                // completes.
                _activationCode.ActivationCodeId = Guid.NewGuid();
                _activationCode.Code = activationFulfillmentModel.ActivationCode;
                _activationCode.ModifiedBy = LoggedInUserId.ToString();
                // Each timestamp comes from a separate UtcNow call, so ModifiedOn, ActivatedOn and
                // CreatedOn can differ by a few ticks.
                _activationCode.ModifiedOn = DateTime.UtcNow;
                _activationCode.ActivatedOn = DateTime.UtcNow;
                // Starting is one of the blocking states in CheckIfActivationCodeAllowed, so once
                // saved this row reserves the code for the tenant.
                _activationCode.State = (int)ActivationProcessState.Starting;
                _activationCode.CreatedOn = DateTime.UtcNow;
                _activationCode.ActivatedBy = LoggedInUserId;
                _activationCode.TenantId = tenantID;
                _activationCode.Description = activationFulfillmentModel.Description;
                activationCodeRepository.Add(_activationCode);
                // Any failure in Add or the save is caught below. The caller then gets Result null
                // with ERROR_ADDING_ACTIVATION_CODE_IN_DB.
                await this.activationCodeRepository.SaveChangesAsync();
                response.Result = _activationCode;
                response.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                response.Result = null;
                response.AddError("ERROR_ADDING_ACTIVATION_CODE_IN_DB", "Error occured while saving activation code in database.");
                response.ResponseStatus = ResponseStatus.Error;
                this.logger.LogError(ex, "Error occurs while Saving Activation Code in Database");
            }
            return response;
        }

        /// <summary>
        /// Hands an activation to the queue as a message of type ActivationCode instead of
        /// provisioning it inline; this method does not change the row's State.
        /// </summary>
        public ServiceResponse<bool> AddActivationInfoToQueue(ActivationFulfillmentModel activationCodeModel, Guid activationCodeID, string loggedInUserName, Guid TenantId)
        {
            this.logger.LogDebug("In AddActivationCodeToQueue service");
            var response = new ServiceResponse<bool>();
            response.Result = true;
            try
            {
                // Values go into MessageProperties under fixed string keys, including the spelling
                // TenenatID, so anything reading the message must look them up by these exact
                // keys.
                var message = new QueueMessage();
                message.MessageProperties.Add("InfraQueueMsgType", "Activation");
                message.MessageProperties.Add("ActivationCode", activationCodeModel.ActivationCode);
                message.MessageProperties.Add("LicenseAdminId", activationCodeModel.LicenseAdminId);
                message.MessageProperties.Add("ActivationCodeID", activationCodeID);
                message.MessageProperties.Add("UserName", loggedInUserName);
                message.MessageProperties.Add("TenenatID", TenantId);
                // A send failure lands in the catch and is reported as Result false with
                // ERROR_ADDING_ACTIVATION_CODE_IN_QUEUE rather than thrown.
                sender.Send(MessageType.ActivationCode, message);
                response.Result = true;
                response.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                response.Result = false;
                response.ResponseStatus = ResponseStatus.Error;
                response.AddError("ERROR_ADDING_ACTIVATION_CODE_IN_QUEUE", "Error while adding activationcode in queue." +
                    "Please check Infra queue is up and running");
                this.logger.LogError(ex, "Error while adding  activation code in queue.Please check Infra queue is up and running.");
            }
            return response;
        }
        /// <summary>
        /// Update state of activation code
        /// </summary>
        /// <returns></returns>
        public async Task UpdateActivationProcessState(ActivationCode activationCode, ActivationProcessState state)
        {
            // The entity is changed in place, so the caller's object carries the new State as
            // well, and the change is saved at once.
            activationCode.State = (byte)state;
            this.activationCodeRepository.Update(activationCode);
            await this.activationCodeRepository.SaveChangesAsync();
        }

        /// <summary>
        /// Function to process on premise order
        /// </summary>
        /// <param name="model"></param>
        /// <param name="activationCodeID"></param>
        /// <param name="tenantID"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<bool>> ProvisionOnPremiseOrder(ActivationFulfillmentModel model, Guid activationCodeID
            , string tenantID, string userName)
        {
            // This object is replaced by the tamper-check result further down, so on the tampered
            // and success paths its Result and errors flow back to the caller.
            var response = new ServiceResponse<bool>();
            try
            {
                this.logger.LogDebug("Entering ProvisionOnPremiseOrder ...");

                // Update State : Send to CRM
                this.logger.LogDebug("Updating state of activation code.");

                // The row is loaded by id. If no row matches, ac is null, the state assignment
                // throws, and the catch returns Result false.
                var ac = await activationCodeRepository.GetSingle(x => x.ActivationCodeId == activationCodeID);
                ac.State = (int)ActivationProcessState.SentToCrm;
                this.activationCodeRepository.Update(ac);
                // Each state change is saved right away, so the stored State shows how far
                // provisioning got if a later step throws. The sequence is SentToCrm before the
                // license call, then FailedToCreateLicense or LicenseCreated, then
                // LicenseFileTemperedOrInvalid when verification fails.
                await this.activationCodeRepository.SaveChangesAsync();

                // Call connect service
                var licenseXML = this.GetLicenseXML(model, tenantID, userName);

                // GetLicenseXML returns an empty string on any error, so this branch covers both a
                // failed service call and an empty answer.
                if (string.IsNullOrWhiteSpace(licenseXML))
                {
                    this.logger.LogDebug("licenseXML is null or empty");
                    ac.State = (int)ActivationProcessState.FailedToCreateLicense;
                    this.activationCodeRepository.Update(ac);
                    await this.activationCodeRepository.SaveChangesAsync();
                    response.Result = false;
                    response.ResponseStatus = ResponseStatus.Error;
                    response.AddError("", "");
                    return response;
                }

                // Update Status : Done, Process Response
                ac.State = (int)ActivationProcessState.LicenseCreated;
                // LicenseCreated is saved as soon as any non-blank text arrives, before that text
                // has been decrypted or checked.
                this.activationCodeRepository.Update(ac);
                await this.activationCodeRepository.SaveChangesAsync();
                string decryptedLicenseFile = string.Empty;
                string licensesSummary = string.Empty;
                // tenantID is passed as the expected farm id. On return, decryptedLicenseFile
                // holds the decrypted XML with the ConnectFarmId node removed but the MD5 node
                // still present.
                response = this.IsLicenseFileTampered(licenseXML, ref decryptedLicenseFile, tenantID);

                if (response.Result == true)
                {
                    var reader = new StringReader(decryptedLicenseFile);
                    var doc = new XmlDocument();
                    // With no resolver, loading does not fetch external resources such as DTDs or
                    // external entities.
                    doc.XmlResolver = null;
                    doc.Load(reader);

                    var manager = new XmlNamespaceManager(doc.NameTable);
                    // The order path is first looked up with the ns1 prefix bound to the v1
                    // namespace.
                    manager.AddNamespace("ns1", "http://talberen.com/licensing/neworder/v1");
                    XmlNode orderInfoNode = doc.SelectSingleNode(@"ns1:OrderFromCRM/ns1:OrderInfo", manager);

                    // When the v1 path matches, this block is skipped and the tamper-check
                    // response, with Result true, is returned as it is.
                    if (orderInfoNode == null)
                    {
                        var managerV2 = new XmlNamespaceManager(doc.NameTable);
                        // The ns1 prefix on the same manager is mapped to the v2 namespace and the
                        // same path is tried again; only a v2 match leads to order processing.
                        manager.AddNamespace("ns1", "http://talberen.com/licensing/neworder/v2");
                        XmlNode orderInfoNodeV2 = doc.SelectSingleNode(@"ns1:OrderFromCRM/ns1:OrderInfo", manager);
                        if (orderInfoNodeV2 != null)
                        {
                            // We have the node
                            // Process Order

                            var result = await this.orderProcessor.ProcessOrder(decryptedLicenseFile, model.LicenseAdminId, true);

                            // Update ActivationCode Summary and State
                            ac.Summary = (result.ActivationCodeSummary != null && result.ActivationCodeSummary.Length > 0) ? result.ActivationCodeSummary : string.Empty;
                            // Summary is saved even when processing fails, so GetActivationCodes,
                            // which projects Summary, can show what the processor reported; State
                            // stays LicenseCreated.
                            this.activationCodeRepository.Update(ac);
                            await this.activationCodeRepository.SaveChangesAsync();

                            if (result.Success)
                                response.Result = true;
                            else
                            {
                                response.Result = false;
                                if (result.Errors != null)
                                {
                                    // Each processor error is logged and added with an empty code,
                                    // so callers receive the messages but cannot tell them apart
                                    // by code.
                                    foreach (var err in result.Errors)
                                    {
                                        this.logger.LogError(err.Message);
                                        response.AddError("", err.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Update Status: Tempered file
                     ac.State = (int)ActivationProcessState.LicenseFileTemperedOrInvalid;
                     this.activationCodeRepository.Update(ac);
                     await this.activationCodeRepository.SaveChangesAsync();
                     // The response from IsLicenseFileTampered is returned unchanged, carrying
                     // FinxFarmIdDoesnotMatch, ActivationFileTempered or
                     // FileLengthLessThanOrEqaulToZero as its errors.
                     return response;
                }
            }
            catch (Exception ex)
            {
                this.logger.LogDebug(ex, "Exception occur in IsConnectOnline");
                // Abort rather than Close is used because a factory left behind by an exception
                // may be faulted.
                if (this.channelFactory != null)
                {
                    this.channelFactory.Abort();
                }
                // No error entry is added here, and the saved State stays at whatever the last
                // successful save wrote.
                response.Result = false;
                return response;
            }

            return response;
        }

        /// <summary>
        ///  Get license xml from online connect
        /// </summary>
        /// <param name="model"></param>
        /// <param name="tenantId"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public string GetLicenseXML(ActivationFulfillmentModel model, string tenantId, string userName)
        {
            // Returns the encrypted license text from the connect service, or an empty string on
            // any failure. Errors are logged and swallowed rather than rethrown.
            this.logger.LogDebug("GetLicenseXML .. called");
            string poNumber = string.Empty;
            SystemConfiguration connetUrlConfiguration;
            IConnectionService client;

            try
            {
                // Get from Database service URL of connect
                this.logger.LogDebug("Creating channel factory to call cloud.");
                // SingleOrDefault throws if two rows share the key. A missing row leaves null, and
                // the ConfigValue access below then throws. Both cases end in the catch and yield
                // an empty string.
                connetUrlConfiguration = this.systemConfigurationRepository.Get(x => x.ConfigKey == SystemConfigurationkeys.CloudConnectServiceUrl).SingleOrDefault();

                // Create Channel Factory
                this.channelFactory = this.serviceFactory.GetChannelFactory<IConnectionService>(connetUrlConfiguration.ConfigValue.ToString(),SharedInfraConstants.ConnectionService);

                // Create client
                client = this.serviceFactory.GetChannel<IConnectionService>(this.channelFactory);
                this.logger.LogDebug("Connect service client created");

                // Call service - GetLicenseXML
                poNumber = client.GetLicenseFile(model.ActivationCode, string.Empty, tenantId, 1, userName, "OSCulture", "cversion", "MACAddress", "MachineNameOsVersion");

                // Close runs only after a successful call; on failure the catch aborts the factory
                // instead.
                this.channelFactory.Close();
            }
            catch (Exception ex)
            {
                this.logger.LogDebug(ex, "Exception occur in fecthing LicenseXML from connect");
                if (this.channelFactory != null)
                {
                    this.channelFactory.Abort();
                }
            }

            // poNumber holds whatever GetLicenseFile returned, or stays empty if the call was not
            // reached or threw.
            return poNumber;
        }

        /// <summary>
        /// Function to check weather online Activation Code is valid
        /// </summary>
        /// <param name="activationCode"></param>
        /// <returns></returns>
        public ServiceResponse<bool> CheckOnlineValidityOfActivationCode(string activationCode)
        {
            // Asks the connect service whether the code is valid for the current tenant.
            this.logger.LogDebug("CheckOnlineValidityOfActivationCode started.");
            // This local hides the channelFactory field, so ProvisionOnPremiseOrder's catch never
            // aborts a factory made here.
            ChannelFactory<IConnectionService> channelFactory = null;
            var response = new ServiceResponse<bool>();
            response.Result = false;
            SystemConfiguration connetUrlConfiguration;
            IConnectionService client;
            string validationMessage;

            try
            {
                // Get from Database service URL of connect
                connetUrlConfiguration = this.systemConfigurationRepository.Get(x => x.ConfigKey == SystemConfigurationkeys.CloudConnectServiceUrl).SingleOrDefault();

                // Create Channel Factory
                channelFactory = this.serviceFactory.GetChannelFactory<IConnectionService>(connetUrlConfiguration.ConfigValue.ToString(),SharedInfraConstants.ConnectionService);

                // Create client
                client = this.serviceFactory.GetChannel<IConnectionService>(channelFactory);

                this.logger.LogDebug("Client to call IsActivationCodeValidV2 is created.");

                // Call service
                response.Result = client.IsActivationCodeValidV2(activationCode, this.finxContext.TenantId.ToString(), "", out validationMessage);
                // Success is set first and downgraded when the service reports the code invalid,
                // so a completed call yields Success only for a valid code.
                response.ResponseStatus = ResponseStatus.Success;
                if (!response.Result)
                {
                    // The out message from the service is used as both the error code and the
                    // error text.
                    response.AddError(validationMessage, validationMessage);
                    response.ResponseStatus = ResponseStatus.Error;
                }
                channelFactory.Close();
            }
            catch (Exception ex)
            {
                // Any exception, including a missing configuration row or an unreachable service,
                // gives Result false with ERROR_CHECKING_ACTIVATION_CODE_VALIDITY_ONLINE instead
                // of throwing.
                this.logger.LogDebug(ex, "Exception occur in IsConnectOnline");
                if (channelFactory != null)
                {
                    channelFactory.Abort();
                }
                response.Result = false;
                response.ResponseStatus=ResponseStatus.Error;
                response.AddError("ERROR_CHECKING_ACTIVATION_CODE_VALIDITY_ONLINE", "ERROR_CHECKING_ACTIVATION_CODE_VALIDITY_ONLINE");
            }

            return response;
        }

        /// <summary>
        /// Check license file which is tampered
        /// </summary>
        /// <returns></returns>
        private ServiceResponse<bool> IsLicenseFileTampered(string encryptedLicenseFile, ref string decryptedLicenseFile, string currentConnectFarmId)
        {
            // Result becomes true only when both the farm id and the checksum match. Through the
            // ref parameter, the caller also receives the decrypted XML without its ConnectFarmId
            // node.
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            this.logger.LogDebug("Entring...IsLicenseFileTampered.");
            LicensingCryptor licenseEncryptor = new LicensingCryptor(this.loggerFactory);
            this.logger.LogDebug("Decrypting License File.");
            decryptedLicenseFile = licenseEncryptor.Decrypt(encryptedLicenseFile);
            this.logger.LogDebug("Decrypted License file : \n" + decryptedLicenseFile);
            if (decryptedLicenseFile.Length > 0)
            {
                // Both values are read before any node is cut out, so they come from the text
                // exactly as decrypted.
                string extractedMD5 = ExtractMD5FromXML(decryptedLicenseFile);
                this.logger.LogDebug("Extracted MD5 : " + extractedMD5);
                string extractedConnectFarmId = ExtractConnectFarmId(decryptedLicenseFile);
                this.logger.LogDebug("Connect Farm ID : " + extractedConnectFarmId);

                // The trimmed text is written back to the ref parameter, so the caller receives
                // XML without the ConnectFarmId node.
                decryptedLicenseFile = RemoveConnectFarmIdNode(decryptedLicenseFile);
                this.logger.LogDebug("Farm ID Node removed from order XML");

                // The MD5 node is removed only from a local copy used for hashing. The checksum is
                // therefore computed over the text with both nodes gone, since a stored digest
                // cannot be part of the data it covers.
                string licenseFileWithoutMD5 = RemoveMD5Node(decryptedLicenseFile);
                this.logger.LogDebug("MD5 node removed from order xml");

                string computedMD5 = CommonFunctions.GetMD5CheckSum(licenseFileWithoutMD5);
                this.logger.LogDebug("Computed MD5 is : " + computedMD5);

                // Both checks always run, so a file can come back with both FinxFarmIdDoesnotMatch
                // and ActivationFileTempered. The expected farm id is the tenant id string
                // supplied by ProvisionOnPremiseOrder, and Equals is case-sensitive, so a GUID
                // written in different letter case counts as a mismatch.
                if (!currentConnectFarmId.Equals(extractedConnectFarmId))
                {
                    this.logger.LogDebug("Connect Farm Id Not Equal");
                    response.Result = false;
                    response.AddError("FinxFarmIdDoesnotMatch", "License Creation failed (Error Code :: FinxFarmIdDoesnotMatch)");
                }
                else
                {
                    this.logger.LogDebug("Connect farm Ids matched");
                }

                // The extracted 32 characters must equal the computed checksum exactly, including
                // letter case.
                if (!computedMD5.Equals(extractedMD5))
                {
                    this.logger.LogDebug("Extracted MD5 Didn't matched the computed MD5");
                    response.Result = false;
                    response.AddError("ActivationFileTempered", "License Creation failed (Error Code :: ActivationFileTempered)");
                }
                else
                {
                    this.logger.LogDebug("MD5 matched");
                }

                // Success needs both comparisons to hold. If either fails, the response goes back
                // without Result set true and with the errors added above.
                if (currentConnectFarmId.Equals(extractedConnectFarmId) &&
                      computedMD5.Equals(extractedMD5))
                {
                    response.Result = true;
                    return response;
                }
                return response;
            }
            else
            {
                // An empty decryption result skips every check and is reported as C110.
                this.logger.LogDebug("License Creation failed (Error Code :: C110)");
                response.Result = false;
                response.AddError("FileLengthLessThanOrEqaulToZero", "License Creation failed (Error Code :: C110)");
                return response;
            }
        }


        /// <summary>
        /// Reads 32 characters starting five past the start of "MD5=", which skips the
        /// four-character marker and the one character after it. If the marker is absent, IndexOf
        /// gives -1 and reading starts at index 4. Substring throws if fewer than 32 characters
        /// follow.
        /// </summary>
        private string ExtractMD5FromXML(string orderXML)
        {
            string macAddress = orderXML.Substring(orderXML.IndexOf("MD5=") + 5, 32);
            return macAddress;
        }

        /// <summary>
        /// Uses the same approach for the farm id. "ConnectFarmId=" is fourteen characters, so +15
        /// also skips the next character, and 36 characters are taken, the length of a hyphenated
        /// GUID.
        /// </summary>
        private string ExtractConnectFarmId(string orderXML)
        {
            string macAddress = orderXML.Substring(orderXML.IndexOf("ConnectFarmId=") + 15, 36);
            return macAddress;
        }

        /// <summary>
        /// Cuts out the text from the first "&lt;ns1:ConnectFarmId" through the end of the last
        /// "ConnectFarmId&gt;", which includes the closing tag. For example, in
        /// "&lt;r&gt;&lt;ns1:ConnectFarmId&gt;x&lt;/ns1:ConnectFarmId&gt;&lt;/r&gt;" the opening
        /// tag is at 3 and the last "ConnectFarmId&gt;" is at 29. That gives 29 + 14 - 3 = 40
        /// characters removed, leaving "&lt;r&gt;&lt;/r&gt;".
        /// </summary>
        private string RemoveConnectFarmIdNode(string decryptedLicenseFile)
        {
            int index = -1;
            int lastIndexOfGT = decryptedLicenseFile.LastIndexOf("ConnectFarmId>");
            int index_OpeningTag = decryptedLicenseFile.IndexOf("<ns1:ConnectFarmId");
            // 14 is the length of "ConnectFarmId>", so the cut ends just past the closing '>'.
            index = lastIndexOfGT + 14 - index_OpeningTag;
            string firstHalf = decryptedLicenseFile.Substring(0, index_OpeningTag);
            // If the opening marker is absent, its index is -1 and the Substring above throws
            // ArgumentOutOfRangeException, which the caller's catch turns into Result false.
            string secondHalf = decryptedLicenseFile.Substring(index_OpeningTag + index, decryptedLicenseFile.Length - (index_OpeningTag + index));

            string returnValue = firstHalf + secondHalf;
            return returnValue;
        }

        /// <summary>
        /// Makes the same cut for the MD5 node, with 4 as the length of "MD5&gt;". For example,
        /// "&lt;a&gt;&lt;ns1:MD5&gt;abc&lt;/ns1:MD5&gt;&lt;/a&gt;" has its opening tag at 3 and the
        /// last "MD5&gt;" at 21. That gives 21 + 4 - 3 = 22 characters removed, leaving
        /// "&lt;a&gt;&lt;/a&gt;".
        /// </summary>
        private string RemoveMD5Node(string decryptedLicenseFile)
        {
            int index = -1;
            int lastIndexOfGT = decryptedLicenseFile.LastIndexOf("MD5>");
            int index_OpeningTag = decryptedLicenseFile.IndexOf("<ns1:MD5");
            index = lastIndexOfGT + 4 - index_OpeningTag;
            string firstHalf = decryptedLicenseFile.Substring(0, index_OpeningTag);
            string secondHalf = decryptedLicenseFile.Substring(index_OpeningTag + index, decryptedLicenseFile.Length - (index_OpeningTag + index));

            string returnValue = firstHalf + secondHalf;
            return returnValue;
        }


    }
}
