/*
 * License and activation message values: most are single-word keys, while NoValidOrderItem,
 * InvalidFulfillmentContact and PointProductNotAssigned hold full sentences.
 */
namespace MelriTro.SharedInfra.Constant
{
    public struct Messages
    {
        /// <summary>
        /// The value is "LicenseFileTampered", spelled differently from the member name, so
        /// searches for the text must use that spelling.
        /// </summary>
        public const string LicenseFileTempered = "LicenseFileTampered";
        public const string ActivationCodeForDiffConnect = "ActivationCodeForDiffConnect";
        public const string InvalidActivationCode = "InvalidActivationCode";
        public const string InvalidParameter = "InvalidParameter";
        public const string InvalidLicenseAdmin = "InvalidLicenseAdmin";
        /// <summary>
        /// The value "Activations" drops the "string" part of the member name.
        /// </summary>
        public const string stringActivations = "Activations";
        public const string ActvationCodeNotPresent = "ActvationCodeNotPresent";
        public const string ActivationCodeUsed = "ActivationCodeUsed";
        public const string NoValidOrderItem = "No valid order item present";
        public const string InvalidFulfillmentContact = "Unbale to set a fulfillment contact.";
        public const string LicenseMovesUpdated = "LicenseMovesUpdated";
        public const string LicenseAvailableMovesUpdated = "LicenseAvailableMovesUpdated";
        public const string AccountSettingsUpdated = "AccountSettingsUpdated";
        public const string PointProductNotAssigned = "User can not use the license for add-on until point product license is assigned";
    }
}
