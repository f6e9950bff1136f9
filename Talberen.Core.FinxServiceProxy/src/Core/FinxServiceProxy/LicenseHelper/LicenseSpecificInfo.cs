using System;
using System.Collections;
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Licence Specific DAO
    /// </summary>
    public class LicenseSpecificInfo
    {
        /// <summary>
        /// Warning displayed on checkout, like concurrency violation
        /// </summary>
        public string CheckoutWarning { get; set; }
        /// <summary>
        /// Expiry date of the licence
        /// </summary>
        public DateTimeOffset ExpiryDate { get; set; }
        /// <summary>
        /// True/False of maintenance validation
        /// </summary>
        public bool IsMaintenanceValid { get; set; }
        /// <summary>
        /// Carries CRMLicenseId from the check-out result. It is also stored in the offline license
        /// info.
        /// </summary>
        public string CRMLicenseId { get; set; }
        /// <summary>
        /// Not set by FinxLicenseHelper.
        /// </summary>
        public string LicenseType { get; set; }
        /// <summary>
        /// Product family name
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// License metadata stored in the registry
        /// </summary>
        public System.Collections.Hashtable LicenseMetadata { get; set; }
        /// <summary>
        /// True/False of license validation
        /// </summary>
        public bool IsValidLicense { get; set; }

        /// <summary>
        /// Custom values attached with the license metadata
        /// </summary>
        internal string ValidationResultCustomValues { get; set; }
        /// <summary>
        /// Checkout reference. This can used later for check-in or maintenance updates
        /// </summary>
        public string LicenseValidationId { get; set; }
        /// <summary>
        /// Checkout error containing the code and message sent on failure
        /// </summary>
        public CheckOutError CheckOutError { get; set; }
        /// <summary>
        /// Concurrency violation status
        /// </summary>
        public bool IsConcurrentUsageViolation { get; set; }
        /// <summary>
        /// User name
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// License code returned
        /// </summary>
        internal string LicenseCode { get; set; }
        /// <summary>
        /// Part of both the product registry path and the "Product_Weight" family entry.
        /// </summary>
        internal string CapabilityWeight { get; set; }
        /// <summary>
        /// Product capabilities separated by comma
        /// </summary>
        public string Capabilities { get; set; }
        /// <summary>
        /// Used to set the separator to be used during parsing when reading/updating metadata
        /// </summary>
        public string Separator { get; set; }
        /// <summary>
        /// Internal messages returned by our licensing service
        /// </summary>
        public IList<LicensingServiceMessages> LicensingServiceMessageCollection { get; set; }
        /// <summary>
        /// Default constructor
        /// </summary>
        public LicenseSpecificInfo()
        { }
    }
}
