/*
 * Builds a text report of a user's SAP authorizations, one list entry per heading or checked item,
 * for a caller to display. Each list-returning CheckAuthority overload first stores the given
 * connector in the inherited SapConnectorObj field, which the inherited per-item checks and the
 * helpers here read. It sets that field back to null just before returning. Items are grouped into
 * sections by kind: transaction codes, function groups, function modules or BAPIs, tables and, in
 * the widest overload, workflow codes and objects; a null or empty list adds no heading at all.
 * Table checks fall back on a trial call to RFC_READ_TABLE when the authorization-object check
 * does not report the user as authorized.
 */
using ERPConnect;
using ERPConnect.Utils;
using System;
using System.Collections.Generic;
using Talberen.Common.Siteminder;
using ERPConnect.RFC;
using Talberen.Common.SapConnectorApi.Resource;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Common.SapConnectorApi
{
    /// <summary>
    /// Overrides the SapAuthorization report methods; the overloads differ in which sections they
    /// emit and in how lines are laid out, and the list-returning ones give back entries in the
    /// order they were added.
    /// </summary>
    public class JESSapAuthorization : SapAuthorization
    {
        /// <summary>
        /// The first entry names the system and the upper-cased user, and each later entry starts
        /// with a newline instead of ending with one; this layout has no SAP GUI line and no record
        /// section.
        /// </summary>
        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables)
        {
            List<string> objlstCA = new List<string>();

            SapConnectorObj = pobjSapConnector;
            objlstCA.Add("SAP System: " + pobjSapConnector.SystemName + ", User: " + pobjSapConnector.UserName.ToUpperInvariant());
            
            //Tcodes
            if (pobjTcodes != null)
            {
                if (pobjTcodes.Count > 0)
                {
                    objlstCA.Add("\n\n" + SapConnectorResource.IDS_TcodesAuth + " \n");
                    //For Authorization object based TCode : check with all Tcode
                    foreach (string strTCode in pobjTcodes)
                    {
                        // Each code gets one entry: the code, two tabs, then the result text from
                        // the inherited transaction check.
                        objlstCA.Add("\n" + strTCode + "\t\t" + this.CheckAuthorizationTCode(strTCode));
                    }
                }
            }

            //FUGR
            if (pobjRunFUGR != null)
            {
                if (pobjRunFUGR.Count > 0)
                {
                    objlstCA.Add("\n\n" + SapConnectorResource.IDS_ObjectsAuthForRun + "\n");
                    foreach (string strFUGR in pobjRunFUGR)
                    {
                        objlstCA.Add("\n" + strFUGR + "\t\t" + this.CheckAuthorizationFUGR(strFUGR));
                    }
                }
            }

            if (pobjFMorBAPIFUGR != null)
            {
                if (pobjFMorBAPIFUGR.Count > 0)
                {
                    objlstCA.Add("\n\n" + SapConnectorResource.IDS_FM_BAPIAuth + " \n");
                    foreach (string strFUGR in pobjFMorBAPIFUGR)
                    {
                        // Function modules and BAPIs go through the same function-group check as
                        // the run section.
                        objlstCA.Add("\n" + strFUGR + "\t\t" + this.CheckAuthorizationFUGR(strFUGR));
                    }
                }
            }

            //Tables
            if (pobjTables != null)
            {
                if (pobjTables.Count > 0)
                {
                    objlstCA.Add("\n\n" + SapConnectorResource.IDS_S_Tabu_Dis_AuthForTables + "\n");
                    foreach (string strTables in pobjTables)
                    {
                        // The object check takes the fixed id, not the table name, so it is
                        // repeated for every table with the same input. Only when its text differs
                        // from the authorized text (case ignored) is the table tried with
                        // RFC_READ_TABLE, whose result then replaces it.
                        string _strResult = CheckAuthorizationTables("SS"); //hard-code Object Id 'SS' is missed then used RFC_READ_Table to check authorization
                        //if missed, then RFC_READ_Table check
                        bool blnCheckRFC = false;
                        if (!_strResult.Equals(SapConnectorResource.IDM_UserIsAuthorized, StringComparison.InvariantCultureIgnoreCase)) { blnCheckRFC = true; }

                        if (blnCheckRFC) { _strResult = _CheckAuthorization_UsingRfcReadTable(strTables); }

                        objlstCA.Add("\n" + strTables + "\t\t" + _strResult);
                    }
                }
            }

            // Once this is cleared, GetRfcFunctionAvailability finds no connector and returns
            // false.
            SapConnectorObj = null;
            return objlstCA;
        }

        /// <summary>
        /// Same checks with Environment.NewLine endings, a SAP GUI line first, and a section for
        /// recording function groups placed before the run section.
        /// </summary>
        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRecordFUGR, List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for JEM.");

            List<string> objlstCA = new List<string>();

            SapConnectorObj = pobjSapConnector;

            //Check SAPGUI Installed or not
            string strSapGuiVersion = SapGuiVersion();
            // A null or empty version is reported as the GUI not being installed, and all checks
            // still run after it.
            if (string.IsNullOrEmpty(strSapGuiVersion))
            {
                //SAPGUI is not installed
                objlstCA.Add(SapConnectorResource.IDM_SAPGUINotInstalled + Environment.NewLine + Environment.NewLine);
            }
            else
            {
                objlstCA.Add(SapConnectorResource.IDM_SapGui + "\t" + strSapGuiVersion + Environment.NewLine + Environment.NewLine);
            }
            //Tcodes
            if (pobjTcodes != null)
            {
                if (pobjTcodes.Count > 0)
                {
                    objlstCA.Add(SapConnectorResource.IDS_TcodesAuth + Environment.NewLine + Environment.NewLine);
                    //For Authorization object based TCode : check with all Tcode
                    foreach (string strTCode in pobjTcodes)
                    {
                        objlstCA.Add(strTCode + "\t\t" + this.CheckAuthorizationTCode(strTCode) + Environment.NewLine);
                    }
                }
            }

            // FUGR for Record

            if (pobjRecordFUGR != null)
            {
                if (pobjRecordFUGR.Count > 0)
                {
                    objlstCA.Add(Environment.NewLine + SapConnectorResource.IDS_ObjectsAuthForRecord + Environment.NewLine + Environment.NewLine);
                    foreach (string strFUGR in pobjRecordFUGR)
                    {
                        // Record entries always get two tabs, unlike the sections below, which pad
                        // by name length.
                        objlstCA.Add(strFUGR + "\t\t" + this.CheckAuthorizationFUGR(strFUGR) + Environment.NewLine);
                    }
                }
            }

            //FUGR
            if (pobjRunFUGR != null)
            {
                if (pobjRunFUGR.Count > 0)
                {
                    objlstCA.Add(Environment.NewLine + SapConnectorResource.IDS_ObjectsAuthForRun + Environment.NewLine + Environment.NewLine);
                    foreach (string strFUGR in pobjRunFUGR)
                    {
                        // The padding keeps the result column aligned. A name of up to seven
                        // characters, such as ZFUGR (5), gets two tabs; a longer one, such as
                        // /ABC/FUGR1 (10), gets one.
                        objlstCA.Add(strFUGR + (strFUGR.Length <= 7 ? "\t\t" : "\t") + this.CheckAuthorizationFUGR(strFUGR) + Environment.NewLine);
                    }
                }
            }

            if (pobjFMorBAPIFUGR != null)
            {
                if (pobjFMorBAPIFUGR.Count > 0)
                {
                    objlstCA.Add(Environment.NewLine + SapConnectorResource.IDS_FM_BAPIAuth + Environment.NewLine + Environment.NewLine);
                    foreach (string strFUGR in pobjFMorBAPIFUGR)
                    {
                        objlstCA.Add(strFUGR + (strFUGR.Length <= 7 ? "\t\t" : "\t") + this.CheckAuthorizationFUGR(strFUGR) + Environment.NewLine);
                    }
                }
            }

            //Tables

            if (pobjTables != null)
            {
                if (pobjTables.Count > 0)
                {
                    objlstCA.Add(Environment.NewLine + SapConnectorResource.IDS_S_Tabu_Dis_AuthForTables + Environment.NewLine + Environment.NewLine);
                    // The object check runs once for all tables. If it reports the user as
                    // authorized, every table entry repeats that text. Otherwise each table is
                    // tried with RFC_READ_TABLE and gets its own result; for example, T001 and
                    // MARA then each show their own outcome.
                    string _strResult = CheckAuthorizationTables("SS");

                    //if missed, then RFC_READ_Table check
                    bool blnCheckRFC = false;
                    if (!_strResult.Equals(SapConnectorResource.IDM_UserIsAuthorized, StringComparison.InvariantCultureIgnoreCase)) { blnCheckRFC = true; }
                    
                    foreach (string strTables in pobjTables)
                    {
                        if (blnCheckRFC) { _strResult = _CheckAuthorization_UsingRfcReadTable(strTables); }

                        objlstCA.Add(strTables + (strTables.Length <= 7 ? "\t\t" : "\t") + _strResult + Environment.NewLine);
                    }
                }
            }

            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for JEM.");

            SapConnectorObj = null;
            return objlstCA;
        }

        /// <summary>
        /// Extends the previous report with workflow transaction and object sections. Both sections
        /// appear only when the "/ELVITRO/TRC_TX_RECORD" function exists on the system.
        /// </summary>
        public override List<string> CheckAuthority(SapConnector pobjSapConnector, List<string> pobjTcodes, List<string> pobjRecordFUGR,List<string> pobjRunFUGR, List<string> pobjFMorBAPIFUGR, List<string> pobjTables, List<string> pobjWFMObjects,List<string> pobjWFMTCodes)
        {
            // The entry text is the same as in the six-list overload, so log lines do not tell the
            // two apart.
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for JEM.");

            List<string> objlstCA = new List<string>();

            SapConnectorObj = pobjSapConnector;

            string _strGUI_Version = SapGuiVersion();
            if (string.IsNullOrEmpty(_strGUI_Version))
            {
                //SAPGUI is not installed
                objlstCA.Add(SapConnectorResource.IDM_SAPGUINotInstalled + Environment.NewLine + Environment.NewLine);
            }
            else
            {
                objlstCA.Add(SapConnectorResource.IDM_SapGui + "\t" + _strGUI_Version + Environment.NewLine + Environment.NewLine);
            }
            //Tcodes
            if (pobjTcodes != null)
            {
                if (pobjTcodes.Count > 0)
                {
                    objlstCA.Add(SapConnectorResource.IDS_TcodesAuth + Environment.NewLine + Environment.NewLine);
                    //For Authorization object based TCode : check with all Tcode
                    foreach (string strTCode in pobjTcodes)
                    {
                        objlstCA.Add(strTCode + "\t\t" + this.CheckAuthorizationTCode(strTCode) + Environment.NewLine);
                    }
                }
            }

            bool bIsAvailable;
            // Evaluated once and reused for both workflow sections. If the lookup throws for
            // missing RFC authorization, the exception leaves this method, no list is returned,
            // and the connector field stays set.
            bIsAvailable = GetRfcFunctionAvailability("/ELVITRO/TRC_TX_RECORD");
            if (bIsAvailable)
            {
                //DMS TCode Auth
                if (pobjWFMTCodes != null)
                {
                    if (pobjWFMTCodes.Count > 0)
                    {
                        // Workflow codes come right after the ordinary codes and go through the
                        // same transaction check.
                        objlstCA.Add(Environment.NewLine + SapConnectorResource.IDS_DMS_TCODE + Environment.NewLine + Environment.NewLine);
                        //For Authorization object based TCode : check with all Tcode                    
                        foreach (string strWFMTCode in pobjWFMTCodes)
                        {
                            objlstCA.Add(strWFMTCode + "\t\t" + this.CheckAuthorizationTCode(strWFMTCode) + Environment.NewLine);
                        }
                    }
                }
            }

            // FUGR for Record

            if (pobjRecordFUGR != null)
            {
                if (pobjRecordFUGR.Count > 0)
                {
                    objlstCA.Add(Environment.NewLine + SapConnectorResource.IDS_ObjectsAuthForRecord + Environment.NewLine + Environment.NewLine);
                    foreach (string strFUGR in pobjRecordFUGR)
                    {
                        // Order after this point: run function groups, function modules or BAPIs,
                        // workflow objects, then tables.
                        objlstCA.Add(strFUGR + "\t\t" + this.CheckAuthorizationFUGR(strFUGR) + Environment.NewLine);
                    }
                }

            }


            //FUGR
            if (pobjRunFUGR != null)
            {
                if (pobjRunFUGR.Count > 0)
                {
                    objlstCA.Add(Environment.NewLine + SapConnectorResource.IDS_ObjectsAuthForRun + Environment.NewLine + Environment.NewLine);
                    foreach (string strFUGR in pobjRunFUGR)
                    {
                        objlstCA.Add(strFUGR + (strFUGR.Length <= 7 ? "\t\t" : "\t") + this.CheckAuthorizationFUGR(strFUGR) + Environment.NewLine);
                    }
                }
            }

            if (pobjFMorBAPIFUGR != null)
            {
                if (pobjFMorBAPIFUGR.Count > 0)
                {
                    objlstCA.Add(Environment.NewLine + SapConnectorResource.IDS_FM_BAPIAuth + Environment.NewLine + Environment.NewLine);
                    foreach (string strFUGR in pobjFMorBAPIFUGR)
                    {
                        objlstCA.Add(strFUGR + (strFUGR.Length <= 7 ? "\t\t" : "\t") + this.CheckAuthorizationFUGR(strFUGR) + Environment.NewLine);
                    }
                }

            }

            //DMS Objects Auth
            if (bIsAvailable)
            {
                if (pobjWFMObjects != null)
                {
                    if (pobjWFMObjects.Count > 0)
                    {
                        objlstCA.Add(Environment.NewLine + SapConnectorResource.IDS_WFM_OBJECT + Environment.NewLine + Environment.NewLine);
                        foreach (string strWFMObjectIds in pobjWFMObjects)
                        {
                            // Object ids can be longer than function group names, so padding has
                            // four steps. Over 20 characters gets one tab, 15 to 20 gets two, 8 to
                            // 14 gets three, and up to 7 gets four; for example, a 12-character id
                            // gets three tabs.
                            string lpTab = string.Empty;
                            if (strWFMObjectIds.Length > 14)
                            {
                                if (strWFMObjectIds.Length > 20)
                                {
                                    lpTab = "\t";
                                }
                                else
                                {
                                    lpTab = "\t\t";
                                }
                            }
                            else
                            {
                                if (strWFMObjectIds.Length > 7)
                                {
                                    lpTab = "\t\t\t";
                                }
                                else
                                {
                                    lpTab = "\t\t\t\t";
                                }
                            }
                            // Object ids are passed to the same function-group check used by the
                            // FUGR sections.
                            objlstCA.Add(strWFMObjectIds + lpTab + this.CheckAuthorizationFUGR(strWFMObjectIds) + Environment.NewLine);
                        }
                    }
                }
            }

            //Tables

            if (pobjTables != null)
            {
                if (pobjTables.Count > 0)
                {
                    objlstCA.Add(Environment.NewLine + SapConnectorResource.IDS_S_Tabu_Dis_AuthForTables + Environment.NewLine + Environment.NewLine);
                    // Single object check with a per-table RFC_READ_TABLE fallback, as in the
                    // six-list overload.
                    string _strResult = CheckAuthorizationTables("SS");

                    //if missed, then RFC_READ_Table check
                    bool blnCheckRFC = false;
                    if (!_strResult.Equals(SapConnectorResource.IDM_UserIsAuthorized, StringComparison.InvariantCultureIgnoreCase)) { blnCheckRFC = true; }
                    
                    foreach (string strTables in pobjTables)
                    {
                        if (blnCheckRFC) { _strResult = _CheckAuthorization_UsingRfcReadTable(strTables); }

                        objlstCA.Add(strTables + (strTables.Length <= 7 ? "\t\t" : "\t") + _strResult + Environment.NewLine);
                    }
                }
            }

            TalberenLogger.Instance.LogDebug("Exiting, CheckAuthority for JEM.");

            SapConnectorObj = null;
            return objlstCA;

        }

        /// <summary>
        /// Returns true when the function's interface can be read from the connected system, which
        /// shows that the function exists there. Returns false when no connector or connection is
        /// set, when Ping fails, or when the lookup throws an ERPException that does not mention
        /// missing RFC authorization. That one exception is rethrown, and exceptions of other types
        /// are not caught.
        /// </summary>
        public bool GetRfcFunctionAvailability(string functionname)
        {
            SAPContext objSapCtx = null;
            string strLanguage = null;

            if (SapConnectorObj != null && SapConnectorObj.SapConnectionObj != null)
            {
                if (SapConnectorObj.SapConnectionObj.Ping())
                {
                    try
                    {
                        // The connector's language, trimmed and upper-cased, is passed with the
                        // name, and the third argument is a single blank.
                        strLanguage = SapConnectorObj.Language.Trim().ToUpperInvariant();
                        objSapCtx = new SAPContext(SapConnectorObj.SapConnectionObj);
                        objSapCtx.RFC_GET_FUNCTION_INTERFACE(functionname, strLanguage, " ");
                        return true;
                    }
                    catch (ERPException ex)
                    {
                        if (ex.Message.IndexOf("no RFC authorization", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        objSapCtx = null;
                        strLanguage = null;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tests table access by running RFC_READ_TABLE on the table. A run that completes maps to
        /// the authorized text, a null or empty name maps to the literal {Empty}, and any caught
        /// exception maps to the not-authorized text.
        /// </summary>
        private string _CheckAuthorization_UsingRfcReadTable(string strTableName)
        {
            // Result codes: 1 means the call ran, 2 means no table name was given, and 0 means the
            // call failed. For a blank name no call is made, so the code stays 2.
            int iResult = 1;
            string strESig = string.Empty;//Exception signature.
            try
            {
                if (!string.IsNullOrEmpty(strTableName))
                {
                    // Opens the connection only when Ping fails; it is left open afterwards.
                    if (!SapConnectorObj.SapConnectionObj.Ping()) SapConnectorObj.SapConnectionObj.Open();
                    RFCFunction rfc = SapConnectorObj.SapConnectionObj.CreateFunction("RFC_READ_TABLE");
                    rfc.Exports["QUERY_TABLE"].ParamValue = (object)strTableName;
                    rfc.Exports["DELIMITER"].ParamValue = (object)"";
                    // NO_DATA set to X asks for field information only, so the call touches the
                    // table without transferring rows.
                    rfc.Exports["NO_DATA"].ParamValue = (object)"X";
                    rfc.Exports["ROWSKIPS"].ParamValue = 0;
                    rfc.Exports["ROWCOUNT"].ParamValue = 0;
                    rfc.Execute();
                }
                else
                {
                    iResult = 2;
                }
            }
            catch (ERPException erpEX)
            {
                // The ABAP exception name is taken over the message when one is present. Only
                // whether the text is empty matters, because the variable is overwritten below.
                strESig = string.IsNullOrEmpty(erpEX.ABAPException) ? erpEX.Message : erpEX.ABAPException;
            }
            catch (Exception ex)
            {
                strESig = ex.Message;
            }
            // Any failure lowers the result: NOT_AUTHORIZED, an unknown table or a failed
            // connection.
            if (!string.IsNullOrEmpty(strESig))
            {
                iResult = 0;
            }

            // From here the variable holds the returned text rather than the error, and not
            // authorized is the default used for code 0.
            strESig = SapConnectorResource.IDM_UserIsNotAuthorized;
            if (iResult == 1)
            {
                strESig = SapConnectorResource.IDM_UserIsAuthorized;
            }
            else if (iResult == 2)
            {
                strESig = "{Empty}";
            }
            // The logged text is the mapped result, not the caught error.
            TalberenLogger.Instance.LogDebug("Check RFC_READ_TABLE authorization for " + strTableName + " = " + strESig);
            return strESig;
        }

        /// <summary>
        /// Does no check: it logs entry, ignores the connector, and returns a one-element array
        /// holding an empty string.
        /// </summary>
        public override string[] CheckAuthority(SapConnector pobjSapConnector)
        {
            TalberenLogger.Instance.LogDebug("Entering, CheckAuthority for JES.");
            return new string[1] { "" };
        }
    }
}
