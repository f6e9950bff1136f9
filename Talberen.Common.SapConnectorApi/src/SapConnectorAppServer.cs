/*
 * Connects to an SAP application server given a host and system number. OpenConnection trims and
 * checks these inputs, then passes a string built by GetConnectionString to the base class's
 * string overload. The builder reads and may rewrite the shared RouterString and appServerAddress
 * fields: it splits a host that contains a router path into its two parts, so property values read
 * after a connect can differ from those set. With the Classic RFC SDK and a router set, a failed
 * first attempt is retried once with the router joined onto the ASHOST value.
 */
using System;
using System.Linq;
using Talberen.Common.SapConnectorApi.Resource;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;
using System.Text;

namespace Talberen.Common.SapConnectorApi
{
    /// <summary>
    /// This is a wrapper class on SapConnector class. This class provides setter and getter methods.
    /// </summary>
    public class SapConnectorAppServer : SapConnector
    {
        /// <summary>
        /// Both fields start empty rather than null, so the Trim calls in OpenConnection work on an
        /// unset instance and the length checks then reject it.
        /// </summary>
        private string appServerAddress = string.Empty;
        private string systemNumber = string.Empty;

        #region Properties
        /// <summary>
        /// This property sets and gets the application server address
        /// </summary>
        public string AppServerAddress
        {
            set { this.appServerAddress = value; }
            get { return this.appServerAddress; }
        }

        /// <summary>
        /// This property sets and gets the System/Instance Number.
        /// </summary>
        public string SystemNumber
        {
            set { this.systemNumber = value; }
            get { return this.systemNumber; }
        }
        #endregion

        #region Methods
        /// <summary>This method opens connection.</summary>
        /// <returns>The connection result.</returns>
        public override int OpenConnection(bool routerString = false)
        {
            TalberenLogger.Instance.LogDebug("Entering, AppServer, open connection");
            int iReturnVal = 0;

            // Trimming comes before the checks, so an address of only spaces counts as empty; the
            // trimmed values are written back into the fields.
            this.appServerAddress = this.appServerAddress.Trim();
            this.systemNumber = this.systemNumber.Trim();
            this.RouterString = this.RouterString.Trim();

            if (this.appServerAddress.Length > 0)
            {
                if (this.appServerAddress.Contains(" "))
                    throw new SapConnectorException(SapConnectorResource.CC_IDM_AppServerAddressHavingSpace);
            }
            else
            {
                throw new SapConnectorException(SapConnectorResource.CC_IDM_AppServerHost);
            }

            if (this.systemNumber.Length == 0)
                throw new SapConnectorException(SapConnectorResource.CC_IDM_SystemNumber);

            SetWhichRfcSdkAvailable();


            //Use any one of Nw or Classic Rfc SDKs
            Retry = 1;
            try
            {
                // AppendedRouterString rewrites the router before the string is built, and the
                // rewritten value stays in RouterString for the retry below.
                if (!string.IsNullOrEmpty(RouterString)) RouterString = AppendedRouterString(RouterString);
                iReturnVal = OpenConnection(GetConnectionString(routerString));
            }
            catch
            {
                //If connecting fails with the Classic Rfc SDK and a router is set,
                //retry with the router string appended to the host
                if (enuRfcSdkType.Equals(RfcSdkType.ClassicRfcSdk) && !string.IsNullOrEmpty(RouterString))
                {
                    // Passing true places the router directly after the host in ASHOST instead of
                    // a separate SAPROUTER entry, unless the host already starts with "/H" or ends
                    // with "H/".
                    iReturnVal = OpenConnection(GetConnectionString(true));
                }
                else
                {
                    // Any other failure is rethrown unchanged with its original stack trace.
                    throw;
                }
            }


            TalberenLogger.Instance.LogDebug("Exiting, AppServer, open connection");
            return iReturnVal;
        }


        /// <summary>
        /// This method returns Logon Type.
        /// </summary>
        /// <returns></returns>
        public override SapLogonType GetLogonType()
        {
            return SapLogonType.SapAppServerLogon;
        }


        // This method returns the Connection String.   
        private string GetConnectionString(bool routerString = false)
        {
            TalberenLogger.Instance.LogDebug("Entering, AppServer, get connection string");

            StringBuilder strCnnString = new StringBuilder();

            // For host "app1", system "00" and router "X" with the flag set, this yields "
            // ASHOST=app1X SYSNR=00".
            if (!appServerAddress.StartsWith("/H", System.StringComparison.CurrentCulture) && !appServerAddress.EndsWith("H/", System.StringComparison.CurrentCulture) && routerString)
            {
                strCnnString.Append(" ASHOST=" + this.appServerAddress + RouterString.Trim() + " SYSNR=" + this.systemNumber);
            }
            else
            {
                // With no router set, or one the host already contains, the host is split; on
                // exactly two parts the first replaces RouterString and the second the host, and
                // both stay in the fields for later calls.
                if (string.IsNullOrEmpty(RouterString) || appServerAddress.Contains(RouterString))
                {
                    var routerAndHostArray = SplitRouterString(appServerAddress);
                    
                    if (routerAndHostArray.Count == 2)
                    {
                        RouterString = routerAndHostArray[0];
                        appServerAddress = routerAndHostArray[1];
                    }
                }

                strCnnString.Append(" ASHOST=" + this.appServerAddress + " SYSNR=" + this.systemNumber);

                if (!string.IsNullOrEmpty(RouterString))
                {
                    strCnnString.Append(" SAPROUTER=" + RouterString);
                }
            }


            strCnnString.Append(AppendSncProperties());

            TalberenLogger.Instance.LogDebug("Exiting, AppServer, get connection string");

            return strCnnString.ToString();
        }
        #endregion
    }
}
