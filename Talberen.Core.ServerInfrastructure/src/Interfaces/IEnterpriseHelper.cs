using System.Xml.Linq;
using Talberen.Core.ServerInfrastructure.Entities;

namespace Talberen.Core.ServerInfrastructure.Interfaces
{
    /// <summary>
    /// Role, policy and license checks; the results come back as XML documents or as typed result
    /// objects.
    /// </summary>
    public interface IEnterpriseHelper
    {
        #region RalneDor Enterprise

        /// <summary>
        /// Checks whether the script can be executed.
        /// </summary>
        /// <param name="policyData">The policyData.</param>
        /// <param name="roleData">The roleData.</param>
        /// <param name="executeDetails">The executeDetails.</param>
        XDocument CanExecuteScript(XDocument policyData, XDocument roleData, XDocument executeDetails);

        /// <summary>
        /// Checks whether the script can be developed.
        /// </summary>
        /// <param name="executeDetails">The executeDetails.</param>
        XDocument CanDevelopScript(XDocument executeDetails);

        /// <summary>
        /// Validates the Roles for server.
        /// </summary>
        /// <param name="rolepolicydata">The rolepolicydata.</param>
        /// <returns></returns>
        ServerValidationResult ValidateRolesforserver(XDocument rolepolicydata);

        /// <summary>
        /// Validates the policies.
        /// </summary>
        /// <param name="policyData">The policyData.</param>
        /// <param name="executeDetails">The executeDetails.</param>
        /// <param name="executionResult">The execution result.</param>
        XDocument ValidatePolicies(XDocument policyData, XDocument executeDetails, XDocument executionResult);

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <param name="licensedata">The licensedata.</param>
        /// <returns></returns>
        LicenseValidationResult ValidateLicense(XDocument licensedata);

        #endregion
    }
}
