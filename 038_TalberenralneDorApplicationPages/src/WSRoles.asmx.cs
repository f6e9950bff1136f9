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

            DataSet dsetRole = ShuttleServices.GetRoles(pstrSiteUrl, pstrUserName, (EnuProductType)pintProductType);
            return dsetRole;
        }

        [WebMethod]
        public DataSet GetRole(string pstrSiteUrl, string pstrUserName)
        {

            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            
            DataSet dsetRole = ShuttleServices.GetRoles(pstrSiteUrl, pstrUserName, EnuProductType.ralneDor);
            return dsetRole;
        }

        [WebMethod]
        public DataSet GetShuttleReviewersBySiteUrl(string pstrSiteUrl, string pstrUserName)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);

            DataSet dsetRole = ShuttleServices.GetShuttleReviewers(pstrSiteUrl, pstrUserName);
            return dsetRole;
        }

        [WebMethod]
        public DataSet GetDataReviewersBySiteUrl(string pstrSiteUrl, string pstrUserName)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);

            DataSet dsetRole = ShuttleServices.GetDataReviewers(pstrSiteUrl, pstrUserName);
            return dsetRole;
        }

        [WebMethod]
        public DataSet GetQueryReviewersBySiteUrl(string pstrSiteUrl, string pstrUserName)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);

            DataSet dsetRole = ShuttleServices.GetQueryReviewers(pstrSiteUrl, pstrUserName);
            return dsetRole;
        }

        [WebMethod]
        public int GetUserIdByUserName(string pstrUserName, string pstrSiteUrl)
        {
            var user = SPCommonFunctions.GetSPUserFromName(pstrSiteUrl, pstrUserName);

            if (user == null)
            {
                pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            }

            int intUserID = Convert.ToInt32(ShuttleServices.GetUserIDByName(pstrUserName, pstrSiteUrl));
            return intUserID;
        }

        [WebMethod]
        public ArrayList CheckRoleByRoleID(int pintRoleID, string pstrUserName, string pstrSiteUrl)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);

            //-- Get the user locale.  
            uint lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

            if (this.Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(this.Context.Request.QueryString["CultureInfo"], out lngUserLocale))
                {
                    lngUserLocale = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
                }
            }
            ArrayList arrOffendingActions = ShuttleServices.CheckRoleByRoleId(pstrSiteUrl, pstrUserName, pintRoleID, lngUserLocale);
            return arrOffendingActions;
        }

        [WebMethod]
        public string GetUserNameByID(int pintUserID, string pstrSiteUrl)
        {
            string strUserName = ShuttleServices.GetUserNameByID(pintUserID, pstrSiteUrl);
            return strUserName;
        }

        [WebMethod]
        public DataSet GetUserHavingCredentialWithSpecificRole(string pstrSiteUrl, string pstrServerId, string pstrClientId, string pstrRoleDefinitionName)
        {
            DataSet dsetUsers = CentralServerRunnerCofig.GetUserHavingCredentialWithSpecificRole(pstrSiteUrl, pstrServerId, pstrClientId, pstrRoleDefinitionName);
            return dsetUsers;
        }
    }
}
