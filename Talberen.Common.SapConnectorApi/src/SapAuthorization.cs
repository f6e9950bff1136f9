/*
 * Checks whether the user behind an SAP connection holds given authorizations and turns each
 * outcome into a result code or display text. Each public check, and each subclass's
 * CheckAuthority, first assigns the connector through SapConnectorObj and clears it again
 * afterwards. That assignment builds the SAPContext proxy the private checks call, so the proxy
 * exists only for one round of checks. A private check reads its outcome from the exception
 * AUTHORITY_CHECK throws, and only the text USER_IS_AUTHORIZED counts as granted. The TxShuttle
 * subclass adds a fallback that probes tables through RFC_READ_TABLE, and the BAPI distiller
 * subclass checks a shorter list of function groups.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Talberen.Common.Logging;
using Talberen.Common.SapConnectorApi.Resource;
using Talberen.Common.SapConnectorApi.UtilityFiles;

namespace Talberen.Common.SapConnectorApi
{
    /// <summary>
    /// Holds no state between calls: every entry point sets SapConnectorObj at its start and resets
    /// it to null at its end, so an instance serves one check sequence at a time.
    /// </summary>
    public abstract class SapAuthorization
    {
        /// <summary>
        /// Built from the current connector's connection and null whenever no connector is
        /// assigned. The private checks call it without a null test, and the resulting exception is
        /// caught there and reported as result 0.
        /// </summary>
        private SAPContext proxy = null;
        /// <summary>
        /// Backing field for SapConnectorObj; the private checks read it both directly and through
        /// the property, which return the same value.
        /// </summary>
        private SapConnector sapConnectorObj = null;

        protected SapConnector SapConnectorObj
        {
            get { return sapConnectorObj; }
            // Assigning a connector always builds a fresh SAPContext over its SapConnectionObj, so
            // each round of checks gets its own proxy; assigning null drops the proxy together
            // with the connector.
            set
            {
                sapConnectorObj = value;
                if (value != null)
                {
                    proxy = new SAPContext(sapConnectorObj.SapConnectionObj);
                }
                else
                {
                    proxy = null;
                }
            }
        }

        /// <summary>
        /// Check FM/BAPI/RFC/CUSTOM_FUGR_NAME existence and User authority for that object
        /// </summary>
        /// <param name="pobjSapConnector"></param>
        /// <param name="pstrObjectToCheck"></param>
        /// <returns>
        /// 0 user is not authorised 
        /// 1 user is authorised 
        /// 2 for empty
        /// </returns>
        public int CheckAuthority_FUGR(SapConnector pobjSapConnector, string pstrObjectToCheck)
        {
            int individualAuth = 0;
            // The connector must be in place before the private check runs, because that check
            // reaches SAP only through the proxy this assignment creates.
            SapConnectorObj = pobjSapConnector;
            individualAuth = _CheckAuthorizationFUGR(pstrObjectToCheck);

            // Always reached, because the private check catches every exception itself; the
            // instance therefore holds no connection once the result is returned.
            SapConnectorObj = null;
            return individualAuth;
        }

        /// <summary>
        /// Check DICBERCLS (table authorization group) existence and User authority for that object
        /// </summary>
        /// <param name="pobjSapConnector"></param>
        /// <param name="pstrDICBERCLS"></param>
        /// <returns>
        /// 0 user is not authorised 
        /// 1 user is authorised 
        /// 2 for empty
        /// </returns>
        public int CheckAuthority_Table(SapConnector pobjSapConnector, string pstrDICBERCLS)
        {
            int individualAuth = 0;
            // Same set, check and clear sequence as the function group check, here applied to a
            // table authorization group.
            SapConnectorObj = pobjSapConnector;
            individualAuth = _CheckAuthorizationTables(pstrDICBERCLS);

            SapConnectorObj = null;
            return individualAuth;
        }

        /// <summary>
        /// Check User authority by TCode
        /// </summary>
        /// <param name="pobjSapConnector"></param>
        /// <param name="pstrTCode"></param>
        /// <returns>
        /// 0 user is not authorised 
        /// 1 user is authorised 
        /// 2 for empty
        /// </returns>
        public int CheckAuthority_TCode(SapConnector pobjSapConnector, string pstrTCode)
        {
            int individualAuth = 0;
            // Same set, check and clear sequence, applied to a transaction code.
            SapConnectorObj = pobjSapConnector;
            individualAuth = _CheckAuthorizationTCode(pstrTCode);

            SapConnectorObj = null;
            return individualAuth;
        }

        /// <summary>
        /// Maps the numeric result to display text: 1 gives the authorized resource text, 2 gives
        /// the literal "{Empty}", and 0 gives the not-authorized text. Unlike the public checks it
        /// assigns no connector, so the caller must set SapConnectorObj first. Without a connector
        /// the proxy call throws, the exception is caught, and the text is the not-authorized one.
        /// </summary>
        protected string CheckAuthorizationFUGR(string pstrObjectToCheck)
        {
            string Message = SapConnectorResource.IDM_UserIsNotAuthorized;
            int individualAuth = _CheckAuthorizationFUGR(pstrObjectToCheck);

            if (individualAuth == 1)
            {
                Message = SapConnectorResource.IDM_UserIsAuthorized;
            }
            else if (individualAuth == 2)
            {
                Message = "{Empty}";
            }
            return Message;
        }

        /// <summary>
        /// Same mapping as the function group wrapper; TsSapAuthorization compares its result with
        /// the authorized text to decide whether to fall back to reading tables directly.
        /// </summary>
        protected string CheckAuthorizationTables(string pstrDICBERCLS)
        {
            string Message = SapConnectorResource.IDM_UserIsNotAuthorized;
            int individualAuth = _CheckAuthorizationTables(pstrDICBERCLS);

            if (individualAuth == 1)
            {
                Message = SapConnectorResource.IDM_UserIsAuthorized;
            }
            else if (individualAuth == 2)
            {
                Message = "{Empty}";
            }
            return Message;
        }

        /// <summary>
        /// Same text mapping as the other two wrappers, applied to the transaction code result.
        /// </summary>
        protected string CheckAuthorizationTCode(string pstrTCode)
        {
            string Message = SapConnectorResource.IDM_UserIsNotAuthorized;
            int individualAuth = _CheckAuthorizationTCode(pstrTCode);

            if (individualAuth == 1)
            {
                Message = SapConnectorResource.IDM_UserIsAuthorized;
            }
            else if (individualAuth == 2)
            {
                Message = "{Empty}";
            }
            return Message;
        }

        /// <summary>
        /// Check FM/BAPI/RFC/CUSTOM_FUGR_NAME existence and User authority for that object
        /// </summary>
        /// <param name="pstrObjectToCheck"></param>
        /// <returns>
        /// 0 user is not authorised 
        /// 1 user is authorised 
        /// 2 for empty Function name.
        /// </returns>
        private int _CheckAuthorizationFUGR(string pstrObjectToCheck)
        {
            // Starts at 0, so every path that does not produce the authorized text ends as not
            // authorized, including a call that returns without throwing.
            int individualAuth = 0;
            string errorDescription = string.Empty;

            try
            {
                // A null or empty name skips the SAP call and yields 2. The test comes before any
                // use of the proxy, so it works even when no connector is assigned.
                if (!string.IsNullOrEmpty(pstrObjectToCheck))
                {
                    // Checks authorization object S_RFC for the upper-cased user name. It passes
                    // the field names RFC_TYPE, ACTVT and RFC_NAME with the values "FUGR", "16"
                    // and the group name, and fills the unused slots with empty strings. The
                    // outcome arrives as a thrown exception, which the catch blocks below turn
                    // into text.
                    proxy.AUTHORITY_CHECK("RFC_TYPE", "ACTVT", "RFC_NAME", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "S_RFC", sapConnectorObj.UserName.ToUpperInvariant(), "FUGR", "16", pstrObjectToCheck, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                }
                else
                {
                    individualAuth = 2;
                }
            }
            catch (ERPConnect.ERPException rfcErpExcep)
            {
                // The ABAP exception name is preferred because that is what the authorized test
                // compares; the general message is used only when no ABAP exception name is set.
                // Example: an ABAPException of "USER_IS_AUTHORIZED" leads to result 1, and any
                // other name leaves 0.
                errorDescription = string.IsNullOrEmpty(rfcErpExcep.ABAPException) ? rfcErpExcep.Message : rfcErpExcep.ABAPException;
            }
            catch (Exception sysEXcep)
            {
                // Any other failure, including a missing connector or proxy, is caught here, so
                // the caller gets a code rather than an exception.
                errorDescription = sysEXcep.Message;
            }

            // The comparison ignores case under the invariant culture, so "user_is_authorized"
            // also counts. On the empty-name path errorDescription stays empty, so the 2 set above
            // is kept.
            if (errorDescription.Equals("USER_IS_AUTHORIZED", StringComparison.InvariantCultureIgnoreCase))
            {
                individualAuth = 1;
            }
            // Logs the raw exception text rather than the numeric code; that text is empty on the
            // empty-name path.
            TalberenLogger.Instance.LogDebug("Check Authorization of FUGR " + pstrObjectToCheck + " = " + errorDescription);
            return individualAuth;
        }

        /// <summary>
        /// Check DICBERCLS (table authorization group) existence and User authority for that object
        /// </summary>
        /// <param name="pstrDICBERCLS"></param>
        /// <returns>
        /// 0 user is not authorised 
        /// 1 user is authorised 
        /// 2 for empty
        /// </returns>
        private int _CheckAuthorizationTables(string pstrDICBERCLS)
        {
            // Follows the same flow as the function group check: default 0, 2 for an empty group,
            // and 1 only for a thrown USER_IS_AUTHORIZED.
            int individualAuth = 0;
            string errorDescription = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(pstrDICBERCLS))
                {
                    // Checks object S_TABU_DIS for the upper-cased user name, with the field names
                    // DICBERCLS and ACTVT and the values group and "03". The group is passed again
                    // in the third value slot, and the connector is read through the property
                    // here.
                    proxy.AUTHORITY_CHECK("DICBERCLS", "ACTVT", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "S_TABU_DIS", SapConnectorObj.UserName.ToUpperInvariant(), pstrDICBERCLS, "03", pstrDICBERCLS, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                }
                else
                {
                    individualAuth = 2;
                }
            }
            catch (ERPConnect.ERPException rfcErpExcep)
            {
                // Same exception-to-text handling as the function group check: the ABAP exception
                // name wins over the message.
                errorDescription = string.IsNullOrEmpty(rfcErpExcep.ABAPException) ? rfcErpExcep.Message : rfcErpExcep.ABAPException;
            }
            catch (Exception sysEXcep)
            {
                errorDescription = sysEXcep.Message;
            }


            if (errorDescription.Equals("USER_IS_AUTHORIZED", StringComparison.InvariantCultureIgnoreCase))
            {
                individualAuth = 1;
            }
            // The logged text is the exception text, so it shows which ABAP exception SAP raised
            // for this group.
            TalberenLogger.Instance.LogDebug("Check S_TABU_DIS authorization for " + pstrDICBERCLS + " = " + errorDescription);
            return individualAuth;
        }

        /// <summary>
        /// Check User authority by TCode
        /// </summary>
        /// <param name="pstrTCode"></param>
        /// <returns>
        /// 0 user is not authorised 
        /// 1 user is authorised 
        /// 2 for empty
        /// </returns>
        private int _CheckAuthorizationTCode(string pstrTCode)
        {
            // Same default of 0 as the other checks; only the authorized exception text raises it
            // to 1.
            int individualAuth = 0;
            string errorDescription = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(pstrTCode))
                {
                    // Checks object S_TCODE with the single field name TCD and the transaction
                    // code as its value; every other name and value slot is empty.
                    proxy.AUTHORITY_CHECK("TCD", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "S_TCODE", sapConnectorObj.UserName.ToUpperInvariant(), pstrTCode, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                }
                else
                {
                    individualAuth = 2;
                }
            }
            catch (ERPConnect.ERPException rfcErpExcep)
            {
                errorDescription = string.IsNullOrEmpty(rfcErpExcep.ABAPException) ? rfcErpExcep.Message : rfcErpExcep.ABAPException;
            }
            catch (Exception sysEXcep)
            {
                errorDescription = sysEXcep.Message;
            }

            // As in the other checks, a call that completes without throwing leaves the result at
            // 0.
            if (errorDescription.Equals("USER_IS_AUTHORIZED", StringComparison.InvariantCultureIgnoreCase))
            {
                individualAuth = 1;
            }
            TalberenLogger.Instance.LogDebug("Check authorization for TCode: " + pstrTCode + " = " + errorDescription);
            return individualAuth;
        }

        /// <summary>
        /// Windows: SAP GUI/Fiori Frontend
        /// </summary>   
        /// <returns></returns>
        protected string SapGuiVersion()
        {
            RegistryHandler _rh = null;
            string saplogon = null;
            // The default value of this App Paths key under the local machine hive holds the path
            // to saplogon.exe; the empty value name passed below selects that default value.
            string strSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\saplogon.exe";
            string guiVersion = string.Empty;
            // The empty catch swallows every failure, including registry access errors, so callers
            // get string.Empty rather than an exception.
            try
            {
                _rh = new RegistryHandler();
                saplogon = _rh.GetKeyValueString(strSubKey, string.Empty, Registry.LocalMachine);
                // File.Exists returns false for a null or empty path, so a missing registry value
                // leaves the result empty instead of reaching GetVersionInfo.
                if (File.Exists(saplogon))
                {
                    FileVersionInfo myFileVersionInfo =
                          FileVersionInfo.GetVersionInfo(saplogon);
                    // The version is taken from the executable's own version resource, not from
                    // the registry.
                    guiVersion = myFileVersionInfo.FileVersion;
                }
            }
            catch
            {
            }
            finally
            {
                _rh = null;
            }
            return guiVersion;
        }

        /// <summary>
        /// In the implementing subclasses, each array slot holds a preformatted block of one or
        /// more lines, each ending in a newline, so the slots read as one report when concatenated
        /// in order.
        /// </summary>
        public abstract string[] CheckAuthority(SapConnector pobjSapConnector);

        /// <summary>
        /// In the subclasses, the list-taking overloads set and clear the connector and return an
        /// empty list without checking the passed names.
        /// </summary>
        public abstract List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables);

        public abstract List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRecordFUGR, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables);

        public abstract List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRecordFUGR, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables, List<string> pobjWFMObjects, List<string> pobjWFMTCodes);
    }

    /// <summary>
    /// Reports function group authorizations under record and run headings, then six tables. Those
    /// tables are checked first through two table authorization groups and read one by one only
    /// when a group is refused.
    /// </summary>
    public class TsSapAuthorization : SapAuthorization
    {
        public override string[] CheckAuthority(SapConnector pobjSapConnector)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for TxShuttle.");

            // The 25 slots fit exactly: 8 record rows fill slots 0 to 7, 11 run rows fill 8 to 18,
            // and 6 table rows fill 19 to 24. Adding a name to the record or run array moves the
            // last table write to slot 25, which throws IndexOutOfRangeException, and this method
            // does not catch it.
            string[] strMessage = new string[25];
            // Running write position shared by both loops and the table writes; each write appends
            // to the slot it points at and then moves on.
            int intStrCount = 0;
            SapConnectorObj = pobjSapConnector;

            string[] strAUthForRecord = { "SYST", "SRFC", "SUSR", "RFC1", "SBDR", "SCAT", "STTM", "SDTX" };
            string[] strAUthForRun = { "SYST", "SRFC", "SUSR", "RFC1", "RFCH", "SBDC", "ATSV", "STTF", "SDTX", "RHF4", "MRFC" };
            string[] strAUthForTable = { "T100", "TFDIR", "TSTCT", "D020T", "DD03L", "DD03M" };

            #region Check FM/BAPI/RFC/CUSTOM_FUGR_NAME authorisation
            // Slot 0 receives the heading first, and the loop appends the first row to the same
            // slot, so the heading and the first row share slot 0.
            strMessage[0] = SapConnectorResource.IDS_ObjectsAuthForRecord + Environment.NewLine + Environment.NewLine;
            for (int i = 0; i < strAUthForRecord.Length; i++)
            {
                // Each row is the name, two tabs and the text from CheckAuthorizationFUGR, for
                // example "SYST", two tabs, the authorized resource text and a newline.
                strMessage[intStrCount] = strMessage[intStrCount] + strAUthForRecord[i] + "\t\t" + CheckAuthorizationFUGR(strAUthForRecord[i]) + Environment.NewLine;
                intStrCount++;
            }

            // Fixed slot 8 is where the record loop stops after 8 rows; the heading is assigned
            // here and the run loop then appends its first row to it. A record list of any other
            // length puts this heading out of step with the rows.
            strMessage[8] = Environment.NewLine + SapConnectorResource.IDS_ObjectsAuthForRun + Environment.NewLine + Environment.NewLine;
            for (int i = 0; i < strAUthForRun.Length; i++)
            {
                strMessage[intStrCount] = strMessage[intStrCount] + strAUthForRun[i] + "\t\t" + CheckAuthorizationFUGR(strAUthForRun[i]) + Environment.NewLine;
                intStrCount++;
            }
            #endregion

            #region Check CheckAuthorizationTables
            // Fixed slot 19 is where the run loop stops after 8 + 11 rows; the first table row is
            // appended after this heading.
            strMessage[19] = Environment.NewLine + SapConnectorResource.IDS_S_Tabu_Dis_AuthForTables + Environment.NewLine + Environment.NewLine;

            // One S_TABU_DIS check for group "SS" covers the first four tables. If it is granted,
            // its authorized text is reused for all four rows without reading those tables.
            string tempAuth = CheckAuthorizationTables("SS");

            bool checkAuthUsingRfcRT = false;

            // Any text other than the authorized one switches to reading each table, whether the
            // group was refused or the check failed.
            if (!tempAuth.Equals(SapConnectorResource.IDM_UserIsAuthorized, StringComparison.InvariantCultureIgnoreCase))
            {
                checkAuthUsingRfcRT = true;
            }

            //If user is not authorized through S_TABU_DIS then check authorisation by reading each table itself
            if (checkAuthUsingRfcRT)
            {
                // In fallback mode each table gets its own RFC_READ_TABLE probe, which overwrites
                // tempAuth; otherwise tempAuth still holds the group result.
                tempAuth = _CheckAuthorization_UsingRfcReadTable(strAUthForTable[0]);
            }
            // The post-increment writes to the current slot before advancing, for example slot 19
            // for T100 and slot 20 for TFDIR.
            strMessage[intStrCount++] += strAUthForTable[0] + "\t\t" + tempAuth + Environment.NewLine;

            if (checkAuthUsingRfcRT)
            {
                tempAuth = _CheckAuthorization_UsingRfcReadTable(strAUthForTable[1]);
            }
            strMessage[intStrCount++] += strAUthForTable[1] + "\t\t" + tempAuth + Environment.NewLine;

            if (checkAuthUsingRfcRT)
            {
                tempAuth = _CheckAuthorization_UsingRfcReadTable(strAUthForTable[2]);
            }
            strMessage[intStrCount++] += strAUthForTable[2] + "\t\t" + tempAuth + Environment.NewLine;

            if (checkAuthUsingRfcRT)
            {
                tempAuth = _CheckAuthorization_UsingRfcReadTable(strAUthForTable[3]);
            }
            strMessage[intStrCount++] += strAUthForTable[3] + "\t\t" + tempAuth + Environment.NewLine;

            // A second group, "&NC&", decides the last two tables separately, and the flag is
            // recomputed from it, so the "SS" outcome does not carry over.
            tempAuth = CheckAuthorizationTables("&NC&");

            checkAuthUsingRfcRT = false;

            if (!tempAuth.Equals(SapConnectorResource.IDM_UserIsAuthorized, StringComparison.InvariantCultureIgnoreCase))
            {
                checkAuthUsingRfcRT = true;
            }

            if (checkAuthUsingRfcRT)
            {
                tempAuth = _CheckAuthorization_UsingRfcReadTable(strAUthForTable[4]);
            }
            strMessage[intStrCount++] += strAUthForTable[4] + "\t\t" + tempAuth + Environment.NewLine;

            if (checkAuthUsingRfcRT)
            {
                tempAuth = _CheckAuthorization_UsingRfcReadTable(strAUthForTable[5]);
            }
            strMessage[intStrCount++] += strAUthForTable[5] + "\t\t" + tempAuth + Environment.NewLine;
            #endregion

            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for TxShuttle.");
            SapConnectorObj = null;
            return strMessage;
        }

        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for TxShuttle.");
            List<string> strMessage = new List<string>();
            SapConnectorObj = pobjSapConnector;
            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for TxShuttle.");
            SapConnectorObj = null;
            return strMessage;
        }

        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRecordFUGR, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for TxShuttle.");
            List<string> strMessage = new List<string>();
            SapConnectorObj = pobjSapConnector;
            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for TxShuttle.");
            SapConnectorObj = null;
            return strMessage;
        }


        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRecordFUGR, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables, List<string> pobjWFMObjects, List<string> pobjWFMTCodes)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for TxShuttle.");
            List<string> strMessage = new List<string>();
            SapConnectorObj = pobjSapConnector;
            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for TxShuttle.");
            SapConnectorObj = null;
            return strMessage;
        }

        /// <summary>
        /// Read table to check authorization
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        string _CheckAuthorization_UsingRfcReadTable(string strTableName)
        {
            // Starts at 1, the reverse of the base checks: here a call that completes without
            // throwing means the table can be read, and only a caught exception lowers the result
            // to 0.
            int individualAuth = 1;
            string errorDescription = string.Empty;
            try
            {
                // A null or empty name gives "{Empty}" without touching the connection.
                if (!string.IsNullOrEmpty(strTableName))
                {
                    //check and open connection if closed.
                    if (!SapConnectorObj.SapConnectionObj.Ping())
                        SapConnectorObj.SapConnectionObj.Open();
                    // The ping-then-open step just above keeps an open connection and reopens a
                    // closed one before the function is created from it.
                    var _function = SapConnectorObj.SapConnectionObj.CreateFunction("RFC_READ_TABLE");
                    // QUERY_TABLE names the table, and NO_DATA "X" with a ROWCOUNT of 0 asks for
                    // no rows, so the probe tests read access without transferring table data.
                    _function.Exports["QUERY_TABLE"].ParamValue =strTableName;
                    _function.Exports["DELIMITER"].ParamValue = "";
                    _function.Exports["NO_DATA"].ParamValue = "X";
                    _function.Exports["ROWSKIPS"].ParamValue = 0;
                    _function.Exports["ROWCOUNT"].ParamValue = 0;
                    // The result depends only on whether Execute throws; nothing returned by the
                    // call is read.
                    _function.Execute();
                }
                else
                {
                    individualAuth = 2;
                }
            }
            catch (ERPConnect.ERPException rfcErpExcep)
            {
                // Only the presence of error text matters here, not which ABAP exception was
                // raised.
                errorDescription = string.IsNullOrEmpty(rfcErpExcep.ABAPException) ? rfcErpExcep.Message : rfcErpExcep.ABAPException;
            }
            catch (Exception sysEXcep)
            {
                errorDescription = sysEXcep.Message;
            }

            // Any non-empty error text means not authorized. On the empty-name path no exception
            // occurs, so the 2 set above is kept.
            if (!string.IsNullOrEmpty(errorDescription))
            {
                individualAuth = 0;
            }
            // From here on errorDescription holds the result text, so the log line shows the
            // authorized, not-authorized or "{Empty}" text instead of the exception message.
            errorDescription = SapConnectorResource.IDM_UserIsNotAuthorized;
            if (individualAuth == 1)
            {
                errorDescription = SapConnectorResource.IDM_UserIsAuthorized;
            }
            else if (individualAuth == 2)
            {
                errorDescription = "{Empty}";
            }

            TalberenLogger.Instance.LogDebug("Check RFC_READ_TABLE authorization for " + strTableName + " = " + errorDescription);
            // Returns display text rather than a code, so the caller can append it to a table row
            // directly.
            return errorDescription;
        }
    }

    /// <summary>
    /// Every overload only sets and clears the connector. The array overload returns null and the
    /// list overloads return empty lists, so callers of the array overload must handle null.
    /// </summary>
    public class QsSapAuthorization : SapAuthorization
    {
        public override string[] CheckAuthority(SapConnector pobjSapConnector)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for Talberen Query.");

            string[] strMessageQuery = null;
            SapConnectorObj = pobjSapConnector;
            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for Talberen Query.");
            SapConnectorObj = null;
            return strMessageQuery;
        }

        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for Talberen Query.");
            List<string> strMessage = new List<string>();
            SapConnectorObj = pobjSapConnector;
            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for Talberen Query.");
            SapConnectorObj = null;
            return strMessage;
        }

        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRecordFUGR, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for TxShuttle.");
            List<string> strMessage = new List<string>();
            SapConnectorObj = pobjSapConnector;
            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for TxShuttle.");
            SapConnectorObj = null;
            return strMessage;
        }


        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRecordFUGR, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables, List<string> pobjWFMObjects, List<string> pobjWFMTCodes)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for TxShuttle.");
            List<string> strMessage = new List<string>();
            SapConnectorObj = pobjSapConnector;
            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for TxShuttle.");
            SapConnectorObj = null;
            return strMessage;
        }
    }

    /// <summary>
    /// Reports authorizations for four fixed function groups under one heading, using the same row
    /// format as the TxShuttle report.
    /// </summary>
    public class BapiDistillerSapAuthorization : SapAuthorization
    {
        public override string[] CheckAuthority(SapConnector pobjSapConnector)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for Bapi distiller.");

            string[] strMessage = null;
            string[] strAUthFUGR = null;

            try
            {
                // One slot per function group; the heading shares slot 0 with the first row, as in
                // the TxShuttle report.
                strMessage = new string[4];
                int intStrCount = 0;
                SapConnectorObj = pobjSapConnector;

                // Each group takes one slot of strMessage. A fifth group would throw
                // IndexOutOfRangeException, which the catch below turns into a warning and a
                // partly filled result.
                strAUthFUGR = new string[] { "SYST", "SRFC", "RFC1", "SDTX" };

                #region Check FM/BAPI/RFC/CUSTOM_FUGR_NAME authorisation
                strMessage[0] = SapConnectorResource.IDS_ObjectsAuthForBapiDistiller + Environment.NewLine + Environment.NewLine;
                for (int i = 0; i < strAUthFUGR.Length; i++)
                {
                    strMessage[intStrCount] = strMessage[intStrCount] + strAUthFUGR[i] + "\t\t" + CheckAuthorizationFUGR(strAUthFUGR[i]) + Environment.NewLine;
                    intStrCount++;
                }
                #endregion
                TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for Bapi distiller.");
            }
            catch (Exception ex)
            {
                // Logs and swallows the failure; the caller still gets the array, with null in any
                // slot not yet filled.
                TalberenLogger.Instance.LogWarning(ex.Message,ex);
            }
            finally
            {
                strAUthFUGR = null;
                // Sits in finally, so the connector and proxy are released on every path,
                // including after an exception.
                SapConnectorObj = null;
            }
            return strMessage;
        }

        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for  Bapi distiller.");
            List<string> strMessage = new List<string>();
            SapConnectorObj = pobjSapConnector;
            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for  Bapi distiller.");
            SapConnectorObj = null;
            return strMessage;
        }

        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRecordFUGR, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for TxShuttle.");
            List<string> strMessage = new List<string>();
            SapConnectorObj = pobjSapConnector;

            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for TxShuttle.");
            SapConnectorObj = null;
            return strMessage;
        }


        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRecordFUGR, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables, List<string> pobjWFMObjects, List<string> pobjWFMTCodes)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for TxShuttle.");
            List<string> strMessage = new List<string>();
            SapConnectorObj = pobjSapConnector;
            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for TxShuttle.");
            SapConnectorObj = null;
            return strMessage;
        }
    }

}
