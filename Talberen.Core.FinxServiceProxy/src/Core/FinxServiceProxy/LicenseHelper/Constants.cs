namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    public static class Constants
    {
        internal const string ValidationKey = "AMAAMACDrwYsqA0T4SJC3ov9K9J7/F8MvY/dEhG2fcBRZKjRgPpCjPNkKmmzQJEy8vNnGuEDAAEAAQ==";



        public const string UserDataSeparator = "#";

        ///<summary>
        ///Registry key path for Events Integration keys.
        ///</summary>
        public const string RegistryPath = @"HKEY_CURRENT_USER\Software\Talberen\Sentinel\";
        
        public const string RegistryKeySuffix = "_AppDat";

        //LS #14723
        public const string RegistryPathForFamily = @"CURRENT_USER\Software\Talberen\Sentinel\";
        /// <summary>
        /// Splits a combined entry into product name and capability at this character.
        /// </summary>
        public const char ProductNameAndCapabilitySeparator = '_';
        //~ LS #14723
        //LS #15987
        //Timeout period in milliseconds for web requests...
        public static int WebRequestTimeout = 40000;

        //URLs to check if customer has internet connectivity...
        public static string[] UrlsToCheck = new string[] { @"http://www.google.com", @"http://www.yahoo.com", @"http://www.microsoft.com" };
        //~ LS #15987
    }
}
