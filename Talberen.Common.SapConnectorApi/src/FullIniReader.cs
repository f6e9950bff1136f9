/*
 * Builds a list of SAP logon entries (IniEntry) from either a saplogon INI file or its XML form,
 * with ReadSystemsList choosing the format by file extension. The INI path walks the keys of the
 * Description section. For each item key it reads the same key from other sections through the
 * Win32 profile wrappers GetKeys, GetIniFileString and GetIniProfileSection. The XML path loads
 * the document once and collects the Messageservers and Routers children into lookup lists. It
 * then maps each Services child to an entry, resolving its msid and routerid attributes against
 * those lists by uuid. Both paths append to a caller-supplied list, which
 * GetSystemInfoByServerDesc later searches by description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;

 

namespace Talberen.Common.SapConnectorApi
{
    /// <summary>
    /// The class has no fields, so every method works only on its arguments and the file it reads,
    /// and one instance can serve any number of files.
    /// </summary>
    public sealed class FullIniReader
    {
        /// <summary>
        ///  Method to get private profile string from the specified INI file. This also uses the extern GetPrivateProfileString method.
        /// </summary>
        /// <param name="lpAppName">Name of the section which contains (key, value) pair</param>
        /// <param name="lpKeyName">Name of the key. The value is to retrieved from this.</param>
        /// <param name="lpDefault">Default value if no value exists with a given key</param>
        /// <param name="lpReturnString">Variable that receives the value</param>
        /// <param name="nSize">Buffer size</param>
        /// <param name="lpFilename">Filename. From where the data is to be fetched.</param>
        /// <returns>Returns the value of the key in a section of the INI file</returns>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(
               string lpAppName,
               string lpKeyName,
               string lpDefault,
               string lpReturnString,
               int nSize,
               string lpFilename);

        /// <summary>
        /// Copies every key=value line of a section into caller-allocated unmanaged memory as
        /// null-separated strings ending in a double null. The return value is the character count
        /// copied without the final null, or nSize minus 2 when the buffer was too small.
        /// GetIniProfileSection is its only caller.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSection", CharSet = CharSet.Auto)]
        private static extern uint GetPrivateProfileSection(string lpAppName, IntPtr lpReturnedString, uint nSize, string lpFileName);

        /// <summary>
        ///  Method to read list of sap systems from saplogon.ini or its xml counterpart
        /// </summary>
        /// <param name="pstrIniFilename"></param>
        /// <param name="plstIniEntry"></param>
        public void ReadSystemsList(string pstrIniFilename, List<IniEntry> plstIniEntry)
        {
            // Only the extension decides the format: "Systems.XML" goes to the XML reader, and any
            // other name, with or without extension, is read as INI. Entries are appended to
            // plstIniEntry and the list the readers return is not used here, so callers must pass
            // a list they keep.
            if (pstrIniFilename.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                ReadSystemsListFromXml(pstrIniFilename, plstIniEntry);
            }
            else
            {
                ReadSystemsListFromIni(pstrIniFilename, plstIniEntry);
            }

        }

        /// <summary>
        /// Gets SAP system information by server description
        /// </summary>
        /// <param name="pstrSystemDesc"></param>
        /// <returns></returns>
        public IniEntry GetSystemInfoByServerDesc(string pstrIniFilename, string pstrSystemDesc, List<IniEntry> plstIniEntry)
        {
            // The lookup only searches plstIniEntry, so the list must already have been filled by
            // ReadSystemsList.
            return GetSystemInfoByDesc(pstrIniFilename, pstrSystemDesc, plstIniEntry);
        }

        /// <summary>
        /// Gets SAP system information by server description.
        /// </summary>
        /// <param name="pstrDesc"></param>
        /// <returns></returns>
        private IniEntry GetSystemInfoByDesc(string pstrIniFilename, string pstrDesc, List<IniEntry> plstIniEntry)
        {
            TalberenLogger.Instance.LogDebug("Entering, Get system information by saplogon.ini itemnumber.");
            string strServerHost = string.Empty;
            string strSystemName = "";
            IniEntry objIniEntry = null;

            if (plstIniEntry.Count > 0)
            {
                // List.Find returns the first entry whose SystemDescription matches pstrDesc with
                // an ordinal, case-sensitive comparison, or null when nothing matches; an empty
                // list skips the search and also yields null.
                objIniEntry = plstIniEntry.Find(x => x.SystemDescription.Equals(pstrDesc));
            }
            TalberenLogger.Instance.LogDebug("Exiting, Get system information by saplogon.ini itemnumber.");
            return objIniEntry;
        }
        //-------------------------------------------------------------------------
        // Return string array from an ini file section                            //
        // Example: GetIniProfileSection("Talberen", "Talberen.ini")

        public static string[] GetIniProfileSection(string appName, string fileName)
        {
            // Null is the result for a missing file, a missing or empty section, and a section too
            // large for the buffer, so callers can treat a non-null result as "section has
            // content".
            String[] value = null;
            if (!File.Exists(fileName))
                return value;

            // The size is counted in characters; the allocation below multiplies it by
            // sizeof(char) because each UTF-16 character takes two bytes.
            uint MAX_BUFFER = 32767;    // Allocate a large buffer.

            IntPtr pReturnedString = Marshal.AllocCoTaskMem((int)MAX_BUFFER * sizeof(char));    // Allocate memory for the buffer.
            uint bytesReturned = GetPrivateProfileSection(appName, pReturnedString, MAX_BUFFER, fileName);     // Copy the section into the buffer.

            // The API returns the buffer size minus 2 when it truncated the section, so 32765
            // marks an overflow, and that partial data is discarded just like an empty section.
            if (bytesReturned == MAX_BUFFER - 2 || bytesReturned == 0)  // The buffer is too small or the section is missing or empty.
            {
                Marshal.FreeCoTaskMem(pReturnedString);    // Free the allocated memory.
                return value;
            }
            int bufferlength = Convert.ToInt32(bytesReturned);
            // Convert the null-separated list to an array.
            string returnValue = Marshal.PtrToStringAuto(pReturnedString, bufferlength - 1);
               value = returnValue.Split('\0');

            // The memory came from AllocCoTaskMem and is freed on both exit paths, the early
            // return above and this one.
            Marshal.FreeCoTaskMem(pReturnedString);    // Free the allocated memory.
            return value;
        }

        /// <summary>
        /// Read SAP Systems list from sap logon ini file
        /// </summary>
        /// <param name="pstrIniFilename"></param>
        /// <param name="lstIniEntry"></param>
        /// <returns></returns>
        internal List<IniEntry> ReadSystemsListFromIni(string pstrIniFilename, List<IniEntry> lstIniEntry)
        {
            // Each key of the Description section is an item key, and every other section
            // (MSSysName, MSSrvName, Server, Database, MSSrvPort, Router, SncChoice, SncName,
            // SncNoSSO) is read with that same key, so one item's data is spread across sections
            // sharing its key.
            TalberenLogger.Instance.LogDebug("Entering, Read list of sap systems from saplogon.ini");
            string strItemNumber = string.Empty;
            string MSSrvName = string.Empty;
            IniEntry objIniEntry = null;

            // A null list is replaced by a new one, which is filled and returned; a non-null list
            // is filled in place and the same instance is returned.
            if (lstIniEntry == null)
            {
                lstIniEntry = new List<IniEntry>();

            }

            string strDesc = string.Empty;


            List<string> lstDesc = GetKeys(pstrIniFilename, "Description");
            int lstCount = lstDesc.Count;

            for (int i = 0; i < lstCount; i++)
            {
                int j = i + 1;
                strItemNumber = lstDesc[i];
                string strOrigDesc = GetIniFileString(pstrIniFilename, "Description", strItemNumber, string.Empty);
                // When the description text contains the item key anywhere, its first key-length
                // characters are cut off. Example: key "Item2" with value "Item2PRD" becomes
                // "PRD", while a value without "Item2" is kept as is.
                strDesc = !string.IsNullOrEmpty(strOrigDesc) && strOrigDesc.Contains(strItemNumber) ? strOrigDesc.Substring(strItemNumber.Length) : strOrigDesc;
                // Items whose description is empty after that cut are skipped entirely and never
                // reach the list.
                if (strDesc.Length > 0)
                {
                    objIniEntry = new IniEntry();
                    objIniEntry.SystemDescription = strDesc;
                    objIniEntry.SAPSystemName = GetIniFileString(pstrIniFilename, "MSSysName", strItemNumber, string.Empty);
                    MSSrvName = GetIniFileString(pstrIniFilename, "MSSrvName", strItemNumber, string.Empty).Trim();

                    // An empty MSSrvName after Trim marks a direct application server entry, and a
                    // non-empty one marks a message server logon group; the Server section's value
                    // changes meaning between the two branches.
                    if (MSSrvName.Length == 0) // This is SAP system entry
                    {
                        objIniEntry.ImgName = "pack://application:,,,/SapLogonPad;component/Images/icon_server.png";
                        // For direct entries the Server section holds the host and the Database
                        // section the system number; GroupAppServerHost copies the host, so both
                        // kinds of entry fill that field.
                        objIniEntry.AppServerHost = GetIniFileString(pstrIniFilename, "Server", strItemNumber, string.Empty);
                        objIniEntry.SystemNumber = GetIniFileString(pstrIniFilename, "Database", strItemNumber, string.Empty);
                        objIniEntry.LogonGroup = string.Empty;
                        objIniEntry.MsgServerHost = string.Empty;
                        objIniEntry.MsgServerPort = string.Empty;
                        objIniEntry.GroupAppServerHost = objIniEntry.AppServerHost;
                    }
                    else
                    {
                        objIniEntry.AppServerHost = string.Empty;
                        objIniEntry.SystemNumber = string.Empty;
                        // For group entries the Server section holds the logon group name instead
                        // of a host, and GroupAppServerHost mirrors it.
                        objIniEntry.LogonGroup = GetIniFileString(pstrIniFilename, "Server", strItemNumber, string.Empty);
                        objIniEntry.MsgServerHost = MSSrvName;
                        objIniEntry.GroupAppServerHost = objIniEntry.LogonGroup;
                        int MSSrvPort = -1;
                        // The port is normalized by a round trip through int, so " 3601" and
                        // "03601" both become "3601". A missing or non-numeric port leaves
                        // MsgServerPort unassigned, and it stays null.
                        if (int.TryParse(GetIniFileString(pstrIniFilename, "MSSrvPort", strItemNumber, string.Empty), out MSSrvPort))
                        {
                            objIniEntry.MsgServerPort = MSSrvPort.ToString();
                        }
                        objIniEntry.ImgName = "pack://application:,,,/SapLogonPad;component/Images/icon_group.png";
                    }

                    objIniEntry.SAPRouterString = GetIniFileString(pstrIniFilename, "Router", strItemNumber, string.Empty);
                    int iSNCMode = 0;
                    // A missing or non-numeric SncChoice value gives SNC mode 0.
                    bool blnSncMode = Int32.TryParse(GetIniFileString(pstrIniFilename, "SncChoice", strItemNumber, string.Empty), out iSNCMode);
                    if (!blnSncMode) { iSNCMode = 0; }
                    objIniEntry.SNCMode = iSNCMode;
                    objIniEntry.SNCPartnerName = GetIniFileString(pstrIniFilename, "SncName", strItemNumber, string.Empty);
                    // The same variable is reused for the SncNoSSO value, and TryParse sets it to
                    // 0 when that value is missing or not numeric.
                    iSNCMode = 0;

                    // GetIniProfileSection rereads the whole section for every item. SNCNoSso is
                    // only assigned when the SncNoSSO section has content; otherwise it keeps the
                    // int default 0.
                    if (GetIniProfileSection("SncNoSSO", pstrIniFilename) != null)
                    {
                        try
                        {
                            var blnSncNoSso = Int32.TryParse(GetIniFileString(pstrIniFilename, "SncNoSSO", strItemNumber, string.Empty), out iSNCMode);

                        }
                        catch (Exception ex)
                        {
                            TalberenLogger.Instance.LogError("There is mismatch in sncnosso entry.", ex);
                        }


                        objIniEntry.SNCNoSso = iSNCMode;

                    }
                    objIniEntry.SNCLib = string.Empty;
                    objIniEntry.SNCMyName = string.Empty;
                    // SNCQOP receives the raw SncChoice text, the same value that was parsed into
                    // SNCMode above; if the SncChoice section is empty or absent, SNCQOP stays
                    // null.
                    if (GetIniProfileSection("SncChoice", pstrIniFilename) != null)
                    {
                        objIniEntry.SNCQOP = GetIniFileString(pstrIniFilename, "SncChoice", strItemNumber, string.Empty);
                    }

                    // Keeps the item key under which all of this entry's sections were read.
                    objIniEntry.ItemNumber = strItemNumber;

                    // Adding the entry into the list
                    lstIniEntry.Add(objIniEntry);
                }
            }

            TalberenLogger.Instance.LogDebug("Exiting, Read list of sap systems from saplogon.ini");
            return lstIniEntry;

        }

        /// <summary>
        /// Read SAP Systems list from sap logon xml file
        /// </summary>
        /// <param name="pstrIniFilename"></param>
        /// <param name="lstIniEntry"></param>
        /// <returns></returns>
        private List<IniEntry> ReadSystemsListFromXml(string pstrIniFilename, List<IniEntry> lstIniEntry)
        {
            // Any exception while loading or walking the document is logged by the catch below.
            // Entries added before it stay in the list, and the list is still sorted and returned.
            TalberenLogger.Instance.LogDebug("Entering, Read list of sap systems from xml: " + pstrIniFilename);
            string strDesc = string.Empty;
            string strItemNumber = string.Empty;
            string strSAPRouter = string.Empty;
            string strDebugMsg = string.Empty;

            IniEntry objIniEntry = null;
            try
            {
                XDocument objXDoc = XDocument.Load(pstrIniFilename);

                // Message servers and routers are read before Services because Services children
                // refer to them only by uuid, through their msid and routerid attributes.
                List<xmlMsgServer> lstMsgServer = ReadMsgServerListFromXml(objXDoc);
                List<xmlRouters> lstRouters = ReadRoutersListFromXml(objXDoc);

                // A document without a Services element makes the loops below throw, which ends in
                // the logged catch with no entries added.
                XElement xmlServices = objXDoc.Root.Element("Services");

                foreach (XElement el in xmlServices.Elements())
                {
                    strDebugMsg = strDebugMsg + el.Name + "\n";
                    foreach (XAttribute attr in el.Attributes())
                    {
                        strDebugMsg = strDebugMsg + attr.Name + "=" + attr.Value + ", ";
                    }
                    strDebugMsg = strDebugMsg + "\n";
                }
                bool blnMessageServer = false;
                bool blnServerFound = false;
                string strMsid = string.Empty;

                foreach (XElement el in xmlServices.Elements())
                {
                    blnServerFound = false;
                    strDebugMsg = strDebugMsg + el.Name + "\n";


                    // Every element starts from a fresh entry whose SNC fields default to off:
                    // mode 0, no SSO flag and QOP "0".
                    objIniEntry = new IniEntry();
                    objIniEntry.SNCMode = 0;
                    objIniEntry.SNCPartnerName = string.Empty;
                    objIniEntry.SNCNoSso = 0;
                    objIniEntry.SNCLib = string.Empty;
                    objIniEntry.SNCMyName = string.Empty;
                    objIniEntry.SNCQOP = "0";

                    blnMessageServer = false;
                    strMsid = string.Empty;
                    // A non-empty msid attribute marks the element as a message server entry and
                    // keeps the uuid for lookup in lstMsgServer; an empty or missing one leaves it
                    // a direct server entry.
                    XAttribute xmlMsid = el.Attribute("msid");
                    if (xmlMsid != null)
                    {
                        blnMessageServer = !string.IsNullOrEmpty(xmlMsid.Value);
                        if (blnMessageServer)
                        {
                            strMsid = xmlMsid.Value;
                        }
                    }

                    XAttribute xmlItemType = el.Attribute("type");
                    // Elements without a type attribute are treated as SAPGUI. Other types copy no
                    // attributes, so their description and system name stay null and they are
                    // dropped at the end of the loop.
                    string strItemType = "SAPGUI";
                    if (xmlItemType != null)
                    {
                        strItemType = xmlItemType.Value;
                    }

                    if (strItemType.Equals("SAPGUI", StringComparison.InvariantCultureIgnoreCase))
                    {
                        foreach (XAttribute attr in el.Attributes())
                        {
                            // Attribute names are matched after lowercasing, so "Server" and
                            // "server" take the same branch. A non-empty systemid always wins over
                            // a system name taken from a message server, whichever attribute comes
                            // first.
                            var strAttrName = attr.Name.ToString().ToLowerInvariant();
                            switch (strAttrName)
                            {
                                case "name":

                                    objIniEntry.SystemDescription = attr.Value;
                                    break;

                                case "systemid":
                                    objIniEntry.SAPSystemName = attr.Value;
                                    break;

                                case "server":
                                    blnServerFound = true;
                                    string strServer = attr.Value;
                                    string strSystemNumber = "00";

                                    // A value with a colon is split into host and system number by
                                    // skipping the colon and the next two characters:
                                    // "apphost:3205" gives host "apphost" and number "05". Without
                                    // a colon the number defaults to "00". Fewer than two
                                    // characters after the colon make Substring throw, which ends
                                    // the whole read in the outer catch.
                                    int iSystemIndex = strServer.IndexOf(":");
                                    if (iSystemIndex > -1)
                                    {
                                        strSystemNumber = strServer.Substring(iSystemIndex + 3);
                                        strServer = strServer.Substring(0, iSystemIndex);
                                    }

                                    // Only a message server entry whose server value has no colon
                                    // is treated as a logon group; with a colon, even an msid
                                    // entry is stored as a direct application server.
                                    if (blnMessageServer && iSystemIndex == -1)
                                    {
                                        objIniEntry.AppServerHost = string.Empty;
                                        objIniEntry.SystemNumber = string.Empty;
                                        // The msid is matched case-insensitively against message
                                        // server uuids. With no match, the group, host and port
                                        // stay unset, though AppServerHost and SystemNumber are
                                        // already cleared.
                                        int iMsgServerIndex = lstMsgServer.FindIndex(x => x.uuid.Equals(strMsid, StringComparison.InvariantCultureIgnoreCase));
                                        if (iMsgServerIndex > -1)
                                        {
                                            objIniEntry.LogonGroup = strServer;
                                            objIniEntry.MsgServerHost = lstMsgServer[iMsgServerIndex].MsgServerHost;
                                            objIniEntry.MsgServerPort = lstMsgServer[iMsgServerIndex].Port;
                                        }

                                        //SAP system name not set fetch from message server entry
                                        if (string.IsNullOrEmpty(objIniEntry.SAPSystemName) && iMsgServerIndex > -1)
                                        {
                                            objIniEntry.SAPSystemName = lstMsgServer[iMsgServerIndex].Name;
                                        }

                                    }
                                    else
                                    {
                                        // For direct entries MsgServerPort is not assigned, so it
                                        // stays null.
                                        objIniEntry.AppServerHost = strServer;
                                        objIniEntry.SystemNumber = strSystemNumber;
                                        objIniEntry.LogonGroup = string.Empty;
                                        objIniEntry.MsgServerHost = string.Empty;
                                    }
                                    break;

                                case "routerid":
                                    string strRouterId = attr.Value;
                                    if (!string.IsNullOrEmpty(strRouterId))
                                    {
                                        // The router is looked up by uuid, ignoring case; an
                                        // unknown or empty routerid leaves SAPRouterString unset.
                                        int iRouterIndex = lstRouters.FindIndex(x => x.Routeruuid.Equals(strRouterId, StringComparison.InvariantCultureIgnoreCase));
                                        if (iRouterIndex > -1)
                                        {
                                            string strSAPRouterString = lstRouters[iRouterIndex].RouterString;
                                            if (!string.IsNullOrEmpty(strSAPRouterString))
                                            {
                                                strSAPRouterString = strSAPRouterString.Trim();
                                                // After trimming, the router string always ends in
                                                // "/H/": "/H/gw/S/3299" becomes "/H/gw/S/3299/H/". A
                                                // string already ending in "/h/" is left as is
                                                // because the check ignores case.
                                                if (!strSAPRouterString.EndsWith("/H/", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    strSAPRouterString = strSAPRouterString + "/H/";
                                                }

                                                objIniEntry.SAPRouterString = strSAPRouterString;
                                            }
                                        }
                                    }
                                    break;

                                case "sncop":
                                    // The raw sncop text is stored as SNCQOP even when it is not
                                    // numeric; a non-numeric value parses as 0, and 0 or less
                                    // leaves SNC off.
                                    int iSncQop = 0;
                                    Int32.TryParse(attr.Value, out iSncQop);
                                    objIniEntry.SNCQOP = attr.Value;
                                    objIniEntry.SNCNoSso = 0;
                                    if (iSncQop > 0)
                                    {
                                        // SNC is switched on only when the QOP is positive and an
                                        // sncname attribute exists. Only then is sncnosso read,
                                        // and a non-numeric value there gives 0.
                                        XAttribute xmlSNCPartnerName = el.Attribute("sncname");
                                        XAttribute xmlSNCNoSSO = el.Attribute("sncnosso");
                                        if (xmlSNCPartnerName != null)
                                        {
                                            objIniEntry.SNCMode = 1;
                                            objIniEntry.SNCPartnerName = xmlSNCPartnerName.Value;
                                            if (xmlSNCNoSSO != null)
                                            {
                                                int iSncNoSso = 0;
                                                Int32.TryParse(xmlSNCNoSSO.Value, out iSncNoSso);
                                                objIniEntry.SNCNoSso = iSncNoSso;
                                            }

                                        }


                                    }



                                    break;
                            }
                        }
                        // An msid element with no server attribute still gets message server host,
                        // port and system name, but no logon group, since that comes only from the
                        // server value.
                        if ((!blnServerFound))
                        {
                            if (blnMessageServer)
                            {
                                objIniEntry.AppServerHost = string.Empty;
                                objIniEntry.SystemNumber = string.Empty;
                                int iMsgServerIndex = lstMsgServer.FindIndex(x => x.uuid.Equals(strMsid, StringComparison.InvariantCultureIgnoreCase));
                                if (iMsgServerIndex > -1)
                                {
                                    objIniEntry.MsgServerHost = lstMsgServer[iMsgServerIndex].MsgServerHost;
                                    objIniEntry.MsgServerPort = lstMsgServer[iMsgServerIndex].Port;
                                }

                                //SAP system name not set fetch from message server entry
                                if (string.IsNullOrEmpty(objIniEntry.SAPSystemName) && iMsgServerIndex > -1)
                                {
                                    objIniEntry.SAPSystemName = lstMsgServer[iMsgServerIndex].Name;
                                }

                            }
                        }

                    }

                    // An entry without a name falls back to its system id as description; entries
                    // that have neither are not added.
                    if (!string.IsNullOrEmpty(objIniEntry.SystemDescription))
                    {
                        objIniEntry.SystemDescription = objIniEntry.SystemDescription;
                    }
                    else if (!string.IsNullOrEmpty(objIniEntry.SAPSystemName))
                    {
                        objIniEntry.SystemDescription = objIniEntry.SAPSystemName;
                    }

                    if (!string.IsNullOrEmpty(objIniEntry.SystemDescription))
                    {
                        lstIniEntry.Add(objIniEntry);
                    }
                }


            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("An error has occured while reading " + pstrIniFilename, ex);
            }
            // This runs after the catch, so the exit is logged and the list sorted by
            // SystemDescription even when reading failed. The sort covers entries that were in the
            // list before this call and uses the culture-sensitive comparison of CompareTo.
            TalberenLogger.Instance.LogDebug("Exiting, Read list of sap systems from xml: " + pstrIniFilename);

            // Sort list by SystemDescription
            lstIniEntry.Sort((ini1, ini2) => ini1.SystemDescription.CompareTo(ini2.SystemDescription));
            return lstIniEntry;
                 }

        /// <summary>
        /// Each child of the optional Routers element becomes one record. Missing attributes keep
        /// the empty strings set by the xmlRouters constructor, and a document without Routers
        /// gives an empty list.
        /// </summary>
        private List<xmlRouters> ReadRoutersListFromXml(XDocument objXDoc)
        {


            XElement xmlRouters = objXDoc.Root.Element("Routers");
            List<xmlRouters> lstRouters = new List<xmlRouters>();
            if (xmlRouters != null)
            {

                foreach (XElement el in xmlRouters.Elements())
                {
                    xmlRouters objXmlRouters = new xmlRouters();
                    XAttribute xmlName = el.Attribute("name");
                    XAttribute xmlDesc = el.Attribute("description");
                    XAttribute xmlRouteruuid = el.Attribute("uuid");
                    XAttribute xmlRouterString = el.Attribute("router");
                    if (xmlName != null)
                    {
                        objXmlRouters.RouterName = xmlName.Value;
                    }

                    if (xmlRouteruuid != null)
                    {
                        objXmlRouters.Routeruuid = xmlRouteruuid.Value;
                    }

                    if (xmlDesc != null)
                    {
                        objXmlRouters.RouterDescription = xmlDesc.Value;
                    }

                    if (xmlRouterString != null)
                    {
                        objXmlRouters.RouterString = xmlRouterString.Value;
                    }

                    lstRouters.Add(objXmlRouters);
                }
            }

            return lstRouters;
        }

        /// <summary>
        /// Follows the same pattern for the Messageservers element, whose name is matched
        /// case-sensitively as XML requires. Host, port, uuid and name are copied when present, and
        /// missing ones stay empty.
        /// </summary>
        private List<xmlMsgServer> ReadMsgServerListFromXml(XDocument objXDoc)
        {
            XElement xmlMessageServers = objXDoc.Root.Element("Messageservers");
            List<xmlMsgServer> lstMsgServer = new List<xmlMsgServer>();
            if (xmlMessageServers != null)
            {
                foreach (XElement el in xmlMessageServers.Elements())
                {
                    xmlMsgServer objXmlMsgServer = new xmlMsgServer();
                    XAttribute xmlHost = el.Attribute("host");
                    XAttribute xmlPort = el.Attribute("port");
                    XAttribute xmlusuid = el.Attribute("uuid");
                    XAttribute xmlName = el.Attribute("name");
                    if (xmlHost != null)
                    {

                        objXmlMsgServer.MsgServerHost = xmlHost.Value;
                    }

                    if (xmlPort != null)
                    {
                        objXmlMsgServer.Port = xmlPort.Value;
                    }

                    if (xmlusuid != null)
                    {
                        objXmlMsgServer.uuid = xmlusuid.Value;
                    }

                    if (xmlName != null)
                    {
                        objXmlMsgServer.Name = xmlName.Value;
                    }

                    lstMsgServer.Add(objXmlMsgServer);
                }

            }

            return lstMsgServer;
        }

        /// <summary>
        /// Returns the list of keys for a given section. 
        /// </summary>
        /// <param name="pstrIniFile">Full filename with path </param>
        /// <param name="pstrCategory">Section name</param>
        /// <returns>Returns the list of items in the form of generic list.</returns>
        private static List<string> GetKeys(string pstrIniFile, string pstrCategory)
        {
            // The string of 32768 spaces serves as the receive buffer, and passing a null key asks
            // the API for all key names of the section.
            String returnString = new String(' ', 32768);

            GetPrivateProfileString(
                   pstrCategory,
                   null,
                   null,
                   returnString,
                   32768,
                   pstrIniFile);

            // The API writes the names null-separated with a double null after the last one, and
            // the untouched spaces remain behind it. Example: "Item1\0Item2\0\0" plus spaces
            // splits into ["Item1", "Item2", "", "   ..."], and removing the last two elements
            // leaves just the keys.
            List<String> result = new List<String>(returnString.Split('\0'));
            result.RemoveRange(result.Count - 2, 2);
            return result;
        }

        /// <summary>
        /// Returns the string value of the key which is specific to a section. 
        /// </summary>
        /// <param name="pstrIniFile">Full filename with path </param>
        /// <param name="pstrCategory">Section name</param>
        /// <param name="pstrKey"> Key </param>
        /// <param name="pstrDefaultValue"></param>
        /// <returns>String. Returns a value which is mapped to the key value in a section.</returns>
        private static string GetIniFileString(string pstrIniFile, string pstrCategory, string pstrKey, string pstrDefaultValue)
        {
            // returnString is a buffer to hold the returned value
            String returnString = new String(' ', 1024);
            //Read the setting
            GetPrivateProfileString(pstrCategory, pstrKey, pstrDefaultValue, returnString, 1024, pstrIniFile);

            // The value ends at the first null, and everything after it is leftover buffer. A
            // missing key yields pstrDefaultValue, and values longer than 1023 characters come
            // back truncated.
            return returnString.Split('\0')[0];
        }//End of GetIniFileString
    }
    /// <summary>
    /// Holds one Messageservers child. The constructor sets every property to an empty string, so
    /// the uuid lookups in ReadSystemsListFromXml can call Equals on uuid without a null check.
    /// </summary>
    public class xmlMsgServer
    {
        public string uuid
        {
            get;
            set;
        }

        public string MsgServerHost
        {
            get;
            set;
        }

        public string Port
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public xmlMsgServer()
        {
            this.uuid = string.Empty;
            this.MsgServerHost = string.Empty;
            this.Port = string.Empty;
            this.Name = string.Empty;
        }
    }

    /// <summary>
    /// Holds one Routers child. Routeruuid starts as an empty string, so the routerid lookup can
    /// call Equals on it for records that had no uuid attribute.
    /// </summary>
    public class xmlRouters
    {
        public string Routeruuid
        {
            get;
            set;
        }
        public string RouterName
        {
            get;
            set;
        }

        public string RouterDescription
        {
            get;
            set;
        }

        public string RouterString
        {
            get;
            set;
        }

        public xmlRouters()
        {
            this.Routeruuid = string.Empty;
            this.RouterName = string.Empty;
            this.RouterDescription = string.Empty;
            this.RouterString = string.Empty;
        }

    }
    /// <summary>
    /// Holds one logon entry as filled by the readers above, and which host fields are set depends
    /// on its kind. Direct entries carry AppServerHost and SystemNumber, and group entries carry
    /// LogonGroup, MsgServerHost and MsgServerPort. The other side is set to empty strings or left
    /// null.
    /// </summary>
    public class IniEntry
    {
        public string ConnectionName
        {
            get;
            set;
        }

        public string ServerDisplayName
        {
            get;
            set;
        }

        public string ImgName
        {
            get;
            set;
        }

        public string Client
        {
            get;
            set;
        }

        public string SAPSystemName
        {
            get;
            set;
        }

        public string AppServerHost
        {
            get;
            set;
        }

        public string SystemNumber
        {
            get;
            set;
        }

        public string SAPRouterString
        {
            get;
            set;
        }

        public string MsgServerHost
        {
            get;
            set;
        }

        public string LogonGroup
        {
            get;
            set;
        }

        public string GroupAppServerHost
        {
            get;
            set;
        }

        public string SystemDescription
        {
            get;
            set;
        }

        public int SNCMode
        {
            get;
            set;
        }

        /// <summary>
        /// SNCPartnerName has an explicit backing field, so it starts as an empty string rather
        /// than null, unlike the auto-properties.
        /// </summary>
        private string _SNCPartnerName = string.Empty;
        public string SNCPartnerName
        {
            get { return _SNCPartnerName; }
            set { _SNCPartnerName = value; }
        }

        public string SNCLib
        {
            get;
            set;
        }

        public string SNCMyName
        {
            get;
            set;
        }

        public string SNCQOP
        {
            get;
            set;
        }
        public int SNCNoSso
        {
            get;
            set;
        }
        public string ItemNumber
        {
            get;
            set;
        }

        public int SapServerConfigurationId
        {
            get;
            set;
        }

        public ServerType ServerTypeMaster
        {
            get;
            set;
        }

        public Guid SiteIdentifier
        {
            get;
            set;
        }

        /// <summary>
        /// Returns ServerDisplayName, so any list or control showing the entry displays that text;
        /// it is null unless set.
        /// </summary>
        public override string ToString()
        {
            return this.ServerDisplayName;
        }

        /// <summary>
        /// The port is kept as text; INI reading leaves it null for a non-numeric port.
        /// </summary>
        public string MsgServerPort
        {
            get;
            set;
        }
    }
}
