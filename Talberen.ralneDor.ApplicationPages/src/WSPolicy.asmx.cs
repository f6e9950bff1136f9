/*
 * Exposes policy checks for a site as ASMX web methods that delegate to ShuttleServices. The
 * methods that take a user name first pass it through SPCommonFunctions.GetUserAccountName against
 * the site URL. They then choose a locale ID: the current thread's UI culture LCID, replaced by
 * the CultureInfo query string value when it parses as an unsigned integer. The resolved name and
 * locale are handed to a new ShuttleServices instance, and the DataSet it returns goes back to the
 * caller unchanged.
 */
using System.Web.Services;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using System.Data;
using System.Collections;
using Microsoft.SharePoint;

namespace Talberen.ralneDor.ApplicationPages
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WSPolicy : System.Web.Services.WebService
    {
        [WebMethod]
        public ArrayList CheckPolicy(string pstrSiteURL,string pstrUserName, string pstrServerName, string pstrClient,
            string pstrServerType,string pstrTCode)
        {
            return new ArrayList();
        }

        [WebMethod]
        public DataSet CanExecuteAction1(string pstrSiteURL, string pstrUserName, string pstrServerName,
            string pstrClient, string pstrTCode, int pintFileStatus, int pintDataReviewProcess,
            int pintScriptStatus, int pintFileType, int pintUserRoleOnFile)
        {

            // The caller's name is replaced by the account name resolved against pstrSiteURL
            // before any check is made.
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteURL);

            //-- Get the user locale.  
            uint lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

            // TryParse sets the out value to 0 when it fails, which is why the culture LCID is
            // assigned again inside. Example: CultureInfo=1031 gives 1031, while CultureInfo=abc
            // or -5 fails and falls back to the thread's LCID.
            if (this.Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(this.Context.Request.QueryString["CultureInfo"], out lngUserLocale))
                {
                    lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
                }
            }
            //--  Detecting offending actions. 
            DataSet dstOffendingActions = new DataSet();
            ShuttleServices objShuttleServices = new ShuttleServices();

            // The arguments are positional, so their order must match the parameter list of
            // ShuttleServices.CanExecuteAction, with the locale last.
            dstOffendingActions = objShuttleServices.CanExecuteAction(pstrSiteURL, pstrUserName, pstrServerName,
                pstrClient,pstrTCode,pintFileStatus, pintDataReviewProcess,
                pintScriptStatus, pintFileType, pintUserRoleOnFile, lngUserLocale);
            return dstOffendingActions;
        }

        /// <summary>
        /// Same as GetUserDetailBySiteByProductType, but with the product type fixed to
        /// EnuProductType.ralneDor.
        /// </summary>
        [WebMethod]
        public DataSet GetUserDetailBySite(string pstrSiteURL, string pstrUserName)
        {

            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteURL);

            //-- Get the user locale.  
            uint lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

            if (this.Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(this.Context.Request.QueryString["CultureInfo"], out lngUserLocale))
                {
                    lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
                }
            }
            DataSet dstOffendingActions = new DataSet();
            ShuttleServices objShuttleServices = new ShuttleServices();

            dstOffendingActions = objShuttleServices.GetUserDetailBySite(pstrSiteURL, pstrUserName, EnuProductType.ralneDor, lngUserLocale);
            return dstOffendingActions;
        }

        [WebMethod]
        public DataSet GetUserDetailBySiteByProductType(string pstrSiteURL, string pstrUserName,int pintProductType)
        {

            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteURL);

            //-- Get the user locale.  
            uint lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

            if (this.Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(this.Context.Request.QueryString["CultureInfo"], out lngUserLocale))
                {
                    lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
                }
            }
            DataSet dstOffendingActions = new DataSet();
            ShuttleServices objShuttleServices = new ShuttleServices();

            // The integer is cast to EnuProductType with no range check, because a C# enum cast
            // also accepts values that match no named member.
            dstOffendingActions = objShuttleServices.GetUserDetailBySite(pstrSiteURL, pstrUserName, (EnuProductType)pintProductType, lngUserLocale);
            return dstOffendingActions;
        }

        /// <summary>
        /// Checks actions for a query run. The usage level, file status, user role and tables used
        /// are passed in place of the pstrTCode, review and script fields that CanExecuteAction1
        /// takes.
        /// </summary>
        [WebMethod]
        public DataSet CanExecuteAction_Qs(string pstrSiteURL, string pstrUserName, string pstrServerName,
           string pstrClient, int pintQuerySystemUsageLevel, int pintFileStatus, int pintUserRoleOnFile, string pstrTablesUsed)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteURL);

            //-- Get the user locale.  
            uint lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

            if (this.Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(this.Context.Request.QueryString["CultureInfo"], out lngUserLocale))
                {
                    lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
                }
            }
            //--  Detecting offending actions. 
            DataSet dstOffendingActions = new DataSet();
            ShuttleServices objShuttleServices = new ShuttleServices();

            dstOffendingActions = objShuttleServices.CanExecuteAction_Qs(pstrSiteURL, pstrUserName, pstrServerName,
                pstrClient, pintQuerySystemUsageLevel, pintFileStatus, pintUserRoleOnFile, pstrTablesUsed, lngUserLocale);
            return dstOffendingActions;
        }
    }
}
