/*
 * Turns an execution-info XML document into an SAP connection. GetConnectionString reads the
 * LogonInformation and SapServerInformation elements and builds a "<>"-delimited field string
 * padded to a fixed field count. It then passes that string through
 * ALFManager.GetEncryptedSaveStringV8. CreateSAPConnection and CheckConecction feed the result
 * back into a new ALFManager to configure and open its SapConnector. SsoLogon decides whether a
 * Windows logon token is needed and takes it from the WindowCreds element; for Windows SSO it also
 * rewrites the SNCMyName element in place, so it must run before GetConnectionString for the
 * formatted name to be used. CheckSAPConnection chains these steps: decrypt and parse, SsoLogon,
 * then a test open and close under impersonation or under the current identity.
 */
using System;
using System.Xml.Linq;
using System.Security.Principal;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientData;
using Talberen.Core.ClientUtility;
using ALFManager = Talberen.Common.SapConnectorApi.AutoLogon.ALFManager;
using Talberen.UtilityFunctions;
using LaunchGui = Talberen.Common.SapConnectorApi.LaunchGui;
using Resources = Talberen.Core.ClientData.Resources;
using Talberen.Common.Logging;
using Talberen.Common.SapConnectorApi;


namespace Talberen.Core.ServerInfrastructure.Helpers
{
    /// <summary>
    /// Every member is static; the data shared between them is the XDocument passed along, which
    /// SsoLogon and CreateSAPConnection change in place.
    /// </summary>
    public class SAPConnectionHelper
    {
        /// SSO login
        public static bool SsoLogon(out IntPtr token, XDocument executionInfoXML, bool guiScripting, Ssotype ssotype,
            EPLogonUsing eplogon)
        {
            // Returns false when no Windows logon applies or the WindowCreds element is absent,
            // and true once a logon was attempted. The token is IntPtr.Zero unless LogonUser
            // succeeded. An empty SNC my name (Windows SSO only) or empty Windows credentials
            // throw instead of returning.
            TalberenLogger.Instance.LogDebug("SSOlogon called.");
            
            //logging user 
            TalberenLogger.Instance.LogDebug("Current User: " + System.Environment.UserName);

            // set to zero for local system launch
            token = IntPtr.Zero;
            // This value is read only for the debug log; the partner name used for formatting
            // comes from SSODetails/SNCPartnerName.
            string SNCPartnerName = executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation")
                .GetValueOfElement<string>("SNCPartnerName");

            TalberenLogger.Instance.LogDebug($"SNCPartnerName: {SNCPartnerName}");
            // The inner condition parses as WindowsSSO || (EpLogon && SPNego), because && binds
            // tighter than ||. When SNCWithUserPassword is true, or neither case matches, control
            // falls through to the final return false.
            if (!executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation")
                .Element("SSODetails")
                .GetValueOfElement<bool>("SNCWithUserPassword"))
                if (ssotype == Ssotype.WindowsSSO || ssotype == Ssotype.EpLogon && eplogon == EPLogonUsing.SPNego)
                {
                    TalberenLogger.Instance.LogDebug("SSO Logon");

                    // Impersonated windows login
                    var WindowX = executionInfoXML.Root.Element("LogonInformation").Element("WindowCreds");
                    // Returning false here makes CheckSAPConnection test the connection under the
                    // current process identity.
                    if (WindowX == null)
                    {
                        // No need to impersonate.
                        TalberenLogger.Instance.LogDebug("Xelement for windows credentials does not exist.");
                        TalberenLogger.Instance.LogWarning("Impersonation login unsuccessful.");
                        return false;
                    }
                    var SNCMyName = executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation")
                        .Element("SSODetails")
                        .GetValueOfElement<string>("SNCMyName");
                    TalberenLogger.Instance.LogDebug($"SNCMyName: {SNCMyName}");

                    if (ssotype == Ssotype.WindowsSSO)
                    {
                        // Only Windows SSO needs the name, because only that type formats it
                        // below; the EpLogon/SPNego path accepts an empty value.
                        if (string.IsNullOrEmpty(SNCMyName))
                        {
                            TalberenLogger.Instance.LogWarning("SNC my name empty");
                            throw new Exception(Resources.CoreResourceLocator.Current.GetValue(Resources.ResourceManagerName.CoreResourceManager, "IDM_SNCMyNameEmpty"));//"SNC My Name is Empty");
                        }
                    }

                    string WindowsUserName = WindowX.GetValueOfElement<string>("UserName");
                    string WindowsPwd = WindowX.GetValueOfElement<string>("Password");

                    TalberenLogger.Instance.LogDebug($"Windows Credentials: {WindowX.GetValueOfElement<string>("UserName")}");

                    // LogonUser needs both parts, so an empty one ends the method with a localized
                    // error rather than a false return.
                    if (string.IsNullOrEmpty(WindowsUserName) || string.IsNullOrEmpty(WindowsPwd))
                    {
                        TalberenLogger.Instance.LogWarning("Username or password is/are empty.");
                        throw new Exception(Resources.CoreResourceLocator.Current.GetValue(Resources.ResourceManagerName.CoreResourceManager, "IDM_InadequateCredentials"));//Client does not have adequate credentials");
                    }

                    TalberenLogger.Instance.LogDebug("Domain and username for impersonation.");

                    // Utility splits the single UserName value into domain and account parts,
                    // which LogonUser receives separately; FormatSNC_MyName later gets the account
                    // part, not the full value.
                    var domain = Utility.GetDomain(WindowsUserName);
                    var userName = Utility.GetUserName(WindowsUserName);


                    TalberenLogger.Instance.LogDebug($"Domain name: {domain}");
                    TalberenLogger.Instance.LogDebug($"Username: {WindowsUserName}");

                    TalberenLogger.Instance.LogDebug("Impersonation Login attempted.");

                    // When guiScripting is set, logon type 9 is used, otherwise 2; the value goes
                    // unchanged to ImpersonationUtil.LogonUser. CheckSAPConnection always passes
                    // false, so it uses 2.
                    var logintype = guiScripting ? 9 : 2;
                    var result = ImpersonationUtil.LogonUser(userName, domain, WindowsPwd, logintype, 0, ref token);

                    // A positive result counts as success, with the token filled through the ref
                    // argument. For Windows SSO the formatted name is written back into
                    // SSODetails/SNCMyName, which GetConnectionString later copies into the SNC
                    // fields of the connection string.
                    if (result > 0)
                    {
                        // Only for SSOType SSO
                        if (ssotype == Ssotype.WindowsSSO)
                        {
                            // SNC my Name formatted according to SAP spec.
                            SNCMyName = FormatSNC_MyName(
                                executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation")
                                    .Element("SSODetails").GetValueOfElement<string>("SNCPartnerName"), SNCMyName,
                                userName);

                            //assign the formated string to the property.
                            executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation")
                                .Element("SSODetails")
                                .SetElementValue("SNCMyName", SNCMyName);
                        }

                        TalberenLogger.Instance.LogDebug("Impersonation login successful.");
                        TalberenLogger.Instance.LogDebug("SSO Logon token: " + token.ToString());
                        TalberenLogger.Instance.LogDebug("Impersonation logon result: " + result);

                        return true;
                    }

                    // Failure situation could arise when a non-machine account is configured to run the scheduled task.
                    token = IntPtr.Zero;
                    // After a failed logon the method still reports true, with a zero token;
                    // CheckSAPConnection turns that combination into the TokenNotReceived error
                    // instead of running without impersonation.
                    return true;
                }

            return false;
        }

        /// <summary>
        /// This method formats the sncmyname as per SAP specification.
        /// Whatever is there, remove that and add p: or s: at the start.
        /// </summary>
        /// <param name="strSNCName">SNC partner name</param>
        /// <param name="strSNCMyName">myseles SNC</param>
        /// <param name="windowsUserName">windows user name</param>
        /// <returns>formatted SNC name</returns>
        protected static string FormatSNC_MyName(string strSNCName, string strSNCMyName, string windowsUserName)
        {
            // The prefix defaults to "p:" and becomes "s:" only when the trimmed partner name
            // starts with "s:", ignoring case. A null argument fails at Trim with
            // NullReferenceException.
            string str = "p:";

            strSNCMyName = strSNCMyName.Trim();
            strSNCName = strSNCName.Trim();

            if (strSNCName.IndexOf("s:", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Windows NT 4.0 Domain variant
                str = "s:";
            }

            // The search covers the whole string, not just its start, so an existing prefix is
            // kept and nothing is removed; "x s:y" with prefix "s:" gets no prefix added.
            if (strSNCMyName.IndexOf(str, StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                strSNCMyName = str + strSNCMyName;
            }

            //SAP NOTE 352295 {User} replacement
            const string strUserToken = "{User}";
            // Only the first "{User}", matched case-insensitively, is replaced. Example: partner
            // "S:host", my name "{User}@REALM", user "user1": the prefix is "s:", the name becomes
            // "s:{User}@REALM", nLoc is 2, and the result is "s:user1@REALM".
            int nLoc = strSNCMyName.IndexOf(strUserToken, StringComparison.InvariantCultureIgnoreCase);

            if (nLoc != -1)
            {
                // Both branches produce the same text, since Substring(0, 0) is empty. Index 0
                // occurs only when the prefix was already found elsewhere, e.g. "{User}p:x" with
                // "p:" becomes "user1p:x".
                if (nLoc == 0)
                {
                    strSNCMyName =
                        windowsUserName + strSNCMyName.Substring(strUserToken.Length);
                }
                else
                {
                    strSNCMyName = strSNCMyName.Substring(0, nLoc) + windowsUserName +
                                   strSNCMyName.Substring(nLoc + strUserToken.Length);
                }
            }
            return strSNCMyName;
        }

        /// Create new destination
        public static object CreateSAPConnection(XDocument executionInfoXML, Ssotype ssotype, EPLogonUsing eplogontype, LaunchGui guiMode, EngineType engineType)
        {
            
            // Builds the field string and lets a fresh ALFManager parse it. It then sets the
            // system user, the SSO type as its integer enum value, the GUI mode and an optional
            // SNC library path on the connector before opening it. The open SapConnector is
            // returned typed as object.
            TalberenLogger.Instance.LogDebug("Create destination connection called.");

            string connectionString = GetConnectionString(executionInfoXML, ssotype, eplogontype, out string systemUsername);
            ALFManager alfman = new ALFManager();

            TalberenLogger.Instance.LogDebug("Get logon information from ALF");
          
            // Parsing comes first, and the assignments below act on the connector it configured;
            // all of them must be in place before OpenConnection.
            alfman.GetLogonFieldsFromALFString(connectionString);
            alfman.SapConnector.AdvanceProperties.SystemUser = systemUsername;
            alfman.SapConnector.SsoType = Convert.ToInt32(ssotype);
           
          
            alfman.SapConnector.AdvanceProperties.LaunchGui = guiMode;

            TalberenLogger.Instance.LogDebug("Call to open sap connection.");
            
            // SNCLibPath is optional; when the element is absent, SNCLib is left unchanged.
            if (executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SNCLibPath")!=null)
            {
                alfman.SapConnector.SNCLib = executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<string>("SNCLibPath");
            }

            alfman.SapConnector.OpenConnection(false);

            //overiding the SW1 values for downloader in the case UDP security table is not maintanied at the mandator level.
            if (engineType.Equals(EngineType.Downloader))
            {
                // Only the Downloader engine gets this call, with the literal 11100 passed as is.
                alfman.SapConnector.FillQueryShuttleProperties(11100);
            }

            //Add client version link to the XML.
            executionInfoXML.Root.Add(new XElement("ExpectedClientVersion", alfman.SapConnector.ExpectedClientVersion));

            // By now the caller's XDocument has a new ExpectedClientVersion element under its
            // root. XElement.Add appends, so calling this twice on one document leaves two such
            // elements.
            return alfman.SapConnector;
        }

        /// <summary>
        /// Takes the execution info as an encrypted string, decrypts and parses it, runs SsoLogon
        /// and then a test open through CheckConecction. Returns true on a successful open;
        /// failures surface as exceptions, including a zero token after SsoLogon returned true.
        /// </summary>
        public static bool CheckSAPConnection(string executionInfoXMLstring)
        {
            try
            {
                IntPtr token;

                // The input must decrypt to XML text; XDocument.Parse throws XmlException
                // otherwise.
                string decryptedString = Talberen.UtilityFunctions.EncryptionDecryption.EncryptionHandler_AES_nist.DecryptString(executionInfoXMLstring, "EXEC_INFO_ENCRYPTION_KEY_PLACEHOLDER");
                XDocument executionInfoXML = XDocument.Parse(decryptedString);

                // These defaults apply when LogonInformation or SapServerInformation is missing;
                // EpLogonUsing is read only for the EpLogon type.
                Ssotype ssotype = Ssotype.NonSSO;
                EPLogonUsing eplogonusing = EPLogonUsing.Credentials;



                if (executionInfoXML.Root.Element("LogonInformation") != null &&
                    executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation") != null)
                {
                    ssotype = executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation")
                        .GetValueOfElement<Ssotype>("SSOType");

                    if (ssotype == Ssotype.EpLogon)
                    {
                        eplogonusing = executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation")
                            .Element("SSODetails").GetValueOfElement<EPLogonUsing>("EpLogonUsing");
                    }
                }

                // Passing false for guiScripting selects the non-scripting logon type. The same
                // document, possibly with SNCMyName rewritten by SsoLogon, goes on to
                // CheckConecction.
                if (SsoLogon(out token, executionInfoXML, false, ssotype, eplogonusing))
                {
                    //impersonate
                    if (token != IntPtr.Zero)
                    {
                        // Disposing the context returned by Impersonate reverts to the process
                        // identity after CheckConecction returns or throws.
                        using (WindowsIdentity.Impersonate(token))
                        {
                            return CheckConecction(executionInfoXML);
                        }
                    }
                    else
                    {
                        TalberenLogger.Instance.LogDebug("No token received from SSOLogon.");
                        throw new Exception(
                            Resources.CoreResourceLocator.Current.GetValue(
                                Resources.ResourceManagerName.CoreResourceManager,
                                FormatMessageHelper.ErrorCodeKey(ErrorCodes.TokenNotReceived)));
                    }
                }
                else
                {
                    // sso logon returns nothing, run without impersonation. 
                    return CheckConecction(executionInfoXML);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Re-derives the SSO type from the document, builds and parses the connection string, and
        /// opens the connector with only SNCLib set. CreateSAPConnection additionally sets the
        /// system user, SSO type and GUI mode. The connection is closed in finally whenever it is
        /// open, so this only probes connectivity.
        /// </summary>
        private static bool CheckConecction(XDocument executionInfoXML)
        {
            bool blnStatus;
            ALFManager alfman = null;
            string systemUsername;
            Ssotype ssotype = Ssotype.NonSSO;
            EPLogonUsing eplogonusing = EPLogonUsing.Credentials;

            try
            {
                if (executionInfoXML.Root.Element("LogonInformation") != null &&
                    executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation") != null)
                {
                    ssotype = executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation")
                           .GetValueOfElement<Ssotype>("SSOType");

                    if (ssotype == Ssotype.EpLogon)
                    {
                        eplogonusing = executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation")
                            .Element("SSODetails").GetValueOfElement<EPLogonUsing>("EpLogonUsing");
                    }
                }

                TalberenLogger.Instance.LogDebug("Create destination connection called.");

                // systemUsername is filled because of the out signature but is not used in this
                // method.
                string connectionString = GetConnectionString(executionInfoXML, ssotype, eplogonusing, out systemUsername);
                alfman = new ALFManager();

                TalberenLogger.Instance.LogDebug("Get logon information from ALF");
            
                alfman.GetLogonFieldsFromALFString(connectionString);

                TalberenLogger.Instance.LogDebug("Call to open sap connection.");
              
                if (executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").Element("SNCLibPath") != null)
                {
                    alfman.SapConnector.SNCLib = executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation").GetValueOfElement<string>("SNCLibPath");
                    TalberenLogger.Instance.LogDebug("SNC lib path set successfully.");
                }

                alfman.SapConnector.OpenConnection(false);
                blnStatus = true;
                TalberenLogger.Instance.LogDebug("Call to open sap connection:Success");
            }
            catch
            {
                // The status is set, but the rethrow means a caller never receives false; the
                // caller gets the exception instead.
                blnStatus = false;
                throw;
            }
            finally
            {
                // Release the connection if something is open.
                if (alfman != null && alfman.SapConnector != null && alfman.SapConnector.IsConnectionOpen)
                {
                    alfman.SapConnector.CloseConnection();
                }
                alfman = null;
            }
            return blnStatus;
        }

        /// Create connection string
        public static string GetConnectionString(XDocument executionInfoXML,Ssotype ssotype, EPLogonUsing eplogonusing, out string systemUsername)
        {
            // Throws when LogonInformation is missing. Builds fields joined by "<>": one of two
            // 12-field layouts, then 5 SNC fields, 2 EPAuthScheme fields, optional SiteMinder and
            // port fields, padding to 31 fields, and a final SNCWithUserPassword flag. A value
            // that itself contains "<>" adds fields and shifts every later one.
            TalberenLogger.Instance.LogDebug("GetConnectionString called.");

            string strConnectionString = string.Empty;
            string strLogonLanguage = string.Empty;
            string strLogonPassword = string.Empty;
            var logonX = executionInfoXML.Root.Element("LogonInformation");

            if (logonX == null)
            {
                TalberenLogger.Instance.LogWarning("Imcomplete Logon Details.");

                throw new Exception(Resources.CoreResourceLocator.Current.GetValue(Resources.ResourceManagerName.CoreResourceManager,"IDS_IncompleteLogonDetails"));//"Incomplete Logon Details");
            }

            var serverInfoX = executionInfoXML.Root.Element("LogonInformation").Element("SapServerInformation");

            //system name
            string strSystemName =
                    serverInfoX.GetValueOfElement<string>("SystemName");

            //logon language
            int nEp_scheme_val = 0;

            // An empty or missing language falls back to "EN".
            if (string.IsNullOrEmpty(serverInfoX.GetValueOfElement<string>("SAPLogonLanguage")))
            {
                TalberenLogger.Instance.LogDebug("SAP Logon language: EN");

                strLogonLanguage = "EN";
            }
            else
            {
                strLogonLanguage = serverInfoX.GetValueOfElement<string>("SAPLogonLanguage");

                TalberenLogger.Instance.LogDebug("SAP Logon Language: " + strLogonLanguage);
            }


            ALFManager alfman = new ALFManager();

            try
            {
                //user credentials
                if (
                    ((ssotype == Ssotype.WindowsSSO || ssotype == Ssotype.X509) ||
                    (ssotype == Ssotype.SAPSSO || ssotype == Ssotype.Cybersafe)) &&
                    string.IsNullOrEmpty(strLogonPassword) && serverInfoX.Element("SSODetails")
                        .GetValueOfElement<bool>("SNCWithUserPassword") == false)
                {
                    // strLogonPassword is still empty when checked, so the choice rests on SSO
                    // type and SNCWithUserPassword. Windows SSO, X509, SAPSSO or Cybersafe without
                    // the user-password flag get this fixed literal; every other case reads
                    // ServerCredentials/Password.
                    strLogonPassword = "$1$1$1$1";
                }
                else
                {
                    strLogonPassword = logonX.Element("ServerCredentials").GetValueOfElement<string>("Password");
                }

                string strLogonUser = string.Empty;

                // strLogonUser feeds the application-server layout and the SiteMinder fragment.
                // The message-server layout reads UserName from the XML again, so the SPNego
                // blanking below does not reach it there.
                strLogonUser = logonX.Element("ServerCredentials").GetValueOfElement<string>("UserName");

                TalberenLogger.Instance.LogDebug("SAP Server Credentials, username: " + logonX.Element("ServerCredentials").GetValueOfElement<string>("UserName"));

                //system user name
                systemUsername = string.Empty;

                // Only SAPSSO and Cybersafe set a system user. SystemUserName_SapSso wins when
                // both elements exist, even for Cybersafe, and all other types leave it empty.
                if (ssotype == Ssotype.SAPSSO || ssotype == Ssotype.Cybersafe)
                {
                    if (serverInfoX.Element("SSODetails").Element("SystemUserName_SapSso") != null)
                    {
                        systemUsername = serverInfoX.Element("SSODetails").GetValueOfElement<string>("SystemUserName_SapSso");
                    }
                    else if (serverInfoX.Element("SSODetails").Element("SystemUserName_CyberSafe") != null)
                    {
                        systemUsername = serverInfoX.Element("SSODetails").GetValueOfElement<string>("SystemUserName_CyberSafe");
                    }
                }


                //Construct different strings for epmap and epauto used during load and download.
                if (ssotype == Ssotype.EpLogon)
                {
                    // EpLogon with SPNego clears user and password; other EpLogon modes keep them.
                    if (eplogonusing == EPLogonUsing.SPNego)//For load
                    {
                        strLogonUser = string.Empty;
                        strLogonPassword = string.Empty;

                    }


                }
            
                // An empty ApplicationServerHost selects the message-server layout. In it, field 3
                // is empty, EpUrl appears as fields 7 and 10, MsgLogonGroup and MessageServerHost
                // are fields 8 and 9, and the last field is "Msg".
                if (string.IsNullOrEmpty(serverInfoX.GetValueOfElement<string>("ApplicationServerHost")))
                {
                    TalberenLogger.Instance.LogDebug("Message server connection string.");

                    //Msg Services
                    strConnectionString =
                            strSystemName + "<>" +
                            strLogonLanguage + "<>" +
                            string.Empty + "<>" +
                            serverInfoX.GetValueOfElement<string>("Client") + "<>" +
                            logonX.Element("ServerCredentials").GetValueOfElement<string>("UserName") + "<>" +
                            strLogonPassword + "<>" +
                            serverInfoX.Element("SSODetails").GetValueOfElement<string>("EpUrl") + "<>" +
                            serverInfoX.GetValueOfElement<string>("MsgLogonGroup") + "<>" +
                            serverInfoX.GetValueOfElement<string>("MessageServerHost") + "<>" +
                            serverInfoX.Element("SSODetails").GetValueOfElement<string>("EpUrl") + "<>" +
                            GetSchemestring(ssotype, out nEp_scheme_val) + "<>" +
                            "Msg";
                }
                else
                {
                    // The application-server layout keeps the same 12-field count: host in field
                    // 3, SystemNo in field 7, two empty fields, then EpUrl. Both layouts thus put
                    // the scheme in field 11 and the type marker in field 12.
                    TalberenLogger.Instance.LogDebug("Application server connection string.");

                    //Application Services
                    strConnectionString =
                        strSystemName + "<>" +
                        strLogonLanguage + "<>" +
                        serverInfoX.GetValueOfElement<string>("ApplicationServerHost") + "<>" +
                        serverInfoX.GetValueOfElement<string>("Client") + "<>" +
                        strLogonUser + "<>" +
                        strLogonPassword + "<>" +
                        serverInfoX.GetValueOfElement<string>("SystemNo") + "<>" +
                        string.Empty + "<>" +
                        string.Empty + "<>" +
                        serverInfoX.Element("SSODetails").GetValueOfElement<string>("EpUrl") + "<>" +
                        GetSchemestring(ssotype, out nEp_scheme_val) + "<>" +
                        "App";
                }

                // Non-SSO leaves the QOP at 0. Other types read SNC_QOP, which X509, SAPSSO and
                // Cybersafe then replace with their own element.
                int sncQop = 0;
                if (ssotype != Ssotype.NonSSO)
                {
                    sncQop = serverInfoX.Element("SSODetails").GetValueOfElement<int>("SNC_QOP");

                    //overwrite sncQop by SSO Type.
                    if (ssotype == Ssotype.X509)
                    {
                        sncQop = serverInfoX.Element("SSODetails").GetValueOfElement<int>("SNC_QOP_X509");
                    }
                    else if (ssotype == Ssotype.SAPSSO)
                    {
                        sncQop = serverInfoX.Element("SSODetails").GetValueOfElement<int>("SncQop_SapSso");
                    }
                    else if (ssotype == Ssotype.Cybersafe)
                    {
                        sncQop = serverInfoX.Element("SSODetails").GetValueOfElement<int>("SncQop_CyberSafe");
                    }
                }

           
                // Each branch appends the same five fields: flag, partner name, SNCLibPath, my
                // name and QOP, each read from the elements for its SSO type. Inside a branch the
                // type test is always true, so the flag is "True" and the type-specific names are
                // used.
                if (ssotype == Ssotype.X509)
                {
                    strConnectionString +=
                            "<>" + (ssotype == Ssotype.X509).ToString() + "<>" +
                            (ssotype == Ssotype.X509
                                ? serverInfoX.Element("SSODetails").GetValueOfElement<string>("SNCPartnerName_X509")
                                : string.Empty) + "<>" +
                            serverInfoX.GetValueOfElement<string>("SNCLibPath") + "<>" +
                            ((ssotype == Ssotype.X509) &&
                             !string.IsNullOrEmpty(serverInfoX.Element("SSODetails")
                                 .GetValueOfElement<string>("SNCMyName_X509"))
                                ? serverInfoX.Element("SSODetails").GetValueOfElement<string>("SNCMyName_X509")
                                : string.Empty) + "<>" +
                            sncQop;
                }
                else if (ssotype == Ssotype.SAPSSO)
                {
                    strConnectionString +=
                        "<>" + (ssotype == Ssotype.SAPSSO).ToString() + "<>" +
                        (ssotype == Ssotype.SAPSSO
                            ? serverInfoX.Element("SSODetails").GetValueOfElement<string>("SncPartnerName_SapSso")
                            : string.Empty) + "<>" +
                        serverInfoX.GetValueOfElement<string>("SNCLibPath") + "<>" +
                        ((ssotype == Ssotype.SAPSSO) &&
                         !string.IsNullOrEmpty(
                             serverInfoX.Element("SSODetails").GetValueOfElement<string>("SncMyName_SapSso"))
                            ? serverInfoX.Element("SSODetails").GetValueOfElement<string>("SncMyName_SapSso")
                            : string.Empty) + "<>" +
                        sncQop;
                }
                else if (ssotype == Ssotype.Cybersafe)
                {
                    strConnectionString +=
                        "<>" + (ssotype == Ssotype.Cybersafe).ToString() + "<>" +
                        (ssotype == Ssotype.Cybersafe
                            ? serverInfoX.Element("SSODetails").GetValueOfElement<string>("SncPartnerName_CyberSafe")
                            : string.Empty) + "<>" +
                        serverInfoX.GetValueOfElement<string>("SNCLibPath") + "<>" +
                        ((ssotype == Ssotype.Cybersafe) &&
                         !string.IsNullOrEmpty(
                             serverInfoX.Element("SSODetails").GetValueOfElement<string>("SncMyName_CyberSafe"))
                            ? serverInfoX.Element("SSODetails").GetValueOfElement<string>("SncMyName_CyberSafe")
                            : string.Empty) + "<>" +
                        sncQop;
                }
                else
                {
                    // This branch covers NonSSO, WindowsSSO and any other type. Only WindowsSSO
                    // gets "True", a partner name and SNCMyName; the rest get "False", two empty
                    // names and the shared SNCLibPath.
                    strConnectionString +=
                        "<>" + (ssotype == Ssotype.WindowsSSO).ToString() + "<>" +
                        (ssotype == Ssotype.WindowsSSO
                            ? serverInfoX.Element("SSODetails").GetValueOfElement<string>("SNCPartnerName")
                            : string.Empty) + "<>" +
                        serverInfoX.GetValueOfElement<string>("SNCLibPath") + "<>" +
                        ((ssotype == Ssotype.WindowsSSO) &&
                         !string.IsNullOrEmpty(serverInfoX.Element("SSODetails")
                             .GetValueOfElement<string>("SNCMyName"))
                            ? serverInfoX.Element("SSODetails").GetValueOfElement<string>("SNCMyName")
                            : string.Empty) + "<>" +
                        sncQop;
                }
            


                // epschemeval
                strConnectionString += "<>EPAuthScheme<>" + nEp_scheme_val;

                // SiteMinder adds one more field, built from SMURL and the user and password
                // chosen above.
                if (ssotype == Ssotype.SiteMinder)
                {
                    strConnectionString += CreateSiteMinderString(serverInfoX.Element("SSODetails").GetValueOfElement<string>("SMURL"), strLogonUser, strLogonPassword);
                }

                // The message server port is appended, trimmed, only in the message-server layout
                // and only when it is non-empty.
                if (string.IsNullOrEmpty(serverInfoX.GetValueOfElement<string>("ApplicationServerHost")))
                {
                    if (!string.IsNullOrEmpty(serverInfoX.GetValueOfElement<string>("MessageServerPort")))
                    strConnectionString = strConnectionString + "<>" + serverInfoX.GetValueOfElement<string>("MessageServerPort").Trim();
                }


                // Example: Windows SSO over a message server with a port gives 12 + 5 + 2 + 1 = 20
                // fields, so counter is 11, and 11 delimiters bring the count to 31. The flag
                // appended next is therefore always field 32 (index 31). More than 31 fields make
                // counter negative, and new string throws ArgumentOutOfRangeException.
                string[] arr = strConnectionString.Split(new string[] { "<>" }, StringSplitOptions.None);
                string sDelimiter = "<>";
                int count = arr.Length;
                int maxcount = 31; //This constant has to be maintained during change in no. of fiels in the string by CPM
                int counter = maxcount - count;

                // Produces counter copies of "<>" by filling a string with 'a' and replacing each
                // character; a counter of 0 gives an empty string.
                string stringToAdd = new string('a', counter);
                stringToAdd = stringToAdd.Replace("a", sDelimiter);

                strConnectionString = strConnectionString + stringToAdd + "<>" + serverInfoX.Element("SSODetails").GetValueOfElement<bool>("SNCWithUserPassword").ToString();
         
                // This transformed string is what the method returns and what CreateSAPConnection
                // and CheckConecction pass to GetLogonFieldsFromALFString.
                strConnectionString = alfman.GetEncryptedSaveStringV8(strConnectionString);

                TalberenLogger.Instance.LogDebug("Encrypted connection string created.");
            }
            catch
            {
                // Any failure in the steps above is logged and rethrown unchanged.
                TalberenLogger.Instance.LogWarning("Error in creating connection string.");
                throw;
            }

            return strConnectionString;
        }


        /// <summary>
        /// Maps the SSO type to the scheme field text and the EPAuthScheme number. EpLogon gives
        /// "EP" and 1, SiteMinder gives "SITEMINDER" and 2, and any other type gives "Normal" and
        /// 0.
        /// </summary>
        private static string GetSchemestring(Ssotype ssotype, out int epschemeval)
        {
            string strScheme = "Normal";
            epschemeval = 0;
            if (ssotype == Ssotype.EpLogon)
            {
                strScheme = "EP";
                epschemeval = 1;
            }
            if (ssotype == Ssotype.SiteMinder)
            {
                strScheme = "SITEMINDER";
                epschemeval = 2;
            }
            return strScheme;
        }

        /// Get app version from the MSI
        public static int GetAppVersionFromMSI()
        {
            // Delegates entirely to Utility.GetAppVersionIntFromMSI.
            return Utility.GetAppVersionIntFromMSI();
        }

        private static string CreateSiteMinderString(string pstrUrl, string pstrUser, string pstrPwd)
        {
            string strSiteMinderString = string.Empty;

            // Values are concatenated as given, with no XML escaping. The leading "<>" makes the
            // fragment one extra field of the connection string.
            strSiteMinderString = "<><Siteminder><SMURL>" + pstrUrl + "</SMURL><SMUSER>" + pstrUser + "</SMUSER><SMPWD>" + pstrPwd + "</SMPWD></Siteminder>";

            return strSiteMinderString;
        }

    }
}
