/*
 * Builds, checks and stores the connection string for the central SQL database. Callers compose a
 * string from server, database and credential values and check that it opens. Only then is its
 * encrypted form written to the SharePoint farm property bag under the ralneDorConnectionString
 * key. Reads go back through CentralDBConnection and return a parsed builder.
 */
using System;
using System.Data.SqlClient;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class CentralDBConnectionManager
    {
        /// <summary>
        /// Wraps the stored connection string in a builder so callers can read single parts, such
        /// as the server or database name, instead of parsing text.
        /// </summary>
        public static SqlConnectionStringBuilder GetDBConnectionDetails()
        {
            string ConnectionString = CentralDBConnection.GetDBConnectionString();

            SqlConnectionStringBuilder ConnectionBuilder = new SqlConnectionStringBuilder(ConnectionString);

            return ConnectionBuilder;
           
        }

        public static bool UpdateDBConnectionString(bool pblnIntegratedSec, string pstrSQLServer, string pstrDBName, string pstrUserName, string pstrPassword)
        {
            Logger.Debug("Update connection string started.");
            string strTempConnectionString = GetConnStringFromParams(pblnIntegratedSec, pstrSQLServer, pstrDBName, pstrUserName, pstrPassword);

            bool blnConnectionCheck = TestConnectionString(strTempConnectionString);
            // Encryption runs whether or not the test passed, but the encrypted value is stored
            // only inside the success branch below.
            string strConnectionString = CentralDBConnection.GetEncyptedConnectionString (strTempConnectionString);

            if (blnConnectionCheck)
            {
                Logger.Debug("Test connection success.");
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {

                    // The property bag is a hashtable whose Add throws on an existing key, so any
                    // previous value is removed first; Update then persists the change to the
                    // farm.
                    if (SPFarm.Local.Properties.Contains("ralneDorConnectionString"))
                    {
                        SPFarm.Local.Properties.Remove("ralneDorConnectionString");
                    }
                    
                    SPFarm.Local.Properties.Add("ralneDorConnectionString", strConnectionString);
                    
                    SPFarm.Local.Update();

                });
            }
            Logger.Debug("Connection updated successfully.");
            // The test result alone tells callers whether anything was stored.
            return blnConnectionCheck;
        }

        public static bool TestConnectionString(string pstrConnectionString)
        {
            return CentralDBConnection.TestConnectionString(pstrConnectionString);
        }

        public static string GetConnStringFromParams(bool pblnIntegratedSec, string pstrSQLServer, string pstrDBName, string pstrUserName, string pstrPassword)
        {
            Logger.Debug("Building connection string from parameters");
            SqlConnectionStringBuilder ConnectionBuilder = new SqlConnectionStringBuilder();

            ConnectionBuilder.IntegratedSecurity = pblnIntegratedSec;
            ConnectionBuilder.DataSource = pstrSQLServer;
            ConnectionBuilder.InitialCatalog = pstrDBName;

            // With integrated security the user name and password arguments are ignored and left
            // out of the string.
            if (!pblnIntegratedSec)
            {
                Logger.Debug("Integrated security false.");
                ConnectionBuilder.UserID = pstrUserName;
                ConnectionBuilder.Password = pstrPassword;
            }
            return ConnectionBuilder.ConnectionString;
        }
    }
}
