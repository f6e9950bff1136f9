using AutoMapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Talberen license helper class which is used for license related actions
    /// Its used for both Studio and addins
    /// </summary>
    internal static class WSLicenseHelper
    {
        #region Fields
        private const long DefaultServiceDownLease = (3 * 24 * 60); //In Min     
        #endregion

        #region Methods
        /// <summary>
        /// Mapper : Map messages returned as part is checkout call to Message DAO object
        /// </summary>
        /// <param name="licenseCheckoutResult">checkout output object</param>
        /// <returns>Messages converted to internal messages object</returns>
        internal static ICollection<LicensingServiceMessages> MapMessagesFromCheckOut(LicenseValidationResultDAOV2 licenseCheckoutResult)
        {
            if (licenseCheckoutResult.NotificationMessages != null)
            {
                // The array is copied to a List so it matches the ICollection source type given to
                // Map.
                var messages=(licenseCheckoutResult.NotificationMessages).ToList();
                // The static mapper configuration is reset and rebuilt on every call, which
                // affects any other mapping registered on the static Mapper.
                Mapper.Reset();
                Mapper.Initialize(cfg => cfg.CreateMap<ConnectMessage, LicensingServiceMessages>());
                return Mapper.Map<ICollection<ConnectMessage>, ICollection<LicensingServiceMessages>>(messages);
            }
            return null;
        }

        /// <summary>
        /// Convert String to dictionary
        /// </summary>
        /// <param name="serializedString">serialized string</param>
        /// <returns>Dictionary which is more readable</returns>
        internal static Dictionary<string, string> ConvertStringToDictionary(string serializedString)
        {
            // Throws if the XML is invalid, if a p element has no k or v attribute, or if a k
            // value appears twice.
            Dictionary<string, string> custDataDict = XDocument.Parse(serializedString).Root.Elements("p")
                     .ToDictionary(x => x.Attribute("k").Value, x => x.Attribute("v").Value);
            return custDataDict;
        }
        /// <summary>
        /// Launch url using browser
        /// </summary>
        /// <param name="url">url</param>
        internal static void LaunchURL(string url)
        {
            Process.Start(url);
        }

        /// <summary>
        /// Set license metadata for existing param
        /// </summary>
        /// <param name="hstUserData">metadata hash table</param>
        /// <returns>metadata with metadata entries sanitized</returns>
        internal static Hashtable SetMetadata(Hashtable hstUserData)
        {
            // Removes the reserved keys in place and returns the same table.
            hstUserData.Remove("UserName");
            hstUserData.Remove("Version");
            hstUserData.Remove("Product");
            hstUserData.Remove("MaintenanceDate");
            hstUserData.Remove("Features");
            hstUserData.Remove("CustomMetadataSeparator");
            return hstUserData;
        }
        /// <summary>
        /// Get registry key for product family
        /// </summary>
        /// <param name="productFamily">prodfamilyname</param>
        /// <returns>registry key concatenated</returns>
        internal static string GetRegistryKeyForFamily(string productFamily)
        {
            // This path starts with CURRENT_USER and is passed to RegistryHelper.Write, which
            // creates it as a subkey under HKCU.
            return @"CURRENT_USER\Software\Talberen\Sentinel\" + productFamily + "_AppDat";
        }

        /// <summary>
        /// Get offline licences saving path
        /// </summary>
        /// <param name="productName">product name</param>
        /// <param name="capabilityWeight">capability weight</param>
        /// <returns>Path to save</returns>
        internal static string GetLocalPathToSave(string productName, string capabilityWeight)
        {
            // This path is in the full HKEY_CURRENT_USER form used as the CryptoLicensing storage
            // path. Product name and weight are trimmed, so stray spaces do not create separate
            // keys.
            var s = @"HKEY_CURRENT_USER\Software\Talberen\Sentinel\" + productName.Trim() + "_" + capabilityWeight.Trim() + "_AppDat";//15_P=0
            return s;
        }
        #endregion
    }
}
