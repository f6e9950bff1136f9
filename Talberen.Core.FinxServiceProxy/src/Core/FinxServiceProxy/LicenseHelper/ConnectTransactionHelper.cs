using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Resources;
using System.Security.Cryptography;
using System.Management;



namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Result of a license checkout; the internal members carry lease and heartbeat state that
    /// callers outside the assembly cannot set.
    /// </summary>
    public class CheckedOutLicenseInfo
    {
        public string CustomerName { get; set; }
        public string SiteCollectionGUID { get; set; }
        public bool IsOnline { get; set; }
        public string ProductFamily { get; set; }

        public String UserDisplayName { get; set; }
        public String UserName { get; set; }
        public String UserFirstName { get; set; }
        public List<LicenseSpecificInfo> LicenseSpecificInfoList { get; set; }
        public bool Checkout { get; set; }

        //SC #10985 : Add heartbeat failure support
        internal string LeasePeriod { get; set; }
        internal string ClientSignature { get; set; }
        internal long RemainingLeasePeriod { get; set; }
        internal long ServiceDownLeasePeriod { get; set; }
        internal long RemainingServiceDownLeasePeriod { get; set; }
        internal string IpAddress { get; set; }
        //~ SC #10985 : Add heartbeat failure support

		//SC #11723 : Refresh at random support
		internal bool IsOnlineLogin = false;
		/// <summary>
		/// Stays zero until a heartbeat interval is assigned.
		/// </summary>
		internal long CurrHeartBeatTimerInterval = 0;
        //~ SC #11723 : Refresh at random support
        //SC #13094 : Sentinel services not running support
        internal bool IsSentinelServiceDown = false;	//Expecting Heartbeat is successful or the service is down.
        //~ SC #13094 : Sentinel services not running support

        //SC #13163 : Provision to update the product list
        public bool IsConfigUpdate;
        //~ SC #13163 : Provision to update the product list

        public bool IsAnyValidLicense()
        {
            // A null or empty list counts as no license; otherwise one valid entry is enough.
            if (LicenseSpecificInfoList == null || LicenseSpecificInfoList.Count() == 0)
                return false;
            else
                return LicenseSpecificInfoList.Any(p => p.IsValidLicense);
        }
    }

    public class CheckOutError
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
