/*
 * Serves site configuration, preferences, user defaults and server runner settings as ASMX web
 * methods. Most methods forward the site URL to ShuttleServices and return its result, turning
 * some results into strings with ToString. User name arguments are resolved with
 * SPCommonFunctions.GetUserAccountName first. The server runner methods wrap the returned
 * DataTable in a new DataSet.
 */
using System;
using System.Web.Services;
using Talberen.ralneDor.ApplicationPages.Common;
using System.Data;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Microsoft.SharePoint;

namespace Talberen.ralneDor.ApplicationPages
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WSSiteConfiguration : System.Web.Services.WebService
    {
        [WebMethod]
        public DataSet GetSiteConfiguration(string pstrSiteUrl)
        {
            return ShuttleServices.GetSiteConfiguration(pstrSiteUrl);
        }

        [WebMethod]
        public string GetConfigurationValue(string key)
        {
            // A missing key yields an empty string rather than null, so callers can test for
            // string.Empty.
            if (ConfigurationSettings.AppSettings[key] != null)
            {
                return ConfigurationSettings.AppSettings[key].ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        [WebMethod]
        public DataSet GetSitePrefrences(string pstrSiteUrl)
        {
            // Same as GetSitePrefrencesByProductType with EnuProductType.ralneDor, and that method
            // casts any integer to the enum whether or not it matches a member.
            return ShuttleServices.GetSitePrefrences(pstrSiteUrl, EnuProductType.ralneDor);
        }

        [WebMethod]
        public DataSet GetSitePrefrencesByProductType(string pstrSiteUrl, int pintProductID)
        {
            return ShuttleServices.GetSitePrefrences(pstrSiteUrl, (EnuProductType)pintProductID);
        }

        [WebMethod]
        public DataSet GetReviewProcessList(string pstrSiteUrl)
        {
            return ShuttleServices.GetReviewProcessList(pstrSiteUrl);
        }

        [WebMethod]
        public DataSet GetSystemUsageLevelsList(string pstrSiteUrl)
        {
            return ShuttleServices.GetSystemUsageLevelsList(pstrSiteUrl);
        }

        [WebMethod]
        public string GetTxrApprovalSitePrefrences(string pstrSiteUrl)
        {
            return ShuttleServices.GetTxrApprovalSitePrefrences(pstrSiteUrl).ToString();
        }

        [WebMethod]
        public string GetWorkFlowPackageApprovalPrefrence(string pstrSiteUrl)
        {
            bool isWorkFlowPackageApprovalOn = false;
            // The setting defaults to false when WorkflowPackageApproval does not exist for the
            // site, and otherwise its value goes through Convert.ToBoolean. The result is returned
            // as "True" or "False".
            var siteLevelConfiguration = new SiteLevelConfiguration(pstrSiteUrl, "WorkflowPackageApproval");
            if (siteLevelConfiguration.Exists)
            {
                isWorkFlowPackageApprovalOn = Convert.ToBoolean(siteLevelConfiguration.Value);
            }

            return isWorkFlowPackageApprovalOn.ToString();
        }

        [WebMethod]
        public string GetQsqApprovalSitePrefrences(string pstrSiteUrl)
        {
            return ShuttleServices.GetQsqApprovalSitePrefrences(pstrSiteUrl).ToString();
        }

        [WebMethod]
        public DataSet GetUserDefaults(string pstrUserName, string pstrSiteUrl, int pintProductType)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl); 
            
            return ShuttleServices.GetUserDefaults(pstrUserName, pstrSiteUrl, pintProductType);
        }

        [WebMethod]
        public void SaveUserDefaults(string pstrUserName, string pstrSiteUrl, DataSet pdsetUserDefaults, int pintProductType)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            // Only the first table of the sent DataSet is saved, so the caller must send at least
            // one table; an empty DataSet makes Tables[0] throw.
            ShuttleServices.SaveUserDefaults(pstrUserName, pstrSiteUrl, pdsetUserDefaults.Tables[0], pintProductType);
        }

        [WebMethod]
        public DataSet GetServerRunnerConfiguration(string pstrSiteUrl)
        {
            ShuttleServices shuttleServices = new ShuttleServices();

            DataTable dtServerConfig = shuttleServices.GetServerRunnerConfiguration(pstrSiteUrl);
            DataSet dsetServerConfig = new DataSet();
            if (dtServerConfig != null)
            {
                // A DataTable can belong to only one DataSet, so a copy is added. A null result
                // gives an empty DataSet with no tables instead of null.
                dsetServerConfig.Tables.Add(dtServerConfig.Copy());
            }
            return dsetServerConfig;
        }

        [WebMethod]
        public DataSet GetServerRunnerConfigurationForQuery(string pstrSiteUrl)
        {
            ShuttleServices shuttleServices = new ShuttleServices();

            // Wraps the result the same way as GetServerRunnerConfiguration, but for the query
            // server runner settings.
            DataTable dtServerConfig = shuttleServices.GetServerRunnerForQueryConfiguration(pstrSiteUrl);
            DataSet dsetServerConfig = new DataSet();
            if (dtServerConfig != null)
            {
                dsetServerConfig.Tables.Add(dtServerConfig.Copy());
            }
            return dsetServerConfig;
        }

      
        [WebMethod]
        public SpListAccountSettingReturn  GetSPListAccountSetting(string pstrSiteUrl)
        {
            ShuttleServices shuttleServices = new ShuttleServices();

            // Returns the service's SpListAccountSettingReturn object directly, with no DataSet
            // wrapping.
            SpListAccountSettingReturn dtSplistconfig = shuttleServices.GetSPListAccountSetting(pstrSiteUrl);
         
            return dtSplistconfig;
        }
    }
}
