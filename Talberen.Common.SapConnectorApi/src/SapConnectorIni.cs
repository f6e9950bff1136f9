/*
 * Opens an SAP connection for a saplogon file entry using one of three connection strings:
 * message-server fields, application-server fields, or a bare SAPLOGON_ID reference. The choice
 * depends on the logon file's extension, the RFC SDK in use and which message-server fields are
 * filled. If the attempt fails with an error that mentions saplogon.ini, the entry is looked up by
 * item number and the connect is repeated with explicit host fields. After a first attempt that
 * returns 1, the entry's values are copied into the properties. The builders share, and may
 * rewrite, RouterString and the host fields.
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
    public class SapConnectorIni : SapConnector
    {
        private string sAPLogonId = string.Empty;
        /// <summary>
        /// Both entry lookups in OpenConnection pass this item number unless the caller replaces
        /// it.
        /// </summary>
        private string sapLogonIni_ItemNumber = "Item";
        private string appServerAddress = string.Empty;
        private string systemNumber = string.Empty;

        private string msgServerAddress = string.Empty;
        private string msgServerSystemName = string.Empty;
        private string msgServerGroup = string.Empty;
        /// <summary>
        /// Unlike the other fields this one starts null; every read below goes through
        /// string.IsNullOrEmpty or "0".Equals, so null counts as no port.
        /// </summary>
        private string msgServerPort;

        #region Properties

        /// <summary>
        /// This Property Sets and Gets the SAP Logon ID
        /// </summary>
        public string SAPLogonId { set { sAPLogonId = value; } get { return sAPLogonId; } }

        /// <summary>
        /// This property conditionally gets the saplogon.ini item number for use in locating additional
        /// saplogon.ini properties such as MsgServerHost (when LookUpSAPIniDuringConnectingViaSAPLogonId is true
        /// </summary>
        public string SapLogonIni_ItemNumber { set { sapLogonIni_ItemNumber = value; } get { return sapLogonIni_ItemNumber; } }

        /// <summary>
        /// This property sets and gets the application server address
        /// </summary>
        public string AppServerAddress
        {
            set { this.appServerAddress = value; }
            get { return this.appServerAddress; }
        }

        /// <summary>
        ///  This property sets and gets the System/Instance Number.
        /// </summary>
        public string SystemNumber
        {
            set { this.systemNumber = value; }
            get { return this.systemNumber; }
        }

        /// <summary>
        ///  This property sets and gets the message server address.
        /// </summary>
        public string MsgServerAddress
        {
            set { this.msgServerAddress = value; }
            get { return this.msgServerAddress; }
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

        /// <summary>
        /// This property sets and gets the Message Server Port.
        /// </summary>
        public string MsgServerPort
        {
            set { msgServerPort = value; }
            get { return msgServerPort; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// This method opens connection.
        /// </summary>
        /// <returns>The connection result.</returns>
        public override int OpenConnection(bool routerString = false)
        {
            TalberenLogger.Instance.LogDebug("Ini, open connection");
            int IReturnVal = 0;
            bool isErrFromIni = false;

            try
            {
                // Retry stays 0 here and is raised to 1 only on the saplogon.ini fallback path.
                Retry = 0;
                SetWhichRfcSdkAvailable();

                // An .xml logon file, or any SDK setup that includes NW RFC, skips SAPLOGON_ID and
                // builds explicit host parameters from the properties.
                if (SapLogonIniFileName.EndsWith(".xml", System.StringComparison.InvariantCultureIgnoreCase) || enuRfcSdkType == RfcSdkType.NWRfcSdk || enuRfcSdkType == RfcSdkType.BothClassicAndNWRfcSdk)
                //This is to support only saplogon.xml entries. This is also required when only NW Rfc SDK is available
                {
                    // Message-server logon needs both a host and a group; with either missing the
                    // application-server fields are used, even if they are empty.
                    if (this.msgServerAddress.Length > 0 && this.msgServerGroup.Length > 0)
                    {
                        IReturnVal = OpenConnection(GetConnectionStringMsgServer());
                    }
                    else
                    {
                        IReturnVal = OpenConnection(GetConnectionStringAppServer());
                    }
                }

                else
                {
                    // Only the Classic SDK with a non-xml file reaches here. A port of "0" counts
                    // as absent, so message-server logon also needs a real port: host "ms1", group
                    // "PUBLIC" and port "0" fall through to the SAPLOGON_ID string.
                    string tempMsgServerPort = string.IsNullOrEmpty(MsgServerPort) ? string.Empty : " MSSERV="  + this.MsgServerPort ;
                    if ("0".Equals(this.MsgServerPort))
                        tempMsgServerPort = string.Empty;

                    if (this.msgServerAddress.Length > 0 && this.msgServerGroup.Length > 0 && tempMsgServerPort.Length > 0)
                    {
                        IReturnVal = OpenConnection(GetConnectionStringMsgServer());
                    }
                    else
                    {
                        IReturnVal = OpenConnection(GetConnectionString());
                    }
                }
            }
            catch (Exception connectionFailure)
            {

                // Only failures whose message mentions saplogon.ini, compared without regard to
                // case, are handled; any other exception is thrown again in the else branch.
                int pos = connectionFailure.Message.IndexOf("saplogon.ini", System.StringComparison.InvariantCultureIgnoreCase);
                //This code is to address issues in which middle layer code could handle 
                if (pos > -1)
                {
                    TalberenLogger.Instance.LogDebug("Error handling when Saplogon ID not found in Ini file.");

                    Retry = 1;
                    IniEntryReader iniReader = new IniEntryReader(SapLogonIniFileName);
                    // Only the item-number lookup is tried here. With no match the original
                    // exception is rethrown, and a failure of the second connect propagates out of
                    // the method.
                    IniEntry IniValues = iniReader.GetSystemInfoBySapLogonIniItemNumber(sapLogonIni_ItemNumber);
                    TalberenLogger.Instance.LogDebug(">>> Ini, Saplogon ID > ItemNo: " + sapLogonIni_ItemNumber);

                    if (IniValues != null)
                    {
                        // The entry's values overwrite the properties before reconnecting, so the
                        // caller sees them even if this connect throws.
                        this.appServerAddress = IniValues.AppServerHost;
                        this.systemNumber = IniValues.SystemNumber;
                        this.msgServerAddress = IniValues.MsgServerHost;
                        this.msgServerSystemName = IniValues.SAPSystemName;
                        this.msgServerGroup = IniValues.LogonGroup;
                        this.RouterString = IniValues.SAPRouterString;
                        // A non-numeric SNCQOP yields 0, as in the later block.
                        short fallbackSncQop;
                        short.TryParse(IniValues.SNCQOP, out fallbackSncQop);
                        this.SNCQop = fallbackSncQop;

                        if (this.msgServerAddress.Length > 0 && this.msgServerGroup.Length > 0)
                        {
                            IReturnVal = OpenConnection(GetConnectionStringMsgServer());
                        }
                        else
                        {
                            IReturnVal = OpenConnection(GetConnectionStringAppServer());
                        }
                    }
                    else
                    {
                        throw;
                    }

                    // Marking this path skips the post-connect copy below, since the fields are
                    // already loaded from the entry.
                    isErrFromIni = true;
                }
                else
                {
                    throw connectionFailure;
                }
            }

            if (!isErrFromIni)
            {
                // Only a first result of 1 loads the entry into the properties. The item number is
                // tried first and the logon ID second, and with neither found the fields keep
                // their values.
                if (IReturnVal == 1)
                {

                    IniEntryReader iniReader = new IniEntryReader(SapLogonIniFileName);
                    IniEntry IniValues = iniReader.GetSystemInfoBySapLogonIniItemNumber(sapLogonIni_ItemNumber);

                    if (IniValues == null)
                    {
                        IniValues = iniReader.GetSystemInfoBySapLogonId(sAPLogonId);
                    }

                    if (IniValues != null)
                    {
                        this.appServerAddress = IniValues.AppServerHost;
                        this.systemNumber = IniValues.SystemNumber;
                        this.msgServerAddress = IniValues.MsgServerHost;
                        this.msgServerSystemName = IniValues.SAPSystemName;
                        this.msgServerGroup = IniValues.LogonGroup;
                        this.RouterString = IniValues.SAPRouterString;
                        short sncQop;
                        short.TryParse(IniValues.SNCQOP, out sncQop);
                        this.SNCQop = sncQop;
                    }

                }
            }

            TalberenLogger.Instance.LogDebug("Exiting, Ini, open connection");
            return IReturnVal; ;
        }

        /// <summary>
        /// This method returns Logon Type.
        /// </summary>
        /// <returns></returns>
        public override SapLogonType GetLogonType()
        {
            return SapLogonType.SapIniLogon;
        }

        #endregion

        #region Private Methods
        //For SAP Ini Logon
        private string GetConnectionString()
        {
            TalberenLogger.Instance.LogDebug("Ini, get connection string");

            string strCnnString = string.Empty;

            // The trimmed ID is stored back, so surrounding whitespace never reaches the string;
            // an empty ID throws instead.
            sAPLogonId = sAPLogonId.Trim();

            if (sAPLogonId.Length > 0)
            {
                // For ID "PRD" this gives ' SAPLOGON_ID="PRD"'. SNC adds only the library name
                // here, with no AppendSncProperties call as in the other two builders.
                strCnnString = " SAPLOGON_ID=\"" + sAPLogonId + "\"";
                TalberenLogger.Instance.LogDebug(">>> Using SaplogonId: " + sAPLogonId);

                //For SNC
                if (this.SNCMode)
                {
                    if (this.SncLibFileName.Length > 0)
                    {
                        strCnnString = strCnnString + " SNC_LIB=\"" + this.SncLibFileName + "\"";
                    }
                }
            }
            else
            {
                throw new SapConnectorException(SapConnectorResource.CC_IDM_SapLogonId);
            }

            TalberenLogger.Instance.LogDebug("Exiting, Ini, get connection string");

            return strCnnString;
        }

        /// <summary>
        /// Builds " ASHOST=host SYSNR=nn", then any SAPROUTER and SNC settings. Only a host
        /// starting with "/H" or ending with "H/" is split, and only when no router is set or the
        /// host contains it. On exactly two parts the first replaces RouterString and the second
        /// appServerAddress, and both stay in the fields.
        /// </summary>
        private string GetConnectionStringAppServer()
        {
            TalberenLogger.Instance.LogDebug("Entering, AppServer, get connection string");

            StringBuilder strCnnString = new StringBuilder();

            if (appServerAddress.StartsWith("/H", System.StringComparison.CurrentCulture) || appServerAddress.EndsWith("H/", System.StringComparison.CurrentCulture) )
            {
                if (string.IsNullOrEmpty(RouterString) || appServerAddress.Contains(RouterString))
                {
                    var routerAndHostArray = SplitRouterString(appServerAddress);
                    if (routerAndHostArray.Count == 2)
                    {
                        RouterString = routerAndHostArray[0];
                        appServerAddress = routerAndHostArray[1];
                    }
                }
            }

            strCnnString.Append(" ASHOST=" + this.appServerAddress + " SYSNR=" + this.systemNumber);

            if (!string.IsNullOrEmpty(RouterString))
            {  
                strCnnString.Append(" SAPROUTER=" + RouterString);
            }

            strCnnString.Append(AppendSncProperties());

            TalberenLogger.Instance.LogDebug("Exiting, AppServer, get connection string");

            return strCnnString.ToString();
        }

        //For Message Server
        private string GetConnectionStringMsgServer()
        {
            TalberenLogger.Instance.LogDebug("Entering, MsgServer, GetConnectionString()");

            StringBuilder strCnnString = new StringBuilder();
            // Null or empty adds nothing, but "0" is not filtered here as in OpenConnection, so
            // from the xml or NW path it is sent as " MSSERV=0".
            string strCnnMsgServerPort = string.IsNullOrEmpty(MsgServerPort) ? string.Empty : " MSSERV=" + this.MsgServerPort ;

            
            // Uses the same router split rule as the application-server builder, applied to
            // msgServerAddress.
            if (msgServerAddress.StartsWith("/H", System.StringComparison.CurrentCulture) || msgServerAddress.EndsWith("H/", System.StringComparison.CurrentCulture))
            {
                if (string.IsNullOrEmpty(RouterString) || msgServerAddress.Contains(RouterString))
                {
                    var routerAndHostArray = SplitRouterString(msgServerAddress);
                    if (routerAndHostArray.Count == 2)
                    {
                        RouterString = routerAndHostArray[0];
                        msgServerAddress = routerAndHostArray[1];
                    }
                }
            }

             // For host "ms1", system "PRD", group "PUBLIC" and port "3600" this appends '
             // MSHOST=ms1 R3NAME=PRD GROUP="PUBLIC" MSSERV=3600'; name and group are trimmed, the
             // host is not.
             strCnnString.Append(" MSHOST=" + this.msgServerAddress + " R3NAME=" + this.msgServerSystemName.Trim() + " GROUP=\"" + this.msgServerGroup.Trim() + "\"" + strCnnMsgServerPort);

            if (!string.IsNullOrEmpty(RouterString))
            {
                strCnnString.Append(" SAPROUTER=" + RouterString);
            }

            strCnnString.Append(AppendSncProperties());

            TalberenLogger.Instance.LogDebug("Exiting, MsgServer, GetConnectionString()");

            return strCnnString.ToString();
        }
        #endregion
    }
}
