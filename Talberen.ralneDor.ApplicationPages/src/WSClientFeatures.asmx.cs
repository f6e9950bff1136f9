/*
 * Exposes three SOAP web methods. Each creates a new ShuttleServices, passes it the site URL and
 * any other arguments, and returns its DataSet or ArrayList as is.
 */
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.Services;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Clients bind to this XML namespace, so changing it changes the service contract.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WSClientFeatures : System.Web.Services.WebService
    {        
        /// <summary>
        /// To Get Client Features Value by Site Url
        /// </summary>
        /// <param name="pstrSiteURL">Site URL</param>
        /// <returns>return the dataset</returns>
        [WebMethod]
        public DataSet GetClientFeaturesValueBySite(string pstrSiteURL)
        {
            DataSet ds = null;
            ShuttleServices objSS = null;
            // Any exception is swallowed here, so the caller gets null instead of a SOAP fault.
            try
            {
                objSS = new ShuttleServices(); 
                ds = objSS.GetClientFeturesValuesBySite(pstrSiteURL);
            }
            catch
            {
                if (ds != null)
                {
                    ds.Dispose();
                }
            }
            return ds;
        }


        /// <summary>
        /// To Get system usage levels setting by sitelevel
        /// </summary>
        /// <param name="pstrSiteURL">pstrSiteURL</param>
        /// <param name="pintQuerySystemUsageLevel">pintQuerySystemUsageLevel</param>
        /// <returns></returns>

        [WebMethod]
        public ArrayList GetSystemUsageLevelSettings(string pstrSiteURL, int pintQuerySystemUsageLevel)
        {
            // The empty list is replaced by whatever the service returns. With no catch, an
            // exception reaches the client as a SOAP fault.
            ArrayList altResult = new ArrayList();
            ShuttleServices objSS = new ShuttleServices(); 
            altResult = objSS.GetSystemUsageLevelSettings(pstrSiteURL, pintQuerySystemUsageLevel);            
            return altResult;
        }
        /// <summary>
        /// To Get authorization table by site
        /// </summary>
        /// <param name="pstrSiteURL">pstrSiteURL</param>
        /// <returns></returns>

        [WebMethod]
        public DataSet GetAuthorizationTable(string pstrSiteURL)
        {
            // Errors here also propagate to the client as SOAP faults.
            ShuttleServices objSS = new ShuttleServices();
            return objSS.GetAuthorizationTable(pstrSiteURL);
        }



    }
}
