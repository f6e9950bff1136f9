/*
 * Turns the list of license check-out results returned by the licensing service into one shared
 * CheckedOutLicenseInfo, and stores each valid license locally through LicenseRegistry.
 * ProcessServiceResult is the entry point: it fills the shared fields from the first valid result,
 * then runs every result through ProcessCheckoutResultV2, which saves the license and its offline
 * data and returns a per-product LicenseSpecificInfo. The private mappers and AddCustomValues fill
 * that per-product object. Finally the product names of the valid licenses are encrypted and
 * written to the registry for offline use. The checkOutLicenseInfo instance is created once and
 * reused, so repeated calls overwrite its fields.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Talberen.Common.Logging;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Talberen license helper used for check-out activities
    /// </summary>
    public class FinxLicenseHelper
    {
        #region Fields
        /// <summary>
        /// 3 * 24 * 60 = 4320 minutes, that is three days; used as both the full and the remaining
        /// service-down lease.
        /// </summary>
        private const long DefaultServiceDownLease = (3 * 24 * 60); //In Min       
        /// <summary>
        /// Shared state filled by ProcessServiceResult and read back by
        /// LicenseRegistry.SaveOfflineLicenseInfo during each per-product save.
        /// </summary>
        private CheckedOutLicenseInfo checkOutLicenseInfo = new CheckedOutLicenseInfo();
        #endregion

        #region Properties
        /// <summary>
        /// Checkout information
        /// </summary>
        public CheckedOutLicenseInfo CheckOutLicenseInfo
        {
            get
            {
                return checkOutLicenseInfo;
            }
        }
        #endregion

        /// <summary>
        /// Used to process Service result
        /// </summary>
        /// <param name="licenseCheckoutResultList">checkout result object returned from server</param>
        #region Used internall by WS License
        public void ProcessServiceResult(List<LicenseValidationResultDAOV2> licenseCheckoutResultList)
        {
            // A null or empty list stops processing before anything is written, with error code
            // "CheckoutFailed".
            if (licenseCheckoutResultList == null || licenseCheckoutResultList.Count == 0)
                throw new LicensingException("No license exists for user.", "CheckoutFailed");

            TalberenLogger.Instance.LogDebug("result count : " + licenseCheckoutResultList.Count);

            //Map object recieved from service
            var licenseCheckoutResult = licenseCheckoutResultList.Where(p => p.IsValid).FirstOrDefault();

            // Shared fields are set only when at least one result is valid; if none is, they keep
            // their earlier values and only the per-product errors are collected below.
            if (licenseCheckoutResult != null)
            {
                TalberenLogger.Instance.LogDebug("No first valid result");
                checkOutLicenseInfo.ProductFamily = "Studio";
                checkOutLicenseInfo.IsOnline = true;
                checkOutLicenseInfo.UserDisplayName = licenseCheckoutResult.UserFirstName;
                checkOutLicenseInfo.SiteCollectionGUID = licenseCheckoutResult.SiteCollectionGUID;
                MapCheckOutResultToCheckOutLicenseInfo(licenseCheckoutResult);
            }

            TalberenLogger.Instance.LogDebug("parse the inner information");

            //Write the product capabilities to Registry
            List<string> ProductFamilyList = new List<string>();
            // The list is replaced on every call, so it holds only the results of this call.
            checkOutLicenseInfo.LicenseSpecificInfoList = new List<LicenseSpecificInfo>();
            foreach (LicenseValidationResultDAOV2 licenseCheckOutResult in licenseCheckoutResultList)
            {
                // Each save inside this call reads the shared fields set so far, so the lease
                // values from the first valid result must already be in place, which the block
                // above ensures.
                var checkoutInfo = ProcessCheckoutResultV2(licenseCheckOutResult);
                if (checkoutInfo != null)
                {
                    checkOutLicenseInfo.LicenseSpecificInfoList.Add(checkoutInfo);
                    TalberenLogger.Instance.LogDebug("is valid : " + checkoutInfo.IsValidLicense);
                    //If license is valid
                    if (checkoutInfo.IsValidLicense)
                    {
                        // Missing "UserName" or "Company" metadata gives an empty string; with
                        // several valid results the last one processed wins.
                        checkOutLicenseInfo.UserName = checkoutInfo.LicenseMetadata.ContainsKey("UserName") ? checkoutInfo.LicenseMetadata["UserName"].ToString() : string.Empty;
                        checkOutLicenseInfo.CustomerName = checkoutInfo.LicenseMetadata.ContainsKey("Company") ? checkoutInfo.LicenseMetadata["Company"].ToString() : string.Empty;
                        // Entries take the form ProductName_CapabilityWeight, e.g. "A_1"; two
                        // valid products give "A_1#B_2" after the join below.
                        ProductFamilyList.Add(checkoutInfo.ProductName + "_" + checkoutInfo.CapabilityWeight);
                    }
                }
            }

            // When no license is valid, nothing is written to the registry and the earlier
            // product-family value stays.
            if (ProductFamilyList.Count > 0)
            {
                try
                {
                    TalberenLogger.Instance.LogDebug("Adding to PF list:Start");
                    string strProductFamilies = string.Empty;
                    strProductFamilies = String.Join("#", ProductFamilyList.ToArray());
                    strProductFamilies = RegistryHelper.Encrypt(strProductFamilies);
                    // Write reports a NullReferenceException by returning false rather than
                    // throwing, and that result is not checked here.
                    RegistryHelper.Write(WSLicenseHelper.GetRegistryKeyForFamily("Studio"), strProductFamilies);
                    TalberenLogger.Instance.LogDebug("Adding to PF list:End");
                }
                catch (System.Exception ex)
                {
                    TalberenLogger.Instance.LogDebug("Adding to PF list:Failed");
                    TalberenLogger.Instance.LogDebug("Failure to write to registry for offline mode");
                    TalberenLogger.Instance.LogDebug("Exception message : " + ex.Message);
                    // Other failures from encryption or the registry are logged and rethrown to
                    // the caller unchanged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets lease and client data on the shared info from the first valid result only.
        /// </summary>
        private void MapCheckOutResultToCheckOutLicenseInfo(LicenseValidationResultDAOV2 licenseCheckoutResult)
        {
            TalberenLogger.Instance.LogDebug("Mapping first result:Start");

            checkOutLicenseInfo.IsOnline = true;
            string strClientSig = ClientSignature.Value();
            long leasePeriod = -1;
            // A failed parse sets leasePeriod to 0, not -1, so an empty or non-numeric lease also
            // takes the default below.
            long.TryParse(licenseCheckoutResult.ClientLoginLease, out leasePeriod);
            // Lease is kept as text and the remaining lease in minutes: "24" gives "24" and 1440,
            // while "0", "-5" or "abc" give "6" and 360.
            checkOutLicenseInfo.LeasePeriod = leasePeriod < 1 ? "6" : leasePeriod.ToString();
            checkOutLicenseInfo.RemainingLeasePeriod = leasePeriod < 1 ? (6 * 60) : (leasePeriod * 60);
            checkOutLicenseInfo.ClientSignature = strClientSig;
            checkOutLicenseInfo.UserFirstName = licenseCheckoutResult.UserFirstName;

            // Both service-down values restart at 4320 minutes on every check-out.
            checkOutLicenseInfo.ServiceDownLeasePeriod = DefaultServiceDownLease;
            checkOutLicenseInfo.RemainingServiceDownLeasePeriod = DefaultServiceDownLease;
            TalberenLogger.Instance.LogDebug("Mapping first result:End");
        }

        /// <summary>
        /// Mapped Checkout result for individual product
        /// </summary>
        /// <param name="licenseCheckoutResult"></param>
        private LicenseSpecificInfo ProcessCheckoutResultV2(LicenseValidationResultDAOV2 licenseCheckoutResult)
        {
            // A new object is returned in both branches, so callers always get a non-null result.
            LicenseSpecificInfo LicenseSpecificInfo = new LicenseSpecificInfo();
            if (licenseCheckoutResult.IsValid)
            {
                TalberenLogger.Instance.LogDebug("License is valid");
                // The registry path is built from the trimmed product name and capability weight,
                // so each product and weight pair has its own stored license.
                var strPath = WSLicenseHelper.GetLocalPathToSave(licenseCheckoutResult.ProductName, licenseCheckoutResult.CapabilityWeight);
                LicenseRegistry licenseRegistry = new LicenseRegistry(LogicNP.CryptoLicensing.LicenseStorageMode.ToRegistry, strPath);
                // Any existing session for these credentials counts as concurrent use, and the
                // warning text below is set.
                LicenseSpecificInfo.IsConcurrentUsageViolation = licenseCheckoutResult.ExistingSessionsCount > 0;
                LicenseSpecificInfo.CheckoutWarning = LicenseSpecificInfo.IsConcurrentUsageViolation
                ? "Your credentials and license are currently being used to log on from a different computer, and this violates Talberen policy. Please contact your Connect administrator for more details"
                : string.Empty;

                // Removing before setting and saving the code replaces whatever license was stored
                // at this path.
                licenseRegistry.RemoveLicense();
                licenseRegistry.SetLicenseCode(licenseCheckoutResult.LicenseCode);
                licenseRegistry.AddLicense();
                // Splits the license user data on "#" into key/value pairs.
                var licenseMetaData = licenseRegistry.GetUserData("#");

                // Must run before AddCustomValues, which reads the ValidationResultCustomValues
                // this mapping sets.
                MapCheckOutResultToLicenseInfo(LicenseSpecificInfo, licenseCheckoutResult);
                // The license expiry is marked as UTC before being stored as a DateTimeOffset,
                // giving an offset of zero.
                LicenseSpecificInfo.ExpiryDate = DateTime.SpecifyKind(licenseRegistry.DateExpires, DateTimeKind.Utc);

                if (licenseMetaData != null)
                {
                    LicenseSpecificInfo.LicenseMetadata = licenseMetaData;
                    AddCustomValues(LicenseSpecificInfo, LicenseSpecificInfo.LicenseMetadata);
                    TalberenLogger.Instance.LogDebug("License metadata set.");

                    // Removing first matters because Hashtable.Add throws on a key that already
                    // exists.
                    LicenseSpecificInfo.LicenseMetadata.Remove("CreationVersion");
                    LicenseSpecificInfo.LicenseMetadata.Remove("LatestVersion");
                    LicenseSpecificInfo.LicenseMetadata.Add("CreationVersion", licenseCheckoutResult.CreationVersion);
                    LicenseSpecificInfo.LicenseMetadata.Add("LatestVersion", licenseCheckoutResult.LatestVersion);
                    TalberenLogger.Instance.LogDebug("License versions set.");
                }

                // Writes the shared and per-product values into the stored license; the library
                // skips this if the license cannot be loaded.
                licenseRegistry.SaveOfflineLicenseInfo(CheckOutLicenseInfo, LicenseSpecificInfo);
                LicenseSpecificInfo.IsValidLicense = true;
            }
            else
            {
                TalberenLogger.Instance.LogDebug("License not valid. Reason:" + licenseCheckoutResult.Message);

                // Invalid results carry only the error code, message and product name; nothing is
                // written to the registry for them.
                LicenseSpecificInfo.CheckOutError = new CheckOutError();
                LicenseSpecificInfo.CheckOutError.ErrorCode = licenseCheckoutResult.ResponseCode;
                LicenseSpecificInfo.CheckOutError.ErrorMessage = licenseCheckoutResult.Message;
                LicenseSpecificInfo.ProductName = licenseCheckoutResult.ProductName;
                LicenseSpecificInfo.IsValidLicense = false;
            }
            return LicenseSpecificInfo;
        }

        /// <summary>
        /// Merges the service's custom values into the license user data, service values overriding
        /// stored ones with the same key.
        /// </summary>
        private void AddCustomValues(LicenseSpecificInfo licenseInfo, System.Collections.Hashtable hstUserData)
        {
            TalberenLogger.Instance.LogDebug("Adding custom values:Start");
            if (!String.IsNullOrEmpty(licenseInfo.ValidationResultCustomValues))
            {
                // The custom values are XML whose p elements carry k and v attributes; a repeated
                // k makes ToDictionary throw.
                var custDataDict = WSLicenseHelper.ConvertStringToDictionary(licenseInfo.ValidationResultCustomValues);
                foreach (var data in custDataDict)
                {
                    TalberenLogger.Instance.LogDebug("Setting user data:Start");
                    // Overwrite or add, so the merge never throws on an existing key.
                    if (hstUserData.ContainsKey(data.Key))
                    {
                        hstUserData[data.Key] = data.Value;
                    }
                    else
                        hstUserData.Add(data.Key, data.Value);
                }
                TalberenLogger.Instance.LogDebug("Setting user data:End");
                // Runs only when both keys are present; otherwise CustomMetadata stays a single
                // string.
                if (hstUserData.ContainsKey("CustomMetadata") && hstUserData.ContainsKey("CustomMetadataSeparator"))
                {
                    TalberenLogger.Instance.LogDebug("Setting custom data :Start");
                    var strSeparator = new string[] { hstUserData["CustomMetadataSeparator"].ToString() };
                    // E.g. "a;;b" with separator ";" becomes {"a","b"}, since empty entries are
                    // dropped; the value turns from string into string[] and the separator key is
                    // removed.
                    var newString = hstUserData["CustomMetadata"].ToString().Split(strSeparator, StringSplitOptions.RemoveEmptyEntries);
                    hstUserData["CustomMetadata"] = newString;
                    hstUserData.Remove("CustomMetadataSeparator");
                    TalberenLogger.Instance.LogDebug("Setting custom data :End");
                }
            }
            TalberenLogger.Instance.LogDebug("Adding custom values:End");
        }

        /// <summary>
        /// Copies the per-product fields from the service result onto the LicenseSpecificInfo.
        /// </summary>
        private void MapCheckOutResultToLicenseInfo(LicenseSpecificInfo licenseSpecificInfo, LicenseValidationResultDAOV2 licenseCheckoutResult)
        {
            TalberenLogger.Instance.LogDebug("Mapping Specific Info:Start");
            string strClientSig = ClientSignature.Value();
            long leasePeriod = -1;
            long.TryParse(licenseCheckoutResult.ClientLoginLease, out leasePeriod);

            licenseSpecificInfo.LicenseValidationId = licenseCheckoutResult.LicenseValidationId;
            licenseSpecificInfo.IsMaintenanceValid = licenseCheckoutResult.IsMaintenanceValid;
            licenseSpecificInfo.ProductName = licenseCheckoutResult.ProductName;
            licenseSpecificInfo.ValidationResultCustomValues = licenseCheckoutResult.CustomValues;
            licenseSpecificInfo.Capabilities = licenseCheckoutResult.Capabilities;
            licenseSpecificInfo.CapabilityWeight = licenseCheckoutResult.CapabilityWeight;
            // Fixed "|" separator, later stored with the offline license data.
            licenseSpecificInfo.Separator = "|";
            licenseSpecificInfo.CRMLicenseId = licenseCheckoutResult.CRMLicenseId;
            var licenseMessages = WSLicenseHelper.MapMessagesFromCheckOut(licenseCheckoutResult);
            // Starts with an empty list so the collection is never null when the service sends no
            // notification messages.
            licenseSpecificInfo.LicensingServiceMessageCollection = new List<LicensingServiceMessages>();
            if (licenseMessages != null)
            {
                TalberenLogger.Instance.LogDebug("Settting Message collection");
                licenseSpecificInfo.LicensingServiceMessageCollection = licenseMessages.ToList();
            }
            TalberenLogger.Instance.LogDebug("Mapping Specific Info:End");
        }
        #endregion
    }
}
