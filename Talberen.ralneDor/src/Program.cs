/*
 * Installs or removes a SQL connection string for the application. Command-line arguments are
 * joined into a connection string, a true/false flag is appended to it, and its encrypted form is
 * stored as a SharePoint farm property. The plain form is then used to write version and
 * master-page settings into a CONFIGURATION table. Main drives this sequence, and the farm
 * property bag (SPFarm.Local.Properties) is the state it shares with the helper methods. A special
 * argument instead deletes the stored property and exits, and the installed SharePoint version
 * read from the registry decides which master-page names are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using Talberen.ralneDor.SQL;

namespace Talberen.ralneDor
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                string connectionString = string.Empty;

                // With no arguments nothing happens and nothing is printed.
                if (args.Length > 0)
                {
                    // Arguments are rejoined with single spaces, because the shell splits a
                    // connection string at its spaces. For example, Data, Source=srv;Initial and
                    // Catalog=db become "Data Source=srv;Initial Catalog=db " before the trailing
                    // space is cut.
                    for (int index = 0; index < args.Length; index++)
                    {
                        // The marker is checked before each argument is appended, so at any
                        // position it ends the loop. Earlier arguments are discarded and only the
                        // farm property is removed. ToLower makes the match case-insensitive.
                        if (args[index].ToLower() == "source=;initial")
                        {
                            SPSecurity.RunWithElevatedPrivileges(() =>
                            {
                                if (SPFarm.Local.Properties.Contains("ralneDorConnectionString"))
                                {
                                    SPFarm.Local.Properties.Remove("ralneDorConnectionString");
                                    // Update persists the removal to the farm configuration, and
                                    // it is called only when the key existed.
                                    SPFarm.Local.Update();
                                }
                            });
                            return;
                        }
                        connectionString = connectionString + args[index] + " ";
                    }

                    // Cutting one character is sound because, whenever Length > 0, at least one
                    // argument was appended together with its trailing space.
                    connectionString = connectionString.Substring(0, connectionString.Length - 1);
                    connectionString = AddIntegratedSecurityBool(connectionString);
                    // Order matters here: the encrypted string goes to the farm property, while
                    // UpdateConfigurationDB needs the plain string to open the SQL connection.
                    // UpdateConfigurationDB catches its own exceptions, so the completion message
                    // is printed even when those updates failed.
                    string strEncrypConn = DBConnection.GetEncryptedString(connectionString);
                    AddConnStringonFarm(strEncrypConn);
                    UpdateConfigurationDB(connectionString);
                    Console.WriteLine("Thanks!! Database Installer Sucessfully Completed . ");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error running database installer :- " + ex);
            }
        }

        private static void AddConnStringonFarm(string strConn)
        {
            // Hashtable.Add throws on an existing key, so the old value is removed first. Running
            // elevated lets the farm object be modified, and Update writes the property to the
            // farm configuration.
            SPSecurity.RunWithElevatedPrivileges(
                () =>
                {
                    if (SPFarm.Local.Properties.Contains("ralneDorConnectionString"))
                    {
                        SPFarm.Local.Properties.Remove("ralneDorConnectionString");
                    }
                    SPFarm.Local.Properties.Add("ralneDorConnectionString", strConn);
                    SPFarm.Local.Update();
                }
            );
        }

        private static void UpdateConfigurationDB(string strConn)
        {
            try
            {
                // The version is empty when no SharePoint registry key reports Installed. In that
                // case neither master-page block below runs, and only the two parameterised
                // updates are made.
                string spVersion = SPVersion();
                // These defaults apply when the farm has no matching properties: "true" for the
                // central site flag and "4" for the UI version. The "4" default keeps the second
                // master-page block from running.
                string willUseCentralSite = "true";
                string sP2013UIVersion = "4";

                if (SPFarm.Local.Properties.Contains("SP2013UIVersion"))
                {
                    sP2013UIVersion = SPFarm.Local.Properties["SP2013UIVersion"].ToString();
                } 

                if (SPFarm.Local.Properties.Contains("CentralSiteDefination"))
                {
                    willUseCentralSite = SPFarm.Local.Properties["CentralSiteDefination"].ToString();
                    SPFarm.Local.Properties.Remove("CentralSPVersion");
                }

                // Each UPDATE changes only an existing row with that key; a missing row is not
                // inserted.
                string updateWillUseCentralSite = "UPDATE CONFIGURATION SET Value= @Value WHERE [Key] = 'CentralSiteDefinition'";
                SqlHelper.ExecuteNonQuery(strConn, System.Data.CommandType.Text, updateWillUseCentralSite, new SqlParameter("@Value", willUseCentralSite));

                string updateConfigSPVersion = "UPDATE CONFIGURATION SET Value= @Value WHERE [Key] = 'CentralSPVersion'";
                SqlHelper.ExecuteNonQuery(strConn, System.Data.CommandType.Text, updateConfigSPVersion, new SqlParameter("@Value", spVersion));

                // Version strings such as "12.0.0.4518" select the first master-page set, while a
                // 14.x version matches neither block.
                if (spVersion.StartsWith("12"))
                {
                    string appMaster = "Talberenapplication.master";
                    string master = "TalberenDefault.master";
                    string taskMaster = "TalberenTask.master";

                    string updateDefaultAppMaster = "UPDATE CONFIGURATION SET Value= '" + appMaster + "' WHERE [Key] = 'CentralDefaultAppMaster'";
                    SqlHelper.ExecuteNonQuery(strConn, System.Data.CommandType.Text, updateDefaultAppMaster);

                    string updateDefaultMaster = "UPDATE CONFIGURATION SET Value= '" + master + "' WHERE [Key] = 'CentralDefaultMaster'";
                    SqlHelper.ExecuteNonQuery(strConn, System.Data.CommandType.Text, updateDefaultMaster);

                    string updateDefaultTaskMaster = "UPDATE CONFIGURATION SET Value= '" + taskMaster + "' WHERE [Key] = 'CentralDefaultTaskMaster'";
                    SqlHelper.ExecuteNonQuery(strConn, System.Data.CommandType.Text, updateDefaultTaskMaster);
                }

                if (spVersion.StartsWith("15") && sP2013UIVersion.Equals("15", StringComparison.InvariantCultureIgnoreCase))
                {
                    string appMaster = "Talberenapplicationv15.master";
                    string master = "TalberenDefaultv15.master";
                    string taskMaster = "TalberenTaskv15.master";

                    string updateDefaultAppMaster = "UPDATE CONFIGURATION SET Value= '" + appMaster + "' WHERE [Key] = 'CentralDefaultAppMaster'";
                    SqlHelper.ExecuteNonQuery(strConn, System.Data.CommandType.Text, updateDefaultAppMaster);

                    string updateDefaultMaster = "UPDATE CONFIGURATION SET Value= '" + master + "' WHERE [Key] = 'CentralDefaultMaster'";
                    SqlHelper.ExecuteNonQuery(strConn, System.Data.CommandType.Text, updateDefaultMaster);

                    string updateDefaultTaskMaster = "UPDATE CONFIGURATION SET Value= '" + taskMaster + "' WHERE [Key] = 'CentralDefaultTaskMaster'";
                    SqlHelper.ExecuteNonQuery(strConn, System.Data.CommandType.Text, updateDefaultTaskMaster);

                    string updateSP2013UIVersion = "UPDATE CONFIGURATION SET Value= @Value WHERE [Key] = 'SP2013UIVersion'";
                    SqlHelper.ExecuteNonQuery(strConn, System.Data.CommandType.Text, updateSP2013UIVersion, new SqlParameter("@Value", sP2013UIVersion));
                }

            }
            catch (Exception ex)
            {
                // Errors are printed and not rethrown, so Main carries on to its completion
                // message.
                Console.WriteLine("Error updating configuration strings in DB :- " + ex);
            }
        }

        static string SPVersion()
        {
            string sp12KeyName = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0";
            string sp14KeyName = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0";
            string sp15KeyName = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\15.0";
            string version = string.Empty;

            try
            {
                // OpenSubKey returns null when the key does not exist, which the null check turns
                // into "not installed".
                RegistryKey sp12Key = Registry.LocalMachine.OpenSubKey(sp12KeyName);
                if (sp12Key != null)
                {
                    Object o = sp12Key.GetValue("SharePoint");
                    // Equals on the boxed registry value compares as a string, so only the exact
                    // text "Installed" matches.
                    if (o != null && o.Equals("Installed"))
                    {
                        Object versionObj = sp12Key.GetValue("Version");
                        if (versionObj != null)
                        {
                            version = versionObj.ToString();
                        }
                    }
                }

                RegistryKey sp14Key = Registry.LocalMachine.OpenSubKey(sp14KeyName);
                if (sp14Key != null)
                {
                    Object o = sp14Key.GetValue("SharePoint");
                    if (o != null && o.Equals("Installed"))
                    {
                        Object versionObj = sp14Key.GetValue("Version");
                        if (versionObj != null)
                        {
                            version = versionObj.ToString();
                        }
                    }
                }

                RegistryKey sp15Key = Registry.LocalMachine.OpenSubKey(sp15KeyName);
                if (sp15Key != null)
                {
                    Object o = sp15Key.GetValue("SharePoint");
                    if (o != null && o.Equals("Installed"))
                    {
                        version = "15.0.0.0";
                    }
                }
                return version;
            }
            catch (System.Security.SecurityException)
            {
                // A SecurityException from any of the three OpenSubKey calls lands here. The
                // version found before the failure is returned, and it may be empty.
                Console.WriteLine(@"Access denied. Could not read the Windows Registry key '" + sp12KeyName + @"'");
                return version;
            }
        }

        #region [ Utility Methods ]

        /// <summary>
        /// Returns Connection Sting with credentials used based upon entered values
        /// </summary>
        /// <param name="strConnectionString">Conncection string entered by user</param>
        /// <returns>Connection string after adding terminal credentials</returns>
        private static string AddIntegratedSecurityBool(string strConnectionString)
        {
            // The method appends "true" when the input contains this literal with empty
            // credentials, and "false" otherwise, directly after the last character. For example,
            // "Data Source=srv;User ID=;Password=;" becomes "Data Source=srv;User
            // ID=;Password=;true", and "Data Source=srv;User ID=u;Password=p;" ends in "false".
            string s = "User ID=;Password=;";

            if (strConnectionString.Contains(s))
            {
                strConnectionString = strConnectionString + "true";
            }
            else
            {
                strConnectionString = strConnectionString + "false";
            }
            return strConnectionString;
        }

        #endregion [ Utility Methods ]

        private static SPSecurity.CodeToRunElevated m;

    }

}
