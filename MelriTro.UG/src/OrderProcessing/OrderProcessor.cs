/*
 * Turns incoming order XML into a provisioning run, and applies on-premise account updates to
 * licenses and tenant settings. ProcessOrder has the parser validate the XML into an
 * OrderProcessingContext and tallies licenses per product into a JSON summary. On invalid input it
 * publishes a negative response and stops; for on-premise targets it runs a fixed list of order
 * steps in sequence over that one shared context, tracking which finished so they can be reverted
 * in reverse order. ProcessLicenseMovesXml and ProcessSettingsXml deserialize an OnPremiseUpdate
 * document, check its account details, change licenses or tenant configuration through the
 * injected repositories, and turn any exception into a failed OrderProvisioningResult.
 */
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.UG.OrderProcessing.Steps;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MelriTro.Logging;
using Microsoft.Extensions.Logging;
using MelriTro.UG.OrderProcessing.OnPremiseUpdate;
using System.Threading.Tasks;
using System.Configuration;
using System.Transactions;
using System.ServiceModel;
using MelriTro.UG.ConnectServiceChannel;
using OnPremiseUpdate = MelriTro.UG.OrderProcessing.OnPremiseUpdate.OnPremiseUpdate;
using MelriTro.Caching;

namespace MelriTro.UG.OrderProcessing
{
    /// <summary>
    /// Holds only dependencies set once in the constructor, so every call shares the same
    /// repositories and FinxContext; each order's own data travels in its OrderProcessingContext
    /// instead of in fields.
    /// </summary>
    public class OrderProcessor : IOrderProcessor
    {
        /// <summary>
        /// Built from loggerFactory in the constructor rather than injected as a typed logger.
        /// </summary>
        readonly ILogger<OrderProcessor> log;
        readonly IOrderParser orderParser = null;
        readonly ITenantRepository tenantRepository = null;
        readonly IUserRepository userRepository = null;
        readonly ITenantLicConfigurationRepository tenantLicConfigurationRepository = null;
        readonly IOrderRepository orderRepository = null;
        readonly ILicenseMoveLogRepository licenseMoveLogRepository = null;
        readonly ILicenseRepository licenseRepository = null;
        /// <summary>
        /// Supplies TenantId for the license queries in OnPremiseLicenseMovesUpdate and is handed
        /// to PreActivationValidations, so its value at call time decides which tenant's licenses
        /// are counted.
        /// </summary>
        readonly FinxContext finxContext = null;
        /// <summary>
        /// Kept so each step and each PublishOderXml created per order gets its logger from the
        /// same factory.
        /// </summary>
        readonly ILoggerFactory loggerFactory = null;
        readonly IProductRepository productRepository = null;
        readonly IOrderArchiveRepository orderArchiveRepository = null;
        readonly IOrderItemRepository orderItemRepository = null;
        readonly ISystemConfigurationRepository systemConfigurationRepository = null;
        readonly IProductFamilyRepository productFamilyRepository = null;
        readonly ICapabilityRepository capabilityRepository = null;
        readonly IFoundationRepository foundationRepository = null;
        readonly ILicenseTypeRepository licenseTypeRepository = null;

        /// <summary>
        /// Stores each dependency as given with no null checks, so a missing one only surfaces when
        /// a method or step first uses it.
        /// </summary>
        public OrderProcessor(ILoggerFactory loggerFactory,
            IOrderParser orderParser,
            FinxContext finxContext,
            ITenantRepository tenantRepository,
            IOrderRepository orderRepository,
            ILicenseRepository licenseRepository,
            ILicenseMoveLogRepository licenseMoveLogRepository,
            ITenantLicConfigurationRepository tenantLicConfigurationRepository,
            ICapabilityRepository capabilityRepository,
            IProductRepository productRepository,
            IUserRepository userRepository,
            IOrderArchiveRepository orderArchiveRepository,
            IOrderItemRepository orderItemRepository,
            ISystemConfigurationRepository systemConfigurationRepository,
            IProductFamilyRepository productFamilyRepository,
            IFoundationRepository foundationRepository,
            ILicenseTypeRepository licenseTypeRepository
            )
        {

            this.loggerFactory = loggerFactory;
            this.log = new Logger<OrderProcessor>(loggerFactory);
            this.finxContext = finxContext;
            this.orderParser = orderParser;
            this.tenantRepository = tenantRepository;
            this.orderRepository = orderRepository;
            this.tenantLicConfigurationRepository = tenantLicConfigurationRepository;
            this.licenseMoveLogRepository = licenseMoveLogRepository;
            this.licenseRepository = licenseRepository;
            this.productRepository = productRepository;
            this.userRepository = userRepository;
            this.orderArchiveRepository = orderArchiveRepository;
            this.orderItemRepository = orderItemRepository;
            this.systemConfigurationRepository = systemConfigurationRepository;
            this.productFamilyRepository = productFamilyRepository;
            this.capabilityRepository = capabilityRepository;
            this.foundationRepository = foundationRepository;
            this.licenseTypeRepository = licenseTypeRepository;
        }

        /// <summary>
        /// Returns an OrderResult whose ActivationCodeSummary is filled before validity is checked,
        /// so even an invalid order reports its per-product counts. userProfileId reaches the
        /// context only when the target is on-premise and onPremiseExecution is true; for a valid
        /// order with any other target no steps run and Success ends up true.
        /// </summary>
        public async Task<OrderResult> ProcessOrder(string orderXml, Guid userProfileId, bool onPremiseExecution = false)
        {
            log.LogDebug("Recieved order xml: " + orderXml);
            OrderResult result = new OrderResult();
            // The configured relative path is appended to the application base directory by plain
            // string concatenation; if the setting is missing, the null concatenates as empty and
            // the parser receives the base directory itself.
            string xsdSchemaPath = ConfigurationManager.AppSettings["OrderXmlSchemaPath"];
            xsdSchemaPath = AppDomain.CurrentDomain.BaseDirectory + xsdSchemaPath;
            //Parsing action
            OrderProcessingContext orderContext = await orderParser.ParseOrderXml(orderXml, xsdSchemaPath);
            // now that we have parsed the license codes let's add it to the result
            IEnumerable<string> productNamesInXML = orderContext.LicensesToCreate.Select(x => x.Product).Distinct();
            // Counts licenses per product across both lists: create counts seed the map and update
            // counts are added on top. Example: creates for products A, A, B and updates for B, C
            // give {A:2, B:2, C:1}, serialized as {"A":2,"B":2,"C":1}.
            Dictionary<string, int> licenseCount = new Dictionary<string, int>();
            foreach (string productName in productNamesInXML)
            {
                // productNamesInXML is Distinct, so Add never meets a duplicate key in this first
                // pass.
                licenseCount.Add(productName,
                    orderContext.LicensesToCreate.Where(x => x.Product == productName).Count());
            }

            productNamesInXML = orderContext.LicensesToUpdate.Select(x => x.Product).Distinct();
            foreach (string productName in productNamesInXML)
            {
                int count = orderContext.LicensesToUpdate.Where(x => x.Product == productName).Count();
                // The update list can repeat a product from the create list, so it merges into the
                // existing count; Add would throw on an existing key.
                if (licenseCount.ContainsKey(productName))
                { licenseCount[productName] = licenseCount[productName] + count; }
                else
                {
                    licenseCount.Add(productName, count);
                }
            }

            // With no licenses in either list the summary is an empty string rather than "{}".
            if (licenseCount.Count > 0)
            {
                try
                {
                    result.ActivationCodeSummary = JsonConvert.SerializeObject(licenseCount);
                    log.LogDebug("License Summary : " + result.ActivationCodeSummary);
                }
                catch
                {
                    // A serialization failure is logged and swallowed; the summary falls back to
                    // empty and processing continues.
                    log.LogError("Failed to serialize activation code");
                    result.ActivationCodeSummary = String.Empty;
                }
            }
            else
            {
                log.LogDebug("No licenses found in activation code");
                result.ActivationCodeSummary = String.Empty;
            }

            // A fresh provisioning result marked successful is put on the context before the
            // validity check, so the context carries a non-null result when it reaches
            // PublishOderXml or the steps.
            orderContext.OrderProvisioningResult = new OrderResult();
            orderContext.OrderProvisioningResult.Success = true;
            // An invalid order never reaches the steps: Success is false, a FaultException is
            // recorded only when the parser supplied a fault code, and the negative response is
            // published before returning.
            if (!orderContext.OrderXmlValid)
            {
                log.LogError("Order validation failed." + "Sending error response xml" + " for " + "OrderXml" + orderXml);
                result.Success = false;
                if (!string.IsNullOrEmpty(orderContext.FaultCode))
                {
                    result.Errors.Add(new FaultException("Order validation failed", new FaultCode(orderContext.FaultCode)));
                }
                PublishOderXml sendNegativeResponse = new PublishOderXml(loggerFactory, licenseRepository);
                sendNegativeResponse.Execute(orderContext);
                return result;
            }

            // Set only after validation passes, so the invalid-order path above publishes with
            // whatever OrderXml the parser left on the context.
            orderContext.OrderXml = orderXml;

            // steps is the plan for this order; stepsExecuted grows only after a step's Execute
            // completes, so it lists exactly the steps eligible for Revert.
            List<IOrderStep> steps = new List<IOrderStep>();
            List<IOrderStep> stepsExecuted = new List<IOrderStep>();
            bool failed = false;
            // Target names are compared case-insensitively, so "connectonpremise" also matches;
            // TargetEnvironment must be non-null here or the Equals call throws.
            if (orderContext.TargetEnvironment.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase) ||
                orderContext.TargetEnvironment.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase))
            {
                // Steps are added only when the caller asks for on-premise execution and the order
                // is not a renewal; otherwise the list stays empty and the loop below does
                // nothing.
                if (onPremiseExecution)
                {
                    orderContext.UserProfileId = userProfileId;
                    if (orderContext.IsRenewalOrder)
                    {
                    }
                    else
                    {
                        steps.AddRange(GetOnPremiseOrderExecutionSteps());
                    }
                }
            }
            // Steps run one at a time in list order, each awaited before the next, all reading and
            // writing the same orderContext.
            foreach (IOrderStep step in steps)
            {

                try
                {
                    bool executed = await step.Execute(orderContext);
                    stepsExecuted.Add(step);
                }
                catch (Exception ex)
                {
                    // The failing step is logged by type name with the CRM order id and its
                    // exception added to result.Errors, then rethrown to the caller of
                    // ProcessOrder; the throwing step itself is never in stepsExecuted.
                    log.LogError("Error in step:" + step.GetType().Name + " for CRMOrderId:" + orderContext.OrderInfo.CRMOrderId, ex);
                    failed = true;
                    result.Success = false;
                    result.Errors.Add(ex);
                    throw ex;
                }

            }
            if (failed)
            {
                orderContext.OrderProvisioningResult = result;
                // Send error xml
                PublishOderXml sendNegativeResponse = new PublishOderXml(loggerFactory, licenseRepository);
                sendNegativeResponse.Execute(orderContext);
                log.LogDebug("Order failed reverting...");

                // Reversed so the last completed step is undone first: executed A, B, C are
                // reverted as C, B, A.
                stepsExecuted.Reverse();
                orderContext.OrderProvisioningResult = result;
                foreach (IOrderStep step in stepsExecuted)
                {
                    // A failing Revert is recorded and logged but does not stop the remaining
                    // reverts.
                    try
                    {
                        log.LogDebug("Reverting.... " + step.GetType().Name);
                        step.Revert();
                    }
                    catch (Exception ex)
                    {
                        result.Errors.Add(ex);
                        log.LogError("Error in step:" + step.GetType().Name + " for CRMOrderId:" + orderContext.OrderInfo.CRMOrderId, ex);
                    }
                }
            }
            else
            {
                result.Success = true;
            }
            return result;

        }

        /// <summary>
        /// Builds fresh step instances for every order, each given only the repositories it takes.
        /// List order is execution order: validations and the order-uniqueness check first, then
        /// customer, mask mode, user and archive, then license creation, with foundation licenses
        /// last.
        /// </summary>
        IEnumerable<IOrderStep> GetOnPremiseOrderExecutionSteps()
        {
            List<IOrderStep> steps = new List<IOrderStep>();
            steps.Add(new PreActivationValidations(loggerFactory, productRepository, tenantRepository, licenseRepository, finxContext));
            steps.Add(new CheckOrderUnique(loggerFactory, orderRepository));
            steps.Add(new CreateCustomer(loggerFactory, tenantRepository, userRepository, tenantLicConfigurationRepository));
            steps.Add(new SetOnpremiseMaskMode(loggerFactory, tenantLicConfigurationRepository));
            steps.Add(new CreateUser(loggerFactory, tenantRepository, userRepository));
            steps.Add(new SaveOrderArchive(loggerFactory, orderArchiveRepository));
            steps.Add(new CreateUpdateLicenses(loggerFactory,
                tenantRepository,
                userRepository,
                licenseRepository,
                systemConfigurationRepository,
                capabilityRepository ,
                productFamilyRepository,
                orderItemRepository,
                orderRepository,
                tenantLicConfigurationRepository,
                licenseTypeRepository,
                productRepository
                ));
           steps.Add(new CreateUpdateFoundationLicenses(loggerFactory,
                    foundationRepository,
                    licenseRepository));
            return steps;
        }

        /// <summary>
        /// Synchronous entry point for a license update document: it deserializes the XML, requires
        /// account details with CRM id and name plus a Licenses element with a License list, then
        /// waits on OnPremiseLicenseMovesUpdate. Parsing, check and update exceptions all come back
        /// as a failed result rather than being thrown.
        /// </summary>
        public MelriTro.SharedInfra.Models.OrderProvisioningResult ProcessLicenseMovesXml(string licenseMovesXml, bool onPremiseExecution = true)
        {
            OrderProvisioningResult result = new OrderProvisioningResult();
            try
            {
                // The as cast yields null if the root is another type. Items can mix several
                // element types; only the first AccountDetails and the first Licenses are used,
                // and any later ones are ignored.
                XmlSerializer xer = new XmlSerializer(typeof(OnPremiseUpdate.OnPremiseUpdate));
                TextReader tw = new StringReader(licenseMovesXml);
                var mapping = xer.Deserialize(tw) as OnPremiseUpdate.OnPremiseUpdate;
                var accountDetails = mapping.Items.OfType<OnPremiseUpdate.AccountDetails>().FirstOrDefault();
                var licenses = mapping.Items.OfType<OnPremiseUpdate.Licenses>().FirstOrDefault();
                FinxContract.Requires(accountDetails != null, "accountDetails null");
                FinxContract.Requires(!string.IsNullOrEmpty(accountDetails.CRMAccountId), "accountDetails.CRMAccountId null");
                FinxContract.Requires(!string.IsNullOrEmpty(accountDetails.CRMAccountName), "accountDetails.CRMAccountName null");
                FinxContract.Requires(licenses != null, "licenses null");
                FinxContract.Requires(licenses.License != null, "licenses null");
                return OnPremiseLicenseMovesUpdate(result, accountDetails, licenses).Result;
            }
            catch (Exception ex)
            {
                //handying exceptions for better error messages
                if (ex is FaultException<InvalidParameterFault>)
                {
                    // The generic fault is tested before the plain FaultException because it
                    // derives from it; this branch reports both the detail message and the code
                    // name.
                    result.Message = (ex as FaultException<InvalidParameterFault>).Detail.ErrorMessage;
                    result.ErrorCode = (ex as FaultException<InvalidParameterFault>).Code.Name;
                }
                else if (ex is FaultException)
                {
                    var fault = ex as FaultException;
                    // A plain fault reports only its code name, or an empty string when it has no
                    // code; Message stays unset.
                    result.ErrorCode = fault.Code != null ? fault.Code.Name : "";
                }
                else if (ex is FinxException && (ex as FinxException).Errors != null && (ex as FinxException).Errors.Count > 0)
                {
                    // A FinxException with a non-empty Errors list keeps its message and joins the
                    // list, so errors "A" and "B" become FaultCodes "A & B"; one with no errors
                    // falls to the last branch, which keeps only the message.
                    result.Message = ex.Message;
                    result.FaultCodes = string.Join(" & ", (ex as FinxException).Errors.ToArray());
                }
                else
                {
                    result.Message = ex.Message;
                }
                // Every caught exception ends here, so the method returns a result instead of
                // throwing.
                result.IsProvisioningSuccessful = false;
                return result;
            }
        }

        /// <summary>
        /// Applies each License entry to the stored license of the named account. Before changing
        /// anything, it requires the tenant to exist and every listed CRM license id to be among
        /// the enabled, non-deactivated licenses of finxContext's tenant. For each license, it
        /// checks ownership again and applies moves, available moves, block and deactivate, each
        /// only when its field is non-empty.
        /// </summary>
        async Task<MelriTro.SharedInfra.Models.OrderProvisioningResult> OnPremiseLicenseMovesUpdate(MelriTro.SharedInfra.Models.OrderProvisioningResult result,
            OnPremiseUpdate.AccountDetails accountDetails,
            OnPremiseUpdate.Licenses licenses)
        {
            Tenant tenant = await tenantRepository.GetSingle(x =>
                                    x.CRMTenantId == accountDetails.CRMAccountId);

            if (tenant == null)
            {
                throw new FinxException("Could not find account with specified CRMAccountId", "WrongCRMAccountId");
            }
            // The projection fetches only the CRMLicenseId column for the context's tenant, not
            // full license rows.
            List<CRMLicenseIdProjection> crmLicenseIdProjection = licenseRepository.GetAllCRMLicenseIdsWithProjection(x =>
                   x.Tenant.TenantId == finxContext.TenantId
                   && x.IsDeactivated == false && x.IsEnabled == true,
                   x => new CRMLicenseIdProjection() { CRMLicenseId = x.CRMLicenseId }).ToList();
            List<string> licenseIdsInDB = crmLicenseIdProjection.Select(x => x.CRMLicenseId).ToList();
            List<string> licenseIds = licenses.License.Select(l => l.CRMLicenseId).ToList();

            // Intersect returns distinct ids, so the counts match only when every requested id is
            // stored and none repeats: with stored L1, L2, L3, a request for L1, L4 gives 1
            // against 2 and throws, and L1 listed twice also gives 1 against 2.
            if (licenseIdsInDB != null)
            {
                //Check if all license ids to be modified are present in DB
                if (licenseIdsInDB.Intersect(licenseIds).Count() != licenseIds.Count())
                {
                    throw new FinxException("Some license ids to be updated are not present in database", "LicenseNotFoundInDB");
                }
            }

            foreach (OnPremiseUpdate.License lic in licenses.License)
            {
                // The license is looked up by CRM id alone, so the tenant comparison below is what
                // ties it to this account; a null lookup skips the entry.
                MelriTro.DAL.License licToUpdate = await licenseRepository.GetSingle(x => x.CRMLicenseId == lic.CRMLicenseId);
                if (licToUpdate != null)
                {
                    if (licToUpdate.Tenant.CRMTenantId != tenant.CRMTenantId)
                    {
                        throw new FinxException("Specified licenese belongs to another account", "LicenseBelongsToAnotherAccount");
                    }
                    // Moves sets the license's allowed total, and consumedMoves is how many have
                    // been used. When the new total is below that, a log entry is written first.
                    // Example: AllowedMoves 10 with 4 available means 6 consumed; a new total of 5
                    // gives 5 - 6 = -1, so a log with Moves 10 - 4 - 5 = 1 is saved, then
                    // AllowedMoves becomes 5. A new total of 8 gives 2 and writes no log.
                    if (!string.IsNullOrEmpty(lic.Moves))
                    {
                        int moves = 0;
                        if (!int.TryParse(lic.Moves, out moves))
                        {
                            throw new FinxException("Invalid value of moves specified for licenses", "InvalidMoves");
                        }
                        long currentAvailableMoves = licenseRepository.GetAvailableMovesPerLicense(licToUpdate.LicenseId, finxContext.TenantId.Value);
                        long consumedMoves = licToUpdate.AllowedMoves - currentAvailableMoves;
                        if (moves-consumedMoves < 0)
                        {
                            LicenseMovesLog licenseMovesLog = new LicenseMovesLog();
                            long newAvailableMoves = licToUpdate.AllowedMoves - currentAvailableMoves - moves;

                            licenseMovesLog.CreatedBy = "System";
                            licenseMovesLog.License = licToUpdate;
                            licenseMovesLog.Moves = newAvailableMoves;
                            licenseMovesLog.LogDate = DateTime.UtcNow;
                            // The log entry is saved at once through its own repository, while the
                            // license change waits for the single SaveChanges after the loop.
                            licenseMoveLogRepository.Add(licenseMovesLog);
                            licenseMoveLogRepository.SaveChanges();
                            }
                        // Re-parses the string already validated by TryParse above, so it cannot
                        // throw here.
                        licToUpdate.AllowedMoves = int.Parse(lic.Moves);
                        result.Message = "LicenseMovesUpdated";
                    }
                    // AvailableMoves is recorded as a move log entry, not as a field on the
                    // license. The value must lie in [1,999], so "0" and "1000" are rejected while
                    // "999" passes.
                    if (!string.IsNullOrEmpty(lic.AvailableMoves))
                    {
                        int newAvailableMoves = 0;
                        if (!int.TryParse(lic.AvailableMoves, out newAvailableMoves))
                        {
                            throw new FinxException("Invalid value of available moves specified for licenses", "InvalidAvailableMoves");
                        }
                        long currentAvailableMoves = licenseRepository.GetAvailableMovesPerLicense(licToUpdate.LicenseId, finxContext.TenantId.Value);
                        FinxContract.Requires(newAvailableMoves > 0 && newAvailableMoves < 1000, "Invalid value for Allowed Moved. Allowed range is [1,999]");
                        FinxContract.Requires((newAvailableMoves > 0), "Can't set " + newAvailableMoves + " move/s to this license.");
                        LicenseMovesLog licenseMovesLog = new LicenseMovesLog();
                        licenseMovesLog.CreatedBy = "System";
                        licenseMovesLog.License = licToUpdate;
                        licenseMovesLog.Moves = (long)newAvailableMoves;
                        licenseMovesLog.LogDate = DateTime.UtcNow;
                        licenseMoveLogRepository.Add(licenseMovesLog);
                        licenseMoveLogRepository.SaveChanges();
                        result.Message = "LicenseAvailableMovesUpdated";
                    }
                    // bool.TryParse accepts "true" or "false" in any letter case; any other text
                    // leaves block false, which unblocks the license.
                    if (!string.IsNullOrEmpty(lic.Block))
                    {
                        bool block = false;
                        bool.TryParse(lic.Block, out block);
                        licToUpdate.IsBlocked = block;
                    }
                    if (!string.IsNullOrEmpty(lic.Deactivate))
                    {
                        // Parsed the same way as Block: an unrecognized value such as "yes" sets
                        // IsDeactivated to false.
                        bool deactivate = false;
                        bool.TryParse(lic.Deactivate, out deactivate);
                        licToUpdate.IsDeactivated = deactivate;
                    }
                    // Update is called for every license found, even when the entry gave no
                    // fields.
                    licenseRepository.Update(licToUpdate);
                }
            }
            // One save after the loop commits the license updates; Message holds the text for the
            // last Moves or AvailableMoves change applied, or stays unset when neither was given.
            licenseRepository.SaveChanges();
            result.IsProvisioningSuccessful = true;
            return result;
        }

        /// <summary>
        /// Updates the tenant's licensing configuration from a Settings element. All four settings
        /// must be non-empty strings. ConcurrentSessions and LicenseMovePeriod are parsed as long
        /// and SecureMode as bool, so a value such as "abc" throws inside the try and becomes a
        /// failed result carrying the exception message.
        /// </summary>
        public async Task<MelriTro.SharedInfra.Models.OrderProvisioningResult> ProcessSettingsXml(string settingsXml, bool onPremiseExecution = true)
        {
            OrderProvisioningResult result = new OrderProvisioningResult();
            try
            {
                XmlSerializer xer = new XmlSerializer(typeof(OnPremiseUpdate.OnPremiseUpdate));
                TextReader tw = new StringReader(settingsXml);
                var mapping = xer.Deserialize(tw) as OnPremiseUpdate.OnPremiseUpdate;
                // As in ProcessLicenseMovesXml, only the first AccountDetails item and the first
                // Settings item are used.
                var accountDetails = mapping.Items.OfType<OnPremiseUpdate.AccountDetails>().FirstOrDefault();
                var settings = mapping.Items.OfType<OnPremiseUpdate.Settings>().FirstOrDefault();
                FinxContract.Requires(accountDetails != null, "accountDetails null");
                FinxContract.Requires(!String.IsNullOrEmpty(accountDetails.CRMAccountId), "accountDetails.CRMAccountId null");
                FinxContract.Requires(!String.IsNullOrEmpty(accountDetails.CRMAccountName), "accountDetails.CRMAccountName null");
                FinxContract.Requires(settings != null, "licenses null");
                FinxContract.Requires(!String.IsNullOrEmpty(settings.ClientLoginLease), "settings.ClientLoginLease null");
                FinxContract.Requires(!String.IsNullOrEmpty(settings.ConcurrentSessions), "settings.ConcurrentSessions null");
                FinxContract.Requires(!String.IsNullOrEmpty(settings.LicenseMovePeriod), "settings.LicenseMovePeriod null");
                FinxContract.Requires(!String.IsNullOrEmpty(settings.SecureMode), "settings.SecureMode null");
                Tenant customer = await tenantRepository.GetSingle(x =>
                                                           x.CRMTenantId == accountDetails.CRMAccountId);
                if (customer == null)
                {
                    throw new FinxException("Could not find account with specified CRMAccountId", "WrongCRMAccountId");
                }

                TenantLicConfiguration customerConfig = await tenantLicConfigurationRepository.GetSingle(x =>
                    x.TenantId == customer.TenantId);
                // When the tenant has no configuration row, nothing is created or saved, and the
                // method still returns success below.
                if (customerConfig != null)
                {
                    // Update and SaveChanges are reached only after every parse succeeds, so a bad
                    // value never reaches the save.
                    customerConfig.ClientLoginLease = settings.ClientLoginLease;
                    customerConfig.ConcurrentSessionsLimit = long.Parse(settings.ConcurrentSessions);
                    customerConfig.LicenseMovePeriod = long.Parse(settings.LicenseMovePeriod);
                    customerConfig.IsSecureMode = bool.Parse(settings.SecureMode);
                    tenantLicConfigurationRepository.Update(customerConfig);
                    tenantLicConfigurationRepository.SaveChanges();


                }

                result.Message = "AccountSettingsUpdated";
                result.IsProvisioningSuccessful = true;

                return result;
            }
            catch (Exception ex)
            {
                //handying exceptions for better error messages
                if (ex is FaultException<InvalidParameterFault>)
                {
                    // Same mapping as ProcessLicenseMovesXml, except that FinxException gets no
                    // special case: its message is kept but its error list is not copied to
                    // FaultCodes.
                    result.Message = (ex as FaultException<InvalidParameterFault>).Detail.ErrorMessage;
                    result.ErrorCode = (ex as FaultException<InvalidParameterFault>).Code.Name;
                }
                else if (ex is FaultException)
                {
                    var fault = ex as FaultException;
                    result.ErrorCode = fault.Code != null ? fault.Code.Name : "";
                }
                else
                    result.Message = ex.Message;

                result.IsProvisioningSuccessful = false;
                return result;
            }
        }
    }

    /// <summary>
    /// Result of ProcessOrder. The constructor creates Errors so callers can Add without a null
    /// check, and Success stays false until ProcessOrder sets it.
    /// </summary>
    public class OrderResult
    {
        public OrderResult()
        {
            Errors = new List<Exception>();
        }
        public bool Success { get; set; }
        public string ActivationCodeSummary { get; set; }
        public List<Exception> Errors { get; set; }
    }

}
