/*
 * Answers role and user lookups for a site as ASMX web methods that call static ShuttleServices
 * and CentralServerRunnerCofig members. Most methods first map the given user name to an account
 * name with SPCommonFunctions.GetUserAccountName. GetUserNameByID and
 * GetUserHavingCredentialWithSpecificRole pass their arguments through as given.
 */
using System.Web.Services;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using System.Data;
using System.Collections;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using System;

namespace Talberen.ralneDor.ApplicationPages
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WSRoles : System.Web.Services.WebService
    {
        [WebMethod]
        public DataSet GetRoleByProductType(string pstrSiteUrl, string pstrUserName, int pintProductType)
        {

            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);

            // Any integer casts to EnuProductType, since enum casts are not range-checked.
            return ShuttleServices.GetRoles(pstrSiteUrl, pstrUserName, (EnuProductType)pintProductType);
        }

        [WebMethod]
        public DataSet GetRole(string pstrSiteUrl, string pstrUserName)
        {

            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            
            // Fixes the product type to EnuProductType.ralneDor and otherwise matches
            // GetRoleByProductType.
            return ShuttleServices.GetRoles(pstrSiteUrl, pstrUserName, EnuProductType.ralneDor);
        }

        [WebMethod]
        public DataSet GetShuttleReviewersBySiteUrl(string pstrSiteUrl, string pstrUserName)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);

            return ShuttleServices.GetShuttleReviewers(pstrSiteUrl, pstrUserName);
        }

        [WebMethod]
        public DataSet GetDataReviewersBySiteUrl(string pstrSiteUrl, string pstrUserName)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);

            return ShuttleServices.GetDataReviewers(pstrSiteUrl, pstrUserName);
        }

        [WebMethod]
        public DataSet GetQueryReviewersBySiteUrl(string pstrSiteUrl, string pstrUserName)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);

            return ShuttleServices.GetQueryReviewers(pstrSiteUrl, pstrUserName);
        }

        /// <summary>
        /// Takes the user name before the site URL, the reverse of most methods in this class, and
        /// passes them in that same order to ShuttleServices.GetUserIDByName.
        /// </summary>
        [WebMethod]
        public int GetUserIdByUserName(string pstrUserName, string pstrSiteUrl)
        {
            // The name is first tried as given, and only when no SPUser is found is it replaced by
            // the resolved account name. A name that already matches a site user is therefore
            // looked up unchanged.
            var user = SPCommonFunctions.GetSPUserFromName(pstrSiteUrl, pstrUserName);

            if (user == null)
            {
                pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            }

            return Convert.ToInt32(ShuttleServices.GetUserIDByName(pstrUserName, pstrSiteUrl));
        }

        [WebMethod]
        public ArrayList CheckRoleByRoleID(int pintRoleID, string pstrUserName, string pstrSiteUrl)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);

            //-- Get the user locale.  
            uint lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

            // A CultureInfo query value that fails to parse as uint leaves 0 in the out variable,
            // so the thread's UI culture LCID is set again.
            if (this.Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(this.Context.Request.QueryString["CultureInfo"], out lngUserLocale))
                {
                    lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
                }
            }
            // The role ID and locale go to ShuttleServices.CheckRoleByRoleId, and its ArrayList is
            // returned as is.
            return ShuttleServices.CheckRoleByRoleId(pstrSiteUrl, pstrUserName, pintRoleID, lngUserLocale);
        }

        [WebMethod]
        public string GetUserNameByID(int pintUserID, string pstrSiteUrl)
        {
            return ShuttleServices.GetUserNameByID(pintUserID, pstrSiteUrl);
        }

        [WebMethod]
        public DataSet GetUserHavingCredentialWithSpecificRole(string pstrSiteUrl, string pstrServerId, string pstrClientId, string pstrRoleDefinitionName)
        {
            return CentralServerRunnerCofig.GetUserHavingCredentialWithSpecificRole(pstrSiteUrl, pstrServerId, pstrClientId, pstrRoleDefinitionName);
        }
    }
}
