/*
 * Reads SAP logon connection settings from an INI file through the Win32 GetPrivateProfileString
 * function. The file has one section per setting (Description, MSSysName, Server, Database and so
 * on), and inside each section one key per entry, such as Item1 or Item2. A single entry is
 * assembled by reading the same key from several sections. An entry is found either directly by
 * its key or by scanning the Description section for matching text. The entry's MSSrvName value
 * decides the fields it gets: application-server fields when that value is blank, and logon group
 * plus message-server fields when it is not.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using System.Runtime.InteropServices;

namespace Talberen.Common.SapConnectorApi
{
    /// <summary>
    ///  Class is used to read the saplogon.ini file
    ///  provided the item number and ini file. 
    /// </summary>
    /// 
    internal sealed class IniEntryReader
    {

        /// <summary>
        /// Wide-character entry point. The result is written into the string passed as
        /// lpReturnString, so callers pass a pre-sized string and split it on '\0' afterwards.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true,
            CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string lpAppName,
        string lpKeyName,
        string lpDefault,
        string lpReturnString,
        int nSize,
        string lpFilename);

        #region Private and Public Members
        /// <summary>
        /// INI path passed to every native call; set once by the constructor.
        /// </summary>
        private string mstrSapLogonIniFileName = string.Empty;
        /// <summary>
        /// Section names in the INI file; each entry's value for a setting sits under that entry's
        /// key in the matching section.
        /// </summary>
        private readonly string mcstrDescription = "Description";
        private readonly string mcstrMSSysName = "MSSysName";
        private readonly string mcstrMSSrvName = "MSSrvName";
        private readonly string mcstrMSSrvPort = "MSSrvPort";
        private readonly string mcstrServer = "Server";
        private readonly string mcstrDatabase = "Database";
        private readonly string mcstrRouter = "Router";
        private readonly string mcstrSncChoice = "SncChoice";
        #endregion

        #region Constructor
        /// <summary>
        /// The IniEntryReader constructor.
        /// </summary>
        public IniEntryReader(string pstrSapLogonIniFileName)
        {
            TalberenLogger.Instance.LogDebug("IniReader constructor with file: " + pstrSapLogonIniFileName);
            this.mstrSapLogonIniFileName = pstrSapLogonIniFileName;
        }
        #endregion

        #region Get Functions
        /// <summary>
        /// With a null key name the native call writes every key name of the section, each followed
        /// by '\0', with one more '\0' after the last; the rest of the buffer keeps its spaces. The
        /// split therefore ends with an empty element and a run of spaces, which are removed.
        /// Example: keys Item1 and Item2 give 'Item1\0Item2\0\0   ...', then ['Item1','Item2','','
        /// ...'], then ['Item1','Item2'].
        /// </summary>
        private static List<string> GetKeys(string pstrIniFile, string pstrCategory)
        {
            string _InfBuffer = new string(' ', 32768);
            GetPrivateProfileString(pstrCategory, null, null, _InfBuffer, 32768, pstrIniFile);
            List<string> _Itens = new List<string>(_InfBuffer.Split('\0'));
            _Itens.RemoveRange(_Itens.Count - 2, 2);

            return _Itens;

        }

        /// <summary>
        /// Reads one value and falls back to the default when the key is absent. The 1024-character
        /// buffer caps the value's length. The text before the first '\0' is the value, and
        /// everything after it is buffer padding.
        /// </summary>
        private static string GetIniFileString(string pstrIniFile, string pstrCategory,
            string pstrKey, string pstrDefaultValue)
        {
            string _InfBuffer = new string(' ', 1024);
            GetPrivateProfileString(pstrCategory, pstrKey, pstrDefaultValue, _InfBuffer, 1024, pstrIniFile);
            return _InfBuffer.Split('\0')[0];
        }
        #endregion

        #region GetSystemInfo Functions
        /// <summary>
        /// The GetSystemInfoBySapLogonIniItemNumber function gets
        /// the system information by the item number specified in 
        /// the saplogon.ini file.
        /// </summary>
        /// <param name="pstrSapLogonIniItemNumber">
        /// The item number specified in the saplogon.ini file.</param>
        /// <returns>system information of the SAP server</returns>
        internal IniEntry GetSystemInfoBySapLogonIniItemNumber(string pstrSapLogonIniItemNumber)
        {
            TalberenLogger.Instance.LogDebug("Entering, Get system information by saplogon.ini itemnumber.");
            string _strSapLogonIniItemNumber = string.Empty;
            string _strMSSrvName = string.Empty;
            IniEntry _iniEntry = null;

            List<string> _Keys = GetKeys(this.mstrSapLogonIniFileName, this.mcstrDescription);

            _strSapLogonIniItemNumber = pstrSapLogonIniItemNumber;

            // The MSSysName value serves as the existence test: if it is empty for this key, no
            // entry is built and null is returned.
            string _strSysName = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrMSSysName,
                _strSapLogonIniItemNumber, string.Empty);
            if (_strSysName.Length > 0)
            {
                _iniEntry = new IniEntry();
                _iniEntry.SystemDescription = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrMSSysName,
                    _strSapLogonIniItemNumber, string.Empty);
                _iniEntry.SAPSystemName = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrMSSysName,
                    _strSapLogonIniItemNumber, string.Empty);

                _strMSSrvName = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrMSSrvName,
                    _strSapLogonIniItemNumber, string.Empty).Trim();

                // A blank message-server name selects a direct application-server connection, with
                // Server as the host and Database as the system number. Otherwise Server is read
                // as the logon group and MSSrvName as the message-server host, and the other pair
                // is cleared.
                if (_strMSSrvName.Length == 0)
                {
                    _iniEntry.AppServerHost = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrServer,
                        _strSapLogonIniItemNumber, string.Empty);
                    _iniEntry.SystemNumber = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrDatabase,
                        _strSapLogonIniItemNumber, string.Empty);
                    _iniEntry.LogonGroup = string.Empty;
                    _iniEntry.MsgServerHost = string.Empty;
                }
                else
                {
                    _iniEntry.AppServerHost = string.Empty;
                    _iniEntry.SystemNumber = string.Empty;
                    _iniEntry.LogonGroup = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrServer,
                        _strSapLogonIniItemNumber, string.Empty);
                    _iniEntry.MsgServerHost = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrMSSrvName,
                        _strSapLogonIniItemNumber, string.Empty);
                }

                // Router and SNC values are read for both connection kinds.
                _iniEntry.SAPRouterString = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrRouter,
                    _strSapLogonIniItemNumber, string.Empty);

                _iniEntry.SNCQOP = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrSncChoice,
                    _strSapLogonIniItemNumber, string.Empty);

            }
            TalberenLogger.Instance.LogDebug("Exiting, Get system information by saplogon.ini itemnumber.");

            return _iniEntry;

        }

        /// <summary>
        /// The GetSystemInfoBySapLogonId function gets
        /// the system information from the system id specified in 
        /// the saplogon.ini file.
        /// </summary>
        /// <param name="pstrLogonId">
        /// The system Id specified in the saplogon.ini file.
        /// Then it gets hostname, router details.
        /// </param>
        /// <returns>System information of the SAP server</returns>
        internal IniEntry GetSystemInfoBySapLogonId(string pstrLogonId)
        {
            TalberenLogger.Instance.LogDebug("Entering, Get system information by saplogon.ini itemnumber.");
            string _strSapLogonIniItemNumber = string.Empty;
            string _strMSSrvName = string.Empty;
            IniEntry _iniEntry = null;
            string _strSystemDesc = string.Empty;

            List<string> _Keys = GetKeys(this.mstrSapLogonIniFileName, this.mcstrDescription);

            // Walks Item1 to ItemN, where N is the number of keys in the Description section; the
            // actual key names are not used, so an entry numbered above N is never reached.
            // Example: three Description keys probe Item1, Item2 and Item3.
            for (int _ii = _Keys.Count, _jj = 0; _jj < _ii; _jj++)
            {
                _strSapLogonIniItemNumber = "Item" + (_jj + 1).ToString();
                _strSystemDesc = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrDescription,
                    _strSapLogonIniItemNumber, string.Empty);

                if (_strSystemDesc.Length > 0)
                {
                    // The match is on the Description text, case-insensitive and
                    // culture-invariant, and the first match ends the loop. Example: id 'prd'
                    // matches Description 'PRD' under Item2, and that entry is returned. A null
                    // pstrLogonId throws here once a non-empty description is read.
                    if (pstrLogonId.Equals(_strSystemDesc, StringComparison.InvariantCultureIgnoreCase))
                    {
                        _iniEntry = new IniEntry();
                        _iniEntry.SystemDescription = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrMSSysName,
                            _strSapLogonIniItemNumber, string.Empty);
                        _iniEntry.SAPSystemName = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrMSSysName,
                            _strSapLogonIniItemNumber, string.Empty);
                        _strMSSrvName = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrMSSrvName,
                            _strSapLogonIniItemNumber, string.Empty).Trim();

                        if (_strMSSrvName.Length == 0)
                        {
                            _iniEntry.AppServerHost = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrServer,
                                _strSapLogonIniItemNumber, string.Empty);
                            _iniEntry.SystemNumber = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrDatabase,
                                _strSapLogonIniItemNumber, string.Empty);
                            _iniEntry.LogonGroup = string.Empty;
                            _iniEntry.MsgServerHost = string.Empty;
                        }
                        else
                        {
                            _iniEntry.AppServerHost = string.Empty;
                            _iniEntry.SystemNumber = string.Empty;
                            _iniEntry.LogonGroup = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrServer,
                                _strSapLogonIniItemNumber, string.Empty);
                            _iniEntry.MsgServerHost = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrMSSrvName,
                                _strSapLogonIniItemNumber, string.Empty);
                            // Unlike the item-number lookup, this path also fills MsgServerPort
                            // from MSSrvPort for message-server entries.
                            _iniEntry.MsgServerPort = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrMSSrvPort,
                                _strSapLogonIniItemNumber, string.Empty);
                        }

                        _iniEntry.SAPRouterString = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrRouter,
                            _strSapLogonIniItemNumber, string.Empty);

                        _iniEntry.SNCQOP = GetIniFileString(this.mstrSapLogonIniFileName, this.mcstrSncChoice,
                            _strSapLogonIniItemNumber, string.Empty);

                        break;
                    }
                }
            }
            TalberenLogger.Instance.LogDebug("Exiting, Get system information by saplogon.ini itemnumber.");
            // Null when no Description value matches the requested id.
            return _iniEntry;
        }
        #endregion
    }
}
