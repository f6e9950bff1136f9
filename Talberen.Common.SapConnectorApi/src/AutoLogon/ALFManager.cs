/*
 * Builds and parses saved SAP logon strings, moving them between a SapConnector object, a
 * DataTable row, single-line files and two XML settings files under the roaming application-data
 * folder. The current format joins fields with "<>" at fixed positions: server fields 0–8, EP URL
 * 9, scheme label 10, App/Msg 11, SNC 12–16, scheme code 17–18, then an optional SiteMinder block
 * and port, the SNC-with-credentials flag at 31 and a description at 32. The whole text is then
 * encrypted with EncryptionHandler. An older format hex-encodes each field, ends each with a
 * marker character and encrypts with Cipher128. Saving reads the SapConnector property; reading
 * replaces it, trying the current format before the older one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Common.SapConnectorApi.Resource;

namespace Talberen.Common.SapConnectorApi.AutoLogon
{
    /// <summary>
    /// Manager utility to processes the SAP Connector logon files (*.alf) 
    /// and set data to SAP Connector's application object .
    /// </summary>
    public class ALFManager
    {
        /// <summary>
        /// Key passed to EncryptionHandler for every "&lt;&gt;" string, both by the writers and by
        /// PopulateObject when decrypting, so both sides must use this same value for a saved
        /// string to be read back.
        /// </summary>
        private const string EncryptKey = "&%#@?,:*";
        /// <summary>
        /// Key for Cipher128 in the older marker-character format, shared by
        /// GetEncryptedSaveStringV7 for encryption and PopulateObjectV7 for decryption.
        /// </summary>
        private const string McstrALFKey = "stspalfkey";

        /// <summary>
        /// Connector that the save and connection-string methods read from and that the populate
        /// methods replace with a newly created instance; it stays null until assigned or
        /// populated, so a save call made before that fails with an exception.
        /// </summary>
        private SapConnector sapConnector = null;
        private string defaultLogonLanguage = string.Empty;
        /// <summary>
        /// Single path that the parameterless Save writes and the parameterless reader opens as a
        /// one-line file, and that GetEncryptedConnectionString and GetlogonAlfNameFromLogonID load
        /// as XML with LogonInfo entries.
        /// </summary>
        private readonly string mstrFileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TalbeRen\Connector\11\LogonSettings.xml";
        /// <summary>
        /// Public, settable path of the second XML file, whose LogonInfo entries map LogonId values
        /// to AutologonKey values for GetlogonAlfNameFromLogonID.
        /// </summary>
        public string alcPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TalbeRen\Connector\11\WsSAPConnector.xml";
        /// <summary>
        /// Field index where the SNC-with-credentials flag must land; the writer pads with empty
        /// fields up to this count so PopulateObject finds the flag at index 31 and the description
        /// at index 32 no matter how many fields came before.
        /// </summary>
        private int offsetOfSNCUserPassword = 31;

        /// <summary>
        /// Represents the SAP logon process type.
        /// </summary>
        public enum LogonProcessEnum
        {
            Normal,
            EP
        }

        /// <summary>
        /// Represents the SAP logon type.
        /// </summary>
        public enum LogonTypeEnum
        {
            Ini,
            App,
            Msg
        }

        /// <summary>
        /// Initializes a new instance of the ALFManager class.
        /// </summary>
        public ALFManager()
        {
            TalberenLogger.Instance.LogDebug("ALFManager constructor");
        }

        /// <summary>
        /// The SAP Connector object
        /// </summary>
        public SapConnector SapConnector
        {
            get { return sapConnector; }
            // Assign a connector before calling any save or connection-string method; the populate
            // methods overwrite whatever is set here.
            set { sapConnector = value; }
        }

        /// <summary>
        /// Gets the encrypted connect string created from logon infomation.
        /// </summary>
        /// <param name="pstrConnString">Connection string</param>
        /// <returns>Returns connection string</returns>
        public string GetEncryptedSaveStringV8(string pstrConnString)
        {
            // Encrypts text the caller has already laid out, using the same key as the other V8
            // methods, so a correctly formatted result can later be passed to
            // GetLogonFieldsFromALFString.
            return EncryptionHandler.EncryptString(pstrConnString, EncryptKey);
        }

        /// <summary>
        /// Gets the encrypted connect string to save ALF file
        /// </summary>
        /// <returns></returns>
        public string GetEncryptedSaveStringV8()
        {
            TalberenLogger.Instance.LogDebug("Entering, GetEncryptedSaveStringV8()");

            string retString = null;
            // Dispatches on the connector's logon type. Each branch first puts the router string
            // in front of the address it will save, then lays out fields 0–8 through
            // CreateServerString. The prefixed address is written back into the connector, so this
            // call changes the object; the StartsWith tests keep a repeated call from prefixing
            // twice.
            if (sapConnector.GetLogonType() == SapLogonType.SapIniLogon)
            {
                SapConnectorIni connector =    (SapConnectorIni)sapConnector;
                // An Ini connector counts as message-server when it has a message server address;
                // only that address gets the prefix, otherwise the application server address
                // does. This branch uses the router string as it is, without FormatRouterString,
                // and an empty RouterString always passes StartsWith, so nothing changes then.
                if (connector.MsgServerAddress.Length > 0)
                {
                    if (!connector.MsgServerAddress.StartsWith(connector.RouterString, StringComparison.InvariantCultureIgnoreCase))
                    {
                        connector.MsgServerAddress = connector.RouterString + connector.MsgServerAddress;
                    }
                }
                else
                {
                    if (!connector.AppServerAddress.StartsWith(connector.RouterString, StringComparison.InvariantCultureIgnoreCase))
                    {
                        connector.AppServerAddress = connector.RouterString + connector.AppServerAddress;
                    }
                }


                 retString = CreateServerString(connector.SystemName,
                                                connector.Language, 
                                                connector.AppServerAddress, 
                                                connector.Client, 
                                                connector.UserName,
                                                connector.Password, 
                                                connector.SystemNumber, 
                                                connector.MsgServerGroup, 
                                                connector.MsgServerAddress);
            }
            else if (sapConnector.GetLogonType() == SapLogonType.SapAppServerLogon)
            {
                SapConnectorAppServer connector = (SapConnectorAppServer)sapConnector;

                // Example: RouterString "gw" and address "host" become RouterString "/H/gw/H/" and
                // address "/H/gw/H/host". The test compares against the unformatted router, but on
                // a second call the address already starts with the stored formatted router, so it
                // is not prefixed again.
                if (!connector.AppServerAddress.StartsWith(connector.RouterString, StringComparison.InvariantCultureIgnoreCase))
                {
                    connector.RouterString = FormatRouterString(connector.RouterString);
                    connector.AppServerAddress = connector.RouterString + connector.AppServerAddress;
                }


                // Fields 7 and 8 are written empty; an empty field 8 is what makes PopulateObject
                // rebuild an application-server connector.
                retString = CreateServerString(connector.SystemName, 
                                               connector.Language,
                                               connector.AppServerAddress, 
                                               connector.Client, 
                                               connector.UserName, 
                                               connector.Password,
                                               connector.SystemNumber, 
                                               string.Empty, 
                                               string.Empty);
            }
            else if (sapConnector.GetLogonType() == SapLogonType.SapMsgServerLogon)
            {
                SapConnectorMsgServer connector = (SapConnectorMsgServer)sapConnector;

                if (!connector.MsgServerAddress.StartsWith(connector.RouterString, StringComparison.InvariantCultureIgnoreCase))
                {
                    connector.RouterString = FormatRouterString(connector.RouterString);
                    connector.MsgServerAddress = connector.RouterString + connector.MsgServerAddress;
                }

                // Field 0 comes from MsgServerSystemName and fields 2 and 6 are empty; the
                // non-empty address in field 8 makes the reader build a message-server connector.
                retString = CreateServerString(connector.MsgServerSystemName,
                                               connector.Language, 
                                               string.Empty, 
                                               connector.Client,
                                               connector.UserName,
                                               connector.Password, 
                                               string.Empty, 
                                               connector.MsgServerGroup,
                                               connector.MsgServerAddress);
            }

            // Completes field 9 and writes field 10. CreateServerString ends with "<>", so for
            // EnterprisePortal the URL becomes field 9 and "EP" field 10; for SiteMinder and None,
            // field 9 stays empty and the label is field 10. PopulateObject derives
            // EnterprisePortal from a non-empty field 9, not from this label.
            if (sapConnector.EPAuthScheme == EPAuthScheme.EnterprisePortal)
            {
                retString = retString + sapConnector.EPUrl + "<>EP";
            }
            else if (sapConnector.EPAuthScheme == EPAuthScheme.Siteminder)
            {
                retString = retString + "<>SITEMINDER";
            }
            else if (sapConnector.EPAuthScheme == EPAuthScheme.None)
            {
                retString = retString + "<>Normal";
            }


            
            // Field 11 records App or Msg; for an Ini connector it follows the same
            // message-address test used above, and any connector that is neither Ini nor
            // application-server writes Msg.
            if (sapConnector is SapConnectorIni)
            {
                if (((SapConnectorIni)sapConnector).MsgServerAddress.Length > 0)
                {
                    retString = retString + "<>Msg";
                }
                else
                {
                    retString = retString + "<>App";
                }
            }
            else if (sapConnector is SapConnectorAppServer)
            {
                retString = retString + "<>App";
            }
            else
            {
                retString = retString + "<>Msg";
            }

            // Fields 12–16 carry the SNC settings, with SNCMode written as "True" or "False" so
            // Convert.ToBoolean can read it back. Field 17 is the literal "EPAuthScheme" and field
            // 18 the scheme's integer value, which the reader uses in preference to the label in
            // field 10.
            retString = retString + "<>" + sapConnector.SNCMode.ToString() + "<>" + sapConnector.SNCPartnerName + "<>" + sapConnector.SNCLib + "<>" + sapConnector.SNCMyName + "<>" + sapConnector.SNCQop;
            retString = retString + "<>" + "EPAuthScheme" + "<>" + Convert.ToInt32(sapConnector.EPAuthScheme).ToString();

            // The SiteMinder block starts with its own separator and becomes field 19, which moves
            // any port that follows to field 20.
            if (sapConnector.EPAuthScheme == EPAuthScheme.Siteminder)
            {
                retString = retString + CreateSiteMinderString(sapConnector.EPUrl, sapConnector.UserName, sapConnector.Password);
            }

            // The port is appended only when non-empty, as field 19, or 20 after a SiteMinder
            // block; application-server connectors write no port.
            if (sapConnector is SapConnectorMsgServer)
            {
                if (!string.IsNullOrEmpty(((SapConnectorMsgServer)sapConnector).MsgServerPort))
                {
                    retString = retString + "<>" + (sapConnector as SapConnectorMsgServer).MsgServerPort;
                    TalberenLogger.Instance.LogDebug($"SapConnectorMsgServer Port number =  {(sapConnector as SapConnectorMsgServer).MsgServerPort} added");
                }
            }
            else if (sapConnector is SapConnectorIni)
            {
                if (!string.IsNullOrEmpty(((SapConnectorIni)sapConnector).MsgServerPort))
                {
                    retString = retString + "<>" + (sapConnector as SapConnectorIni).MsgServerPort;
                    TalberenLogger.Instance.LogDebug($"SapConnectorIni Port number =  {(sapConnector as SapConnectorIni).MsgServerPort} added");
                }
            }
            
            // Counts the fields so far to work out the padding. Example: fields 0–18 with no
            // SiteMinder block and no port give 19, so 31 − 19 = 12 separators are added, bringing
            // the count to 31 and putting the flag appended below at index 31. With a SiteMinder
            // block and a port (21 fields), 10 are added.
            var newArray = retString.Split(new string[] { "<>" }, StringSplitOptions.None);
            int currentlength = newArray.Length;
            // Builds one "a" per missing field, and the next step turns each into a "<>"
            // separator, so every "a" adds exactly one empty field.
            var temp = string.Concat(Enumerable.Repeat("a", offsetOfSNCUserPassword - currentlength));

            temp = temp.Replace("a", "<>");

            retString = retString + temp;

            // The SNC-with-credentials flag is written as the bool's text, which PopulateObject
            // parses back with Convert.ToBoolean.
            retString = retString + "<>" + this.SapConnector.SNCWithUserNamePassword;

            // The optional description becomes field 32; the reader assigns it only when more than
            // 32 fields are present.
            if (!string.IsNullOrEmpty(this.SapConnector.AutologonDescription))
                retString = retString + "<>" + this.SapConnector.AutologonDescription;

            // The joined text is encrypted once as a whole; PopulateObject decrypts before
            // splitting, so no single field is encrypted on its own.
            retString = EncryptionHandler.EncryptString(retString, EncryptKey);

            TalberenLogger.Instance.LogDebug("Exiting, GetEncryptedSaveStringV8()");

            return retString;
        }

        /// <summary>
        /// Wraps a router string in "/H/" on both ends, adding each only when missing and comparing
        /// case-insensitively. Examples: "gw" gives "/H/gw/H/", "/H/gw" gives "/H/gw/H/", and an
        /// empty string gives "/H/", because after the first step it already ends with "/H/".
        /// </summary>
        private string FormatRouterString(string routerString)
        {
            if (routerString.StartsWith("/H/", StringComparison.InvariantCultureIgnoreCase) == false)
            {
                routerString = "/H/" + routerString;
            }
            if (routerString.EndsWith("/H/", StringComparison.InvariantCultureIgnoreCase) == false)
            {
                routerString += "/H/";
            }
            return routerString;
        }


        /// <summary>
        /// Gets the encrypted connect string to save ALF file using datatable
        /// </summary>
        /// <param name="pdtblConnParams">connection parameters to save/encrypt</param>
        /// <returns></returns>
        public string GetEncryptedSaveStringV8(DataTable pdtblConnParams)
        {
            string retString = null;

            // Only the first row is read, so the table needs at least one row. LogonType holds the
            // SapLogonType integer as text, and a non-numeric value makes int.Parse throw
            // FormatException.
            DataRow dr = pdtblConnParams.Rows[0];
            // Lays out fields 0–8 the same way as the object version, but no router prefix is
            // added, and the message-server case takes field 0 from the SystemName column. A
            // LogonType outside the three cases leaves retString null, and the concatenations
            // below then start from empty text.
            switch ((SapLogonType)int.Parse(dr["LogonType"].ToString()))
            {
                case SapLogonType.SapIniLogon:
                    retString = CreateServerString(dr["SystemName"].ToString(),
                                   dr["Language"].ToString(),
                                   dr["AppServerAddress"].ToString(),
                                   dr["Client"].ToString(),
                                   dr["UserName"].ToString(),
                                   dr["Password"].ToString(),
                                   dr["SystemNumber"].ToString(),
                                   dr["MsgServerGroup"].ToString(),
                                   dr["MsgServerAddress"].ToString());
                    break;

                case SapLogonType.SapAppServerLogon:
                    retString = CreateServerString(dr["SystemName"].ToString(),
                                                    dr["Language"].ToString(),
                                                    dr["AppServerAddress"].ToString(),
                                                    dr["Client"].ToString(),
                                                    dr["UserName"].ToString(),
                                                    dr["Password"].ToString(),
                                                    dr["SystemNumber"].ToString(),
                                                    string.Empty,
                                                    string.Empty);
                    break;

                case SapLogonType.SapMsgServerLogon:
                    retString = CreateServerString(dr["SystemName"].ToString(),
                                                    dr["Language"].ToString(),
                                                    string.Empty,
                                                    dr["Client"].ToString(),
                                                    dr["UserName"].ToString(),
                                                    dr["Password"].ToString(),
                                                    string.Empty,
                                                    dr["MsgServerGroup"].ToString(),
                                                    dr["MsgServerAddress"].ToString());
                    break;
            }

            string EPUrl = dr["EPUrl"].ToString();
            // The integer scheme code chooses the label for field 10 and is also written unchanged
            // as field 18.
            int epAuthCode =  Convert.ToInt32(dr["EPAuthScheme"].ToString());
            EPAuthScheme epAuth = (EPAuthScheme)epAuthCode;

            if (epAuth == EPAuthScheme.EnterprisePortal)
            {
                retString = retString + EPUrl + "<>EP";
            }
            else if (epAuth == EPAuthScheme.Siteminder)
            {
                retString = retString + "<>SITEMINDER";
            }
            else if (epAuth == EPAuthScheme.None)
            {
                retString = retString + "<>Normal";
            }

            SapLogonType logonType = (SapLogonType)int.Parse(dr["LogonType"].ToString());
            // Writes App for application-server rows, or for Ini rows whose MsgServerAddress is
            // empty; every other row, including an unknown type, writes Msg.
            if (logonType == SapLogonType.SapAppServerLogon || (logonType == SapLogonType.SapIniLogon && dr["MsgServerAddress"].ToString().Length == 0))
            {
                retString = retString + "<>App";
            }
            else
            {
                retString = retString + "<>Msg";
            }

            retString = retString + "<>" + dr["SNCMode"].ToString() + "<>" +
                                           dr["SNCPartnerName"].ToString() + "<>" +
                                           dr["SNCLib"].ToString() + "<>" +
                                           dr["SNCMyName"].ToString() + "<>" +
                                           dr["SNCQop"].ToString();
            retString = retString + "<>" +
                        "EPAuthScheme" + "<>" +
                        epAuthCode;

            if (epAuth == EPAuthScheme.Siteminder)
            {
                // SiteMinder values come from the SMURL, SMUSER and SMPWD columns, whereas the
                // object version builds the block from the EP URL and the connector's own user
                // name and password.
                retString = retString + CreateSiteMinderString(dr["SMURL"].ToString(), dr["SMUSER"].ToString(), dr["SMPWD"].ToString());
            }

            // This version ends after field 18 or the SiteMinder block and writes no port,
            // padding, SNC-with-credentials flag or description. When read back, PopulateObject
            // therefore leaves those values unset.
            retString = EncryptionHandler.EncryptString(retString, EncryptKey);

            return retString;
        }

        /// <summary>
        /// Gets the string to save on alf.
        /// </summary>
        /// <param name="pstrSystemName"></param>
        /// <param name="pstrLanguage"></param>
        /// <param name="pstrAppServerAddress"></param>
        /// <param name="pstrClient"></param>
        /// <param name="pstrUserName"></param>
        /// <param name="pstrPassword"></param>
        /// <param name="pstrSystemNumber"></param>
        /// <param name="pstrMsgServerGroup"></param>
        /// <param name="pstrMsgServerAddress"></param>
        /// <returns></returns>
        private string CreateServerString(string pstrSystemName,
                                        string pstrLanguage,
                                        string pstrAppServerAddress,
                                        string pstrClient,
                                        string pstrUserName,
                                        string pstrPassword,
                                        string pstrSystemNumber,
                                        string pstrMsgServerGroup,
                                        string pstrMsgServerAddress)
        {
            // Writes fields 0–8 in this fixed order, each followed by "<>", so the text always
            // ends with a separator and whatever is appended next starts field 9. Example:
            // ("S1","EN","host","100","u","p","00","","") gives
            // "S1<>EN<>host<>100<>u<>p<>00<><><>".
            return pstrSystemName + "<>" +
                   pstrLanguage + "<>" +
                   pstrAppServerAddress + "<>" +
                   pstrClient + "<>" +
                   pstrUserName + "<>" +
                   pstrPassword + "<>" +
                   pstrSystemNumber + "<>" +
                   pstrMsgServerGroup + "<>" +
                   pstrMsgServerAddress + "<>";
        }

        private string CreateSiteMinderString(string pstrUrl, string pstrUser, string pstrPwd)
        {
            // Returns one field that begins with its own "<>" separator. The values go between the
            // tags unescaped, and the reader takes the text between the first opening and first
            // closing tag of each name.
            return "<>" +
                   "<Siteminder>" +
                   "<SMURL>" + pstrUrl + "</SMURL>" +
                   "<SMUSER>" + pstrUser + "</SMUSER>" +
                   "<SMPWD>" + pstrPwd + "</SMPWD>" +
                   "</Siteminder>";
        }

        /// <summary>
        /// Reads the ALF logon file.
        /// </summary>
        private void GetLogonFieldsFromALF()
        {
            TalberenLogger.Instance.LogDebug("Entering, GetLogonFieldsFromALF()");

            StreamReader strFile = null;
            string strFileBuffer = string.Empty;

            // A failure to open the file is logged and rethrown as SapConnectorException, with the
            // path in the message followed by the original error text.
            try
            {
                strFile = File.OpenText(mstrFileName);
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError(ex.StackTrace);
                throw new SapConnectorException(string.Format(SapConnectorResource.IDM_ErrOpeningAlf, mstrFileName) + Environment.NewLine + Environment.NewLine + ex.Message);
            }

            // Only the first line is used, and the stream is closed before parsing. An empty file
            // makes ReadLine return null, which leads to the corrupt-file exception below.
            strFileBuffer = strFile.ReadLine();
            strFile.Close();

            if (strFileBuffer != null)
            {
                // Any failure in the "<>" format, including decryption, falls through to the older
                // marker format. Only when both fail is a SapConnectorException raised, carrying
                // the message of the second error.
                try
                {
                    PopulateObject(strFileBuffer);
                }
                catch
                {
                    try
                    {
                        PopulateObjectV7(strFileBuffer);
                    }
                    catch (Exception ex)
                    {
                        TalberenLogger.Instance.LogError("Error in GetLogonFieldsFromALF()", ex);
                        throw new SapConnectorException(SapConnectorResource.IDM_ErrReadingAlf + Environment.NewLine + Environment.NewLine + ex.Message);
                    }
                }
            }
            else
            {
                throw new Exception(SapConnectorResource.IDM_Corrupt_ALF);
            }
            TalberenLogger.Instance.LogDebug("Exiting, GetLogonFieldsFromALF()");
        }

        /// <summary>
        /// Works like the parameterless reader but opens a path the caller gives; on success the
        /// SapConnector property holds the newly built connector.
        /// </summary>
        public void GetLogonFieldsFromALF(string strFilename)
        {
            TalberenLogger.Instance.LogDebug("Entering, GetLogonFieldsFromALF()");
            StreamReader strFile = null;
            string strFileBuffer = string.Empty;

            try
            {
                strFile = File.OpenText(strFilename);
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError(ex.StackTrace);
                throw new SapConnectorException(string.Format(SapConnectorResource.IDM_ErrOpeningAlf, strFilename) + Environment.NewLine + Environment.NewLine + ex.Message);
            }

            strFileBuffer = strFile.ReadLine();
            strFile.Close();

            if (strFileBuffer != null)
            {
                try
                {
                    PopulateObject(strFileBuffer);
                }
                catch
                {
                    try
                    {
                        PopulateObjectV7(strFileBuffer);
                    }
                    catch (Exception ex)
                    {
                        TalberenLogger.Instance.LogError("Error in GetLogonFieldsFromALF()", ex);
                        throw new SapConnectorException(SapConnectorResource.IDM_ErrReadingAlf + Environment.NewLine + Environment.NewLine + ex.Message);
                    }
                }
            }
            else
            {
                throw new Exception(SapConnectorResource.IDM_Corrupt_ALF);
            }
            TalberenLogger.Instance.LogDebug("Exiting, GetLogonFieldsFromALF()");
        }
      

        /// <summary>
        /// Finds the LogonInfo entry whose DESCRIPTION1 equals alfName, ignoring case, and returns
        /// its DATA text without the first five characters, ready for GetLogonFieldsFromALFString.
        /// No match gives an empty string. So does any error, such as a missing file, a missing
        /// element, or DATA shorter than five characters; errors are also logged.
        /// </summary>
        public string GetEncryptedConnectionString(string alfName)
        {
            string connectionString = string.Empty;
            try
            {
                string readDescription = string.Empty;
                XDocument xml = XDocument.Load(mstrFileName);
                if (xml != null)
                {

                    IEnumerable<XElement> lic = xml.Root.Elements("LogonInfo");
                    foreach (XElement setting in lic)
                    {
                        readDescription = setting.Element("DESCRIPTION1").Value;

                        if ((readDescription.Equals(alfName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            connectionString = setting.Element("DATA").Value;
                            connectionString = connectionString.Substring(5);
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in getting autologon encrypted data from logonsettings file", ex);
            }
            return connectionString;
        }

        /// <summary>
        /// Two-step lookup: the LogonId in the alcPath file gives an AutologonKey, and the entry in
        /// the mstrFileName file whose KEY matches it, ignoring case, gives the DESCRIPTION1 name.
        /// Any error is logged and returns an empty string.
        /// </summary>
        public string GetlogonAlfNameFromLogonID(string logonSystemID)
        {
            string strLogonID = string.Empty;
            string keyValue = string.Empty;
            string keyToFind = string.Empty;
            string alfName = string.Empty;

            XDocument xml = null;
            
            try
            {
                xml = XDocument.Load(alcPath);
                if (xml != null)
                {
                    IEnumerable<XElement> Lics = xml.Root.Elements("LogonInfo");
                    foreach (XElement setting in Lics)
                    {
                        strLogonID = setting.Element("LogonId").Value;
                        if ((strLogonID.Equals(logonSystemID, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            keyToFind = setting.Element("AutologonKey").Value;
                            break;
                        }
                    }
                }


                // If no LogonId matched, keyToFind is still empty, so this loop returns the first
                // entry whose KEY is empty, if there is one.
                xml = XDocument.Load(mstrFileName);
                if (xml != null)
                {
                    IEnumerable<XElement> Lics = xml.Root.Elements("LogonInfo");

                    foreach (XElement setting in Lics)
                    {
                        keyValue = setting.Element("KEY").Value;
                        if ((keyValue.Equals(keyToFind, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            alfName = setting.Element("DESCRIPTION1").Value;
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in getting autologon name from selected system", ex);
            }
            return alfName;
        }

        /// <summary>
        /// Parses the connection string.
        /// </summary>
        /// <param name="pstrConnectionString">connection string.</param>
        public void GetLogonFieldsFromALFString(string pstrConnectionString)
        {
            TalberenLogger.Instance.LogDebug("Entering, GetLogonFieldsFromALFString()");

            // There is no fallback to the older format here, so only "<>" strings are accepted,
            // and any failure from PopulateObject propagates to the caller.
            if (pstrConnectionString != null)
            {
                PopulateObject(pstrConnectionString);
            }
            else
            {
                throw new Exception(SapConnectorResource.IDM_Corrupt_ALF);
            }
            TalberenLogger.Instance.LogDebug("Exiting, GetLogonFieldsFromALFString()");
        }

        /// <summary>
        /// Parses the saved connection string using datatable.
        /// </summary>
        /// <param name="pstrConnectionString">connection string.</param>
        /// <param name="pdtblConnParams">A datatable to populate</param>
        public void GetLogonFieldsFromALFString(string pstrConnectionString, DataTable pdtblConnParams)
        {
            // Appends one row to the caller's table, which must already contain every column that
            // PopulateObject writes.
            if (pstrConnectionString != null)
            {
                PopulateObject(pstrConnectionString, pdtblConnParams);
            }
            else
            {
                throw new Exception(SapConnectorResource.IDM_Corrupt_ALF);
            }
        }

        /// <summary>
        /// Save logon from a file and the client app will control how 'V8' string is created
        /// </summary>
        /// <param name="pstrAlfFile">Target file name</param>
        /// <param name="pshtAlfVersion">Version to generate compatibility string</param>
        public void Save(string pstrAlfFile, Int16 pshtAlfVersion)
        {
            TalberenLogger.Instance.LogDebug("Entering, Save Alf file");
            StreamWriter strFileWriter = null;
            string strFileBuffer = null;
            try
            {
                // 1 selects the "<>" format and 2 the older marker format. Any other value leaves
                // the buffer null, and WriteLine(null) writes only a line break, so the file is
                // created holding an empty line.
                switch (pshtAlfVersion)
                {
                    case 1:
                        strFileBuffer = GetEncryptedSaveStringV8();
                        break;

                    case 2:
                        strFileBuffer = GetEncryptedSaveStringV7();
                        break;
                }
                // The string is built before the file is opened, so a failure while building it
                // leaves any existing file untouched; File.CreateText replaces an existing file.
                strFileWriter = File.CreateText(pstrAlfFile);
                strFileWriter.WriteLine(strFileBuffer);
            }
            catch (IOException ex)
            {
                TalberenLogger.Instance.LogError(string.Format(SapConnectorResource.IDM_ErrSavingAlftoPath, pstrAlfFile) + Environment.NewLine + Environment.NewLine + ex.Message);
                throw new Exception(string.Format(SapConnectorResource.IDM_ErrSavingAlftoPath, pstrAlfFile) + Environment.NewLine + Environment.NewLine + ex.Message);
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in save Alf file: " + string.Format(SapConnectorResource.IDM_ErrMsg, ex.Message));
                throw new Exception(SapConnectorResource.IDM_ErrSaveLogon + "\n\n" + string.Format(SapConnectorResource.IDM_ErrMsg, ex.Message));
            }
            finally
            {
                // Closing in finally flushes the buffered line to disk and releases the file,
                // whether or not writing succeeded.
                if (strFileWriter != null)
                {
                    strFileWriter.Close();
                }
                TalberenLogger.Instance.LogDebug("Exiting, Save Alf file");
            }
        }

        /// <summary>
        /// Save logon information via app client. V8 is used to create string.
        /// </summary>
        public void Save()
        {
            TalberenLogger.Instance.LogDebug("Entering, Save Alf file");
            StreamWriter strFileWriter = null;
            string strFileBuffer = null;
            try
            {
                // Always uses the "<>" format and overwrites mstrFileName, the same file the
                // parameterless reader and the XML lookups load.
                strFileBuffer = GetEncryptedSaveStringV8();
                strFileWriter = File.CreateText(mstrFileName);
                strFileWriter.WriteLine(strFileBuffer);
            }
            catch (IOException ex)
            {
                TalberenLogger.Instance.LogError(string.Format(SapConnectorResource.IDM_ErrSavingAlftoPath, mstrFileName) + Environment.NewLine + Environment.NewLine + ex.Message);
                throw new Exception(string.Format(SapConnectorResource.IDM_ErrSavingAlftoPath, mstrFileName) + Environment.NewLine + Environment.NewLine + ex.Message);
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in save Alf file: " + string.Format(SapConnectorResource.IDM_ErrMsg, ex.Message));
                throw new Exception(SapConnectorResource.IDM_ErrSaveLogon + "\n\n" + string.Format(SapConnectorResource.IDM_ErrMsg, ex.Message));
            }
            finally
            {
                if (strFileWriter != null)
                {
                    strFileWriter.Close();
                }
                TalberenLogger.Instance.LogDebug("Exiting, Save Alf file");
            }
        }

        /// <summary>
        /// Gets the connection string
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString()
        {
            TalberenLogger.Instance.LogDebug("Entering, AlfManger GetConnectionString");
            try
            {
                // Returns the same encrypted text Save would write. Errors are logged and rethrown
                // as a plain Exception under the encrypt-logon message, with the original message
                // appended.
                return GetEncryptedSaveStringV8();
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in, AlfManger GetConnectionString: " + string.Format(SapConnectorResource.IDM_ErrMsg, ex.Message));
                throw new Exception(SapConnectorResource.IDM_ErrEncryptLogon + "\n\n" + string.Format(SapConnectorResource.IDM_ErrMsg, ex.Message));
            }
            finally
            {
                TalberenLogger.Instance.LogDebug("Exiting, AlfManger GetConnectionString");
            }
        }

        /// <summary>
        /// Gets the connection string using datatable
        /// </summary>
        /// <param name="pdtblConnParams">A datatable to use for autologon connection generation</param>
        /// <returns></returns>
        public string GetConnectionString(DataTable pdtblConnParams)
        {
            TalberenLogger.Instance.LogDebug("Entering, AlfManger GetConnectionString");
            try
            {
                // Builds the text from the first table row instead of the connector; errors are
                // wrapped the same way as in the parameterless overload.
                return GetEncryptedSaveStringV8(pdtblConnParams);
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in, AlfManger GetConnectionString: " + string.Format(SapConnectorResource.IDM_ErrMsg, ex.Message));
                throw new Exception(SapConnectorResource.IDM_ErrEncryptLogon + "\n\n" + string.Format(SapConnectorResource.IDM_ErrMsg, ex.Message));
            }
            finally
            {
                TalberenLogger.Instance.LogDebug("Exiting, AlfManger GetConnectionString");
            }
        }

        /// <summary>
        /// Gets the string to save the file.
        /// </summary>
        /// <returns>encrypted string to save file.</returns>
        private string GetEncryptedSaveStringV7()
        {
            TalberenLogger.Instance.LogDebug("Entering, GetEncryptedSaveStringV7()");

            string retString = null;

            // Each field is hex-encoded in reverse by Encrypt and followed by its own marker, in
            // the order õ ö ÷ ø ù ú û ü ý þ ÿ ô ó. PopulateObjectV7 finds each field by the first
            // occurrence of the markers around it. The constant fields between õ and ö, ø and ù, ù
            // and ú, and ý and þ are never extracted by the reader. Hex output never contains a
            // marker, so the markers stay unambiguous.
            if (sapConnector is SapConnectorAppServer)
            {
                SapConnectorAppServer connector = (SapConnectorAppServer)sapConnector;
                retString = Encrypt(connector.SystemName) + "õ" +
                            Encrypt("%jumble^dumble$") + "ö" +
                            Encrypt(connector.Language) + "÷" +
                            Encrypt(connector.AppServerAddress) + "ø" +
                            Encrypt("dum!#@blejumble#$%!") + "ù" +
                            Encrypt("tickw@*ick") + "ú" +
                            Encrypt(connector.Client) + "û" +
                            Encrypt(connector.UserName) + "ü" +
                            Encrypt(connector.Password) + "ý" +
                            Encrypt("win*dip^si!p") + "þ" +
                            Encrypt(connector.SystemNumber) + "ÿ" +
                            Encrypt(string.Empty) + "ô" +
                            Encrypt(string.Empty) + "ó";
            }
            else
            {
                // must be msg server connector at this point
                SapConnectorMsgServer connector = (SapConnectorMsgServer)sapConnector;
                retString = Encrypt(connector.MsgServerSystemName) + "õ" +
                            Encrypt("%jumble^dumble$") + "ö" +
                            Encrypt(connector.Language) + "÷" +
                            Encrypt(string.Empty) + "ø" +
                            Encrypt("dum!#@blejumble#$%!") + "ù" +
                            Encrypt("tickw@*ick") + "ú" +
                            Encrypt(connector.Client) + "û" +
                            Encrypt(connector.UserName) + "ü" +
                            Encrypt(connector.Password) + "ý" +
                            Encrypt("win*dip^si!p") + "þ" +
                            Encrypt(string.Empty) + "ÿ" +
                            Encrypt(connector.MsgServerGroup) + "ô" +
                            Encrypt(connector.MsgServerAddress) + "ó";
            }

            // The whole marker-separated text is then encrypted once with Cipher128 under
            // McstrALFKey; PopulateObjectV7 decrypts it with the same key before locating markers.
            Cipher128 Cipher = new Cipher128();
            retString = Cipher.Crypt(retString, McstrALFKey);
            TalberenLogger.Instance.LogDebug("Exiting, GetEncryptedSaveStringV7()");

            return retString;
        }

        /// <summary>
        /// Sets logon data on the sap logoin object using version 7 legacy approach.
        /// </summary>
        /// <param name="pstrFileBuffer">encrypted string from alf.</param>
        private void PopulateObjectV7(string pstrFileBuffer)
        {
            TalberenLogger.Instance.LogDebug("Entering, PopulateObjectV7()");

            try
            {
                int chrPos1;
                int chrPos2;

                Cipher128 Cipher = new Cipher128();
                pstrFileBuffer = Cipher.Decrypt(pstrFileBuffer, McstrALFKey);

                // The text between ô and ó is the message server address; a non-empty value
                // selects a message-server connector, otherwise an application-server one is
                // created.
                chrPos1 = pstrFileBuffer.IndexOf('ô', 0) + 1;
                chrPos2 = pstrFileBuffer.IndexOf('ó', 0);
                string temp = Decrpyt(pstrFileBuffer.Substring(chrPos1, chrPos2 - chrPos1));
                if (temp.Length > 0)
                {
                    sapConnector = new SapConnectorMsgServer();
                    SapConnectorMsgServer connector = (SapConnectorMsgServer)sapConnector;

                    connector.MsgServerAddress = Decrpyt(pstrFileBuffer.Substring(chrPos1, chrPos2 - chrPos1));
                    chrPos1 = pstrFileBuffer.IndexOf('ÿ', 0) + 1;
                    chrPos2 = pstrFileBuffer.IndexOf('ô', 0);
                    connector.MsgServerGroup = Decrpyt(pstrFileBuffer.Substring(chrPos1, chrPos2 - chrPos1));
                    // Setting chrPos1 to 1 and passing chrPos1 − 1 to Substring reads from index 0
                    // up to the õ marker. Example: õ at index 6 gives chrPos2 = 7 and Substring(0,
                    // 6).
                    chrPos1 = 1;
                    chrPos2 = pstrFileBuffer.IndexOf('õ', 0) + 1;
                    connector.MsgServerSystemName = Decrpyt(pstrFileBuffer.Substring(chrPos1 - 1, chrPos2 - chrPos1));
                }
                else
                {
                    sapConnector = new SapConnectorAppServer();
                    SapConnectorAppServer connector = (SapConnectorAppServer)sapConnector;
                    chrPos1 = pstrFileBuffer.IndexOf('÷', 0) + 1;
                    chrPos2 = pstrFileBuffer.IndexOf('ø', 0);
                    connector.AppServerAddress = Decrpyt(pstrFileBuffer.Substring(chrPos1, chrPos2 - chrPos1));
                    chrPos1 = pstrFileBuffer.IndexOf('þ', 0) + 1;
                    chrPos2 = pstrFileBuffer.IndexOf('ÿ', 0);
                    connector.SystemNumber = Decrpyt(pstrFileBuffer.Substring(chrPos1, chrPos2 - chrPos1));
                }

                chrPos1 = 1;
                chrPos2 = pstrFileBuffer.IndexOf('õ', 0) + 1;
                sapConnector.SystemName = Decrpyt(pstrFileBuffer.Substring(chrPos1 - 1, chrPos2 - chrPos1));
                chrPos1 = pstrFileBuffer.IndexOf('ö', 0) + 1;
                chrPos2 = pstrFileBuffer.IndexOf('÷', 0);
                sapConnector.Language = Decrpyt(pstrFileBuffer.Substring(chrPos1, chrPos2 - chrPos1));
                chrPos1 = pstrFileBuffer.IndexOf('ú', 0) + 1;
                chrPos2 = pstrFileBuffer.IndexOf('û', 0);
                sapConnector.Client = Decrpyt(pstrFileBuffer.Substring(chrPos1, chrPos2 - chrPos1));
                chrPos1 = pstrFileBuffer.IndexOf('û', 0) + 1;
                chrPos2 = pstrFileBuffer.IndexOf('ü', 0);
                sapConnector.UserName = Decrpyt(pstrFileBuffer.Substring(chrPos1, chrPos2 - chrPos1));
                chrPos1 = pstrFileBuffer.IndexOf('ü', 0) + 1;
                chrPos2 = pstrFileBuffer.IndexOf('ý', 0);
                sapConnector.Password = Decrpyt(pstrFileBuffer.Substring(chrPos1, chrPos2 - chrPos1));

                // The older format carries no EP or SNC data, so these are reset to off or empty
                // instead of keeping values from any earlier connector.
                sapConnector.EPUrl = string.Empty;
                sapConnector.EPLogonUsing = EPLogonUsing.None;
                sapConnector.EPAuthScheme = EPAuthScheme.None;
                sapConnector.SNCMode = false;
                sapConnector.SNCPartnerName = string.Empty;
                sapConnector.SNCLib = string.Empty;
                sapConnector.SNCMyName = string.Empty;
                sapConnector.SNCQop = 0;
            }
            catch (Exception ex)
            {
                // Any failure, for example a missing end marker that makes IndexOf return −1 and
                // Substring throw, is logged and rethrown as IDS_InvalidData.
                TalberenLogger.Instance.LogError("Error in PopulateObjectV7(): " + SapConnectorResource.IDS_InvalidData, ex);
                throw new Exception(SapConnectorResource.IDS_InvalidData);
            }
            TalberenLogger.Instance.LogDebug("Exiting, PopulateObjectV7()");
        }

        /// <summary>
        /// Updates the properties available on the connector object from string
        /// </summary>
        /// <param name="pstrFileBuffer">connection string</param>
        private void PopulateObject(string pstrFileBuffer)
        {
            TalberenLogger.Instance.LogDebug("Entering, PopulateObject()");
            TalberenLogger.Instance.LogDebug("Encrypted connection string received");

            // Decryption runs outside the try below, so its failures escape unwrapped; the file
            // readers catch them and then try the older format.
            pstrFileBuffer = EncryptionHandler.DecryptString(pstrFileBuffer, EncryptKey);

            // StringSplitOptions.None keeps empty fields, which the fixed indices rely on. Fewer
            // than nine fields makes the index below throw inside the try, which becomes
            // IDS_InvalidData.
            var splitValue = pstrFileBuffer.Split(new string[] { "<>" }, StringSplitOptions.None);
   
            try
            {
                //NOTE: conditional logic for message server vs app server.  if message server enum will be populated.
                if (splitValue[8].Length > 0)
                {
                    TalberenLogger.Instance.LogDebug("SapConnectorMsgServer sapconnector object created");
                    sapConnector = new SapConnectorMsgServer();
                    SapConnectorMsgServer connector = (SapConnectorMsgServer)sapConnector;

                    // Field 0 fills MsgServerSystemName here, and SystemName below as well.
                    connector.MsgServerGroup = splitValue[7];
                    connector.MsgServerAddress = splitValue[8];
                    connector.MsgServerSystemName = splitValue[0];

                    TalberenLogger.Instance.LogDebug($"MsgServerGroup : {connector.MsgServerGroup}");
                    TalberenLogger.Instance.LogDebug($"MsgServerAddress : {connector.MsgServerAddress}");
                    TalberenLogger.Instance.LogDebug($"MsgServerSystemName : {connector.MsgServerSystemName}");
                }
                else
                {
                    TalberenLogger.Instance.LogDebug("SapConnectorAppServer sapconnector object created");
                    sapConnector = new SapConnectorAppServer();

                    SapConnectorAppServer connector = (SapConnectorAppServer)sapConnector;
                    // Field 2 holds the application server address, including any router prefix
                    // the writer added, and field 6 the system number.
                    connector.AppServerAddress = splitValue[2];
                    connector.SystemNumber = splitValue[6];

                    TalberenLogger.Instance.LogDebug($"AppServerAddress : {connector.AppServerAddress}");
                    TalberenLogger.Instance.LogDebug($"SystemNumber : {connector.SystemNumber}");
                }

                //NOTE: these are the common props across both connstring types.
                sapConnector.SystemName = splitValue[0];
                sapConnector.Language = splitValue[1];
                sapConnector.Client = splitValue[3];
                sapConnector.UserName = splitValue[4];
                sapConnector.Password = splitValue[5];
                // Both are reset here, then derived again from field 9 and overridden by field 18
                // below.
                sapConnector.EPAuthScheme = EPAuthScheme.None;
                sapConnector.EPLogonUsing = EPLogonUsing.None;

                TalberenLogger.Instance.LogDebug($"SystemName : {sapConnector.SystemName}");
                TalberenLogger.Instance.LogDebug($"Language : {sapConnector.Language}");
                TalberenLogger.Instance.LogDebug($"Client : {sapConnector.Client}");
                TalberenLogger.Instance.LogDebug($"UserName : {sapConnector.UserName}");

                if (splitValue.Length > 32)
                {
                    // Field 32 exists only when the writer padded to index 31 and appended a
                    // description.
                    sapConnector.AutologonDescription = splitValue[32];
                }

                TalberenLogger.Instance.LogDebug($"AutologonDescription : {sapConnector.AutologonDescription}");

                // peform EP related logic
                if (splitValue.Length > 9)
                {
                    // Field 9 is the EP URL. A non-empty URL sets EnterprisePortal and picks
                    // Credentials when both user name and password are non-empty, otherwise
                    // SPNego.
                    sapConnector.EPUrl = splitValue[9];

                    TalberenLogger.Instance.LogDebug($"EPUrl : {sapConnector.EPUrl}");

                    if (sapConnector.EPUrl.Length > 0)
                    {
                        sapConnector.EPAuthScheme = EPAuthScheme.EnterprisePortal;


                        if ((sapConnector.UserName.Length > 0) && (sapConnector.Password.Length > 0))
                        {
                            sapConnector.EPLogonUsing = EPLogonUsing.Credentials;
                        }
                        else
                        {
                            sapConnector.EPLogonUsing = EPLogonUsing.SPNego;
                        }
                    }

                    TalberenLogger.Instance.LogDebug($"SapConnector EPAuthScheme =  {sapConnector.EPLogonUsing.ToString()}");

                }

                // perform SNC logic.
                if (splitValue.Length > 12 && sapConnector.EPAuthScheme == EPAuthScheme.None)
                {
                    // SNC fields are read only when field 9 left the scheme at None, so an EP
                    // entry keeps the new connector's SNC defaults. Field 12 must parse as a bool
                    // and field 16 as a 16-bit integer, otherwise the failure becomes
                    // IDS_InvalidData.
                    sapConnector.SNCMode = Convert.ToBoolean(splitValue[12]);
                    sapConnector.SNCPartnerName = splitValue[13];
                    sapConnector.SNCLib = splitValue[14];
                    sapConnector.SNCMyName = splitValue[15];
                    sapConnector.SNCQop = Convert.ToInt16(splitValue[16]);

                    if (sapConnector.SNCMode && sapConnector.SNCQop == 0)
                    {
                        // Example: field 12 "True" with field 16 "0" yields SNCQop 9; with SNC
                        // off, a zero quality of protection stays 0.
                        sapConnector.SNCQop = 9;
                    }

                    TalberenLogger.Instance.LogDebug($"SNCMode : {sapConnector.SNCMode}");
                    TalberenLogger.Instance.LogDebug($"SNCPartnerName : {sapConnector.SNCPartnerName}");
                    TalberenLogger.Instance.LogDebug($"SNCLib : {sapConnector.SNCLib}");
                    TalberenLogger.Instance.LogDebug($"SNCMyName : {sapConnector.SNCMyName}");
                    TalberenLogger.Instance.LogDebug($"SNCQop : {sapConnector.SNCQop}");
                }

                if (splitValue.Length > 31)
                {
                    // Field 31 exists when the writer padded up to that index; strings without
                    // padding leave the connector's flag as it was created.
                    sapConnector.SNCWithUserNamePassword = Convert.ToBoolean(splitValue[31]);

                    TalberenLogger.Instance.LogDebug($"SNCWithUserNamePassword = {sapConnector.SNCWithUserNamePassword} ");

                }

                //perform SiteMinder auth logic.
                if (splitValue.Length > 17)
                {
                    // Field 18 holds the integer scheme and replaces the value derived from field
                    // 9, so an entry saved with SiteMinder switches to it here. EPLogonUsing is
                    // not changed by this step. A string with exactly 18 fields passes the length
                    // test but lacks index 18.
                    sapConnector.EPAuthScheme = (EPAuthScheme)Convert.ToInt32(splitValue[18]);

                    if (sapConnector.EPAuthScheme == EPAuthScheme.Siteminder)
                    {
                        var sitemindervalue = splitValue[19];
                        var startIndex = -1;
                        var endIndex = -1;

                        // Each value is the text between the first opening and first closing tag
                        // of its name; a missing closing tag makes IndexOf return −1 and Substring
                        // throw, which becomes IDS_InvalidData.
                        startIndex = sitemindervalue.IndexOf("<SMURL>") + "<SMURL>".Length;
                        endIndex = sitemindervalue.IndexOf("</SMURL>");
                        sapConnector.SMUrl = sitemindervalue.Substring(startIndex, endIndex - startIndex);

                        startIndex = sitemindervalue.IndexOf("<SMUSER>") + "<SMUSER>".Length;
                        endIndex = sitemindervalue.IndexOf("</SMUSER>");
                        sapConnector.SMUser = sitemindervalue.Substring(startIndex, endIndex - startIndex);

                        startIndex = sitemindervalue.IndexOf("<SMPWD>") + "<SMPWD>".Length;
                        endIndex = sitemindervalue.IndexOf("</SMPWD>");
                        sapConnector.SMPwd = sitemindervalue.Substring(startIndex, endIndex - startIndex);

                        TalberenLogger.Instance.LogDebug($"SMUrl : {sapConnector.SMUrl}");
                        TalberenLogger.Instance.LogDebug($"SMUser : {sapConnector.SMUser}");

                        // Only a message-server connector gets a port: field 20 after a SiteMinder
                        // block, otherwise field 19 below. When no port was written, that index is
                        // a padding field, so the port becomes an empty string.
                        if (sapConnector is SapConnectorMsgServer)
                        {
                            if (splitValue.Length > 20)
                            {
                               
                                (sapConnector as SapConnectorMsgServer).MsgServerPort = splitValue[20];
                                TalberenLogger.Instance.LogDebug($"Portnumber added = {splitValue[20]} in EPAuthScheme = Siteminder");
                            }
                        }
               

                    }
                    else
                    {
                        // Application-server connectors skip this step; for message-server
                        // connectors the port is read only when field 19 exists.
                        if(sapConnector is SapConnectorMsgServer)
                        {
                            if(splitValue.Length > 19)
                            {
                                (sapConnector as SapConnectorMsgServer).MsgServerPort = splitValue[19];
                                TalberenLogger.Instance.LogDebug($"Portnumber added ={splitValue[19]}");
                            }
                            
                        }
                    
                    }
                }
                TalberenLogger.Instance.LogDebug($"EPAuthScheme : {sapConnector.EPAuthScheme}");
                TalberenLogger.Instance.LogDebug($"EPLogonUsing : {sapConnector.EPLogonUsing}");

            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in PopulateObject(): " + SapConnectorResource.IDS_InvalidData, ex);
                throw new Exception(SapConnectorResource.IDS_InvalidData);
            }
            TalberenLogger.Instance.LogDebug("Exiting, PopulateObject()");
        }


        /// <summary>
        /// Updates the properties available as per saved connection string
        /// </summary>
        /// <param name="pstrFileBuffer">Encrypted connection string</param>
        /// <param name="pdtblConnParams">A datatable to store connection string details into</param>
        private void PopulateObject(string pstrFileBuffer, DataTable pdtblConnParams)
        {
            // Decryption happens outside the try, so its failures reach the caller unwrapped
            // rather than as IDS_InvalidData.
            pstrFileBuffer = EncryptionHandler.DecryptString(pstrFileBuffer, EncryptKey);

            string[] pstrValue;
            pstrValue = pstrFileBuffer.Split(new string[] { "<>" }, StringSplitOptions.None);

            try
            {
                // The row is built detached and added only at the end, so a failure part-way
                // leaves the table unchanged. Writing a column the table lacks throws, and that
                // becomes IDS_InvalidData.
                DataRow dr = pdtblConnParams.NewRow();

                if (pstrValue[8].Length > 0)
                {
                    dr["MsgServerGroup"] = pstrValue[7];
                    dr["MsgServerAddress"] = pstrValue[8];
                    dr["SystemName"] = pstrValue[0];
                    // LogonType is stored as the enum's integer. Only message-server or
                    // application-server comes back, chosen by whether field 8 is empty, so an Ini
                    // row is never recreated.
                    dr["LogonType"] = (int)SapLogonType.SapMsgServerLogon;
                }
                else
                {
                    dr["AppServerAddress"] = pstrValue[2];
                    dr["SystemNumber"] = pstrValue[6];
                    dr["LogonType"] = (int)SapLogonType.SapAppServerLogon;
                }
                // SystemId and SystemName both take field 0, for both logon types.
                dr["SystemId"] = pstrValue[0];
                dr["SystemName"] = pstrValue[0];
                dr["Language"] = pstrValue[1];
                dr["Client"] = pstrValue[3];
                dr["UserName"] = pstrValue[4];
                dr["Password"] = pstrValue[5];

                dr["EPLogonUsing"] = (int)EPLogonUsing.None;

                //New portal properties
                if (pstrValue.Length > 9)
                {
                    dr["EPUrl"] = pstrValue[9];
                    if (pstrValue[9].Length > 0)
                    {
                        // Here Credentials is chosen from the user name alone, whereas the object
                        // version also requires a non-empty password.
                        if (pstrValue[4].Length > 0)
                        {
                            dr["EPLogonUsing"] = (int)EPLogonUsing.Credentials;
                        }
                        else
                        {
                            dr["EPLogonUsing"] = (int)EPLogonUsing.SPNego;
                        }
                    }
                }

                if (pstrValue.Length > 12)
                {
                    // SNC fields are read whenever more than 12 fields exist, even when an EP URL
                    // was found, unlike the object version.
                    dr["SNCMode"] = (Convert.ToBoolean(pstrValue[12]));
                    dr["SNCPartnerName"] = pstrValue[13];
                    dr["SNCLib"] = pstrValue[14];
                    dr["SNCMyName"] = pstrValue[15];
                    dr["SNCQop"] = Convert.ToInt16(pstrValue[16]);
                    if (Convert.ToBoolean(pstrValue[12]) && Convert.ToInt16(pstrValue[16]) == 0)
                    {
                        dr["SNCQop"] = 9;//default setting to 9 when SNC mode=True and SNC Qop is blank.
                    }
                }
 
                if (pstrValue.Length > 17)
                {
                    // The integer scheme is stored as read. Port, the SNC-with-credentials flag
                    // and the description are never copied into the row.
                    dr["EPAuthScheme"] = Convert.ToInt32(pstrValue[18]);
                    EPAuthScheme epAuth = (EPAuthScheme)Convert.ToInt32(pstrValue[18]);

                    if (epAuth == EPAuthScheme.Siteminder)
                    {
                        var sitemindervalue = pstrValue[19];
                        var startIndex = -1;
                        var endIndex = -1;

                        startIndex = sitemindervalue.IndexOf("<SMURL>") + "<SMURL>".Length;
                        endIndex = sitemindervalue.IndexOf("</SMURL>");
                        dr["SMURL"] = sitemindervalue.Substring(startIndex, endIndex - startIndex);

                        startIndex = sitemindervalue.IndexOf("<SMUSER>") + "<SMUSER>".Length;
                        endIndex = sitemindervalue.IndexOf("</SMUSER>");
                        dr["SMUser"] = sitemindervalue.Substring(startIndex, endIndex - startIndex);

                        startIndex = sitemindervalue.IndexOf("<SMPWD>") + "<SMPWD>".Length;
                        endIndex = sitemindervalue.IndexOf("</SMPWD>");
                        dr["SMPWD"] = sitemindervalue.Substring(startIndex, endIndex - startIndex);
                    }
                }

                pdtblConnParams.Rows.Add(dr);
            }
            catch
            {
                throw new Exception(SapConnectorResource.IDS_InvalidData);
            }
        }

        /// <summary>
        /// Reverses Encrypt: it trims, reads two hex digits at a time and puts each decoded
        /// character in front of those already decoded, undoing the reversed order. Example: "4241"
        /// gives 'B', then 'A' in front, so "AB". This works only when every character was written
        /// as exactly two hex digits (0x10–0xFF); an odd length makes Substring throw.
        /// </summary>
        private static string Decrpyt(string pstrValue)
        {
            TalberenLogger.Instance.LogDebug("Entering, Decrpyt()");
            string strRetVal = string.Empty;

            pstrValue = pstrValue.Trim();
            for (int i = 0; i < pstrValue.Length; i = i + 2)
            {
                strRetVal = Convert.ToChar(Convert.ToInt32(pstrValue.Substring(i, 2), 16)).ToString() + strRetVal;
            }
            TalberenLogger.Instance.LogDebug("Exiting, Decrpyt()");
            return strRetVal;
        }

        /// <summary>
        /// For "NUMBER", every character is passed to Convert.ToInt32, so a non-digit raises
        /// FormatException, which is logged and rethrown as a plain Exception; otherwise it returns
        /// true. For "STRING", it returns false at the first character outside A–Z and a–z. Any
        /// other type, and empty data, returns true.
        /// </summary>
        private static bool CheckString(string pstrData, string pstrStringType)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckString()");
            int intCnt = 0;
            int intTemp = 0;
            try
            {
                switch (pstrStringType.Trim().ToUpperInvariant())
                {
                    case "NUMBER":
                        intCnt = 0;
                        while (intCnt < pstrData.Length)
                        {
                            intTemp = Convert.ToInt32(pstrData.Substring(intCnt, 1));
                            intCnt = intCnt + 1;
                        }
                        break;

                    case "STRING":
                        intCnt = 0;
                        while (intCnt < pstrData.Length)
                        {
                            intTemp = Convert.ToInt32(pstrData[intCnt]);
                            // 65–90 and 97–122 are the ASCII codes of 'A'–'Z' and 'a'–'z'; any
                            // other character fails the check.
                            if (((intTemp < 65) || (intTemp > 90)) && ((intTemp < 97) | (intTemp > 122)))
                            {
                                return false;
                            }
                            intCnt = intCnt + 1;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in CheckString()", ex);
                throw new Exception(ex.Message);
            }
            TalberenLogger.Instance.LogDebug("Exiting, CheckString()");
            return true;
        }

        /// <summary>
        /// Trims, then writes each character's code as uppercase hex without padding, starting from
        /// the last character. Example: "AB" gives "42" then "41", so "4241"; an empty or all-blank
        /// string gives empty. Leading and trailing spaces are lost, and only codes 0x10–0xFF
        /// produce the two digits Decrpyt expects.
        /// </summary>
        private static string Encrypt(string pstrValue)
        {
            TalberenLogger.Instance.LogDebug("Entering, Encrypt()");
            string strRetVal = string.Empty;
            pstrValue = pstrValue.Trim();
            for (int i = pstrValue.Length - 1; i >= 0; i--)
            {
                strRetVal = strRetVal + Convert.ToInt16(Convert.ToChar(pstrValue.Substring(i, 1))).ToString("X");
            }
            TalberenLogger.Instance.LogDebug("Exiting, Encrypt()");
            return strRetVal;
        }
    }
}
