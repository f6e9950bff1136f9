/*
 * Turns one order request into stored licenses and a single saved order. Execute resolves the
 * tenant and user, builds a new license with its own order item for each entry in
 * LicensesToCreate, then reworks each existing license named in LicensesToUpdate: it queues a
 * disabled snapshot of the license and moves the license to a fresh order item. The create pass
 * must run before the update pass because both share the running count and the accumulating lists
 * held in fields. All queued changes go to the database in one SaveChangesAsync. On failure,
 * Revert removes the snapshot licenses recorded during the update pass.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra;
using System.Collections;

namespace MelriTro.UG.OrderProcessing.Steps
{
    /// <summary>
    /// One instance carries per-run state in its fields, which are set up once at construction and
    /// never cleared here, so each Execute call adds to whatever a previous call left.
    /// </summary>
    public class CreateUpdateLicenses : IOrderStep
    {
        private readonly ILogger<CreateUpdateLicenses> log = null;

        private readonly ITenantRepository tenantRepository = null;
        private readonly ITenantLicConfigurationRepository tenantLicConfigurationRepository = null;
        private readonly IUserRepository userRepository = null;
        private readonly ISystemConfigurationRepository systemConfigurationRepository = null;
        private readonly IProductRepository productRepository = null;
        private readonly ILicenseTypeRepository licenseTypeRepository = null;
        private readonly ILicenseRepository licenseRepository = null;
        private readonly ICapabilityRepository capabilityRepository = null;
        private readonly IProductFamilyRepository productFamilyRepository = null;
        private readonly IOrderRepository orderRepository = null;
        private readonly IOrderItemRepository orderItemRepository = null;

        /// <summary>
        /// CRMLicenseId values of the expired snapshots made in GetLicensesToUpdate; Revert looks
        /// these up to delete them.
        /// </summary>
        private List<string> licenseIdsToDelete = new List<string>();
        private Tenant customer;
        private User user;
        /// <summary>
        /// Running sequence shared by both license builders; it is incremented before use, so the
        /// first order item gets TempOrderItemId 1.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Every new order item from both builders; Execute assigns this list to order.OrderItems,
        /// which is how the items and their licenses reach the save.
        /// </summary>
        private List<OrderItem> lstOrderItems = new List<OrderItem>();
        /// <summary>
        /// Disabled snapshots of updated licenses, handed to licenseRepository.Update just before
        /// the save.
        /// </summary>
        private List<DAL.License> licensesToExpire = new List<DAL.License>();
        /// <summary>
        /// Order items the updated licenses previously belonged to, with their available counts
        /// adjusted, saved through orderItemRepository.Update.
        /// </summary>
        private List<OrderItem> oldOrderItemsToBeUpdated = new List<OrderItem>();
        /// <summary>
        /// The order being assembled; both builders point each new order item at this same
        /// instance.
        /// </summary>
        private Order order = new Order();

        public CreateUpdateLicenses(ILoggerFactory logger, ITenantRepository tenantRepository, IUserRepository userRepository,
            ILicenseRepository licenseRepository, ISystemConfigurationRepository systemConfigurationRepository,
            ICapabilityRepository capabilityRepository, IProductFamilyRepository productFamilyRepository, IOrderItemRepository orderItemRepository,
            IOrderRepository orderRepository, ITenantLicConfigurationRepository tenantLicConfigurationRepository, ILicenseTypeRepository licenseTypeRepository,
            IProductRepository productRepository)
        {
            // The factory is wrapped in a typed Logger so log categories carry this class's name.
            log = new Logger<CreateUpdateLicenses>(logger);
            this.tenantRepository = tenantRepository;
            this.userRepository = userRepository;
            this.licenseRepository = licenseRepository;
            this.systemConfigurationRepository = systemConfigurationRepository;
            this.capabilityRepository = capabilityRepository;
            this.productFamilyRepository = productFamilyRepository;
            this.orderItemRepository = orderItemRepository;
            this.orderRepository = orderRepository;
            this.tenantLicConfigurationRepository = tenantLicConfigurationRepository;
            this.productRepository = productRepository;
            this.licenseTypeRepository = licenseTypeRepository;
        }

        public async Task<bool> Execute(OrderProcessingContext orderContext)
        {
            log.LogDebug("Entering CreateUpdateLicenses step");
            customer = await tenantRepository.GetSingle(x => x.Name == orderContext.Customer.Name);
            user = await userRepository.GetSingle(x => x.UserId == orderContext.UserProfileId);
            // Short CRM order ids get a local-time suffix in the form
            // month.day.year-hour.minute.second, without leading zeros. Each DateTime.Now read is
            // separate, so the parts can come from slightly different moments.
            order.CRMOrderId = orderContext.OrderInfo.CRMOrderId;
            if (orderContext.OrderInfo.CRMOrderId.Length < 40)
            {
                var uniqueString = "{0}.{1}.{2}-{3}.{4}.{5}";
                uniqueString = string.Format(uniqueString, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                order.CRMOrderId = orderContext.OrderInfo.CRMOrderId + uniqueString;
            }

            DateTime dtOffset = DateTime.UtcNow;
            // The out parameter is always overwritten, so when the text does not parse, dtOffset
            // becomes the default DateTime instead of keeping the UtcNow value.
            DateTime.TryParse(orderContext.OrderInfo.Date, out dtOffset);
            order.OrderDate = dtOffset;
            order.FulfillmentContact = user;
            // Only the text "true", in any letter case, sets the flag; null, empty or any other
            // value leaves it at its default.
            if (!string.IsNullOrEmpty(orderContext.OrderInfo.IsFCSuperAdmin) && orderContext.OrderInfo.IsFCSuperAdmin.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                order.IsFCSuperAdmin = true;
            }
            // The value is published on the context and also stamped onto every newly created
            // license.
            var allowedLicenseMoves = await GetAllowedMovesForCustomer(customer);
            orderContext.AllowedMoves = allowedLicenseMoves;
            var baseVersionConfiguration = await systemConfigurationRepository.GetSingle(x => x.ConfigKey == "BaseVersion");
            var baseVersion = "1.0.0.0";
            if (baseVersionConfiguration != null)
            {
                baseVersion = baseVersionConfiguration.ConfigValue;
            }
            var orderItem = new OrderItem();

            log.LogDebug("Get Dummy Order Item.");
            GetDummyOrderItem(orderItem);
            // Create runs before update so count keeps rising across both. For example, two
            // creates and one update give TempOrderItemId 1, 2 and 3.
            var lstLicense = await GetLicensesToCreate(orderContext, allowedLicenseMoves, baseVersion);
            lstLicense.AddRange(await GetLicensesToUpdate(orderContext, allowedLicenseMoves, baseVersion));
            order.OrderId = Guid.NewGuid();
            order.Tenant = customer;
            order.OrderItems = lstOrderItems;
            // Set again after the update pass, because GetLicensesToUpdate may have swapped the
            // user field for an instance already tracked through a license.
            order.FulfillmentContact = user;
            // The chained assignment gives both dates the same instant.
            order.ModifiedDate = order.CreatedDate = DateTime.UtcNow;
            try
            {
                // The old order item updates, the snapshot updates and the new order all go
                // through the single SaveChangesAsync below, so they succeed or fail together at
                // that call.
                oldOrderItemsToBeUpdated.ForEach(x => orderItemRepository.Update(x));
                licensesToExpire.ForEach(x => licenseRepository.Update(x));
                orderRepository.Add(order);
                var result = await orderRepository.SaveChangesAsync();
                // Set only after the save returns, so a failed save leaves ConnectOrderId
                // unchanged on the context.
                orderContext.ConnectOrderId = order.OrderId;
                log.LogDebug("order saved");

            }
            catch (Exception ex)
            {
                log.LogError("Could not save order");
                log.LogError(ex, "Exception");
                // Cleanup runs before the exception is rethrown, so callers still see the failure.
                Revert();
                throw ex;
            }
            log.LogDebug("Exiting CreateUpdateLicenses step");
            return true;
        }

        /// <summary>
        /// Looks up each recorded snapshot id and deletes the license found, skipping ids with no
        /// match. It issues no save of its own, and only the update pass records ids, so a failure
        /// during creation leaves nothing to remove.
        /// </summary>
        public void Revert()
        {
            log.LogDebug("In CreateUpdateLicenses revert...");
            foreach (var lic in licenseIdsToDelete)
            {
                var license = licenseRepository.Get(x => x.CRMLicenseId == lic).FirstOrDefault();
                if (license != null)
                {
                    licenseRepository.Delete(license);
                }
            }
        }

        private async Task<List<DAL.License>> GetLicensesToCreate(OrderProcessingContext orderContext, long allowedLicenseMoves, string baseVersion)
        {
            log.LogDebug("Entering...GetLicenseCollectionToCreate. ");
            var lstLicense = new List<DAL.License>();
            Product product;
            LicenseType licenseType;
            ProductFamily productFamily;
            // Enabled capabilities are loaded once and matched in memory for every requested
            // license.
            var lstCapability = (await capabilityRepository.GetAllAsync(x => x.IsEnabled)).ToList();

            foreach (var lic in orderContext.LicensesToCreate)
            {
                count += 1;
                var orderItem = new OrderItem();
                orderItem.OrderItemId = Guid.NewGuid();
                var license = new DAL.License();
                license.LicenseId = Guid.NewGuid();
                license.CRMLicenseId = lic.LicenseId;
                license.StartDate = ParseStartDate(lic.StartDate);
                license.MaintenanceExpDate = ParseMaintenanceDate(lic.MaintenanceExpiryDate);
                product = await productRepository.GetSingle(x => x.Name == lic.Product);
                if (product == null)
                {
                    // A missing product, license type or product family stops the whole step.
                    // Order items already added to lstOrderItems for earlier licenses stay in the
                    // list.
                    throw new FinxException("Specified product not found", "ProductNotFound");
                }
                license.Product = product;
                licenseType = await licenseTypeRepository.GetSingle(x => x.Name == lic.LicenseType);
                license.LicenseType = licenseType;
                if (license.LicenseType == null)
                {
                    throw new FinxException("Specified license type not found", "LicenseTypeNotFound");
                }
                license.CreatedDate = DateTime.UtcNow;
                license.ModifiedDate = DateTime.UtcNow;


                productFamily = await productFamilyRepository.GetSingle(x => x.Name == lic.ProductFamily);
                if (productFamily == null)
                {
                    throw new FinxException("Specified product family not found", "ProductFamilyNotFound");
                }
                license.ProductFamily = productFamily;

                long capablityWeight = 0;
                if (lic.Capabilities != null)
                {
                    foreach (var capablity in lic.Capabilities)
                    {
                        // Names match without regard to case. SingleOrDefault throws if two
                        // enabled capabilities share a name that differs only in case.
                        var dbCapablity = lstCapability.SingleOrDefault(c => c.Name.ToLower() == capablity.Name.ToLower());
                        if (dbCapablity != null && dbCapablity.IsEnabled)
                        {
                            // Each capability sets bit BaseWeight-1 of a mask. For example,
                            // BaseWeight 1 and 3 give 1 | 4 = 5. A BaseWeight of 0 gives Math.Pow
                            // 0.5, which casts to 0 and sets no bit.
                            capablityWeight = capablityWeight | (long)Math.Pow(2, dbCapablity.BaseWeight - 1);
                        }
                    }
                }

                license.Capabilities = capablityWeight;
                // No-expiry types always get DateTime.MaxValue. Evaluation types with a day limit
                // expire that many days after today's local date, at 23:59:59 once ParseExpiryDate
                // is applied. All others use the expiry date from the request.
                if (license.LicenseType.HasNoExpiry)
                {
                    license.ExpiryDate = DateTime.MaxValue;
                }
                else if (license.LicenseType.IsEvaluation && license.LicenseType.HasUsageDaysLimit)
                {
                    long evalUsageDays = license.LicenseType.UsageDaysLimit;
                    license.ExpiryDate = ParseExpiryDate(DateTimeOffset.Now.AddDays(evalUsageDays).Date.ToString());
                }
                else
                {
                    license.ExpiryDate = ParseExpiryDate(lic.ExpiryDate);
                }
                var expiryDate = license.ExpiryDate.ToString();
                var hashTable = GetHashTableForLicenseCode(orderContext, lic, product, license.LicenseType);
                hashTable.Add("ExpiryDate", expiryDate);

                // The license code from the request is stored only for the two on-premise targets,
                // compared without regard to case.
                if (orderContext.TargetEnvironment.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase) || orderContext.TargetEnvironment.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase))
                {
                    license.LicenseCode = lic.LicenseCode;
                }
                FillOrderItem(orderItem, license, count);
                orderItem.Order = order;
                license.OrderItem = orderItem;
                license.AllowedMoves = allowedLicenseMoves;
                license.IsEnabled = true;
                license.IsAssigned = false;
                license.IsDeactivated = false;
                license.LatestVersion = product.Version;
                license.CreationVersion = product.BaseVersion;
                license.Tenant = customer;
                license.TenantName = customer.Name;
                license.LicenseOwner = user;
                license.User = null;
                // Renewal notice falls one year before maintenance ends.
                license.RenewalNotificationDate = license.MaintenanceExpDate.AddYears(-1);
                lstOrderItems.Add(orderItem);
                lstLicense.Add(license);
            }
            log.LogDebug("Exiting...GetLicenseCollectionToCreate. ");
            return lstLicense;
        }

        private async Task<List<DAL.License>> GetLicensesToUpdate(OrderProcessingContext orderContext, long allowedLicenseMoves, string baseVersion)
        {
            var lstLicense = new List<DAL.License>();
            log.LogDebug("Entering... GetLicenseCollectionToUpdate.");

            Dictionary<string, User> users = new Dictionary<string, User>();
            var lstCapability = (await capabilityRepository.GetAllAsync(x => x.IsEnabled)).ToList();
            // The capability query above still runs when there is nothing to update.
            if (orderContext.LicensesToUpdate == null)
            {
                return lstLicense;
            }

            foreach (var lic in orderContext.LicensesToUpdate)
            {
                count += 1;
                var orderItem = new OrderItem();
                // Existing licenses are found by CRM id; any id with no match aborts the step.
                var license = await licenseRepository.GetSingle(x => x.CRMLicenseId == lic.LicenseId);

                if (license == null)
                {
                    throw new FinxException("Some license ids to be updated are not present in database", "LicenseNotFoundInDB");
                }

                //Because we are doing a DB context bound collection update with other dependent objects
                //Later a DB context Save changes call is required.
                //Once these objects get track by a stale DB context. As such in a single transaction may update records already updated.
                if (license.User != null)
                {
                    if (user.UserId == license.User.UserId)
                    {
                        user = license.User;
                    }
                    if (!users.ContainsKey(license.User.UserName))
                    {
                        users.Add(license.User.UserName, license.User);
                    }
                    else
                    {
                        license.User = users[license.User.UserName];
                        if (user.UserId == license.User.UserId)
                        {
                            user = users[license.User.UserName];
                        }
                    }
                }

                // Before the license changes, a disabled snapshot of its current state is queued
                // for saving and its id is recorded for Revert.
                var expiredLicenseCopy = MakeExpiredCopy(license);
                licensesToExpire.Add(expiredLicenseCopy);
                licenseIdsToDelete.Add(expiredLicenseCopy.CRMLicenseId);

                var oldOrderItem = new OrderItem();
                oldOrderItem = license.OrderItem;
                // An unassigned license stops counting as available on its old item. Together with
                // the check after FillOrderItem, exactly one item loses a count: unassigned gives
                // old item minus 1 and new item 1; assigned gives old item unchanged and new item
                // 0.
                if (!license.IsAssigned)
                {
                    oldOrderItem.AvailableLicensesCount -= 1;
                }
                oldOrderItemsToBeUpdated.Add(oldOrderItem);

                license.LatestVersion = license.Product.Version;
                orderItem.Order = order;
                // The existing license moves to the new order item, while the snapshot keeps
                // pointing at the old one.
                license.OrderItem = orderItem;
                license.MaintenanceExpDate = ParseMaintenanceDate(lic.MaintenanceExpiryDate);
                // Unlike the create pass, evaluation limits are checked first and count from UTC
                // now. No-expiry licenses that are not limited evaluations keep their current
                // expiry date, and StartDate is never changed here.
                if (license.LicenseType.IsEvaluation && license.LicenseType.HasUsageDaysLimit)
                {
                    long evalUsageDays = license.LicenseType.UsageDaysLimit;
                    license.ExpiryDate = ParseExpiryDate(DateTime.UtcNow.AddDays(evalUsageDays).ToString());
                }
                else if (!license.LicenseType.HasNoExpiry)
                {
                    license.ExpiryDate = ParseExpiryDate(lic.ExpiryDate);
                }
                FillOrderItem(orderItem, license, count);
                if (license.IsAssigned)
                {
                    orderItem.AvailableLicensesCount -= 1;
                }
                long capablityWeight = 0;
                if (lic.Capabilities != null)
                {
                    foreach (var capablity in lic.Capabilities)
                    {
                        var dbCapablity = lstCapability.SingleOrDefault(c => c.Name.ToLower() == capablity.Name.ToLower());
                        if (dbCapablity != null && dbCapablity.IsEnabled)
                        {
                            capablityWeight = capablityWeight | (long)Math.Pow(2, dbCapablity.BaseWeight - 1);
                        }
                    }
                }

                var expiryDate = license.ExpiryDate.ToString();
                var hashTable = GetHashTableForLicenseCode(orderContext, lic, license.Product, license.LicenseType);
                hashTable.Add("ExpiryDate", expiryDate);

                if (orderContext.TargetEnvironment.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase) || orderContext.TargetEnvironment.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase))
                {
                    license.LicenseCode = lic.LicenseCode;
                }

                license.Capabilities = capablityWeight;
                lstOrderItems.Add(orderItem);
                lstLicense.Add(license);
            }
            log.LogDebug("Exiting... GetLicenseCollectionToUpdate.");
            return lstLicense;
        }

        /// <summary>
        /// Works out how many moves new licenses allow.
        /// </summary>
        private async Task<long> GetAllowedMovesForCustomer(Tenant tenant)
        {
            log.LogDebug("Getting default allowed License moves for this customer");
            long allowedLicenseMoves = -1;
            // A tenant with a site collection value takes AllowedLicenseMoves from its own
            // configuration row.
            if (!string.IsNullOrEmpty(tenant.SiteCollectionGUID.ToString()))
            {
                var customerConfiguration = await tenantLicConfigurationRepository.GetSingle(x => x.TenantId == tenant.TenantId);
                allowedLicenseMoves = customerConfiguration.AllowedLicenseMoves;
                log.LogDebug("Allowed moves for " + customerConfiguration.Tenant.Name + " are " + allowedLicenseMoves);
            }
            else
            {
                log.LogDebug("Can't get Default allowed License Moves for the Customer. As such getting default value as fixed by Talberen Administrator");
                // Otherwise the value is 2, unless a DefaultAllowedLicenseMoves system setting
                // exists. Convert.ToInt64 throws if that setting is not numeric.
                allowedLicenseMoves = 2;
                var allowedLicenseMovesConfig = await systemConfigurationRepository.GetSingle(x => x.ConfigKey == "DefaultAllowedLicenseMoves");
                if (allowedLicenseMovesConfig != null)
                {
                    allowedLicenseMoves = Convert.ToInt64(allowedLicenseMovesConfig.ConfigValue);
                }
                log.LogDebug("Setting Default value of Allowed License Moves set by Talberen Administrator. Allowed moves are : " + allowedLicenseMoves);
            }
            return allowedLicenseMoves;
        }

        /// <summary>
        /// Fills the given item with the "Central" product, the "Perpetual" license type and
        /// open-ended dates, using the first match of each name, or null if none exists.
        /// </summary>
        private void GetDummyOrderItem(OrderItem orderItem)
        {
            orderItem.Product = productRepository.Get(x => x.Name == "Central").FirstOrDefault();
            orderItem.LicenseType = licenseTypeRepository.Get(x => x.Name == "Perpetual").FirstOrDefault();
            orderItem.StartDate = DateTime.UtcNow;
            orderItem.ExpiryDate = DateTime.MaxValue;
            orderItem.MaintenanceExpDate = DateTime.MaxValue;
            orderItem.ModifiedDate = DateTime.UtcNow;
            orderItem.CreatedDate = DateTime.UtcNow;
        }

        private DateTime ParseStartDate(string startDate)
        {
            // DateTimeOffset.Parse keeps the clock time as written and drops any offset.
            // SpecifyKind then labels that time as UTC without converting it. Null or malformed
            // text throws.
            var strtDate = DateTime.SpecifyKind(DateTimeOffset.Parse(startDate).DateTime, DateTimeKind.Utc);
            return strtDate;
        }

        private DateTime ParseExpiryDate(string expiryDate)
        {
            var exDate = DateTime.SpecifyKind(DateTimeOffset.Parse(expiryDate).DateTime, DateTimeKind.Utc);
            // Any time on a day is moved to the last second of that day. For example, 08:15
            // becomes 23:59:59 on the same date, by truncating to midnight, adding a day and
            // subtracting one second.
            exDate = new DateTime(exDate.Year, exDate.Month, exDate.Day, 0, 0, 0, 0, DateTimeKind.Utc);
            exDate = exDate.AddDays(1).Subtract(new TimeSpan(0, 0, 1));
            return exDate;
        }

        private DateTime ParseMaintenanceDate(string maintenanceExpirydate)
        {
            var exDate = DateTime.SpecifyKind(DateTimeOffset.Parse(maintenanceExpirydate).DateTime, DateTimeKind.Utc);
            // Same end-of-day rule as ParseExpiryDate: the time is truncated to midnight, then one
            // day minus one second is added.
            exDate = new DateTime(exDate.Year, exDate.Month, exDate.Day, 0, 0, 0, 0, DateTimeKind.Utc);
            exDate = exDate.AddDays(1).Subtract(new TimeSpan(0, 0, 1));
            return exDate;
        }


        /// <summary>
        /// Gathers the license code inputs by key. Hashtable.Add throws on a duplicate key, so
        /// callers can add "ExpiryDate" only because it is not set here.
        /// </summary>
        private Hashtable GetHashTableForLicenseCode(OrderProcessingContext context, License lic, Product product, LicenseType licenseType)
        {
            var hashTable = new Hashtable();
            hashTable.Add("Company", context.AccountInfo.Name);
            hashTable.Add("Features", "-1");
            hashTable.Add("LicenseType", licenseType);
            hashTable.Add("MaintenanceDate", lic.MaintenanceExpiryDate);
            hashTable.Add("Product", lic.Product);
            hashTable.Add("Version", product.Version);
            return hashTable;
        }

        private DAL.License MakeExpiredCopy(DAL.License currentLicense)
        {
            var currentTimeStamp = GetCurrentTimeStamp(DateTime.UtcNow);
            var expiredLicenseCopy = new DAL.License();
            // The snapshot id joins the license id, the CRMOrderId of its current order and a
            // millisecond timestamp with '#'. This needs currentLicense.OrderItem.Order to be
            // loaded. Ids longer than 150 characters are cut, which can drop part of the
            // timestamp.
            expiredLicenseCopy.CRMLicenseId = currentLicense.CRMLicenseId + "#" + currentLicense.OrderItem.Order.CRMOrderId + "#" + currentTimeStamp;
            if (expiredLicenseCopy.CRMLicenseId.Length > 150)
            {
                expiredLicenseCopy.CRMLicenseId = expiredLicenseCopy.CRMLicenseId.Substring(0, 150);
            }
            expiredLicenseCopy.Tenant = currentLicense.Tenant;
            expiredLicenseCopy.TenantName = currentLicense.TenantName;
            expiredLicenseCopy.ExpiryDate = currentLicense.ExpiryDate;
            expiredLicenseCopy.Features = currentLicense.Features;
            // The snapshot is unassigned, disabled, has no user and no moves, so it cannot be used
            // as a live license.
            expiredLicenseCopy.IsAssigned = false;
            expiredLicenseCopy.IsEnabled = false;
            expiredLicenseCopy.LicenseOwner = currentLicense.LicenseOwner;
            expiredLicenseCopy.LicenseType = currentLicense.LicenseType;
            expiredLicenseCopy.MaintenanceExpDate = currentLicense.MaintenanceExpDate;
            expiredLicenseCopy.OrderItem = currentLicense.OrderItem;
            expiredLicenseCopy.OrderNumber = currentLicense.OrderNumber;
            expiredLicenseCopy.Product = currentLicense.Product;
            expiredLicenseCopy.StartDate = currentLicense.StartDate;
            expiredLicenseCopy.User = null;
            expiredLicenseCopy.AllowedMoves = 0;
            expiredLicenseCopy.CreationVersion = currentLicense.CreationVersion;
            expiredLicenseCopy.LatestVersion = currentLicense.LatestVersion;
            expiredLicenseCopy.ProductFamily = currentLicense.ProductFamily;
            expiredLicenseCopy.Capabilities = currentLicense.Capabilities;
            return expiredLicenseCopy;
        }

        /// <summary>
        /// Each order item holds exactly one license and mirrors its product, type and dates. Both
        /// counts start at 1, and callers adjust AvailableLicensesCount afterwards.
        /// </summary>
        private void FillOrderItem(OrderItem orderItem, DAL.License license, int count)
        {
            var lstLicense = new List<DAL.License>();
            lstLicense.Add(license);
            orderItem.LicenseType = license.LicenseType;
            orderItem.Product = license.Product;
            orderItem.StartDate = license.StartDate;
            orderItem.ExpiryDate = license.ExpiryDate;
            orderItem.MaintenanceExpDate = license.MaintenanceExpDate;
            orderItem.TempOrderItemId = count;
            orderItem.Licenses = lstLicense;
            orderItem.AvailableLicensesCount = 1;
            orderItem.NumberOfLicenses = 1;
            orderItem.CreatedDate = orderItem.ModifiedDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Uses the format month.day.year-hour.minute.second.millisecond, without leading zeros.
        /// Adding milliseconds keeps snapshot ids apart when updates run within the same second.
        /// </summary>
        private string GetCurrentTimeStamp(DateTime dateTime)
        {
            var uniqueString = "{0}.{1}.{2}-{3}.{4}.{5}.{6}";
            uniqueString = string.Format(uniqueString, dateTime.Month, dateTime.Day, dateTime.Year, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
            return uniqueString;
        }
    }
}
