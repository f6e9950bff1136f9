/*
 * Turns an order XML string into an OrderProcessingContext. The XSD at the given path is loaded,
 * and the TargetEnvironment attribute is read first to choose the order class. The document is
 * then deserialized through a schema-validating reader, and its foundations and its create and
 * update license groups are copied onto the context. ValidateOrder then checks required fields,
 * license and foundation mapping, products and capabilities. For non-renewal orders it also checks
 * existing tenants and users through the repositories. Exceptions raised along the way are caught
 * and returned as a context with OrderXmlValid false and the error fields filled in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.UG;
using MelriTro.DAL.Entities.Constants;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.UG.OrderProcessing
{
    public class OrderParser : IOrderParser
    {
        private readonly ILogger<OrderParser> log = null;
        private readonly ITenantRepository tenantRepository = null;
        private readonly IProductRepository productRepository = null;

        private readonly ICapabilityRepository capabilityRepository = null;
        private readonly IUserRepository userRepository = null;

        /// <summary>
        /// Namespace used by GetTargetEnvironment to find the OrderInfo element; the attribute
        /// lookup itself uses no namespace.
        /// </summary>
        string nameSpace = BaseOrder.OrderNamespace;

        public OrderParser(ILogger<OrderParser> log, ITenantRepository tenantRepository, IProductRepository productRepository,
            ICapabilityRepository capabilityRepository, IUserRepository userRepository)
        {
            this.log = log;
            this.tenantRepository = tenantRepository;
            this.productRepository = productRepository;
            this.capabilityRepository = capabilityRepository;
            this.userRepository = userRepository;
        }

        /// <summary>
        /// Returns a context in both outcomes. On success OrderXmlValid is true and the order parts
        /// are filled in; on an exception the catch block records the message, fault code and
        /// target environment instead of rethrowing. Both arguments must be non-empty, otherwise a
        /// FinxException is raised and reported the same way.
        /// </summary>
        public async Task<OrderProcessingContext> ParseOrderXml(string orderXml, string xsdSchemaPath)
        {
            // Declared outside the try so the catch block can still report the environment that
            // was read, or an empty string if reading it failed.
            var targetEnv = "";
            var orderContext = new OrderProcessingContext();

            try
            {
                if (string.IsNullOrEmpty(orderXml))
                {
                    throw new FinxException("Order Xml is null or empty", "OrderXmlEmpty");
                }

                if (string.IsNullOrEmpty(xsdSchemaPath))
                {
                    throw new FinxException("orderContext.XsdSchemaPath is null or empty", "SchemaFileMissing"
                       );
                }

                // Only the schema file is read here; the order XML itself is validated as the
                // serializer pulls nodes from the reader created below.
                var xmlReader = XmlReader.Create(xsdSchemaPath);

                // This handler is passed only to XmlSchema.Read, so it turns errors in the XSD
                // file itself into a FinxException with code OrderXmlSchemaError.
                var validationEventHanlder = new ValidationEventHandler((sender, evargs) =>
                {
                    throw new FinxException("Error in validating order xml:" + evargs.Message, "OrderXmlSchemaError");
                });

                var schema = XmlSchema.Read(xmlReader, validationEventHanlder);

                var schemas = new XmlSchemaSet();
                schemas.Add(schema);

                // These settings carry no validation handler, so a schema violation in the order
                // XML raises an XmlSchemaValidationException during Deserialize, which ends up in
                // the catch block.
                var reader = XmlReader.Create(new StringReader(orderXml), new XmlReaderSettings
                {
                    ConformanceLevel = ConformanceLevel.Document,
                    ValidationType = ValidationType.Schema,
                    ValidationFlags = XmlSchemaValidationFlags.ProcessIdentityConstraints | XmlSchemaValidationFlags.AllowXmlAttributes,
                    Schemas = schemas,
                    IgnoreWhitespace = true
                });

                // The environment comes from a separate, unvalidated parse because the
                // serializer's target type depends on it; if the attribute cannot be read, a
                // FaultException comes back and its code becomes FaultCode.
                targetEnv = GetTargetEnvironment(orderXml);

                Type targetType = null;

                // Matching is case-insensitive, and both on-premise values share one order class.
                // Any other value leaves targetType null, the XmlSerializer constructor then
                // throws, and the catch block reports it.
                switch (targetEnv.ToLower())
                {
                    case "enterpriseoncloud":
                        targetType = typeof(EnterpriseOnCloudOrder);
                        break;
                    case "enterpriseonpremise":
                    case "connectonpremise":
                        targetType = typeof(EnterpriseOnPremiseOrder);
                        break;
                    case "connect":
                        targetType = typeof(ConnectSTSOnlyOrderV2);
                        break;
                }


                XmlSerializer xmlSer = new XmlSerializer(targetType);

                var order = (BaseOrder)xmlSer.Deserialize(reader);
                orderContext.Order = order;

                orderContext.OrderInfo = order.Items.OfType<OrderInfo>().FirstOrDefault();
                orderContext.AccountInfo = order.Items.OfType<AccountInfo>().FirstOrDefault();

                var orderInfo = order.Items.OfType<OrderInfo>().FirstOrDefault();

                if (orderInfo != null)
                {
                    orderContext.TargetEnvironment = orderInfo.TargetEnvironment;
                }

                // A missing Foundations element yields an empty list rather than null.
                if (orderInfo.Licensing.Foundations != null)
                {
                    orderContext.Foundations = orderInfo.Licensing.Foundations.ToList();
                }
                else
                {
                    orderContext.Foundations = new List<Foundation>();
                }


                // Only the first Licenses group of each type is used: with two "create" groups,
                // only the License entries of the first are taken. Type matching is
                // case-insensitive.
                if (orderInfo.Licensing.Licenses != null)
                {
                    var licensesToCreate = orderInfo.Licensing.Licenses.Where(l => l.Type.ToLower() == "create");

                    if (licensesToCreate != null && licensesToCreate.Count() > 0)
                    {
                        if (licensesToCreate.ToList()[0].License != null)
                        {
                            orderContext.LicensesToCreate = licensesToCreate.ToList()[0].License.ToList();
                        }
                        else
                        {
                            orderContext.LicensesToCreate = new List<License>();
                        }
                    }
                    else
                    {
                        orderContext.LicensesToCreate = new List<License>();
                    }

                    var licensesToUpdate = orderInfo.Licensing.Licenses.Where(l => l.Type.ToLower() == "update");

                    if (licensesToUpdate != null && licensesToUpdate.Count() > 0)
                    {
                        if (licensesToUpdate.ToList()[0].License != null)
                        {
                            orderContext.LicensesToUpdate = licensesToUpdate.ToList()[0].License.ToList();
                        }
                        else
                        {
                            orderContext.LicensesToUpdate = new List<License>();
                        }
                    }
                    else
                    {
                        orderContext.LicensesToUpdate = new List<License>();
                    }


                }

                // The order counts as a renewal when it creates nothing and updates something: 0
                // create and 2 update licenses gives true, while 1 create and 2 update gives
                // false. This must be set before ValidateOrder, which reads it to decide whether
                // to run the tenant and user checks.
                orderContext.IsRenewalOrder = orderContext.LicensesToCreate.Count == 0 && orderContext.LicensesToUpdate.Count > 0;

                await ValidateOrder(order, orderContext);

                // Reached only after deserialization and every validation step complete without an
                // exception.
                orderContext.OrderXmlValid = true;
                
                return orderContext;
            }
            catch (Exception ex)
            {
                // Fault exceptions with InvalidParameterFault detail take their fault code from
                // the SOAP code name, and the detail message is logged. OrderXmlError is then set
                // again from ex.Message below, as for every other exception.
                if (ex is FaultException<ConnectServiceChannel.InvalidParameterFault>)
                {
                    orderContext.OrderXmlError = ((FaultException<ConnectServiceChannel.InvalidParameterFault>)ex).Detail.ErrorMessage;
                    orderContext.FaultCode = ((FaultException<ConnectServiceChannel.InvalidParameterFault>)ex).Code.Name;
                    log.LogError(orderContext.OrderXmlError);
                }
                else if (ex is FaultException)
                {
                    FaultException fault = ex as FaultException;
                    orderContext.FaultCode = fault.Code != null ? fault.Code.Name : "";
                }
                else if (ex is FinxException && ((FinxException)ex).Errors != null && ((FinxException)ex).Errors.Count > 0)
                {
                    orderContext.FaultCode = string.Join(" & ",((FinxException)ex).Errors.Select(x => x.ErrorCode).ToArray());
                }

                orderContext.OrderXmlError = ex.Message;
                
                orderContext.TargetEnvironment = targetEnv;
                orderContext.OrderXmlValid = false;
                // The exception is also stored in a new OrderResult marked unsuccessful, alongside
                // the text fields above.
                orderContext.OrderProvisioningResult = new OrderResult { Success = false };
                orderContext.OrderProvisioningResult.Errors.Add(ex);

                log.LogError(ex, "Exception");

                return orderContext;
            }
        }

        /// <summary>
        /// Checks the deserialized order with FinxContract.Requires for mandatory fields and throws
        /// FinxException for content errors. The first failure ends the method, and ParseOrderXml
        /// turns it into an invalid context. From orderContext it reads only IsRenewalOrder; it
        /// builds its own license lists from the order rather than using the context's.
        /// </summary>
        private async Task ValidateOrder(BaseOrder order, OrderProcessingContext orderContext)
        {

            bool isLMSOrder = false;

            var orderInfo = order.Items.OfType<OrderInfo>().FirstOrDefault();
            var accountInfo = order.Items.OfType<AccountInfo>().FirstOrDefault();
            var md5 = order.Items.OfType<MD5>().FirstOrDefault();

            FinxContract.Requires(orderInfo != null, "orderInfo null");
            FinxContract.Requires(accountInfo != null, "accountInfo null");
            FinxContract.Requires(!string.IsNullOrEmpty(accountInfo.CRMAccountId), "accountInfo.CRMAccountId null");
            FinxContract.Requires(!string.IsNullOrEmpty(accountInfo.Name), "accountInfo.Name null");
            FinxContract.Requires(!string.IsNullOrEmpty(orderInfo.CRMOrderId), "orderInfo.CRMOrderId null");
            FinxContract.Requires(!string.IsNullOrEmpty(orderInfo.TargetEnvironment), "orderInfo.TargetEnvironment null");

            // On-premise orders may leave the fulfillment contact email empty; every other
            // environment needs it.
            if (!orderInfo.TargetEnvironment.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase) &&
                !orderInfo.TargetEnvironment.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase))
            {
                FinxContract.Requires(!string.IsNullOrEmpty(orderInfo.FulfillmentContactEmail), "orderInfo.FulfillmentContactEmail null");
            }

            FinxContract.Requires(orderInfo.Licensing != null, "orderInfo.Licensing null");


            if (orderInfo.TargetEnvironment.Equals("EnterpriseOnCloud", StringComparison.InvariantCultureIgnoreCase))
            {
                FinxContract.Requires(!string.IsNullOrEmpty(orderInfo.IdpType), "orderInfo.IdpType null");
                FinxContract.Requires(!string.IsNullOrEmpty(orderInfo.IdpMetadata), "orderInfo.IdpMetadata null");
            }


            isLMSOrder = (orderInfo.TargetEnvironment.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase)
                || orderInfo.TargetEnvironment.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase));


            // Renewals skip the tenant and fulfillment-contact checks in VlidateSFDCOrderDetails.
            if (!orderContext.IsRenewalOrder)
            {
                await VlidateSFDCOrderDetails(order);
            }

            var foundations = orderInfo.Licensing.Foundations;

            if (foundations == null)
            {
                foundations = new List<Foundation>().ToArray();
            }

            // The lists are rebuilt from the order here. Each stays null when there is no group of
            // that type or its License array is missing, and the checks below treat null as having
            // no licenses of that kind.
            var licenses = orderInfo.Licensing.Licenses.Where(l => l.Type.ToLower() == "create");

            var licensesUpdate = orderInfo.Licensing.Licenses.Where(l => l.Type.ToLower() == "update");


            List<License> licensesToUpdate = null;

            List<License> licensesToCreate = null;

            if (licenses != null && licenses.Count() > 0)
            {

                if (licenses.ToList()[0].License != null)
                {
                    licensesToCreate = licenses.ToList()[0].License.ToList();
                }
            }

            if (licensesUpdate != null && licensesUpdate.Count() > 0)
            {
                if (licensesUpdate.ToList()[0].License != null)
                {
                    licensesToUpdate = licensesUpdate.ToList()[0].License.ToList();
                }
            }

            // HashSet.Add returns false for an id already seen, so ids A, B, A give one failed add
            // and the order is rejected. This check is case-sensitive and covers create licenses
            // only, while the foundation mapping below compares ids case-insensitively.
            var hash = new HashSet<string>();

            if (licensesToCreate != null && licensesToCreate.Count > 0)
            {

                if (licensesToCreate.Where(l => !hash.Add(l.LicenseId)).Count() > 0)
                {
                    throw new FinxException("Order xml contains duplicate license ids", "DuplicateLicenseIds");
                }
            }

            // Each foundation must point, by case-insensitive LicenseId, to a license in the group
            // that matches its action. A "create" foundation looks only among create licenses and
            // an "update" one only among update licenses. A missing group or id raises
            // NoFoundationFoundInOrderXml.
            foreach (var fnd in foundations)
            {
                License mappedLic = null;

                if (fnd.Action.ToLower() == "create")
                {
                    if (licensesToCreate != null)
                    {
                        mappedLic = licensesToCreate.Where(l => l.LicenseId.ToLower() == fnd.LicenseId.ToLower()).FirstOrDefault();

                        if (mappedLic == null)
                        {
                            throw new FinxException("No License found in order xml for Foundation with LicenseId:" + fnd.LicenseId,
                                "NoFoundationFoundInOrderXml");
                        }

                    }
                    else
                    {
                        throw new FinxException("No License found in order xml for Foundation with LicenseId:" + fnd.LicenseId,
                               "NoFoundationFoundInOrderXml");
                    }

                }

                if (fnd.Action.ToLower() == "update")
                {
                    if (licensesToUpdate != null)
					{
                        mappedLic = licensesToUpdate.Where(l => l.LicenseId.ToLower() == fnd.LicenseId.ToLower()).FirstOrDefault();

                        if (mappedLic == null)
                        {
                            throw new FinxException("No License found in order xml for Foundation with LicenseId:" + fnd.LicenseId,
                                "NoFoundationFoundInOrderXml");
                        }

                    }
                    else
                    {
                        throw new FinxException("No License found in order xml for Foundation with LicenseId:" + fnd.LicenseId,
                              "NoFoundationFoundInOrderXml");
                    }

                }

                // The mapped license's Product must name a product the repository finds by exact
                // name; no match raises SpecifiedProductNotFoundation.
                Product product = await productRepository.GetSingle(x => x.Name == mappedLic.Product);

                if (product == null)
                {
                    throw new FinxException(string.Format(@"Product associated with foundation with LicenseId: {0}, 
                            is not Foundation product", mappedLic.LicenseId), "SpecifiedProductNotFoundation");
                }
            }



            // Enabled capabilities are loaded once and matched case-insensitively by name. Only
            // licenses being created are checked here.
            var lstCapability = capabilityRepository.Get(x => x.IsEnabled).ToList();

            if (licensesToCreate != null)
            {
                foreach (var lic in licensesToCreate)
                {
                    if (lic.Capabilities != null)
                    {
                        foreach (var capablity in lic.Capabilities)
                        {
                            if (!lstCapability.Exists(c => c.Name.ToLower() == capablity.Name.ToLower()))
                            {
                                string msg = "Invalid capability name {0} for license with id {1} on order xml";
                                msg = string.Format(msg, capablity.Name, lic.LicenseId);
                                throw new FinxException(msg, "InvalidCapabilityName");
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Checks the order against stored data. When a tenant already has the account's CRM id,
        /// the fulfillment contact must not be an active user of another tenant. When no tenant has
        /// it, no tenant may already use the account name. Non-on-premise orders need a fulfillment
        /// email here as well.
        /// </summary>
        private async Task VlidateSFDCOrderDetails(BaseOrder order)
        {
            var orderInfo = order.Items.OfType<OrderInfo>().FirstOrDefault();
            var accountInfo = order.Items.OfType<AccountInfo>().FirstOrDefault();

            bool isOnPremiseOrder = false;

            if (orderInfo.TargetEnvironment.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase)  ||
                orderInfo.TargetEnvironment.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase))
            {
                isOnPremiseOrder = true;
            }

            if (string.IsNullOrEmpty(orderInfo.FulfillmentContactEmail) && !isOnPremiseOrder)
            {
                log.LogError("Fulfillment contact email is null  or empty for OrderId " + orderInfo.CRMOrderId);
                throw new FinxException("Fulfillment contact email is null  or empty: ", "InvalidFulfillmentContact");
            }

            Tenant customer = await tenantRepository.GetSingle(x => x.CRMTenantId == accountInfo.CRMAccountId);

            if (customer != null)
            {
                log.LogDebug("Customer Exists Already");

                // Uses ordinal, case-sensitive string equality against the stored CRM id.
                if (!customer.CRMTenantId.Equals(accountInfo.CRMAccountId))
                {
                    log.LogError("The account exists in Connect but the provided CRM Account ID is different from the one stored in CONNECT");
                    throw new FinxException("The account exists in Connect but the provided CRM Account ID is different from the one stored in CONNECT", "WrongCRMAccountId");

                }
                // Only active users are looked up, so an inactive user with the same email does
                // not block the order.
                User existingUser = await userRepository.GetUserByEmail(x => x.Email == orderInfo.FulfillmentContactEmail && x.State == (int)State.Active);

                if (existingUser != null && !existingUser.Tenant.CRMTenantId.Equals(accountInfo.CRMAccountId))
                {
                    log.LogError(string.Format("User with specified fullfilment contact {0} already exists but belongs to another account",
                        orderInfo.FulfillmentContactEmail));

                    throw new FinxException(string.Format("User with specified fullfilment contact {0} already exists but belongs to another account",
                        orderInfo.FulfillmentContactEmail), "DuplicateFulfillmentContact");
                }

            }
            else
            {
                // A new account is rejected when a tenant with the same name already exists.
                Tenant existingCustomer = await tenantRepository.GetSingle(x => x.Name == accountInfo.Name);
                if (existingCustomer != null)
                {
                    log.LogError(string.Format("Account with name {0} already exisys", accountInfo.Name));

                    throw new FinxException(string.Format("Account with name {0} already exists", accountInfo.Name), "DuplicateCustomerName");
                }
            }



        }
        /// <summary>
        /// Parses the XML on its own, without schema validation, and returns the TargetEnvironment
        /// attribute of the OrderInfo element directly under the root. A missing element or
        /// attribute, like malformed XML, ends in the catch block. There the error is replaced by a
        /// FaultException with code CouldNotDetermineTargetEnvironment, which ParseOrderXml maps to
        /// FaultCode.
        /// </summary>
        private string GetTargetEnvironment(string orderXml)
        {
            try
            {
                XElement rootElement = XElement.Load(XmlReader.Create(new System.IO.StringReader(orderXml)));
                XElement oderInfoElement = rootElement.Element(XName.Get("OrderInfo", nameSpace));

                XAttribute targetEnvironment = oderInfoElement.Attribute(XName.Get("TargetEnvironment"));

                return targetEnvironment.Value;
            }
            catch (Exception)
            {
                throw new FaultException("Could not read TargetEnvironment attribute", new FaultCode("CouldNotDetermineTargetEnvironment"));
            }
        }

        /// <summary>
        /// Maps the environment and foundation types to an OnPremiseMaskMode value, returned as
        /// int. Enterprise is checked before workgroup: on EnterpriseOnPremise, foundations of
        /// types Workgroup and Enterprise give Enterprise, and on EnterpriseOnCloud the same pair
        /// gives O365Enterprise. ConnectOnPremise gives LMSOnly only with no foundations, and
        /// Connect gives ConnectOnly whatever the foundations. Anything else gives Undefined, for
        /// example EnterpriseOnPremise with no foundations or with only other types.
        /// </summary>
        private int GetOnPremiseMaskMode(List<Foundation> foundations, string targetEnvironment)
        {
            if (targetEnvironment.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase) &&
                    foundations.Count == 0)
            {
                return (int)OnPremiseMaskMode.LMSOnly;
            }

            if (targetEnvironment.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase) &&
                    foundations.Count > 0)
            {
                if (foundations.Exists(f => f.Type.ToLower() == "enterprise"))
                {
                    return (int)OnPremiseMaskMode.Enterprise;
                }
                else if (foundations.Exists(f => f.Type.ToLower() == "workgroup"))
                {
                    return (int)OnPremiseMaskMode.Workgroup;
                }
            }

            if (targetEnvironment.Equals("EnterpriseOnCloud", StringComparison.InvariantCultureIgnoreCase) &&
                    foundations.Count > 0)
            {
                if (foundations.Exists(f => f.Type.ToLower() == "enterprise"))
                {
                    return (int)OnPremiseMaskMode.O365Enterprise;
                }
                else if (foundations.Exists(f => f.Type.ToLower() == "workgroup"))
                {
                    return (int)OnPremiseMaskMode.O365Workgroup;
                }
            }

            if (targetEnvironment.Equals("Connect", StringComparison.InvariantCultureIgnoreCase))
            {
                return (int)OnPremiseMaskMode.ConnectOnly;
            }

            return (int)OnPremiseMaskMode.Undefined;
        }
    }

}
