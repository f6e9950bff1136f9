/*
 * Builds SAP RFC connection strings from the settings held on the instance and opens an ERPConnect
 * R3Connection with them, for subclasses that implement OpenConnection(bool) and GetLogonType and
 * then call OpenConnection(string) with their own partial string. That method may first resolve
 * the SAP user through a system-user lookup, composes the full string in GetConnectionString, and
 * picks the NW or DCOM protocol from the SDK type that SetWhichRfcSdkAvailable recorded. It opens
 * the connection only after SetCurrentDirectoryForLogonAndTrace has changed the process working
 * directory. The saplogon ini location comes from a static search through environment variables,
 * registry values and fixed paths, guided by a cached GUI version. Several methods rewrite shared
 * fields (userName, language, connectionString, fMExistence, sapConnectionObj), so the order of
 * calls decides which values later steps see.
 */
using ERPConnect;
using ERPConnect.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using Talberen.Common.Logging;
using Talberen.Common.SapConnectorApi;
using Talberen.Common.SapConnectorApi.Resource;
using Talberen.Common.SapConnectorApi.UtilityFiles;

namespace Talberen.Common.SapConnectorApi
{
	/// <summary>
	/// Holds logon settings and one live R3Connection per instance; subclasses supply the partial
	/// connection string and decide when to open.
	/// </summary>
	public abstract class SapConnector
	{
		#region Constants        ////////////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Error text for a missing function module. The check, presence and version methods
		/// compare it with the trimmed, upper-cased ABAP exception or message to tell "not found"
		/// apart from real failures.
		/// </summary>
		private const string McstrFMNotFound = "FU_NOT_FOUND";
		private const string McstrEnvVarIniFile = "SAPLOGON_INI_FILE";
		private const string McstrEnvVarWindows = "WINDIR";
		private const string McstrEnvVarUserProfile = "USERPROFILE";
		private const string McstrIniFileName = "Saplogon.ini";
		/// <summary>
		/// Combined with USERPROFILE and checked only when UAC is enabled, before the WINDIR
		/// default.
		/// </summary>
		private const string McstrVirtStorePathLocal = "AppData\\Local\\VirtualStore\\Windows\\Saplogon.ini";
		private const string McstrVirtStorePathRoaming = "AppData\\Roaming\\VirtualStore\\Windows\\Saplogon.ini";
		/// <summary>
		/// Combined with APPDATA as the last registry-free candidate for GUI 7.20 and later.
		/// </summary>
		private const string McstrSapCommon = "Sap\\Common\\Saplogon.ini";

		// sap gui718 reg key
		private const string McstrSapShared = "SOFTWARE\\SAP\\SAP Shared";

		/// <summary>
		/// Registry value under the SAP Shared key that holds the GUI install folder;
		/// GetSapGuiVersion appends SapGui\SapGui.exe to it.
		/// </summary>
		private const string McstrSapDestDir = "SAPDestDir";

		// sap gui720 reg key, contains ini path selected from SAP Logon
		private const string McstrGui720RegKey = "SOFTWARE\\SAP\\SAPLogon\\ConfigFilesLastUsed";

		/// <summary>
		/// Value read from HKCU first and HKLM second; the path counts only if the file exists.
		/// </summary>
		private const string McstrGui720RegSubKey = "ConnectionConfigFile";

		// sap gui740 reg key, contains ini path selected from SAP Logon
		private const string McstrGui740RegKey = "SOFTWARE\\SAP\\SAPLogon\\LandscapeFilesLastUsed";

		/// <summary>
		/// Consulted only for GUI 7.40 or later, and only when the 7.20 value gave no existing
		/// file.
		/// </summary>
		private const string McstrGui740RegSubKey = "LandscapeFile";

		private const string McstrEnvVarAppData = "APPDATA";

		/// <summary>
		/// Process-wide cache filled by GetSapGuiVersion. It stays None when no 7.20+ GUI is found,
		/// so detection runs again on every later ini search.
		/// </summary>
		private static SAPGuiVersion mSapGuiVersion = SAPGuiVersion.None;
		#endregion Constants
		/// <summary>
		/// Replaced each time a connection is opened; the presence checks, version query, table
		/// reads and CloseConnection all work on the current object.
		/// </summary>
		private ERPConnect.R3Connection sapConnectionObj;
		public SapConnector()
		{
			TalberenLogger.Instance.LogDebug("Entering, SapConnector constructor");
			ERPConnect.LIC.SetLic("YOUR_ERPCONNECT_LICENSE_KEY");
			TalberenLogger.Instance.LogDebug("Exiting, SapConnector constructor");

		}

        #region Members        ////////////////////////////////////////////////////////////////////////////////////

        public CallingProduct enuCallingProduct { get; set; }

		/// <summary>
		/// Written by SetWhichRfcSdkAvailable; OpenConnection(string) and
		/// FetchUsernameFromReadTable read it to choose the NW protocol over DCOM.
		/// </summary>
		protected RfcSdkType enuRfcSdkType { get; set; }

		private string systemName = string.Empty;

		private string routerString = string.Empty;

		private bool isConnectionOpen = false;

		private string autologonDescription = string.Empty;

		private string client = string.Empty;

		private string userName = string.Empty;

		private string password = string.Empty;

		private string language = string.Empty;

		private string defaultLanguage = string.Empty;

		private string connectionString = string.Empty;

		public string SMUrl
		{
			get { return sMUrl; }
			set { sMUrl = value; }
		}

		public string SMUser
		{
			get { return sMUser; }
			set { sMUser = value; }
		}

		public string SMPwd
		{
			get { return sMPwd; }
			set { sMPwd = value; }
		}

		private string ePUrl = string.Empty;

		private EPAuthScheme ePAuthScheme = EPAuthScheme.None;

		private EPLogonUsing ePLogonUsing = EPLogonUsing.None;

		private string sapLogonTicket = string.Empty;

		private bool sNCMode = false;

		private bool sncWithUserNamePassword = false;

		private string sNCPartnerName = string.Empty;

		private string sNCLib = string.Empty;

		private string sNCMyName = string.Empty;

		private short sNCQop = 0;

		/// <summary>
		/// -1 means unset, and GetConnectionString then sends USER=. Values 5 and 6 make it send
		/// EXTIDDATA/EXTIDTYPE instead, and make AppendSncProperties leave out SNC_MYNAME.
		/// </summary>
		private int ssoType = -1;

		// Default SAP ini file name
		private string sapLogonIniFileName = GetIniPathUsingSearchOrder();

		private string sMUrl = string.Empty;

		private string sMUser = string.Empty;

		private string sMPwd = string.Empty;

		private string traceDir = string.Empty;

		private string sncLibFileName = string.Empty;

		private string sapRelease = string.Empty;

		public string ConnectionString
		{
			get
			{
				return connectionString;
			}

			set
			{
				connectionString = value;
			}
		}

		private bool isEnableConnStateEvent = true;

		private string sAPSystemType = string.Empty;

		// Existence of a WFM.
		private bool fMExistence = false;

		private int expectedClientVersion = 0;
		/// <summary>
		/// Only a value of 0 lets SetCurrentDirectoryForLogonAndTrace switch to the ini folder; any
		/// other value goes straight to the trace-directory handling.
		/// </summary>
		private int _retry=0;

		private string connectionName = string.Empty;

		public string ConnectionName
		{
			get { return connectionName; }
			set { connectionName = value; }
		}

		private AdvanceProperties advanceProperties = new AdvanceProperties();

		public string AutologonDescription
		{
			get
			{
				return autologonDescription;
			}

			set
			{
				autologonDescription = value;
			}
		}

		public string Client
		{
			get
			{
				return client;
			}

			set
			{
				client = value;
			}
		}

		public string UserName
		{
			get
			{
				return userName;
			}

			set
			{
				userName = value;
			}
		}

		public string Password
		{
			get
			{
				return password;
			}

			set
			{
				password = value;
			}
		}

		/// <summary>
		/// The getter upper-cases the value, but GetConnectionString and the table where clauses
		/// use the raw field, trimmed and not upper-cased.
		/// </summary>
		public string Language
		{
			get
			{
				return language.ToUpperInvariant();
			}

			set
			{
				language = value;
			}
		}

		public string DefaultLanguage
		{
			get
			{
				return defaultLanguage.ToUpperInvariant();
			}

			set
			{
				defaultLanguage = value;
			}
		}

		public string SystemName
		{
			get
			{
				return systemName;
			}

			set
			{
				systemName = value;
			}
		}

		public string RouterString
		{
			get
			{
				return routerString;
			}

			set
			{
				routerString = value;
			}
		}

		public string EPUrl
		{
			get
			{
				return ePUrl;
			}

			set
			{
				ePUrl = value;
			}
		}

		public EPAuthScheme EPAuthScheme
		{
			get
			{
				return ePAuthScheme;
			}

			set
			{
				ePAuthScheme = value;
			}
		}

		public EPLogonUsing EPLogonUsing
		{
			get
			{
				return ePLogonUsing;
			}

			set
			{
				ePLogonUsing = value;
			}
		}

		public string SapLogonTicket
		{
			get
			{
				return sapLogonTicket;
			}

			set
			{
				sapLogonTicket = value;
			}
		}

		public bool SNCMode
		{
			get
			{
				return sNCMode;
			}

			set
			{
				sNCMode = value;
			}
		}

		public bool SNCWithUserNamePassword
		{
			get
			{
				return sncWithUserNamePassword;
			}

			set
			{
				sncWithUserNamePassword = value;
			}
		}

		public string SNCPartnerName
		{
			get
			{
				return sNCPartnerName;
			}

			set
			{
				sNCPartnerName = value;
			}
		}

		/// <summary>
		/// Also overwrites SncLibFileName, the value AppendSncProperties actually emits; setting
		/// SncLibFileName afterwards overrides it.
		/// </summary>
		public string SNCLib
		{
			get
			{
				return sNCLib;
			}

			set
			{
				sNCLib = value;
				sncLibFileName = value;
			}
		}

		public string SNCMyName
		{
			get
			{
				return sNCMyName;
			}

			set
			{
				sNCMyName = value;
			}
		}

		public short SNCQop
		{
			get
			{
				return sNCQop;
			}

			set
			{
				sNCQop = value;
			}
		}

		public int SsoType
		{
			get
			{
				return ssoType;
			}

			set
			{
				ssoType = value;
			}
		}

		public bool IsConnectionOpen
		{
			get
			{
				return isConnectionOpen;
			}

			set
			{
				isConnectionOpen = value;
			}
		}

		public bool IsEnableConnStateEvent
		{
			get
			{
				return isEnableConnStateEvent;
			}

			set
			{
				isEnableConnStateEvent = value;
			}
		}

		public ERPConnect.R3Connection SapConnectionObj
		{
			get
			{
				return sapConnectionObj;
			}

			set
			{
				sapConnectionObj = value;
			}
		}

		public string SAPSystemType
		{
			get
			{
				return sAPSystemType;
			}

			set
			{
				sAPSystemType = value;
			}
		}

		public bool FMExistence
		{
			get
			{
				return fMExistence;
			}

			set
			{
				fMExistence = value;
			}
		}

		public int ExpectedClientVersion
		{
			get
			{
				return expectedClientVersion;
			}

			set
			{
				expectedClientVersion = value;
			}
		}

		public AdvanceProperties AdvanceProperties
		{
			get
			{
				return advanceProperties;
			}

			set
			{
				advanceProperties = value;
			}
		}

		/// <summary>
		/// The field initializer already runs the static search for each new instance. The getter
		/// trims the stored value in place and searches again whenever it is blank, so the getter
		/// can change the field.
		/// </summary>
		public string SapLogonIniFileName
		{
			get
			{
				sapLogonIniFileName = sapLogonIniFileName.Trim();

				if (string.IsNullOrEmpty(sapLogonIniFileName))
				{
					sapLogonIniFileName = GetIniPathUsingSearchOrder();
				}

				return sapLogonIniFileName;
			}

			set
			{
				sapLogonIniFileName = value;
			}
		}

		public string TraceDir
		{
			get
			{
				return traceDir;
			}

			set
			{
				traceDir = value;
			}
		}

		public string SncLibFileName
		{
			get
			{
				return sncLibFileName;
			}

			set
			{
				sncLibFileName = value;
			}
		}

		public string SapRelease
		{
			get
			{
				return sapRelease;
			}

			set
			{
				sapRelease = value;
			}
		}

		public int Retry
		{
			get
			{
				return this._retry;
			}

			set
			{
				this._retry = value;
			}
		}
        #endregion Members

        #region Methods        /////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Subclass entry point; the int result mirrors OpenConnection(string), which returns 1
        /// when it succeeds.
        /// </summary>
        public abstract int OpenConnection(bool routerFlag = false);

		public abstract SapLogonType GetLogonType();

		/// <summary>
		/// Clears isConnectionOpen even when no connection object exists. If Close throws, the flag
		/// keeps its old value, and the caller gets a plain Exception that carries only the
		/// message.
		/// </summary>
		public void CloseConnection()
		{
			TalberenLogger.Instance.LogDebug("Entering, Close connection");
			try
			{
		
				if (this.sapConnectionObj != null)
				{
					this.sapConnectionObj.Close();
				}

				this.isConnectionOpen = false;
			}
			catch (Exception ex)
			{
				TalberenLogger.Instance.LogError("Error in close connection: ", ex);
				throw new Exception(ex.Message);
			}

			TalberenLogger.Instance.LogDebug("Exiting, Close connection");
		}

		/// <summary>
		/// A router that already starts with the marker only gains a trailing one when needed, e.g.
		/// "/H/r1" becomes "/H/r1/H/", and "/H/r1/H/" is returned unchanged.
		/// </summary>
		public string AppendedRouterString(string router)
		{
			if (router.StartsWith("/H/", StringComparison.InvariantCultureIgnoreCase)==false)
			{
				router = "/H/" + this.routerString;
			}

			if (router.EndsWith("/H/", StringComparison.InvariantCultureIgnoreCase) == false)
			{
				router = router + "/H/" ;
			}

			return router;
		}

		/// <summary>
		/// Returns 1 after a successful open. Every failure ends in the catch below and is rethrown
		/// as SapConnectorException, so 0 is never returned.
		/// </summary>
		public int OpenConnection(string pstrConnnectionString)
		{
			TalberenLogger.Instance.LogDebug("Entering, SapConnector base, open SAP connnection.");

			var connectiostatus = 0;
			try
			{
				var sysUserName = string.Empty;
				if(this.AdvanceProperties != null)
				{
					if (advanceProperties.SystemUser != null)
						sysUserName = this.AdvanceProperties.SystemUser.Trim();

					TalberenLogger.Instance.LogDebug("System User fetched: " + sysUserName);
				}

				 

				// With a system user configured, a separate connection made under that user maps
				// the SNC name to a SAP user. The returned name, which is empty when nothing
				// matched, replaces userName before the main string is built.
				if (sysUserName.Length > 0)
				{
					TalberenLogger.Instance.LogDebug("Connection String for System User call: " + pstrConnnectionString);
					TalberenLogger.Instance.LogDebug("Username: " + this.userName);
					userName = FetchUsernameFromReadTable(pstrConnnectionString, sysUserName, userName, this.sNCMyName);
				}

		
				// GetConnectionString rebuilds from the current field values, so it picks up the
				// user name resolved just above.
				string connstring = GetConnectionString(pstrConnnectionString);
				try
				{
					// Makes a copy for the log without secrets. For "CLIENT=800 USER=\"U1\"
					// PASSWD=\"x\" LANG=EN" the copy becomes "CLIENT=800 USER=\"U1\"  LANG=EN".
					// Without LANG= everything from PASSWD= onward is dropped.
					string conn = connstring;
					var passindex = conn.IndexOf("PASSWD=", StringComparison.InvariantCultureIgnoreCase);
					var langindex = conn.IndexOf("LANG=", StringComparison.InvariantCultureIgnoreCase);

					if (passindex > -1 && langindex > -1)
					{
						conn = conn.Substring(0, passindex) + " " + conn.Substring(langindex);
					}
					else if (passindex > -1)
					{
						conn = conn.Substring(0, passindex);
					}
					// Starting the search at ind1 + 11 skips the 11 characters of MYSAPSSO2=" so
					// the search finds the closing quote. The ticket is cut out through that
					// quote, or the rest of the string when there is none.
					int ind1 = conn.IndexOf("MYSAPSSO2=");
					if(ind1 > -1)
                    {
						int ind2 = conn.IndexOf('"', ind1 + 11);
						conn = conn.Substring(0, ind1) + (ind2 > -1 ? conn.Substring(ind2 + 1) : string.Empty);
					}
					TalberenLogger.Instance.LogDebug("RFC Connection String: " + conn);
				}
				catch
				{
					TalberenLogger.Instance.LogDebug("Error printing rfc connection string");
				}

				// NW is chosen whenever the NW SDK is present, alone or together with the classic
				// one.
				var useprotocol = this.enuRfcSdkType == RfcSdkType.NWRfcSdk || this.enuRfcSdkType == RfcSdkType.BothClassicAndNWRfcSdk;
				if (useprotocol)
				{
					var usesapgui = "USE_SAPGUI=1";
					var usesapgui2 = "USE_SAPGUI=2";

					// When a GUI launch was requested, a probe connection opened without
					// USE_SAPGUI checks for the attach-GUI function module, and then the original
					// string is restored. If the module is missing, having both SDKs falls back to
					// DCOM and having NW only is an error.
					if(connstring.Contains(usesapgui) || connstring.Contains(usesapgui2))
					{
						var str = connstring;
						connstring = connstring.Replace(usesapgui2, "");
						connstring = connstring.Replace(usesapgui, "");

						this.sapConnectionObj = new ERPConnect.R3Connection(connstring);
						this.sapConnectionObj.Protocol = ERPConnect.ClientProtocol.NW;
						this.sapConnectionObj.Open();
						CheckFMPresence("SYSTEM_PREPARE_ATTACH_GUI");
						this.sapConnectionObj.Close();
						connstring = str;

						if (!this.FMExistence)
						{
							if (this.enuRfcSdkType == RfcSdkType.BothClassicAndNWRfcSdk)
							{
								useprotocol = false;
							}
							else
							{
								throw new Exception("Function module 'SYSTEM_PREPARE_ATTACH_GUI' is not found on the SAP System.\nSAP NW Rfc Sdk needs this FM to launch Sapgui.");
							}
						}
					}
				}

				try
				{
					this.OpenConnectionwithProtocol(connstring, useprotocol ? ClientProtocol.NW : ClientProtocol.DCOM);
				}
				catch
				{
					throw;
				}

				// On this path the connection is open. Metadata caching, kernel release and SID
				// are taken from the newly opened object.
				connectiostatus = 1;
				this.isConnectionOpen = true;
				this.sapConnectionObj.CacheMetadata = true;
				this.sapRelease = this.sapConnectionObj.KernelRelease;
				this.SystemName = this.sapConnectionObj.SID.ToString();

				// When no user name was given, one ticket-based login (string contains "
				// MYSAPSSO2=", with the leading space every token gets) tries the decoded ticket
				// first. Otherwise, or if decoding yields nothing, the connection's reported user
				// is used.
				if (string.IsNullOrEmpty(userName))
				{
					if (connstring.IndexOf(" MYSAPSSO2=", StringComparison.InvariantCultureIgnoreCase) > -1)
					{
						this.SetUserNameFromTicket();
						if (string.IsNullOrEmpty(userName))
						{
							userName = this.sapConnectionObj.UserName.ToString();
						}
					}
					else
					{
						userName = this.sapConnectionObj.UserName.ToString();
					}
				}
				else
				{
					// For portal logon with credentials, the known user name is copied into the
					// connection object when the object reports none.
					if ((this.EPAuthScheme == Talberen.Common.SapConnectorApi.EPAuthScheme.EnterprisePortal) && (this.ePLogonUsing == Talberen.Common.SapConnectorApi.EPLogonUsing.Credentials)
					   && (this.sapConnectionObj != null) && string.IsNullOrEmpty(this.sapConnectionObj.UserName))
					{
						this.sapConnectionObj.UserName = userName;
					}
				}
			}
			catch (Exception ex)
			{
				// Only a message that is exactly "Entry '" maps to the recent-logon resource text;
				// any other error is logged and wrapped with its message alone.
				if (ex.Message.Equals("Entry '", StringComparison.InvariantCultureIgnoreCase))
				{
					throw new SapConnectorException(SapConnectorResource.IDM_InvalidSelectionRecentlogon);
				}
				else
				{
					TalberenLogger.Instance.LogError("Error in open SAP connnection", ex);
					throw new SapConnectorException(ex.Message);
				}
			}

			TalberenLogger.Instance.LogDebug("Exiting, SapConnector base, open SAP connnection");

			return connectiostatus;
		}

		/// <summary>
		/// Process-wide side effect: SetCurrentDirectoryForLogonAndTrace changes the current
		/// directory just before Open, and it is not restored afterwards.
		/// </summary>
		private void OpenConnectionwithProtocol(string strConnectionString, ERPConnect.ClientProtocol protocol)
		{
			try
			{
				// Only DCOM connections get the router folded into the host value; NW strings keep
				// SAPROUTER= as given.
				if (protocol.Equals(ClientProtocol.DCOM) && strConnectionString.IndexOf("SAPROUTER=", StringComparison.InvariantCultureIgnoreCase) != -1)
				{
					strConnectionString = UpdateConnectionString(strConnectionString);
				}

                this.sapConnectionObj = new ERPConnect.R3Connection(strConnectionString);

                this.sapConnectionObj.Protocol = protocol;

                this.sapConnectionObj.MultithreadingEnvironment = true;
				SetCurrentDirectoryForLogonAndTrace();

				this.sapConnectionObj.Open();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Tokens are split on single spaces, so each key=value must be one space-free token.
		/// Example: "ASHOST=h1 SAPROUTER=/H/r1" becomes "ASHOST=/H/r1/H/h1 " with the router token
		/// removed. ASHOST wins over MSHOST when both are present.
		/// </summary>
		private string UpdateConnectionString(string connectionString)
		{
			string[] connectArr = connectionString.Split(' ');
			string strRouter = "SAPROUTER=";
			string gwHostIdentifier = "ASHOST=";
			string strMsgserverString = "MSHOST=";
			string retGwRouter = string.Empty;
			string strGWHost = string.Empty;
			string strMsgserverHost = string.Empty;
			//Loop through the array
			foreach (string strItem in connectArr)
			{
				if (strItem.StartsWith(gwHostIdentifier, StringComparison.InvariantCultureIgnoreCase))
				{
					strGWHost = RetrieveElement(strItem);
				}
				else if (strItem.StartsWith(strMsgserverString, StringComparison.InvariantCultureIgnoreCase))
				{
					strMsgserverHost = RetrieveElement(strItem);
				}

				// Checked on its own, not as part of the else-if chain, so a SAPROUTER token is
				// found whatever the host tokens are.
				if (strItem.StartsWith(strRouter, StringComparison.InvariantCultureIgnoreCase))
				{
					retGwRouter = RetrieveElement(strItem);
				}
			}

			if (!string.IsNullOrEmpty(retGwRouter))
			{
				string updatedRouter = AppendedRouterString(retGwRouter);

				if (!string.IsNullOrEmpty(strGWHost))
				{
					// String.Replace changes every occurrence, so an identical substring elsewhere
					// in the string would be rewritten as well.
					connectionString = connectionString.Replace(gwHostIdentifier + strGWHost, gwHostIdentifier + updatedRouter + strGWHost);
					connectionString = connectionString.Replace(strRouter + retGwRouter, string.Empty);
				}
				else if (!string.IsNullOrEmpty(strMsgserverHost))
				{
					connectionString = connectionString.Replace(strMsgserverString + strMsgserverHost, strMsgserverString + updatedRouter + strMsgserverHost);
					connectionString = connectionString.Replace(strRouter + retGwRouter, string.Empty);
				}
			}

			return connectionString;
		}

		/// <summary>
		/// Returns the text after the first '='. "ASHOST=a=b" gives "a=b", and a token with no '='
		/// comes back whole because -1 + 1 is 0.
		/// </summary>
		private static string RetrieveElement(string part)
		{
			return part.Substring(part.IndexOf('=') + 1);
		}

		/// <summary>
		/// Search order: SAPLOGON_INI_FILE for the user, then for the machine; the registry paths
		/// for GUI 7.20+; the UAC VirtualStore copies (local, then roaming); and finally
		/// %WINDIR%\Saplogon.ini.
		/// </summary>
		public static string GetIniPathUsingSearchOrder()
		{
			TalberenLogger.Instance.LogDebug("Entering, Get ini path using search order");
			string strIniPath = string.Empty;

			// Detects the GUI version once; while the result stays None, detection runs again on
			// each call.
			if (mSapGuiVersion == SAPGuiVersion.None)
			{
				SapConnector.GetSapGuiVersion();
			}
			
			// Check path defined by the environment variable 'SAPLOGON_INI_FILE' for:
			// current user, machine Second preference
			try
			{
				strIniPath = Environment.GetEnvironmentVariable(McstrEnvVarIniFile, EnvironmentVariableTarget.User);
			}
			catch
			{
			}

			try
			{
				if (string.IsNullOrEmpty(strIniPath))
				{
					strIniPath = Environment.GetEnvironmentVariable(McstrEnvVarIniFile, EnvironmentVariableTarget.Machine);
				}
			}
			catch
			{
			}

			// For GUI 7.20+ the environment path is used only if the file exists. For older or
			// undetected GUIs it is returned without a check.
			if (!string.IsNullOrEmpty(strIniPath))
			{
				strIniPath = strIniPath.Trim();
				if (mSapGuiVersion >= SAPGuiVersion.Gui720)
				{
					if (File.Exists(strIniPath))
					{
						return strIniPath.Trim();
					}
				}
				else
				{
					return strIniPath.Trim();
				}
			}

			// Check path defined in Windows Reg for the saplogon.ini path
			strIniPath = ReadGui720AndAboveLogonIniPath();
			if (!string.IsNullOrEmpty(strIniPath))
			{
				return strIniPath;
			}

			// The inner catch logs VirtualStore failures, and the finally still supplies the
			// WINDIR default. The finally cannot change a value already returned, and it only
			// assigns when the path is empty.
			try
			{
				try
				{
					strIniPath = string.Empty;

					// VirtStore - Check Path for VirtualStore location if UAC enabled
					if (SystemInfo.IsUACEnabled())
					{
						string strUserPofilePath = Environment.GetEnvironmentVariable(McstrEnvVarUserProfile);

						strIniPath = Path.Combine(strUserPofilePath, McstrVirtStorePathLocal);
						if (File.Exists(strIniPath))
						{
							return strIniPath;
						}

						strIniPath = Path.Combine(strUserPofilePath, McstrVirtStorePathRoaming);
						if (File.Exists(strIniPath))
						{
							return strIniPath;
						}

						strIniPath = string.Empty;
					}
				}
				catch (Exception ex)
				{
					TalberenLogger.Instance.LogWarning("Error in Get ini path using search order:", ex);
				}
			}
			finally
			{
				// Default - Last preference
				if (string.IsNullOrEmpty(strIniPath))
				{
					strIniPath = Path.Combine(Environment.GetEnvironmentVariable(McstrEnvVarWindows), SapConnector.McstrIniFileName);
				}
			}
			TalberenLogger.Instance.LogDebug("Exiting, Get Ini path(" + strIniPath + ")");

			return strIniPath;
		}

		/// <summary>
		/// Reads the install folder from HKLM and maps the SapGui.exe file major version. For
		/// example, 7500 gives Gui740, 7300 gives Gui720, and anything below 7200 leaves the cache
		/// unchanged. Any exception is swallowed, which also leaves it unchanged.
		/// </summary>
		private static void GetSapGuiVersion()
		{
			RegistryHandler objRegHandler = null;
			FileVersionInfo objSapGuiFileVersioninfo = null;
			string strSapGuiPath = null;
			string strSapGuiFileFullPath = null;
			try
			{
				objRegHandler = new RegistryHandler();
				strSapGuiPath = objRegHandler.GetKeyValueString(McstrSapShared, McstrSapDestDir, Microsoft.Win32.Registry.LocalMachine);
				strSapGuiFileFullPath = Path.Combine(strSapGuiPath, "SapGui\\SapGui.exe");
				if (File.Exists(strSapGuiFileFullPath))
				{
					objSapGuiFileVersioninfo = FileVersionInfo.GetVersionInfo(strSapGuiFileFullPath);
					if (objSapGuiFileVersioninfo.FileMajorPart >= 7400)
					{
						mSapGuiVersion = SAPGuiVersion.Gui740;
					}
					else if (objSapGuiFileVersioninfo.FileMajorPart >= 7200)
					{
						mSapGuiVersion = SAPGuiVersion.Gui720;
					}
				}
			}
			catch
			{
			}
			finally
			{
				objSapGuiFileVersioninfo = null;
				objRegHandler = null;
			}
		}

		/// <summary>
		/// Returns null when the GUI is older than 7.20 or no candidate exists on disk. Candidates
		/// are checked in order: the 7.20 registry value (HKCU, then HKLM), the 7.40 value (HKCU,
		/// then HKLM), then APPDATA\Sap\Common\Saplogon.ini.
		/// </summary>
		private static string ReadGui720AndAboveLogonIniPath()
		{
			string strSapLogonIniFullPath = null;
			string strRegIniPath = null;
			string strSapCommonPath = null;
			RegistryHandler objRegHandler = null;
			bool boolfileExists = false;

			try
			{
				if (mSapGuiVersion >= SAPGuiVersion.Gui720)
				{
					objRegHandler = new RegistryHandler();
					strRegIniPath = objRegHandler.GetKeyValueString(McstrGui720RegKey, McstrGui720RegSubKey, Microsoft.Win32.Registry.CurrentUser);

					if (string.IsNullOrEmpty(strRegIniPath))
					{
						strRegIniPath = objRegHandler.GetKeyValueString(McstrGui720RegKey, McstrGui720RegSubKey, Microsoft.Win32.Registry.LocalMachine);
					}

					if (!string.IsNullOrEmpty(strRegIniPath))
					{
						if (File.Exists(strRegIniPath))
						{
							strSapLogonIniFullPath = strRegIniPath;
						}
					}

					if (string.IsNullOrEmpty(strSapLogonIniFullPath))
					{
						if (mSapGuiVersion >= SAPGuiVersion.Gui740)
						{
							strRegIniPath = objRegHandler.GetKeyValueString(McstrGui740RegKey, McstrGui740RegSubKey, Microsoft.Win32.Registry.CurrentUser);
							if (string.IsNullOrEmpty(strRegIniPath))
							{
								strRegIniPath = objRegHandler.GetKeyValueString(McstrGui740RegKey, McstrGui740RegSubKey, Microsoft.Win32.Registry.LocalMachine);
							}

							if (!string.IsNullOrEmpty(strRegIniPath))
							{
								if (File.Exists(strRegIniPath))
								{
									strSapLogonIniFullPath = strRegIniPath;
								}
							}
						}
					}

					// 'ApplicationData' is the same as %appdata%, as in "C:\Users\user.name\AppData\Roaming\SAP\Common".
					if (strSapLogonIniFullPath == null)
					{
						string strAppData = Environment.GetEnvironmentVariable(McstrEnvVarAppData);
						strSapCommonPath = System.IO.Path.Combine(strAppData, McstrSapCommon);
						boolfileExists = File.Exists(strSapCommonPath);
						if (boolfileExists == true)
						{
							strSapLogonIniFullPath = strSapCommonPath;
						}
					}
				}
			}
			catch (Exception ex)
			{
				TalberenLogger.Instance.LogWarning("An error occured while reading path from registry \n" + ex.Message + "\n" + ex.StackTrace);
			}
			finally
			{
				objRegHandler = null;
			}

			return strSapLogonIniFullPath;
		}

		/// <summary>
		/// Always starts from an empty connectionString field and returns that field. The partial
		/// string is appended last with no separator, so it must begin with a space. Example:
		/// client "800", user "U1", language "EN", foreground GUI gives " CLIENT=800 USER=\"U1\"
		/// LANG=EN USE_SAPGUI=1" plus the partial string.
		/// </summary>
		private string GetConnectionString(string partialConnectionString, bool flagSystemUser = false)
        {
            TalberenLogger.Instance.LogDebug("Entering, SapConnector, Get connection string");

            // Trims the fields in place, so later reads of UserName, Client and Language see the
            // trimmed values.
            this.userName = this.userName.Trim();
            this.client  = this.client.Trim();
            this.language = this.language.Trim();
            this.connectionString = string.Empty;


            // In a 32-bit process the SNC library file name is cleared, so an SNC_LIB token built
            // by AppendSncProperties after this point is left out.
            this.sncLibFileName = Environment.Is64BitProcess ?  this.sncLibFileName.Trim() : string.Empty; 

			if (this.client.Length > 0)
			{
				this.connectionString = this.connectionString + " CLIENT=" + this.client;
			}
			else
			{
				// An empty client is rejected before any credentials are added.
				throw new SapConnectorException(SapConnectorResource.CC_IDM_Client);
			}

			TalberenLogger.Instance.LogDebug("Entered Get Connection String:");

			TalberenLogger.Instance.LogDebug("EpAuthScheme: " + this.ePAuthScheme);

			// Plain logon needs both the scheme set to None and no portal URL. Otherwise the
			// string carries a MYSAPSSO2 ticket in place of user and password.
			if (this.ePAuthScheme == EPAuthScheme.None && string.IsNullOrEmpty(this.EPUrl))
			{
				if (this.userName.Length > 0)
				{
					if (this.SsoType != -1)
					{
						// SSO types 5 and 6 send the user name as external identity data; every
						// other set type, and the unset -1, sends USER=.
						if (this.SsoType == 5 || this.SsoType == 6)
						{
							this.connectionString = this.connectionString + " EXTIDDATA=\"" + this.userName + "\" EXTIDTYPE=\"UN\"";
						}
						else
						{

						this.connectionString = this.connectionString + " USER=\"" + this.userName + "\"";
						}
					}
					else
					{
						this.connectionString = this.connectionString + " USER=\"" + this.userName + "\"";
					}
				}

				TalberenLogger.Instance.LogDebug("Conn String : " + this.connectionString);

				if (!string.IsNullOrEmpty(this.password))
				{
					this.connectionString = this.connectionString + " PASSWD=\"" + this.password + "\"";
				}
			}
			else
			{
				string strTicket = string.Empty;
				EPlogon objEpLogon = new EPlogon();

                if (this.EPAuthScheme == EPAuthScheme.EnterprisePortal)
				{
					// A ticket already held is reused. With credentials a fresh ticket is fetched
					// from the portal but not stored in sapLogonTicket, while the SPNego branch
					// stores it so a second build in the same logon does not fetch again.
					if (this.ePLogonUsing == EPLogonUsing.Credentials)
					{
						if (this.sapLogonTicket.Length == 0)
						{
							strTicket = objEpLogon.GetTicket(this.ePUrl, this.userName, this.password);
							this.connectionString = this.connectionString + " MYSAPSSO2=\"" + strTicket + "\"";
						}
						else
						{
							this.connectionString = this.connectionString + " MYSAPSSO2=\"" + this.sapLogonTicket + "\"";
						}
					}
					else if (this.ePLogonUsing == EPLogonUsing.SPNego)
					{
						if (this.sapLogonTicket.Length == 0)
						{
							strTicket = objEpLogon.GetTicket(this.ePUrl, string.Empty, string.Empty);

							this.sapLogonTicket = strTicket;
							this.connectionString = this.connectionString + " MYSAPSSO2=\"" + strTicket + "\"";
						}
						else
						{
							this.connectionString = this.connectionString + " MYSAPSSO2=\"" + this.sapLogonTicket + "\"";
						}
					}
					else
					{
						this.connectionString = this.connectionString + " MYSAPSSO2=\"" + this.sapLogonTicket + "\"";
					}
				}
				else if(this.EPAuthScheme == EPAuthScheme.Siteminder)
				{
					if (this.sapLogonTicket.Length == 0)
					{
						// When no separate SiteMinder URL is set, the portal URL and the main
						// credentials are copied into the SiteMinder fields and stay there for
						// later builds.
						if(string.IsNullOrEmpty(this.sMUrl))
						{
							this.sMUrl = this.ePUrl;
							this.sMUser = userName;
							this.sMPwd = password;  
						}
						strTicket = objEpLogon.GetTicket_Siteminder(this.sMUrl, this.sMUser, this.sMPwd);
						this.connectionString = this.connectionString + " MYSAPSSO2=\"" + strTicket + "\"";
					}
					else
					{
						this.connectionString = this.connectionString + " MYSAPSSO2=\"" + this.sapLogonTicket + "\"";
					}
				}
			}

			// Falls back to the default language and copies it into language, so SetSAPSystemType
			// and the function module checks use the same value.
			if (this.language.Length > 0)
			{
				this.connectionString = this.connectionString + " LANG=" + this.language;
			}
			else if (this.defaultLanguage.Length > 0)
			{
				this.connectionString = this.connectionString + " LANG=" + this.defaultLanguage;
				this.language = this.defaultLanguage;
			}

            // The system-user lookup passes true here so that its helper connection never launches
            // a GUI.
            if(!flagSystemUser)
            {
                if (this.AdvanceProperties.LaunchGui == LaunchGui.InForeground)
                {
                    this.connectionString += " USE_SAPGUI=1";
                }
                if (this.AdvanceProperties.LaunchGui == LaunchGui.InBackground)
                {
                    this.connectionString += " USE_SAPGUI=2";
                }
            }

			if (this.AdvanceProperties.ABAPDebugOn == true)
			{
				this.connectionString = this.connectionString + " ABAP_DEBUG=1";
			}

			if (this.AdvanceProperties.TraceOn == true)
			{
				this.connectionString = this.connectionString + " TRACE=1";
			}

			TalberenLogger.Instance.LogDebug("Exiting, SapConnector, Get connection string");
			this.connectionString += partialConnectionString;
			return this.connectionString;
		}

		/// <summary>
		/// Only SapConnectorIni instances on the first attempt (_retry == 0) move to the ini
		/// folder. A UNC .xml logon file uses APPDATA\SAP\Common, or APPDATA\SAP when Common is
		/// missing. An ini file in WINDIR uses the trace setup, and any other path uses the ini
		/// file's folder.
		/// </summary>
		private void SetCurrentDirectoryForLogonAndTrace()
		{
			TalberenLogger.Instance.LogDebug("Entering, Set current directory for logon  and trace");

			if (this is SapConnectorIni && this._retry == 0)
			{
				string sapLogonPath = Environment.GetEnvironmentVariable(McstrEnvVarWindows) + "\\SapLogon.ini";

                // PPE-7279: When we have network/UNC path as Saplogon.ini, set current directory( for certificate only) to "Roaming\\SAP\\Common or "Roaming\\SAP"
                if (sapLogonIniFileName.StartsWith(@"\\") && sapLogonIniFileName.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    //saplogon.ini is present as .xml file
                    TalberenLogger.Instance.LogDebug("************************ PPE-7279 ***********************");
                    //check for the existence of the folder roaming/SAP/Common else check for roaming/SAP

                    string sapxmlpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"SAP\Common");
                    if (!Directory.Exists(sapxmlpath))
                    {
                        sapxmlpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"SAP");
                    }

                    TalberenLogger.Instance.LogDebug("Setting current directory for logon only, SetCurrentDirectory : " + sapxmlpath);
                    System.IO.Directory.SetCurrentDirectory(sapxmlpath);
                }
                else
                {
                    if (this.sapLogonIniFileName.Equals(sapLogonPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        TalberenLogger.Instance.LogDebug("Setting current directory(1) for trace only, with Saplogon.ini in folder WinDir = true");
                        this.SetTraceDirectory();
                    }
                    else
                    {
                        // "D:\cfg\saplogon.ini" gives "D:\cfg". A path without a backslash makes
                        // Substring throw, because LastIndexOf returns -1.
                        string path = this.sapLogonIniFileName.Substring(0, this.sapLogonIniFileName.LastIndexOf("\\"));
                        TalberenLogger.Instance.LogDebug("Setting current directory for logon only, SetCurrentDirectory : " + path + ", with saplogon.ini in folder = " + this.sapLogonIniFileName);
                        System.IO.Directory.SetCurrentDirectory(path);
                    }
                }
			}
			else
			{
				TalberenLogger.Instance.LogDebug("Setting current directory(2) for trace only");
				this.SetTraceDirectory();
			}

			TalberenLogger.Instance.LogDebug("Exiting, Set current directory for logon  and trace");
		}

		/// <summary>
		/// Changes the current directory only when tracing is on, RFC_TRACE_DIR is unset and
		/// traceDir exists. When the variable is set, the directory is left alone.
		/// </summary>
		private void SetTraceDirectory()
		{
			TalberenLogger.Instance.LogDebug("Entering, SetTraceDirectory()");
			if (this.AdvanceProperties.TraceOn == true)
			{
				string strTempTraceDir = null;
				try
				{
					strTempTraceDir = Environment.GetEnvironmentVariable("RFC_TRACE_DIR");
				}
				catch
				{

				}
				if (strTempTraceDir == null)
				{
					if (System.IO.Directory.Exists(this.traceDir))
					{
						TalberenLogger.Instance.LogDebug("Setting current directory for Trace, SetCurrentDirectory : " + this.traceDir);

						System.IO.Directory.SetCurrentDirectory(this.traceDir);
					}
				}
			}
			TalberenLogger.Instance.LogDebug("Exiting, SetTraceDirectory()");
		}


		/// <summary>
		/// Defaults to ERP and switches to CRM only if the second column of the first CVERS_TXT row
		/// for the language contains "CRM". Single quotes are doubled to keep the where clause
		/// literal, and read errors are logged while ERP is kept.
		/// </summary>
		private void SetSAPSystemType()
		{
			TalberenLogger.Instance.LogDebug("Entering, Set SAP System type, getting system is CRM or ERP.");
			ERPConnect.Utils.ReadTable TableObj = new ERPConnect.Utils.ReadTable(this.sapConnectionObj);
			TableObj.TableName = "CVERS_TXT";
			this.sAPSystemType = SAPSystemTypes.ERP.ToString();
			if (this.language.Length > 0)
			{
				TableObj.WhereClause = "CVERS_TXT~LANGU = '" + this.language.Replace("'", "''") + "'";
			}
			else
			{
				TableObj.WhereClause = "CVERS_TXT~LANGU = '" + this.defaultLanguage.Replace("'", "''") + "'";
			}
			try
			{
				TableObj.RetrieveAllFieldsOfTable();
				TableObj.Run();
				if (TableObj.Result != null)
				{
					if (TableObj.Result.Rows.Count > 0)
					{
						if (TableObj.Result.Rows[0][1].ToString().Contains(SAPSystemTypes.CRM.ToString()))
						{
							this.sAPSystemType = SAPSystemTypes.CRM.ToString();
						}
					}
				}
			}
			catch(Exception ex)
			{
				TalberenLogger.Instance.LogWarning(ex.Message, ex);
			}
			TalberenLogger.Instance.LogDebug("Exiting, Set SAP System type");
		}

		/// <summary>
		/// Needs an open connection. When the query function module is present, the server is asked
		/// for the client version it expects; otherwise the caller's version is taken as is.
		/// </summary>
		public void FillQueryShuttleProperties(int pintExpectedClientVersion)
		{
			TalberenLogger.Instance.LogDebug("Entering, fill query properties");

			CheckWFMPresence("/ELVITRO/QRE_RFC_SELECT");
			SetSAPSystemType();
			if (this.fMExistence == true)
			{
				GetExpectedClientVersion(pintExpectedClientVersion);
			}
			else
			{
				this.expectedClientVersion = pintExpectedClientVersion;
			}

			TalberenLogger.Instance.LogDebug("Exiting, fill query properties");
		}

		/// <summary>
		/// Fails when the server expects a newer client. For example, a server value of 6000
		/// against a client value of 5010 throws, with the client shown as 5010 / 1000 = "5.01".
		/// </summary>
		private void GetExpectedClientVersion(int pintExpectedClientVersion)
		{
			TalberenLogger.Instance.LogDebug("Entering, Get expected client version");

			SAPContext sapContextObj = new SAPContext(this.sapConnectionObj);
			try
			{
				int expectedVersion = sapContextObj._ELVITRO_QRE_RFC_GETVER(pintExpectedClientVersion);
				this.expectedClientVersion = expectedVersion;

				if (this.expectedClientVersion > pintExpectedClientVersion)
				{
					CloseConnection();
					// This exception is caught by the generic catch below, which logs it, calls
					// CloseConnection a second time and rethrows the same message.
					throw new Exception(string.Format(SapConnectorResource.IDM_OldClient, (pintExpectedClientVersion / 1000d).ToString(), "[" + this.systemName + "]"));
				}
			}
			catch (ERPException ex)
			{
				string strError = string.Empty;
				if (ex.ABAPException.Trim().Length > 0)
				{
					strError = ex.ABAPException;
				}
				else
				{
					strError = ex.Message;
				}

				// A missing version function module is reported with the resource message naming
				// the system, not the raw ABAP error.
				if (strError.Trim().ToUpper() == McstrFMNotFound)
				{
					strError = string.Format(SapConnectorResource.IDM_OldWFM, "[" + this.systemName + "]");
				}

				CloseConnection();

				TalberenLogger.Instance.LogError("Error in getting expected client version: " + strError);
				throw new Exception(strError);
			}
			catch (Exception ex)
			{
				TalberenLogger.Instance.LogError("Error in getting expected client version: ", ex);
				CloseConnection();
				throw new Exception(ex.Message);
			}

			TalberenLogger.Instance.LogDebug("Exiting, Get expected client version");
		}

		/// <summary>
		/// Does nothing, and leaves fMExistence at its earlier value, when there is no connection
		/// or Ping fails. Fetching the module's interface succeeds only if the module exists. "Not
		/// found" sets false; any other error closes the connection and throws.
		/// </summary>
		private void CheckWFMPresence(string pstrFMName)
		{
			TalberenLogger.Instance.LogDebug("Entering, Checking the presnece of WFM");
			if ((this.sapConnectionObj != null) && (this.sapConnectionObj.Ping()))
			{
				try
				{
					SAPContext sapContextObj = new SAPContext(this.sapConnectionObj);
                    sapContextObj.RFC_GET_FUNCTION_INTERFACE(pstrFMName, this.language, " ");
					this.fMExistence = true;
				}
				catch (ERPException ex)
				{
					string strError = string.Empty;
					if (ex.ABAPException.Trim().Length > 0)
					{
						strError = ex.ABAPException;
					}
					else
					{
						strError = ex.Message;
					}

					if (strError.Trim().ToUpper() == McstrFMNotFound)
					{
						this.fMExistence = false;
					}
					else
					{
						CloseConnection();
						throw new Exception(strError);
					}
				}
				catch (Exception ex)
				{
					if (ex.Message.Trim().ToUpper() == McstrFMNotFound)
					{
						this.fMExistence = false;
					}
					else
					{
						CloseConnection();
						throw new Exception(ex.Message);
					}
				}
			}

			TalberenLogger.Instance.LogDebug("Exiting, Checking the presence of WFM");
		}

		/// <summary>
		/// Same check as CheckWFMPresence, used by OpenConnection for the GUI-attach module on its
		/// temporary probe connection.
		/// </summary>
		private void CheckFMPresence(string pstrFMName)
		{
			TalberenLogger.Instance.LogDebug("Entering, Checking the presnece of WFM");
			if ((this.sapConnectionObj != null) && (this.sapConnectionObj.Ping()))
			{
				try
				{
					SAPContext sapContextObj = new SAPContext(this.sapConnectionObj);
					sapContextObj.RFC_GET_FUNCTION_INTERFACE(pstrFMName, this.language, " ");
					this.fMExistence = true;
				}
				catch (ERPException ex)
				{
					string strError = string.Empty;
					if (ex.ABAPException.Trim().Length > 0)
					{
						strError = ex.ABAPException;
					}
					else
					{
						strError = ex.Message;
					}

					if (strError.Trim().ToUpper() == McstrFMNotFound)
					{
						this.fMExistence = false;
					}
					else
					{
						CloseConnection();
						throw new Exception(strError);
					}
				}
				catch (Exception ex)
				{
					if (ex.Message.Trim().ToUpper() == McstrFMNotFound)
					{
						this.fMExistence = false;
					}
					else
					{
						CloseConnection();
						throw new Exception(ex.Message);
					}
				}
			}

			TalberenLogger.Instance.LogDebug("Exiting, Checking the presence of WFM");
		}

		/// <summary>
		/// Clears the user name first, then takes the text between "portal:" and the next character
		/// with code 214, or the next NUL if there is none. Example: "portal:abc\0" gives start 7
		/// and length 10 - 0 - 7 = 3, so "abc". If "portal:" is absent, IndexOf with -1 throws, the
		/// error is logged, and the name stays empty.
		/// </summary>
		internal void SetUserNameFromTicket()
		{
			this.UserName = string.Empty;

			try //To avoid any exception/crash , as this function is called anywhere and executed where needed!
			{
				//base64Decode(MYSAPSSO2) has portal:credentials
				string base64Decoded = base64Decode(this.sapLogonTicket);
				int index1 = base64Decoded.IndexOf("portal:");
				char endchar = Convert.ToChar(214);
				int index2 = base64Decoded.IndexOf(endchar, index1);
				if (index2 == -1)
				{
					index2 = base64Decoded.IndexOf("\0", index1);
				}

				if ((index1 > -1) && (index2 > -1))
				{
					int length = index2 - index1 - 7;
					int startIndex = index1 + 7;
					if ((index1 > -1) && (index2 > index1))
					{
						this.userName = base64Decoded.Substring(startIndex, length);
					}
				}
			}
			catch (Exception ex)
			{
				TalberenLogger.Instance.LogDebug("Exception in GetUserNameFromTicket: " + ex.Message);
			}
		}

		/// <summary>
		/// URL-decodes the ticket, maps '-', '_', '.', ':' and '!' to '/', then base64-decodes the
		/// result as UTF-8. Any failure is logged and returns an empty string.
		/// </summary>
		private string base64Decode(string data)
		{
			string strConvertedVal = string.Empty;
			try
			{
				data = System.Web.HttpUtility.UrlDecode(data);
				System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
				System.Text.Decoder utf8Decode = encoder.GetDecoder();

				data = data.Replace('-', '/');
				data = data.Replace('_', '/');
				data = data.Replace('.', '/');
				data = data.Replace(':', '/');
				data = data.Replace('!', '/');
				byte[] todecode_byte = Convert.FromBase64String(data);
				int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
				char[] decoded_char = new char[charCount];
				utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
				strConvertedVal = new string(decoded_char);
			}
			catch (Exception ex)
			{
				TalberenLogger.Instance.LogDebug("Error in base64Decode" + ex.Message);
			}
			return strConvertedVal;
		}

		/// <summary>
		/// A null or empty argument falls back to the machine SNC_LIB variable. The result is true
		/// when the path contains SECGSS.DLL, SECKERB.DLL or SECUDE.DLL in any case, e.g.
		/// "C:\libs\secgss.dll" gives true.
		/// </summary>
		internal bool IsSSOSecudeLib(string pstrSnc_Lib)
		{
			bool blnSsoLib = false;
			if (pstrSnc_Lib == null)
			{
				pstrSnc_Lib = string.Empty;
			}

			string strSnc_Lib = string.Empty;
			if (string.IsNullOrEmpty(pstrSnc_Lib))
			{
				try
				{
					strSnc_Lib = Environment.GetEnvironmentVariable("SNC_LIB", EnvironmentVariableTarget.Machine);
				}
				catch
				{
				}

				if (string.IsNullOrEmpty(strSnc_Lib))
				{
					strSnc_Lib = string.Empty;
				}

				pstrSnc_Lib = strSnc_Lib;
			}

			if ((pstrSnc_Lib.IndexOf("SECGSS.DLL", StringComparison.InvariantCultureIgnoreCase) > -1) ||
				(pstrSnc_Lib.IndexOf("SECKERB.DLL", StringComparison.InvariantCultureIgnoreCase) > -1) ||
				(pstrSnc_Lib.IndexOf("SECUDE.DLL", StringComparison.InvariantCultureIgnoreCase) > -1))
			{
				blnSsoLib = true;
			}

			return blnSsoLib;
		}

		/// <summary>
		/// Returns an empty string unless SNCMode is on. Example: partner "p:CN=SRV" with
		/// user/password gives " SNC_Mode=1 SNC_PARTNERNAME=\"p:CN=SRV\" SNC_SSO=0", followed by
		/// SNC_MYNAME and SNC_LIB when they apply.
		/// </summary>
		protected string AppendSncProperties()
		{
			string strSncProperties = string.Empty;

			if (this.SNCMode == true)
			{
				StringBuilder strBuilder = new StringBuilder();
				strBuilder.Append(" SNC_Mode=1 SNC_PARTNERNAME=\"" + this.SNCPartnerName.Trim() + "\"");

				if (this.SNCWithUserNamePassword == true)
				{
					strBuilder.Append(" SNC_SSO=0");
				}

				TalberenLogger.Instance.LogDebug("SSO type for SNC My Name: " + SsoType);
				if (SsoType != 5 && SsoType != 6 && string.IsNullOrEmpty(this.SNCMyName) == false)
				{
					strBuilder.Append(" SNC_MYNAME=\"" + this.FormatSNC_MyName(this.SNCPartnerName, this.SNCMyName) + "\"");
				}

				if (string.IsNullOrEmpty(this.SncLibFileName) == false)
				{
					strBuilder.Append(" SNC_LIB=\"" + this.SncLibFileName  + "\"");
				}

				strSncProperties = strBuilder.ToString();
			}

			return strSncProperties;
		}

		/// <summary>
		/// The prefix is "s:" when the partner name starts with it, otherwise "p:". The prefix is
		/// added only if it appears nowhere in the name, and the first {User} in any case is
		/// replaced by the Windows login. Example: "CN={user},O=X" for login "u1" gives
		/// "p:CN=u1,O=X".
		/// </summary>
		protected string FormatSNC_MyName(string strSNCName, string strSNCMyName)
		{
			string strPrefix = "p:";

			strSNCMyName = strSNCMyName.Trim();
			strSNCName = strSNCName.Trim();
			if (strSNCName.IndexOf("s:", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				strPrefix = "s:";
			}

			//Ensure SNCMyName is of the given format by adding a prefix (" p:" / " s:")
			if (strSNCMyName.IndexOf(strPrefix, StringComparison.InvariantCultureIgnoreCase) == -1)//comparison ignoring case, & Finds first occurrence of the string or the char
			{
				strSNCMyName = strPrefix + strSNCMyName;
			}

			//SNCMyName is of the given format, and SNCMyName has the keyword "{user}", then:
			//Replace "{user}" with users current windows login name
			string keyName = "{User}";
			int  index = strSNCMyName.IndexOf(keyName, StringComparison.InvariantCultureIgnoreCase); //Gets position from where the word found, if not found -1

			if (index != -1)
			{
				if (index == 0)
				{
					strSNCMyName = Environment.UserName + strSNCMyName.Substring(keyName.Length);
				}
				else
				{
					strSNCMyName = strSNCMyName.Substring(0, index) + Environment.UserName + strSNCMyName.Substring(index + keyName.Length);
				}
			}

			return strSNCMyName;
		}

		/// <summary>
		/// Looks for the SDK DLLs in System32, or in Syswow64 for a 32-bit process on a 64-bit OS.
		/// Both present gives BothClassicAndNWRfcSdk and one gives that SDK. When neither is
		/// present it throws, naming the process bitness.
		/// </summary>
		protected void SetWhichRfcSdkAvailable()
		{
			this.enuRfcSdkType = RfcSdkType.None;

			string strNWRfcSdk = string.Empty;
			string strClassicRfcSdk = string.Empty;

			string rfcDllLoc = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable(McstrEnvVarWindows), "System32");
			if (System.Environment.Is64BitProcess == false)
			{
				if (System.Environment.Is64BitOperatingSystem == true)
				{
					rfcDllLoc = Path.Combine(System.Environment.GetEnvironmentVariable(McstrEnvVarWindows), "Syswow64");
				}
			}

			strNWRfcSdk = System.IO.Path.Combine(rfcDllLoc, "sapnwrfc.dll");
			strClassicRfcSdk = System.IO.Path.Combine(rfcDllLoc, @"Librfc32.dll");

			bool blnIsNwRfcInstalled = System.IO.File.Exists(strNWRfcSdk);
			bool blnIsClassicRfcInstalled = System.IO.File.Exists(strClassicRfcSdk);

			if (blnIsNwRfcInstalled == true)
			{
				this.enuRfcSdkType = RfcSdkType.NWRfcSdk;
			}

			if (blnIsClassicRfcInstalled == true)
			{
				this.enuRfcSdkType = RfcSdkType.ClassicRfcSdk;
			}

			if ((blnIsNwRfcInstalled == true) && (blnIsClassicRfcInstalled == true))
			{
				this.enuRfcSdkType = RfcSdkType.BothClassicAndNWRfcSdk;
			}

			if ((blnIsNwRfcInstalled == false) && (blnIsClassicRfcInstalled == false))
			{
				if (System.Environment.Is64BitProcess == true)
				{
					throw new Exception("To logon, please install either SAP NW or Classic RFC SDK(64-bit)");
				}
				else
				{
					throw new Exception("To logon, please install either SAP NW or Classic RFC SDK(32-bit).");
				}
			}
		}

		/// <summary>
		/// Sets userName to the system user so the helper string logs on as that user, which
		/// OpenConnection later overwrites with the result. With a {User} placeholder the Windows
		/// user name must be non-empty, because its first character is used.
		/// </summary>
		private string FetchUsernameFromReadTable(string pstrConnnectionString, string pstrSystemUsername, string strWindowsUsername, string strFormattedSncMyName)
		{
			TalberenLogger.Instance.LogDebug("Entering, Read SAPUsername for SncName using 'SystemUser'");
			TalberenLogger.Instance.LogDebug("Sytem User:" + pstrSystemUsername + " Formated SncMyName: " + strFormattedSncMyName);
			userName = pstrSystemUsername;
			string connstr = GetConnectionString(pstrConnnectionString, true);
			TalberenLogger.Instance.LogDebug("System User connection string created");
			ERPConnect.R3Connection r3connection = new ERPConnect.R3Connection(connstr);
			TalberenLogger.Instance.LogDebug("User connection string:" + userName);

            if (this.enuRfcSdkType == RfcSdkType.BothClassicAndNWRfcSdk || this.enuRfcSdkType == RfcSdkType.NWRfcSdk)
			{
			    r3connection.Protocol = ClientProtocol.NW;
			}

            r3connection.Open();
			string SapUsername = string.Empty;
			ReadTable readTableObj = new ReadTable(r3connection);
			string keyName = "{User}";
			int index = strFormattedSncMyName.IndexOf(keyName, StringComparison.InvariantCultureIgnoreCase);
			TalberenLogger.Instance.LogDebug("Snc My Name: " + strFormattedSncMyName);
			TalberenLogger.Instance.LogDebug("Int Index: " + index);
			string strFormattedSncMyNameFirstChUpper = strFormattedSncMyName;
			string strFormattedSncMyNameFirstChLower = strFormattedSncMyName;
			string strFormattedSncMyNameAvoidLogicChange = strFormattedSncMyName;
			if (index != -1)
			{
				TalberenLogger.Instance.LogDebug("Snc My Name before: " + strFormattedSncMyName);
				// "p:CN={User}" with Windows user "jdoe" gives the LIKE patterns "p:CN=J%" and
				// "p:CN=j%" and the exact name "p:CN=jdoe". The query narrows rows by first
				// letter, and the exact case-insensitive match then picks the BNAME.
				strFormattedSncMyNameFirstChUpper = strFormattedSncMyName.Replace(keyName, strWindowsUsername.ToUpper().Substring(0, 1) + "%");
				strFormattedSncMyNameFirstChLower = strFormattedSncMyName.Replace(keyName, strWindowsUsername.ToLower().Substring(0, 1) + "%");
				strFormattedSncMyNameAvoidLogicChange = strFormattedSncMyName.Replace(keyName, strWindowsUsername);

				TalberenLogger.Instance.LogDebug("Snc My Name after: " + strFormattedSncMyNameFirstChUpper);
			}

			readTableObj.TableName = "USRACL";
			readTableObj.AddField("BNAME");
			readTableObj.AddField("PNAME");
			string toCheckSncNameFormatPrefix = strFormattedSncMyName.ToUpper();

			readTableObj.WhereClause = "PNAME LIKE '" + strFormattedSncMyNameFirstChUpper.Replace("'", "''") + "' OR PNAME LIKE '" + strFormattedSncMyNameFirstChLower.Replace("'", "''") + "'";
			TalberenLogger.Instance.LogDebug("Where Clause: " + readTableObj.WhereClause.ToString());
			readTableObj.RowCount = 0;
			try
			{
				readTableObj.Run();
				TalberenLogger.Instance.LogDebug("ReadTable result: " + readTableObj.Result.Rows.Count);
				if (readTableObj.Result != null)
				{
					if (readTableObj.Result.Rows.Count > 0)
					{
						// The first row whose PNAME matches exactly wins. With no match, or if the
						// read fails, an empty string is returned, and the helper connection is
						// closed in the finally.
						foreach (DataRow currRow in readTableObj.Result.Rows)
						{
							if (currRow["PNAME"].ToString().Equals(strFormattedSncMyNameAvoidLogicChange, StringComparison.InvariantCultureIgnoreCase))
							{
								SapUsername = currRow["BNAME"].ToString();
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				TalberenLogger.Instance.LogWarning(ex.Message, ex);
			}
			finally
			{
				if(r3connection != null)
				{
					r3connection.Close();
				}
				r3connection = null;
				readTableObj = null;
			}

			TalberenLogger.Instance.LogDebug("Exiting, FetchUserName> SapUsername: " + SapUsername);
			return SapUsername;
		}
		/// <summary>
		/// Returns [router, host] or an empty list. "/H/r1/H/h1" splits after the last marker into
		/// ["/H/r1/H/", "h1"]. "h1/H/r1/H/" splits at the first marker into ["/H/r1/H/", "h1"]. A
		/// string with neither form returns an empty list.
		/// </summary>
		public List<string> SplitRouterString(string pstrServerAddress)
		{
			List<string> lstRouter = new List<string>();

			int linkindex = -1;
			int lastindex = -1;
				if (pstrServerAddress.StartsWith("/H/"))
				{ //Router starts with /H/
					linkindex = pstrServerAddress.LastIndexOf("/H/");
					if (linkindex != -1)
					{
						lstRouter.Add(pstrServerAddress.Substring(0, linkindex + 3));
						lstRouter.Add(pstrServerAddress.Remove(0, linkindex + 3));
					}
				}
				else if (pstrServerAddress.EndsWith("/H/"))
				{
					lastindex = pstrServerAddress.IndexOf("/H/");
					if (lastindex != -1)
					{
						lstRouter.Add(pstrServerAddress.Substring(lastindex));
						lstRouter.Add(pstrServerAddress.Remove(lastindex));
					}
				}

			return lstRouter;
		}
        #endregion Methods
    }
}
