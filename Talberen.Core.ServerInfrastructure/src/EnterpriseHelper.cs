/*
 * Checks a caller's roles and licenses, each supplied as an XML document, and returns result
 * objects for the server to act on. ValidateRolesforserver reads the role, action and policy
 * sections of one document and decides whether the action may run. It then copies the policy and
 * action sections into a fresh ExecuteDetails document. ValidateLicense passes the License
 * elements through the FilterLicense hook and accepts the input when any one license is usable.
 * Otherwise it lists each failing license with a numeric code, which FormatErrorLicense turns into
 * text. Derived classes supply the three abstract script checks and may override the runner role
 * name, its error text and the license filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Talberen.Core.ClientData;
using Talberen.Core.ServerInfrastructure.Entities;
using Resources = Talberen.Core.ClientData.Resources;

namespace Talberen.Core.ServerInfrastructure
{
    /// <summary>
    /// The script checks are abstract, while role and license validation share default logic that
    /// subclasses adjust through the protected virtual hooks.
    /// </summary>
    public abstract class EnterpriseHelper : Interfaces.IEnterpriseHelper
    {
        public abstract XDocument CanExecuteScript(XDocument policyData, XDocument roleData, XDocument executeDetails);
        public abstract XDocument CanDevelopScript(XDocument executeDetails);
        public abstract XDocument ValidatePolicies(XDocument policyData, XDocument executeDetails, XDocument executionResult);

        /// <summary>
        /// policyroledata and its Root must be non-null, or the member access throws. A missing
        /// IRoleList counts as zero roles, and a missing Policies or ActionData section is simply
        /// not copied.
        /// </summary>
        public virtual ServerValidationResult ValidateRolesforserver(XDocument policyroledata)
        {
            XDocument executionDetails = new XDocument(new XElement("ExecuteDetails"));
            ServerValidationResult serverValidationResult = new ServerValidationResult();
            XElement rolesinput = policyroledata.Root.Element("IRoleList");
            XElement actiondata = policyroledata.Root.Element("ActionData");
            XElement policies = policyroledata.Root.Element("Policies");
            var roleinput = rolesinput == null ? new List<XElement>() : rolesinput.Elements("IRole");
            // Example: two roles with ErpDetails ServerType "Production", where neither
            // RoleDescription equals RunnerRole(). The result has CanExecuteAction false and the
            // runner-role error formatted with "Production".
            if (roleinput.Count() > 0 && actiondata != null && actiondata.Element("ErpDetails") != null)
            {
                // Only the exact, case-sensitive strings "Production" and "Non Production" count
                // as a specified server type. Any other value, including other casing, leads to
                // IDM_SapServerNotDefined.
                bool serverTypeSpecified = actiondata.Element("ErpDetails").GetValueOfElement<string>("ServerType").Equals("Production") ||
                    actiondata.Element("ErpDetails").GetValueOfElement<string>("ServerType").Equals("Non Production");
                string serverType = actiondata.Element("ErpDetails").GetValueOfElement<string>("ServerType");
                // One matching role is enough, and duplicates make no difference.
                bool hasRunnerrole = roleinput.Where(x => x.GetValueOfElement<string>("RoleDescription").Equals(RunnerRole())).Count() > 0 ? true : false;
                if (serverTypeSpecified)
                {
                    if (!hasRunnerrole)
                    {
                        serverValidationResult.Error = GenerateErrorForRolesOnServer(serverType);
                        serverValidationResult.CanExecuteAction = false;
                    }
                    else
                    {
                        serverValidationResult.Error = string.Empty;
                        serverValidationResult.CanExecuteAction = true;
                    }
                }
                else
                {
                    serverValidationResult.Error = Resources.CoreResourceLocator.Current.GetValue(Resources.ResourceManagerName.CoreResourceManager, "IDM_SapServerNotDefined");
                    serverValidationResult.CanExecuteAction = false;
                }
            }
            else
            {
                // Reached with no roles, or with roles but no ActionData or ErpDetails. The
                // no-roles message wins when both are missing.
                if (roleinput.Count() == 0)
                {
                    serverValidationResult.Error = Resources.CoreResourceLocator.Current.GetValue(Resources.ResourceManagerName.CoreResourceManager, "BAL_IDS_NoRolesForUser");
                }
                else
                {
                    serverValidationResult.Error = Resources.CoreResourceLocator.Current.GetValue(Resources.ResourceManagerName.CoreResourceManager, "BAL_IDS_ExecutedetailsInvalidForUser");
                }
                serverValidationResult.CanExecuteAction = false;
            }
            // These copies run whatever the validation outcome, so ExecutionDetails is set even on
            // failure. Each section is re-parsed from its text, so the result holds its own
            // elements rather than the input's.
            if (policies != null)
            {
                executionDetails.Root.Add(XElement.Parse(policies.ToString()));
            }
            if (actiondata != null)
            {
                executionDetails.Root.Add(XElement.Parse(actiondata.ToString()));
            }
            serverValidationResult.ExecutionDetails = executionDetails;
            return serverValidationResult;
        }

        /// <summary>
        /// The resource text is the format string, and the server type is passed as its first
        /// format argument.
        /// </summary>
        protected virtual string GenerateErrorForRolesOnServer(string serverType)
        {
            return string.Format(Resources.CoreResourceLocator.Current.GetValue(Resources.ResourceManagerName.CoreResourceManager, "IDM_RunnerRoleRequired2"), serverType);
        }

        /// <summary>
        /// ValidateRolesforserver looks for this role description. Overriding it changes which role
        /// unlocks Production and Non Production servers.
        /// </summary>
        protected virtual string RunnerRole()
        {
            return "RoleDefinationName_Runners";
        }

        /// <summary>
        /// If licensedata is null, the result is returned without LicenseValid or ErrorMessage
        /// being set here.
        /// </summary>
        public Interfaces.LicenseValidationResult ValidateLicense(XDocument licensedata)
        {
            Interfaces.LicenseValidationResult validationresult = new Interfaces.LicenseValidationResult();
            IEnumerable<XElement> licenses;
            if (licensedata != null)
            {
                licenses = licensedata.Root.Elements("License");

                licenses = FilterLicense(licenses);

                if (licenses != null && licenses.Count() > 0)
                {
                    // A license is usable only when it is not named Reviewer, is not blocked, and
                    // its ExpiryDate is not earlier than the current local time. ExpiryDate is
                    // parsed with the universal sortable "u" pattern, so a date in any other
                    // layout makes ParseExact throw.
                    var validlicense = from x in licenses
                                       where !x.GetValueOfElement<string>("LicenseName").Equals("Reviewer") &&
                                       !x.GetValueOfElement<bool>("IsBlocked") && DateTime.ParseExact(x.GetValueOfElement<string>("ExpiryDate"), "u", null) >= DateTime.Now
                                       select x;

                    if (validlicense != null && validlicense.Count() > 0)
                    {
                        validationresult.LicenseValid = true;
                        validationresult.LicenseDetails = licensedata;
                        return validationresult;
                    }
                    else
                    {
                        validationresult.LicenseValid = false;

                        validationresult.LicenseDetails = new XDocument(new XElement("LicenseDetail"));
                        // Codes are 3 for Reviewer, 1 for blocked and 2 for expired. Blocked is
                        // tested before expiry, so a license that is both blocked and expired gets
                        // 1. Example: one blocked and one expired license yield two License
                        // entries with codes 1 and 2.
                        foreach (XElement x in licenses)
                        {
                            if (x.GetValueOfElement<string>("LicenseName").Equals("Reviewer"))
                            {
                                validationresult.LicenseDetails.Root.Add(new XElement("License", new XElement("Name", x.GetValueOfElement<string>("LicenseName")), new XElement("LicenseCode", "3")));
                            }
                            else if (x.GetValueOfElement<bool>("IsBlocked") || DateTime.ParseExact(x.GetValueOfElement<string>("ExpiryDate"), "u", null) < DateTime.Now)
                            {
                                validationresult.LicenseDetails.Root.Add(new XElement("License", new XElement("Name", x.GetValueOfElement<string>("LicenseName")), new XElement("LicenseCode", x.GetValueOfElement<bool>("IsBlocked") ? "1" : "2")));
                            }
                        }
                        validationresult.ErrorMessage = FormatErrorLicense(validationresult.LicenseDetails);
                    }
                }
                else
                {
                    validationresult.LicenseValid = false;
                    validationresult.ErrorMessage = Resources.CoreResourceLocator.Current.GetValue(Resources.ResourceManagerName.CoreResourceManager, "IDM_InvalidLicense");
                }
            }
            return validationresult;
        }

        /// <summary>
        /// Hook for derived classes to narrow the License elements before validation. The default
        /// returns them unchanged. Returning null or an empty sequence leads to IDM_InvalidLicense.
        /// </summary>
        protected virtual IEnumerable<XElement> FilterLicense(IEnumerable<XElement> licenses)
        {
            return licenses;
        }

        /// <summary>
        /// Writes a header line from IDM_ErrorValidatingLicense, then one "Name - CodeName" line
        /// per License entry, mapping the numeric code to its LicenseCodes name. Every line ends
        /// with CRLF.
        /// </summary>
        private string FormatErrorLicense(XDocument xDocument)
        {
            System.Text.StringBuilder errorMessage = new System.Text.StringBuilder();
            errorMessage.Append(Resources.CoreResourceLocator.Current.GetValue(Resources.ResourceManagerName.CoreResourceManager, "IDM_ErrorValidatingLicense") + "\r\n");
            foreach (XElement x in xDocument.Root.Elements("License"))
            {
                errorMessage.Append(x.Element("Name").Value + " - " + Enum.GetName(typeof(LicenseCodes), int.Parse(x.Element("LicenseCode").Value)).ToString() + "\r\n");
            }
            return errorMessage.ToString();
        }
    }
}
