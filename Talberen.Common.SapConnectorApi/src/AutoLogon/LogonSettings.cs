using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Talberen.Common.Logging;
using Talberen.Common.SapConnectorApi.Resource;

namespace Talberen.Common.SapConnectorApi.AutoLogon
{
	/// <summary>
	/// This class is used to handle the logon settings xml file access.
	/// </summary>
	public sealed class LogonSettings
	{
        /// <summary>
        /// alcPath public property
        /// </summary>
        public string alcPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TalbeRen\Connector\11\";
       
        private string mstrXmlFilePath
        {
            get
            {
                return alcPath + @"\LogonSettings.xml";
            }
        }

       /// <summary>
       /// LogonSettingsColumnName Inner class.
       /// </summary>
        internal class LogonSettingsColumnName
        {
            //Logon and config keys

            public readonly string Key = "KEY";
            /// <summary>
            /// These strings are the column names in the saved file. Renaming one makes existing
            /// files load with that column empty.
            /// </summary>
            public readonly string Description = "DESCRIPTION1";
            public readonly string MachineName = "MACHINENAME";
            public readonly string WindowsUsername = "WINDOWSUSERNAME";
            public readonly string SID = "SID";
            public readonly string Client = "CLIENT";
            public readonly string Username = "USERNAME";
            public readonly string Data = "DATA";
            public readonly string ModifiedDateTime = "MODIFIEDDATETIME";
            public readonly string MsgServPort = "MSGSERVPORT";
        }

		#region Variable Declaration

        private string autologonKey = string.Empty;
        private string description = string.Empty;
        private string machineName = string.Empty;
        private bool sncWithUserNamePassword = false;
        private string windowsUsername = string.Empty;
        private string connectionName = string.Empty;
        private string sid = string.Empty;
        private string client = string.Empty;
        private string username = string.Empty;
        private string data = string.Empty;
        private DateTime modifiedDateTime;
        private DataTable autologonInfoTable = null;
        private LogonSettingsColumnName mobjCols = new LogonSettingsColumnName();

        #endregion

        #region Properties

        /// <summary>
        /// This Property is used to retrive & set the connection name.
        /// </summary>
        public string ConnectionName
        {
            get
            {
                return connectionName;
            }
            set
            {
                // Setters that trim throw NullReferenceException when given null.
                connectionName = value.Trim();
            }
        }

		/// <summary>
		/// This Property is used to retrive & set the Autologon key value.
		/// </summary>
        public string AutologonKey 
		{
            get
            {
                return autologonKey;
            }
            set
            {
                autologonKey = value.Trim();
            }
        }
        
		/// <summary>
		/// This Property is used to retrive & set the Description value.
		/// </summary>
        public string Description 
		{
            get
            {
                return description;
            }
            set
            {
                description = value.Trim();
            }
        }
        
		/// <summary>
		/// This Property is used to retrive & set the machine name.
		/// </summary>
        public string MachineName 
		{
            get
            {
                return machineName;
            }
            set
            {
                // This setter does not trim, unlike most of the other string setters.
                machineName = value;
            }
        }
        
		/// <summary>
		/// This Property is used to retrive & set the Windows login name.
		/// </summary>
        public string WindowsUsername 
		{
            get
            {
                return windowsUsername;
            }
            set
            {
                windowsUsername = value;
            }
        }
        
		/// <summary>
		/// This Property is used to retrive & set the System ID.
		/// </summary>
        public string Sid 
		{
            get
            {
                return sid;
            }
            set
            {
                sid = value.Trim();
            }
        }
        
		/// <summary>
		/// This Property is used to retrive & set the Client ID.
		/// </summary>
        public string Client 
		{
            get
            {
                return client;
            }
            set
            {
                client = value.Trim();
            }
        }

        /// <summary>
		/// This Property is used to retrive & set the UserName.
		/// </summary>
        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value.Trim();
            }
        }
        
		/// <summary>
		/// This Property is used to retrive & set the Password string.
		/// </summary>
        public string AutoLogonString 
		{
            get
            {
                return data;
            }
            set
            {
                data = value.Trim();
            }
        }
        
		/// <summary>
		/// This Property is used to retrive & set the modified DateTime.
		/// </summary>
        public DateTime ModifiedDateTime 
		{
            get
            {
                return modifiedDateTime;
            }
            set
            {
                modifiedDateTime = value;
            }
        }

        /// <summary>
        /// This Property is used to retrive & set the Logon Info Table.
        /// </summary>
        public DataTable LogonInfoTable 
		{
            get
            {
                return autologonInfoTable;
            }
            set 
			{
                autologonInfoTable = value;
            }
        }

        /// <summary>
		/// This Property is used to retrive & set boolean value for SNC without UserName and password.
		/// </summary>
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

        #endregion

        #region Constructor

        /// <summary>This is a constructor of LogonSettings.</summary>
        public LogonSettings(string alcPath)
        {
            // A null or empty path keeps the default folder under application data. The file is
            // read here, so a failed signature check makes the constructor throw.
            if(!string.IsNullOrEmpty(alcPath))
            {
                this.alcPath = alcPath;
            }
            ReadXml();
        }

        #endregion

        #region Functions

        #region "ReadProperties"

        /// <summary>This function gets all properties from data table on the basis of autologon key.</summary>
        /// <param name="pstrAutologonKey">Get the autologon key as string data type.</param>
        /// <returns>This function returns true if autologon key is exist in data table otherwise false.</returns>
        internal bool ReadProperties(string pstrAutologonKey)
        {
            TalberenLogger.Instance.LogDebug($"Entering, ReadProperties({pstrAutologonKey})");

            // The filter is a DataTable expression with the key quoted and escaped. A null key
            // gives the filter KEY=''.
            DataRow[] ldataRow = autologonInfoTable.Select(mobjCols.Key + "='" + EscapeFilterValue(pstrAutologonKey) + "'");
            bool lboolValue = false;

            if (ldataRow != null)
            {
                if (ldataRow.Length != 0)
                {
					lboolValue = true;

                    // Only the first matching row is used. ModifiedDateTime is not read from the
                    // row, and data keeps the five random characters that GetLogonRow put in
                    // front.
                    autologonKey = GetPropertyValue(mobjCols.Key, ldataRow[0]);
                    description = GetPropertyValue(mobjCols.Description, ldataRow[0]);
                    machineName = GetPropertyValue(mobjCols.MachineName, ldataRow[0]);
                    windowsUsername = GetPropertyValue(mobjCols.WindowsUsername, ldataRow[0]);
                    sid = GetPropertyValue(mobjCols.SID, ldataRow[0]);
                    client = GetPropertyValue(mobjCols.Client, ldataRow[0]);
                    username = GetPropertyValue(mobjCols.Username, ldataRow[0]);
                    data = GetPropertyValue(mobjCols.Data, ldataRow[0]);
                }
            }

            if (!lboolValue)
            {
                TalberenLogger.Instance.LogDebug("Properties not found for system");

                // Leaves every property empty and sets ModifiedDateTime to now.
                ClearProperties();
            }

            TalberenLogger.Instance.LogDebug($"Exiting, ReadProperties({pstrAutologonKey})");
            return lboolValue;
        }

        #endregion

        #region "Save"

        /// <summary>This function saves all the properties into a data table and writes its XML to the file path.</summary>
        public void Save()
        {
            TalberenLogger.Instance.LogDebug("Entering, write Logon datatable into the xml file");

            DataRow[] ldataRow = null;

            // With no key, the existing entry is found by description, so saving an entry with a
            // known description replaces that row instead of adding a second one.
            if (string.IsNullOrEmpty(autologonKey))
            {
                ldataRow = autologonInfoTable.Select(mobjCols.Description + "='" + EscapeFilterValue(description) + "'");
            }
            else
            {
                ldataRow = autologonInfoTable.Select(mobjCols.Key + "='" + EscapeFilterValue(autologonKey) + "'");
            }

            string lstrKey = string.Empty;

            if (ldataRow.Length != 0)
            {
                lstrKey = ldataRow[0][mobjCols.Key].ToString();
                // The old row is removed and rebuilt with its key kept, so each save leaves one
                // row for that key and refreshes its time.
                autologonInfoTable.Rows.Remove(ldataRow[0]);
            }

            DataRow ldrNewRow = GetLogonRow(autologonKey);

            if (!string.IsNullOrEmpty(lstrKey))
            {
                ldrNewRow[mobjCols.Key.ToString()] = lstrKey;
                autologonKey = lstrKey;
            }

            // When no key was known or found, GetLogonRow creates a GUID and stores it in
            // autologonKey, so the new key can be read after Save.
            autologonInfoTable.Rows.Add(GetLogonRow(autologonKey));

            // WriteXml does not create missing folders.
            if (!Directory.Exists(alcPath))
            {
                Directory.CreateDirectory(alcPath);
            }

            // Writing the schema keeps the column types, such as the DateTime column, when the
            // file is loaded again. Signing must come after the write, because ReadXml rejects a
            // file whose signature does not verify.
            autologonInfoTable.WriteXml(mstrXmlFilePath, XmlWriteMode.WriteSchema);
			XmlSignature.Add(mstrXmlFilePath);

            TalberenLogger.Instance.LogDebug("Exiting, write Logon datatable into the xml file");
        }

        #endregion

        #region "Delete"

        /// <summary>This function removes a row from data table corrosponding to autologon key.</summary>
        /// <param name="pstrAutologonKey">Get the autologon key as string data type.</param>
        public void Delete(string pstrAutologonKey)
        {
            TalberenLogger.Instance.LogDebug("Entering, write Logon datatable into the xml file");

            DataRow[] ldataRow = autologonInfoTable.Select(mobjCols.Key + "='" + EscapeFilterValue(pstrAutologonKey) + "'");
                
            if (ldataRow.Length != 0)
            {
                autologonInfoTable.Rows.Remove(ldataRow[0]);
            }

            // The file is rewritten and signed again even when no row matched.
            autologonInfoTable.WriteXml(mstrXmlFilePath, XmlWriteMode.WriteSchema);
			XmlSignature.Add(mstrXmlFilePath);

            TalberenLogger.Instance.LogDebug("Exiting, write Logon datatable into the xml file");
        }

		#endregion

        #region "ReadXml"

        /// <summary>This function is used to read xml files and extract data.
        /// In case xml file is not found , it creates datatable with column names.</summary>
        private void ReadXml()
        {
            TalberenLogger.Instance.LogDebug("Entering, LastLogonInfoReader > ReadXml()");

            autologonInfoTable = new DataTable("LogonInfo");

            if (File.Exists(mstrXmlFilePath))
            {
                try
                {
					// Rows are loaded only after the signature has been checked.
					if (XmlSignature.Verify(mstrXmlFilePath))
					{
						autologonInfoTable.ReadXml(mstrXmlFilePath);

                        AddColumnsIfNotFound();
					}
					else
					{
						throw new Exception(SapConnectorResource.IDM_LogonXMLCorrupted);
					}
                }
                catch(Exception Ex)
				{
					// The corrupted-file exception thrown above is also caught here. It is
					// recognised by its message text and rethrown. Any other read error is only
					// logged, and the constructor still completes.
					if (Ex.Message.Equals(SapConnectorResource.IDM_LogonXMLCorrupted, StringComparison.InvariantCultureIgnoreCase))
					{
						throw new Exception(SapConnectorResource.IDM_LogonXMLCorrupted);
					}
					else
					{
						TalberenLogger.Instance.LogWarning("Error in ReadXml()", Ex);
					}
                }
            }
            else
            {
                // A missing file starts an empty table with every column, so Select and NewRow
                // work before the first save.
                AddColumnsIfNotFound();
            }

            TalberenLogger.Instance.LogDebug("Exiting, LastLogonInfoReader > ReadXml()");
        }

        #endregion

        #region "GetPropertyValue"

        /// <summary>This function is used to get the property value from the data table on the basis of column name.</summary>
        /// <param name="pstrCol">Get the column name as string data type.</param>
        /// <param name="pdrow">Datarow value dataRow data type.</param>
        /// <returns>This function return the proprty value(Data set contents) as an string data type.</returns>
        public string GetPropertyValue(string pstrCol, DataRow pdrow)
        {
            TalberenLogger.Instance.LogDebug($"Get property value: {pstrCol}");

            string lstrPropValue = string.Empty;

            // A missing column or a DBNull value gives an empty string, never null.
            if (autologonInfoTable.Columns.Contains(pstrCol))
            {
                if (pdrow[pstrCol] != DBNull.Value)
                {
                    lstrPropValue = pdrow[pstrCol].ToString();
                }
            }
            return lstrPropValue;
        }

        #endregion

        #region "AddColumnsIfNotFound"

        /// <summary>This function is used to check the specific column name,if column does not exist then call the AddColumnIfNotFound function.</summary>
        private void AddColumnsIfNotFound()
        {
            TalberenLogger.Instance.LogDebug("Entering, AddColumnsIfNotFound()");

            // Files written with fewer columns still load. The added columns hold DBNull in old
            // rows, and GetPropertyValue turns that into an empty string.
            AddColumnIfNotFound(mobjCols.Key, typeof(string));
            AddColumnIfNotFound(mobjCols.Description, typeof(string));
            AddColumnIfNotFound(mobjCols.MachineName, typeof(string));
            AddColumnIfNotFound(mobjCols.WindowsUsername, typeof(string));
            AddColumnIfNotFound(mobjCols.SID, typeof(string));
            AddColumnIfNotFound(mobjCols.Client, typeof(string));
            AddColumnIfNotFound(mobjCols.Username, typeof(string));
            AddColumnIfNotFound(mobjCols.Data, typeof(string));
            AddColumnIfNotFound(mobjCols.ModifiedDateTime, typeof(DateTime));
            
            TalberenLogger.Instance.LogDebug("Exiting, AddColumnsIfNotFound()");
        }

        #endregion

        #region "AddColumnIfNotFound"

        /// <summary>This function is used to add specific column name in logonInfoTable.</summary>
        /// <param name="pstrCol">Get the column name as string data type.</param>
        /// <param name="pType">Get the type data type.</param>
        private void AddColumnIfNotFound(string pstrCol, Type pType)
        {
            TalberenLogger.Instance.LogDebug($"Add column if not found > {pstrCol}");

            if (!autologonInfoTable.Columns.Contains(pstrCol))
            {
                autologonInfoTable.Columns.Add(new DataColumn(pstrCol, pType));
            }
        }

        #endregion

        #region "ClearProperties"

        /// <summary>This function is used to clear all the properties.</summary>
        private void ClearProperties()
        {
            TalberenLogger.Instance.LogDebug("Clear all the properties of the last logon info object");

            autologonKey = string.Empty;
            description = string.Empty;
            machineName = string.Empty;
            windowsUsername = string.Empty;
            sid = string.Empty;
            client = string.Empty;
            username = string.Empty;
            data = string.Empty;
            ModifiedDateTime = DateTime.Now;
        }

        #endregion

        #region "GetLogonRow"

        /// <summary>This function is used to create new data row.</summary>
        /// <param name="pstrKey">Gets the AtuoLogon Key as string data type.</param>
        /// <returns>This function returns the new datarow.</returns>
        private DataRow GetLogonRow(string pstrKey)
        {
            TalberenLogger.Instance.LogDebug("Entering, Get logon datarow for ");

            DataRow ldrNew = autologonInfoTable.NewRow();

            if (string.IsNullOrEmpty(pstrKey))
            {
                // Both branches set autologonKey as a side effect.
                autologonKey = Guid.NewGuid().ToString();
                ldrNew[mobjCols.Key] = autologonKey;
            }
            else
            {
                autologonKey = pstrKey;
                ldrNew[mobjCols.Key] = autologonKey;
            }

            ldrNew[mobjCols.Description] = description;
            ldrNew[mobjCols.MachineName] = machineName;
            ldrNew[mobjCols.WindowsUsername] = windowsUsername;
            ldrNew[mobjCols.SID] = sid;
            ldrNew[mobjCols.Client] = client;
            ldrNew[mobjCols.Username] = username;
            // Every saved Data value starts with five random characters ahead of data.
            ldrNew[mobjCols.Data] = RandomString() + data;
            // The stored time is always the moment of saving, not the ModifiedDateTime property.
            ldrNew[mobjCols.ModifiedDateTime] = DateTime.Now;

            TalberenLogger.Instance.LogDebug("Exiting, Get logon datarow ");

            return ldrNew;
        }
		#endregion

		#region "RandomString"

		/// <summary>This function is used to add five random letters with the password.</summary>
        private string RandomString()
        {
            string lstrData = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            StringBuilder lRandom = new StringBuilder();
            Random lstrTmp = new Random();

            char lch;

            for (int liTmp = 0; liTmp < 5; liTmp++)
            {
                // Next excludes its upper bound, so indices run from 0 to 61 over the 62
                // characters.
                lch = lstrData[lstrTmp.Next(0, lstrData.Length)];
                lRandom.Append(lch);
            }
            return lRandom.ToString();
        }
        #endregion

        #region "EscapeFilterValue"

        /// <summary>This function escapes single quotes in a value used inside a row filter.</summary>
        private static string EscapeFilterValue(string pstrValue)
        {
            // Doubling single quotes keeps the value inside the quoted filter literal; for
            // example, it's becomes it''s. A null value is returned as null.
            return pstrValue == null ? null : pstrValue.Replace("'", "''");
        }

        #endregion
        #endregion
    }
}
