/*
 * Connects through an SAP message server given a host, system name, logon group and optional port.
 * OpenConnection trims and checks these inputs, then passes a string from GetConnectionString to
 * the base class's string overload. With the Classic RFC SDK and a router set, a failed attempt is
 * retried once with the router joined onto MSHOST. The builder may rewrite the shared RouterString
 * and msgServerAddress fields when it splits a host that contains a router path.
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
    public class SapConnectorMsgServer : SapConnector
    {
        private string msgServerAddress = string.Empty;
        private string msgServerSystemName = string.Empty;
        private string msgServerGroup = string.Empty;
        /// <summary>
        /// Starts empty like the other fields, so an unset port is left out of the string rather
        /// than sent as MSSERV.
        /// </summary>
        private string msgServerPort = string.Empty;

        #region Properties

        /// <summary>
        ///  This property sets and gets the message server address.
        /// </summary>
        public string MsgServerAddress
        {
            set { this.msgServerAddress = value; }
            get { return this.msgServerAddress; }
        }
        /// <summary>
        /// This property sets and gets the Message Server Port.
        /// </summary>
        public string MsgServerPort
        {
            set { msgServerPort = value; }
            get { return msgServerPort; }
        }
        /// <summary>
        ///  This property sets and gets message server system name.
        /// </summary>
        public string MsgServerSystemName
        {
            set { this.msgServerSystemName = value; }
            get { return this.msgServerSystemName; }
        }
        /// <summary>
        ///  This property sets and gets Message Server group name.
        /// </summary>
        public string MsgServerGroup
        {
            set { this.msgServerGroup = value; }
            get { return this.msgServerGroup; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// This method opens connection.
        /// </summary>
        /// <returns>The connection result.</returns>
        public override int OpenConnection(bool routerString = false)
        {
            TalberenLogger.Instance.LogDebug("Entering, MsgServer, OpenConnection()");
            int iReturnVal = 0;

            this.msgServerAddress = this.msgServerAddress.Trim();
            this.msgServerSystemName = this.msgServerSystemName.Trim();
            this.msgServerGroup = this.msgServerGroup.Trim();
            this.RouterString = this.RouterString.Trim();

            // Host and system name must be non-empty and free of spaces, and the group non-empty;
            // inner spaces in the group are allowed and the port is not checked.
            if (this.msgServerAddress.Trim().Length > 0)
            {
                if (this.msgServerAddress.Contains(" "))
                    throw new SapConnectorException(SapConnectorResource.CC_IDM_MsgScerverAddressHavingSpace);
            }
            else
            {
                throw new SapConnectorException(SapConnectorResource.CC_IDM_MsgServerHost);
            }

            if (this.msgServerSystemName.Length > 0)
            {
                if (this.msgServerSystemName.Contains(" "))
                    throw new SapConnectorException(SapConnectorResource.CC_IDM_SystemNameHavingSpace);
            }
            else
            {
                throw new SapConnectorException(SapConnectorResource.CC_IDM_SystemName);
            }

            if (this.msgServerGroup.Length == 0)
                throw new SapConnectorException(SapConnectorResource.CC_IDM_MsgServerGroup);

            SetWhichRfcSdkAvailable();

            //Use any one of Nw or Classic Rfc SDKs
            Retry = 1;
            try
            {
                if (!string.IsNullOrEmpty(RouterString))
                {
                    RouterString = AppendedRouterString(RouterString);
                }
                // With the default false argument, the first attempt lists a set router as a
                // separate SAPROUTER entry.
                iReturnVal = OpenConnection(GetConnectionString(routerString));
            }
            catch
            {
                //If connecting fails with the Classic Rfc SDK and a router is set,
                //retry with the router string appended to the host
                if (enuRfcSdkType.Equals(RfcSdkType.ClassicRfcSdk) && !string.IsNullOrEmpty(RouterString))
                {
                    // Passing true puts the router straight after the host in MSHOST, unless the
                    // host already starts with "/H" or ends with "H/"; other failures are rethrown
                    // unchanged.
                    iReturnVal = OpenConnection(GetConnectionString(true));
                }
                else
                {
                    throw;
                }

            }

            TalberenLogger.Instance.LogDebug("Exiting, MsgServer, open connection");
            return iReturnVal;
        }


        /// <summary>
        /// This method returns Logon Type.
        /// </summary>
        /// <returns></returns>
        public override SapLogonType GetLogonType()
        {
            return SapLogonType.SapMsgServerLogon;
        }

        private string GetConnectionString(bool routerString = false)
        {
            TalberenLogger.Instance.LogDebug("Entering, MsgServer, GetConnectionString()");

            StringBuilder strCnnString = new StringBuilder();
            // Only a null or empty port drops the MSSERV entry; "0" is sent as given.
            string strCnnMsgServerPort = string.IsNullOrEmpty(MsgServerPort) ? string.Empty : " MSSERV="  + this.MsgServerPort ;

            if (!msgServerAddress.StartsWith("/H", System.StringComparison.CurrentCulture) && !msgServerAddress.EndsWith("H/", System.StringComparison.CurrentCulture) && routerString)
            {
                // For host "ms1", router "X", system "PRD" and group "PUBLIC" this gives '
                // MSHOST=ms1X R3NAME=PRD GROUP="PUBLIC"', with no SAPROUTER entry.
                strCnnString.Append(" MSHOST=" + this.msgServerAddress + RouterString.Trim() + " R3NAME=" + this.msgServerSystemName.Trim() + " GROUP=\"" + this.msgServerGroup.Trim() + "\"" + strCnnMsgServerPort);
            }
            else
            {
                // When no router is set or the host contains it, a two-part split replaces
                // RouterString and msgServerAddress, and the new values stay for later calls and
                // property reads.
                if (string.IsNullOrEmpty(RouterString) || msgServerAddress.Contains(RouterString))
                {
                    var routerAndHostArray = SplitRouterString(msgServerAddress);
                    if (routerAndHostArray.Count == 2)
                    {
                        RouterString = routerAndHostArray[0];
                        msgServerAddress = routerAndHostArray[1];
                    }
                }

                strCnnString.Append(" MSHOST=" + this.msgServerAddress + " R3NAME=" + this.msgServerSystemName.Trim() + " GROUP=\"" + this.msgServerGroup.Trim() + "\"" + strCnnMsgServerPort);

                if (!string.IsNullOrEmpty(RouterString))
                {
                    strCnnString.Append(" SAPROUTER=" + RouterString);
                }
            }

            // SNC settings from the base class are appended in both branches.
            strCnnString.Append(AppendSncProperties());

            TalberenLogger.Instance.LogDebug("Exiting, MsgServer, GetConnectionString()");

            return strCnnString.ToString();
        }
        #endregion

    }
}
