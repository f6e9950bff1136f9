/*
 * Exposes SAP server configuration and per-user SAP credentials as ASMX web methods. Work is
 * delegated to ShuttleServices, through new instances or static members, and to
 * SAPCredentialsManager. CheckServerType, AddSAPServer and DeleteSAPServer take a UI culture LCID
 * from the request's "CultureInfo" query value and fall back to the thread's UI culture. Adding
 * and deleting servers records who acted, preferring the SharePoint current user's login name over
 * the HTTP identity name. Credential methods resolve the user name against the site first.
 */
namespace Talberen.ralneDor.ApplicationPages
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.SessionState;
    using System.Web.Services;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
    using System.Threading;
    using Talberen.ralneDor.ApplicationPages.Common;

    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WSServer : System.Web.Services.WebService
    {
        [WebMethod]
        public DataSet CheckServerType(string pstrSiteUrl, string pstrSystemID, string pintClient)
        {
            uint UICultureInfo;
            // The thread's UI culture LCID is the default when the query string carries no usable
            // value.
            UICultureInfo = Convert.ToUInt32(Thread.CurrentThread.CurrentUICulture.LCID);

            // uint.TryParse sets the out value to 0 on failure, so the LCID must be restored
            // afterwards. For example, "?CultureInfo=1031" gives 1031. "?CultureInfo=abc" leaves 0
            // and is then reset to the thread LCID. No parameter keeps the thread LCID.
            if (Context.Request.QueryString["CultureInfo"] != null)
                if (uint.TryParse(Context.Request.QueryString["CultureInfo"], out UICultureInfo) == false)
                    UICultureInfo = ((UInt32)(Thread.CurrentThread.CurrentUICulture.LCID));
            ShuttleServices objShuttleServices = new ShuttleServices();

            return objShuttleServices.CheckServerType(pstrSiteUrl, pstrSystemID, pintClient, UICultureInfo);
        }

        [WebMethod]
        public bool IsServerProduction(string siteUrl, string systemID, string client)
        {
            // Static call; no ShuttleServices instance is needed for the production check.
            return ShuttleServices.CheckServerProduction(siteUrl, systemID, client);
        }

        [WebMethod]
        public bool IsServerNonProduction(string siteUrl, string systemID, string client)
        {
            // Also static. It is a separate call from IsServerProduction, not its negation
            // computed here.
            return ShuttleServices.CheckServerNonProduction(siteUrl, systemID, client);
        }

        [WebMethod]
        public bool ServerExistsForSite(string pstrSiteUrl, string pstrSystemID, string pstrClient)
        {
            ShuttleServices objShuttleServices = new ShuttleServices();

            return objShuttleServices.SAPApplicationServerExists(pstrSiteUrl, pstrSystemID, pstrClient);
        }

        [WebMethod]
        public DataSet GetSapServers(string pstrSiteUrl)
        {
            ShuttleServices objShuttleServices = new ShuttleServices();
            return objShuttleServices.GetSapServers(pstrSiteUrl);
        }

        [WebMethod]
        public bool SetSAPCredentials(string pstrSiteUrl, string pstrUserName, string pstrServerID, string pstrClient, string pstrConnectionString)
        {
            // The credentials are saved under the resolved account name, so later lookups must
            // resolve the name the same way to find them.
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            SAPCredentialsManager objSAPCredentialsManager = new SAPCredentialsManager();
            return objSAPCredentialsManager.SaveCredentials(pstrSiteUrl, pstrUserName, pstrServerID, pstrClient, pstrConnectionString);
        }

        [WebMethod]
        public bool SAPCredentialsExists(string pstrSiteUrl, string pstrUserName, string pstrServerID, string pstrClient)
        {
            // Resolves the name the same way as SetSAPCredentials so the existence check looks
            // under the same account form.
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            ShuttleServices objShuttleServices = new ShuttleServices();
            return objShuttleServices.SAPCredentialsExists(pstrSiteUrl, pstrUserName, pstrServerID, pstrClient);
        }

        [WebMethod]
        public bool UpdateSAPCredentials(string pstrSiteUrl, string pstrUserName, string pstrServerID, string pstrClient, string pstrConnectionString)
        {
            // Name resolution matches SetSAPCredentials so the update targets the record that was
            // saved.
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            ShuttleServices objShuttleServices = new ShuttleServices();
            return objShuttleServices.UpdateSAPCredentials(pstrSiteUrl, pstrUserName, pstrServerID, pstrClient, pstrConnectionString);
        }

        [WebMethod]
        public DataTable GetUserSapCredentials(string pstrSiteUrl, string pstrUserName)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            SAPCredentialsManager objSAPCredentialsManager = new SAPCredentialsManager();
            return objSAPCredentialsManager.GetUserSapCredentials(pstrSiteUrl, pstrUserName);
        }

        [WebMethod]
        public bool AddSAPServer(string pstrSiteUrl, DataTable pdtblServerDetails)
        {
            uint _UICultureInfo;
            // Same culture fallback as CheckServerType: a missing or unparsable "CultureInfo"
            // value leaves the thread's UI culture LCID.
            _UICultureInfo = Convert.ToUInt32(Thread.CurrentThread.CurrentUICulture.LCID);

            if (Context.Request.QueryString["CultureInfo"] != null)
                if (uint.TryParse(Context.Request.QueryString["CultureInfo"], out _UICultureInfo) == false)
                    _UICultureInfo = ((UInt32)(Thread.CurrentThread.CurrentUICulture.LCID));

            ShuttleServices objShuttleServices = new ShuttleServices();
            // The table must not already have a "ShuttleUserName" column, because Add throws on a
            // duplicate name. It must also have at least one row, because Rows[0] throws on an
            // empty table. Only the first row receives the user name; any other rows keep DBNull
            // in the new column.
            pdtblServerDetails.Columns.Add("ShuttleUserName", typeof(string));
            // The HTTP identity name is a fallback, overwritten below when a SharePoint user is
            // available.
            pdtblServerDetails.Rows[0]["ShuttleUserName"] = Context.User.Identity.Name;
            // Each link in the SPContext chain can be null outside a SharePoint request, so all
            // three are checked before reading LoginName.
            if (Microsoft.SharePoint.SPContext.Current != null && Microsoft.SharePoint.SPContext.Current.Web != null && Microsoft.SharePoint.SPContext.Current.Web.CurrentUser != null)
            {
                pdtblServerDetails.Rows[0]["ShuttleUserName"] = Microsoft.SharePoint.SPContext.Current.Web.CurrentUser.LoginName;
            }
            return objShuttleServices.AddSAPServerWithDetails(pstrSiteUrl, pdtblServerDetails, _UICultureInfo);
        }

        [WebMethod]
        public bool DeleteSAPServer(int pintSAPServerConfigId)
        {
            uint _UICultureInfo;
            // Same culture fallback as CheckServerType: a missing or unparsable "CultureInfo"
            // value leaves the thread's UI culture LCID.
            _UICultureInfo = Convert.ToUInt32(Thread.CurrentThread.CurrentUICulture.LCID);

            if (Context.Request.QueryString["CultureInfo"] != null)
                if (uint.TryParse(Context.Request.QueryString["CultureInfo"], out _UICultureInfo) == false)
                    _UICultureInfo = ((UInt32)(Thread.CurrentThread.CurrentUICulture.LCID));

            // Uses the same user choice as AddSAPServer: the HTTP identity name unless a
            // SharePoint current user is present.
            string userName = Context.User.Identity.Name;
            if (Microsoft.SharePoint.SPContext.Current != null && Microsoft.SharePoint.SPContext.Current.Web != null && Microsoft.SharePoint.SPContext.Current.Web.CurrentUser != null)
            {
                userName = Microsoft.SharePoint.SPContext.Current.Web.CurrentUser.LoginName;
            }
            // The server is identified only by its configuration id; no site URL is passed for the
            // delete.
            return ShuttleServices.DeleteSAPServer(pintSAPServerConfigId, userName, _UICultureInfo);
        }
    }
}
