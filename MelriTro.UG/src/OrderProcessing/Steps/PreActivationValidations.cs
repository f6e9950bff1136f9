/*
 * Order step that rejects an order before activation when its data conflicts with the catalog or
 * the current tenant's licenses. Execute runs its checks in order and throws a FinxException at
 * the first failure. First it checks that an unknown customer's environment and foundations
 * resolve to a mask mode. Then it checks that licenses to create have new ids and licenses to
 * update have existing ones, in both cases against the enabled, non-deactivated licenses of the
 * FinxContext tenant. Finally it checks that every product named in either list is a catalog
 * product. Revert does nothing.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;

namespace MelriTro.UG.OrderProcessing.Steps
{
    public class PreActivationValidations : IOrderStep
    {
        private readonly ILogger<PreActivationValidations> log = default(ILogger<PreActivationValidations>);
        private readonly IProductRepository productRepositoy = default(IProductRepository);
        private readonly ITenantRepository tenantRepository = default(ITenantRepository);
        private readonly ILicenseRepository licenseRepository = default(ILicenseRepository);
        private readonly  FinxContext finxContext = default(FinxContext);


        public PreActivationValidations(ILoggerFactory logger, IProductRepository productRepository, ITenantRepository tenantRepository, ILicenseRepository licenseRepository, FinxContext finxContext)
        {
            this.log = new Logger<PreActivationValidations>(logger);
            this.productRepositoy = productRepository;
            this.tenantRepository = tenantRepository;
            this.licenseRepository = licenseRepository;
            this.finxContext = finxContext;
        }

        public async Task<bool> Execute(OrderProcessingContext orderContext)
        {
            try
            {
                log.LogDebug("Entering step PreActivationValidations");
                //Step 1: Check if product is mapped to order products
                var allProducts = await this.productRepositoy.GetAllAsync(x => x.Name != string.Empty);
                // Names are lowercased here and order products are lowercased below, so product
                // matching ignores case.
                IEnumerable<string> allProductsNames = allProducts.Select(p => p.Name.ToLower());

                // The customer is looked up by CRM account id. A null result means the customer is
                // new to the system.
                Tenant customer = await this.tenantRepository.GetSingle(x => x.CRMTenantId == orderContext.AccountInfo.CRMAccountId);
                // The mask-mode check applies only to a new customer; a known customer skips it,
                // and a result of 0 from GetOnPremiseMaskMode is the only failing case.
                if (customer == null)
                    if (GetOnPremiseMaskMode(orderContext.Foundations.ToList(), orderContext.OrderInfo.TargetEnvironment) == 0)
                    throw new FinxException("Could not determine OnPremiseMaskMode , invalid order xml", "CantDetermineMaskMode");

                //check created licenses
                if (orderContext.LicensesToCreate != null && orderContext.LicensesToCreate.Count > 0)
                {
                    List<string> licenseIds = (from l in orderContext.LicensesToCreate select l.LicenseId).ToList();
                    // Only licenses of the FinxContext tenant that are enabled and not deactivated
                    // are counted as existing.
                    var crmLicenseIdProjection = licenseRepository.GetAllCRMLicenseIdsWithProjection(x => x.Tenant.TenantId == this.finxContext.TenantId && !x.IsDeactivated && x.IsEnabled, x => new CRMLicenseIdProjection() { CRMLicenseId = x.CRMLicenseId }).ToList();
                    List<string> licenseIdsInDB = (from x in crmLicenseIdProjection select x.CRMLicenseId).ToList();

                    // Any shared id fails the order: creating L1 and L2 when L2 already exists
                    // gives an intersection of 1, which throws.
                    if (licenseIdsInDB != null)
                        if (licenseIds.Intersect(licenseIdsInDB).Count() > 0)
                            throw new FinxException("Duplicate license ids in order xml. These license ids are already present in database", "DuplicateLicenseIds");


                    List<string> productsFromOrder = (from l in orderContext.LicensesToCreate select l.Product.ToLower()).Distinct().ToList();
                    // Both sides are distinct, so the counts match only if every order product
                    // exists. With products {a, b} and catalog {a, c}, the intersection is {a},
                    // and 1 ≠ 2 throws.
                    if (allProductsNames.Intersect(productsFromOrder).Count() != productsFromOrder.Count)
                        throw new FinxException("Specified product not found", "ProductNotFound");
                }

                //check updated licenses
                if (orderContext.LicensesToUpdate != null && orderContext.LicensesToUpdate.Count > 0)
                {
                    var crmLicenseIdProjection = (licenseRepository.GetAllCRMLicenseIdsWithProjection(x => x.Tenant.TenantId == this.finxContext.TenantId && !x.IsDeactivated && x.IsEnabled, x => new CRMLicenseIdProjection() { CRMLicenseId = x.CRMLicenseId })).ToList();
                    List<string> licenseIdsInDB = (from x in crmLicenseIdProjection select x.CRMLicenseId).ToList();
                    List<string> licenseIds = (from l in orderContext.LicensesToUpdate select l.LicenseId).ToList();

                    if (licenseIdsInDB != null)
                        if (!(licenseIdsInDB.Intersect(licenseIds).Count() == licenseIds.Count()))
                            throw new FinxException("Some license ids to be updated are not present in database", "LicenseNotFoundInDB");

                    // Products in the update list must also exist in the catalog, using the same
                    // distinct, case-insensitive comparison as for created licenses.
                    List<string> productsFromOrder = (from l in orderContext.LicensesToUpdate select l.Product.ToLower()).Distinct().ToList();
                    if (allProductsNames.Intersect(productsFromOrder).Count() != productsFromOrder.Count)
                        throw new FinxException("Specified product not found", "ProductNotFound");
                }
                log.LogDebug("Exiting step PreActivationValidations");
                return true;

            }
            catch (Exception ex)
            {
                this.log.LogError(ex, "Exception");
                throw ex;
            }
        }

        public void Revert()
        {
        }

        /// <summary>
        /// Maps the target environment and foundation types to a mask-mode code, and returns 0 when
        /// no rule matches. Environment names are compared ignoring case, and foundation types are
        /// lowercased before comparison.
        /// </summary>
        private int GetOnPremiseMaskMode(List<Foundation> foundations, string targetEnvironment)
        {
            // ConnectOnPremise matches only when there are no foundations; with any foundation it
            // falls through and ends at 0.
            if (targetEnvironment.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase) && foundations.Count == 0)
            {
                return 8;
            }

            if (targetEnvironment.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase) && foundations.Count > 0)
            {
                // An enterprise foundation takes precedence over a workgroup one, so a list with
                // both gives 4. A list with neither gives no value here and falls through to 0.
                if (foundations.Exists(f => f.Type.ToLower() == "enterprise"))
                {
                    return 4;
                }
                if (foundations.Exists(f => f.Type.ToLower() == "workgroup"))
                {
                    return 2;
                }
            }
            // The cloud case uses the same precedence with its own codes: 16 for enterprise, 32
            // for workgroup.
            if (targetEnvironment.Equals("EnterpriseOnCloud", StringComparison.InvariantCultureIgnoreCase) && foundations.Count > 0)
            {
                if (foundations.Exists(f => f.Type.ToLower() == "enterprise"))
                {
                    return 16;
                }
                if (foundations.Exists(f => f.Type.ToLower() == "workgroup"))
                {
                    return 32;
                }
            }
            // Connect matches whatever the foundations are.
            if (targetEnvironment.Equals("Connect", StringComparison.InvariantCultureIgnoreCase))
            {
                return 1;
            }


            return 0;
        }

    }
}
