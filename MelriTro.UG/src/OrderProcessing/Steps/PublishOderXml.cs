/*
 * Builds the acknowledgement XML for an order from the processing context. The document has a root
 * element, a status element whose name depends on the outcome, an activation code element for
 * on-premise targets, and a licenses element with one entry per non-Server license to create or
 * update. The status text and error strings are computed once and reused by the status element and
 * by each failed license entry. Only update entries query the repository. An exception raised
 * while building is logged and turned into a false return instead of being rethrown.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelriTro.DAL;
using MelriTro.SharedInfra;

namespace MelriTro.UG.OrderProcessing.Steps
{
    /// <summary>
    /// Order step that builds the acknowledgement XML. It reports order status, the activation code
    /// for on-premise targets, and one CRMLicense node per created or updated license.
    /// </summary>
    public class PublishOderXml : IOrderStep
    {
        private readonly ILogger<PublishOderXml> log = default(ILogger<PublishOderXml>);
        private readonly ILicenseRepository licenseRepository = default(ILicenseRepository);
        /// <summary>
        /// Rebuilt on every Execute call and read only inside it.
        /// </summary>
        private XElement orderStatusNode = null;
        /// <summary>
        /// Set at the start of each Execute call and read later by the activation code check and by
        /// both Moves choices.
        /// </summary>
        private bool isOnPremise = false;

        public PublishOderXml(ILoggerFactory logger, ILicenseRepository licenseRepository)
        {
            this.log = new Logger<PublishOderXml>(logger);
            this.licenseRepository = licenseRepository;
        }

        public async Task<bool> Execute(OrderProcessingContext orderContext)
        {
            log.LogDebug("Entering step PublishOrderXml");
            try
            {
                // Only the two on-premise environments count here, compared case-insensitively.
                isOnPremise =
                orderContext.TargetEnvironment.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase)
                || orderContext.TargetEnvironment.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase);

                // A null AccountInfo or OrderInfo makes these reads throw, which the catch below
                // turns into a false return.
                string crmCustomerName = orderContext.AccountInfo.Name;
                string crmAccountId = orderContext.AccountInfo.CRMAccountId;
                string crmOrderId = orderContext.OrderInfo.CRMOrderId;
                // The order is reported as Success only when the XML was valid and provisioning
                // succeeded; otherwise it is Failure.
                string orderStatus = orderContext.OrderProvisioningResult.Success && orderContext.OrderXmlValid ? "Success" : "Failure";
                // Holds the empty string when the XML was valid, so the OrderError attribute is
                // then present but blank.
                string orderValidationError = orderContext.OrderXmlValid ? "" : orderContext.OrderXmlError;
                // Messages are collected even on success; they are only used when provisioning
                // failed.
                var orderProvisioningErrors = orderContext.OrderProvisioningResult.Errors.Select(e => e.Message).ToArray();
                // Provisioning error messages are joined with ";" and are included only when
                // provisioning failed.
                string orderProvisioningErrorMsg = !orderContext.OrderProvisioningResult.Success ? string.Join(";", orderProvisioningErrors) : "";

                // The root, status, activation code, licenses and license elements all use this
                // namespace, while attributes stay unqualified.
                XNamespace namespaceXML = "http://connect.talberen.com/ConnectToCRM/v1";
                XElement crmLicensesNode = new XElement(namespaceXML + "CRMLicenses");

                // Declaring the same namespace under the ns1 prefix makes LINQ to XML write every
                // element in that namespace as ns1:Name.
                XElement root = new XElement(namespaceXML + "ConnectToCRM",
                          new XAttribute(XNamespace.Xmlns + "ns1", "http://connect.talberen.com/ConnectToCRM/v1")
                          );

                //Order status node
                if (orderContext.OrderProvisioningResult.Success && orderContext.OrderXmlValid)
                {
                    // Both branches add the same attributes and differ only in the element name.
                    // For example, if provisioning succeeded but the XML was invalid, the else
                    // branch runs with OrderStatus "Failure" and OrderError set to the XML error.
                    orderStatusNode = new XElement(namespaceXML + "OrderStatusFromConnect",
                        new XAttribute("ConnectOrderId", orderContext.ConnectOrderId),
                        new XAttribute("CRMOrderID", crmOrderId),
                        new XAttribute("CRMAccountId", crmAccountId),
                        new XAttribute("CRMAccountName", crmCustomerName),
                        new XAttribute("TargetEnvironment", orderContext.TargetEnvironment),
                        new XAttribute("OrderProcessedOn", DateTimeOffset.UtcNow),
                        new XAttribute("OrderStatus", orderStatus),
                        new XAttribute("Message", ""),
                        new XAttribute("IsCustomerProvisioned", "0"),
                        new XAttribute("OrderError", orderValidationError),
                        new XAttribute("ProvisioningError", orderProvisioningErrorMsg));
                }
                else
                {
                    orderStatusNode = new XElement(namespaceXML + "OrderStatusFromConnectOnError",
                        new XAttribute("ConnectOrderId", orderContext.ConnectOrderId),
                        new XAttribute("CRMOrderID", crmOrderId),
                        new XAttribute("CRMAccountId", crmAccountId),
                        new XAttribute("CRMAccountName", crmCustomerName),
                        new XAttribute("TargetEnvironment", orderContext.TargetEnvironment),
                        new XAttribute("OrderProcessedOn", DateTimeOffset.UtcNow),
                        new XAttribute("OrderStatus", orderStatus),
                        new XAttribute("Message", ""),
                        new XAttribute("IsCustomerProvisioned", "0"),
                        new XAttribute("OrderError", orderValidationError),
                        new XAttribute("ProvisioningError", orderProvisioningErrorMsg));
                }
                // The status element is added first, before the optional activation code and the
                // licenses element.
                root.Add(orderStatusNode);


                //In case of onpremise, set activation code
                if (isOnPremise)
                {
                    // The activation code is added as element text, not as an attribute.
                    XElement activationCodeNode = new XElement(namespaceXML + "ActivationCode", orderContext.ActivationCode);
                    root.Add(activationCodeNode);
                }

                //1. For each license created
                foreach (var lic in orderContext.LicensesToCreate.Where(lc => !lc.Product.Equals("Server", StringComparison.InvariantCultureIgnoreCase)))
                {
                    string licensesId = lic.LicenseId;

                    
                    // Create entries always have an empty UserEmail; only update entries look up a
                    // user.
                    XElement currentCRMLicenseNode = new XElement(namespaceXML + "CRMLicense",
                    new XAttribute("CRMLicenseId", licensesId),
                    new XAttribute("OrderItemType", "Create"),
                    new XAttribute("UserEmail", string.Empty));


                    // On-premise licenses always report 0 moves; other targets report the order's
                    // allowed moves.
                    XAttribute moves = new XAttribute("Moves", isOnPremise?0: orderContext.AllowedMoves);
                    // For example, with AllowedMoves 3 a "Connect" target gets Moves="3", while
                    // "EnterpriseOnPremise" gets Moves="0".
                    currentCRMLicenseNode.Add(moves);

                    // On provisioning failure each license carries the joined error text and a
                    // status naming the operation.
                    if (!orderContext.OrderProvisioningResult.Success)
                    {
                        XAttribute errMessage = new XAttribute("ErrorMessage", orderProvisioningErrorMsg);
                        currentCRMLicenseNode.Add(errMessage);
                        XAttribute licenseStatus = new XAttribute("LicenseStatus", "Error integrating: Create");
                        currentCRMLicenseNode.Add(licenseStatus);
                    }
                    // Licenses whose Product is "Server" in any casing are filtered out above and
                    // get no entry. A null Product would throw inside the filter.
                    crmLicensesNode.Add(currentCRMLicenseNode);
                }

                //2. For each license updated
                foreach (var lic in orderContext.LicensesToUpdate.Where(lc => !lc.Product.Equals("Server", StringComparison.InvariantCultureIgnoreCase)))
                {
                    string licensesId = lic.LicenseId;
                    // Stays empty unless the lookup below finds both the license and its user.
                    string user = string.Empty;
                    // UserEmail comes from the stored license's user name. It is empty when the
                    // license or its user is not found.
                    DAL.License licenseUpdated = await this.licenseRepository.GetSingle(x => x.CRMLicenseId == licensesId);
                    if (licenseUpdated != null)
                        user = licenseUpdated.User != null ? licenseUpdated.User.UserName : string.Empty;


                    // Update entries have the same shape as create entries but add the looked-up
                    // UserEmail.
                    XElement currentCRMLicenseNode = new XElement(namespaceXML + "CRMLicense",
                      new XAttribute("CRMLicenseId", licensesId),
                      new XAttribute("OrderItemType", "Update"),
                       new XAttribute("UserEmail", user));
                    // Uses the same Moves rule as create entries.
                    XAttribute moves = new XAttribute("Moves", isOnPremise ? 0 : orderContext.AllowedMoves);
                    currentCRMLicenseNode.Add(moves);
                    // On failure the entry gets the same joined error text, with a status naming
                    // the Update operation.
                    if (!orderContext.OrderProvisioningResult.Success)
                    {
                        XAttribute errMessage = new XAttribute("ErrorMessage", orderProvisioningErrorMsg);
                        currentCRMLicenseNode.Add(errMessage);
                        XAttribute licenseStatus = new XAttribute("LicenseStatus", "Error integrating: Update");
                        currentCRMLicenseNode.Add(licenseStatus);
                    }
                    crmLicensesNode.Add(currentCRMLicenseNode);
                }
                // The licenses element is added even when both loops produced no entries.
                root.Add(crmLicensesNode);

                // responseXml is built but not sent from within this method.
                string responseXml = root.ToString();

                log.LogDebug($"Order provisioning ACK sent to ACK queue.");
            }
            catch (Exception exp)
            {
                // Any failure while building is logged as an error, and the step
                // returns false.
                log.LogError(exp, $"Error publishing repsonse xml from CONNECT to rabbitMQ Queue.");
                // Any exception makes the step return false, with nothing rethrown.
                return false;

            }
            // Reached only when building finished without an exception.
            log.LogDebug("Exiting step PublishOrderXml");
            return true;
        }

        /// <summary>
        /// Nothing to undo, since Execute only reads the repository and builds XML in memory.
        /// </summary>
        public void Revert()
        {

        }
    }
}
