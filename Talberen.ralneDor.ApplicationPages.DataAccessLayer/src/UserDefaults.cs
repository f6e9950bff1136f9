/*
 * Stores and reads a user's defaults for one product as an XML-serialized DataTable in the web's
 * property bag, under a key built from the product and the user name. SaveUserDefaults writes the
 * whole table over any earlier value, and GetUserDefaults rebuilds it and wraps it in a new
 * DataSet. Both open the web under elevated privileges.
 */
using System.Data;
using System.IO;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// A user's default library per file type for one product: a one-row table with a column per
    /// file type, kept as XML in the site's property bag.
    /// </summary>
    public static class UserDefaults
    {
        /// <summary>
        /// The user name is lowered invariantly, so "DOMAIN\Ann" and "domain\ann" share a key; for
        /// product value 2 the key is "UserDefaults_2_domain\ann".
        /// </summary>
        private static string GetKey(string pstrUserName, EnuProductType penuProductType)
        {
            return "UserDefaults_" + (int)penuProductType + "_" + pstrUserName.ToLowerInvariant();
        }

        public static void SaveUserDefaults(string pstrUserName, string pstrSiteUrl, DataTable pdtblUserDefaults, EnuProductType penuProductType)
        {
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName + ",pstrSiteUrl: " + pstrSiteUrl + ",penuProductType: " + penuProductType);
            // Works on a copy so the caller's table keeps its own name. WriteXml needs a table
            // name, and the fixed name matches the one GetUserDefaults reads into.
            DataTable dtblCopy = pdtblUserDefaults.Copy();
            dtblCopy.TableName = "UserDefaults";
            StringWriter objWriter = new StringWriter();
            // WriteSchema puts the column definitions into the XML, so ReadXml can rebuild the
            // columns on an empty table.
            dtblCopy.WriteXml(objWriter, XmlWriteMode.WriteSchema);
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        objWeb.AllowUnsafeUpdates = true;
                        objWeb.Properties[GetKey(pstrUserName, penuProductType)] = objWriter.ToString();
                        objWeb.Properties.Update();
                        objWeb.AllowUnsafeUpdates = false;
                    }
                }
            });
        }

        /// <summary>The saved defaults as the first table; a row without columns when none are saved.</summary>
        public static DataSet GetUserDefaults(string pstrUserName, string pstrSiteUrl, EnuProductType penuProductType)
        {
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName + ",pstrSiteUrl: " + pstrSiteUrl + ",penuProductType: " + penuProductType);
            string strXml = null;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        strXml = objWeb.Properties[GetKey(pstrUserName, penuProductType)];
                    }
                }
            });
            DataTable dtblDefaults = new DataTable("UserDefaults");
            // When nothing is stored, one empty row is returned so callers can read Rows[0]
            // without checking the count. That row has no columns, so looking up a column by name
            // on it throws.
            if (string.IsNullOrEmpty(strXml))
                dtblDefaults.Rows.Add(dtblDefaults.NewRow());
            else
                dtblDefaults.ReadXml(new StringReader(strXml));
            DataSet dsetDefaults = new DataSet();
            dsetDefaults.Tables.Add(dtblDefaults);
            return dsetDefaults;
        }
    }
}
