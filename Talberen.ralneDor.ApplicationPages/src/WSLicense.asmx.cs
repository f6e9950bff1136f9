using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Web.Services.Configuration;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Web.Services.Discovery;
using System.Xml.Serialization;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Microsoft.SharePoint;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Every license method maps the user name through GetUserAccountName first. All except
    /// ShuttleUserExists, SiteExists and UrlOrFolderExist catch every exception and answer false or
    /// null, so a client cannot tell a failure from a negative answer.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    /// <summary>
    /// Class provides web api to be used by ralneDor product.
    /// </summary>
    public class WSLicense : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns data set containing values server version, user exists, user is admin, maximum connections and no. connections already used.
        /// </summary>
        /// <param name="pstrUserName">User's name.</param>
        /// <param name="pintProductID">product Id enumerator id{Full, Customer,CustomerReadOnly}.</param>
        /// <param name="pstrSiteUrl">site url.</param>
        /// <returns>data set containing values server version, user exists, user is admin, maximum connections and no. connections already used.</returns>
        [WebMethod]
        public DataSet ShuttleUserExists(string pstrUserName, int pintProductID, string pstrSiteUrl,int ralneDorLibVersion)
        {
            // The locale defaults to the current UI culture. A CultureInfo query-string value that
            // parses as an unsigned integer overrides it.
            uint uiLocaleID = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            // Unlike the other methods, this one takes the site URL from the caller, not from
            // SPContext.
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);

            if (Context.Request.QueryString["CultureInfo"] != null)
            {
                // TryParse sets the out value to 0 on failure, so the default has to be restored
                // here.
                if (!uint.TryParse(Context.Request.QueryString["CultureInfo"], out uiLocaleID))
                {
                    uiLocaleID = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
                }
            }

            DataSet dst = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.ShuttleUserExists(pstrUserName,
                pintProductID, pstrSiteUrl, uiLocaleID);
            // Callers sending 0 get serverversion replaced with a fixed value. This needs at least
            // one row in the first table, and nothing in this method catches the exception when
            // that row is absent.
            if (ralneDorLibVersion == 0)
            {
                dst.Tables[0].Rows[0]["serverversion"] = "10.4";
            }
            return dst;

        }

        /// <summary>
        /// Returns true if user is checked out already else false.
        /// </summary>
        /// <param name="pstrUserName">User's name.</param>
        /// <param name="pintProductID">product Id enumerator id{Full, Customer,CustomerReadOnly}.</param>
        /// <returns>true if user is checked out already else false.</returns>
        [WebMethod]
        public bool IsCheckOut(string pstrUserName, int pintProductID)
        {
            string siteUri = string.Empty;
            // siteUri stays empty when there is no context web or no signed-in user, and that
            // empty URL is passed on.
            if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
            {
                siteUri = SPContext.Current.Web.Url;
            }
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, siteUri);

            bool bValue = false;
            try
            {
                // The request's host address identifies the client here. The V104 methods take a
                // caller-supplied system id instead.
                string ipAddress = Context.Request.UserHostAddress.ToString();
                bValue = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.IsCheckOut(pstrUserName, pintProductID, ipAddress);
            }
            catch
            {
                // Any exception is reported as not checked out.
                bValue = false;
            }
            return bValue;
        }

        /// <summary>
        /// Returns true if user is checked out already else false.
        /// </summary>
        /// <param name="pstrUserName">User's name.</param>
        /// <param name="pintProductID">product Id enumerator id{Full, Customer,CustomerReadOnly}.</param>
        /// <param name="pstrSystemID">system id where product is being used {desktop, citrix terminal}.</param>
        /// <returns>true if user is checked out already else false.</returns>
        [WebMethod]
        public bool IsCheckOutV104(string pstrUserName, int pintProductID, string pstrSystemID)
        {
            string siteUri = string.Empty;
            if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
            {
                siteUri = SPContext.Current.Web.Url;
            }
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, siteUri);

            bool bValue = false;
            try
            {
                // The system id goes into the same parameter that IsCheckOut fills with the IP
                // address, so both forms share one lookup.
                bValue = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.IsCheckOut(pstrUserName, pintProductID, pstrSystemID);
            }
            catch
            {
                bValue = false;
            }
            return bValue;
        }


        /// <summary>
        /// Api to be called when 10.3 clients calls CheckOut to maintain backward comaptibility.
        /// </summary>
        [WebMethod]
        public bool CheckOutV103(string pstrUserName, int pintProductID,string pstrClientVersion)
        {
            bool bValue = false;
            string siteUrl = string.Empty;
            if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
            {
                siteUrl = SPContext.Current.Web.Url;
            }
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, siteUrl);

            try
            {
                // This works like CheckOut but forwards the client version string supplied by the
                // caller.
                string ipAddress = Context.Request.UserHostAddress.ToString();
                bValue = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.CheckOut(pstrUserName, pintProductID, pstrClientVersion, ipAddress);
            }
            catch
            {
                bValue = false;
            }
            return bValue;
        }

        /// <summary>
        /// Returns true if user is checked out successfully else false.
        /// </summary>
        /// <param name="pstrUserName">User's name.</param>
        /// <param name="pintProductID">product Id enumerator id{Full, Customer,CustomerReadOnly}.</param>
        /// <returns>true if user is checked out successfully else false.</returns>
        [WebMethod]
        public bool CheckOut(string pstrUserName, int pintProductID)
        {
            string siteUri = string.Empty;
            if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
            {
                siteUri = SPContext.Current.Web.Url;
            }
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, siteUri);

            bool bValue = false;
            try
            {
                string ipAddress = Context.Request.UserHostAddress.ToString();
                // No client version is known for this call, so an empty string is passed.
                bValue = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.CheckOut(pstrUserName, pintProductID, "", ipAddress);
            }
            catch
            {
                bValue = false;
            }
            return bValue;
        }

        /// <summary>
        /// Returns true if user is checked out successfully else false.
        /// </summary>
        /// <param name="pstrUserName">User's name.</param>
        /// <param name="pintProductID">product Id enumerator id{Full, Customer,CustomerReadOnly}.</param>
        /// <param name="pstrClientVersion">version of shuttle client being used to check out.</param>
        /// <param name="pstrSystemID">system id where product is being used {desktop, citrix terminal}.</param>
        /// <returns>true if user is checked out successfully else false.</returns>
        [WebMethod]
        public bool CheckOutV104(string pstrUserName, int pintProductID, string pstrClientVersion, string pstrSystemID)
        {
            string siteUri = string.Empty;
            if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
            {
                siteUri = SPContext.Current.Web.Url;
            }
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, siteUri);

            bool bValue = false;
            try
            {
                // This path never reads the request address; the system id identifies the client.
                bValue = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.CheckOutV104(pstrUserName, pintProductID, pstrClientVersion, pstrSystemID);
            }
            catch
            {
                bValue = false;
            }
            return bValue;
        }

        /// <summary>
        /// Returns true if user is checked in already else false.
        /// </summary>
        /// <param name="pstrUserName">User's name.</param>
        /// <param name="pintProductID">product Id enumerator id{Full, Customer,CustomerReadOnly}.</param>
        /// <returns>true if user is checked in already else false.</returns>
        [WebMethod]
        public bool CheckIn(string pstrUserName, int pintProductID)
        {
            bool bValue = false;
            string siteUri = string.Empty;
            if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
            {
                siteUri = SPContext.Current.Web.Url;
            }
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, siteUri);
            try
            {
                string ipAddress = Context.Request.UserHostAddress.ToString();
                bValue = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.CheckIn(pstrUserName, pintProductID, ipAddress);
            }
            catch
            {
                // A failure is reported as false, the same answer as a user who is not checked in.
                bValue = false;
            }
            return bValue;
        }

        /// <summary>
        /// Returns true if user is checked in already else false.
        /// </summary>
        /// <param name="pstrUserName">User's name.</param>
        /// <param name="pintProductID">product Id enumerator id{Full, Customer,CustomerReadOnly}.</param>
        /// <param name="pstrSystemID">system id where product is being used {desktop, citrix terminal}.</param>
        /// <returns>true if user is checked in already else false.</returns>
        [WebMethod]
        public bool CheckInV104(string pstrUserName, int pintProductID, string pstrSystemID)
        {
            string siteUri = string.Empty;
            if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
            {
                siteUri = SPContext.Current.Web.Url;
            }
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, siteUri);

            bool bValue = false;
            try
            {
                bValue = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.CheckInV104(pstrUserName, pintProductID, pstrSystemID);
            }
            catch
            {
                // A failure is reported as false.
                bValue = false;
            }
            return bValue;
        }

        /// <summary>
        /// Returns information on whether a site exists at the given site URL.
        /// </summary>
        /// <param name="pstrSiteUrl">site url.</param>
        /// <returns>information on whether a site exists at the given site URL.</returns>
        [WebMethod]
        public ArrayList SiteExists(string pstrSiteUrl)
        {
            uint uiLocaleID = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            if (Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(Context.Request.QueryString["CultureInfo"], out uiLocaleID))
                {
                    uiLocaleID = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
                }
            }

            // Exceptions from the lookup are not caught and reach the client.
            return Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.SiteExists(pstrSiteUrl,uiLocaleID);
        }

        /// <summary>
        /// Return true if site url exists in site content else false.
        /// </summary>
        /// <param name="pstrUrl">site url to be checked for existence.</param>
        /// <returns>true if site url exists in site content else false.</returns>
        [WebMethod]
        public bool UrlOrFolderExist(string pstrUrl)
        {
            Logger.Debug("UrlOrFolderExist Started: pstrUrl: " + pstrUrl);

            // This needs a SharePoint context; there is no null check or catch here.
            SPWeb spWeb = SPContext.Current.Web;
            // GetFolder returns a folder object even for a missing path, so Exists gives the
            // answer.
            SPFolder spFolder = spWeb.GetFolder(pstrUrl);

            Logger.Debug("UrlOrFolderExist Success: exist: " + spFolder.Exists);

            return spFolder.Exists;
        }

        /// <summary>
        /// Returns arraylist containing true in arrayitem[0], Client Count in arrayitem[1], Server Count in arrayitem[2], productid is in arrayitem[3].
        /// </summary>
        /// <param name="pstrUserName">User's name.</param>
        /// <param name="pintProductID">product Id enumerator id{Full, Customer,CustomerReadOnly}.</param>
        /// <returns>arraylist containing true in arrayitem[0], Client Count in arrayitem[1], Server Count in arrayitem[2], productid is in arrayitem[3].</returns>
        [WebMethod]
        public ArrayList CheckConnection(string pstrUserName, int pintProductID)
        {
            string siteUri = string.Empty;
            if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
            {
                siteUri = SPContext.Current.Web.Url;
            }
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, siteUri);

            // al stays null when the lookup throws, because the catch is empty. Clients must
            // handle a null list.
            ArrayList al = null;
            try
            {
                string ipAddress = Context.Request.UserHostAddress.ToString();
                // Locale resolution sits inside the try here, so its failures also yield null.
                uint uiLocaleID = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
                if (Context.Request.QueryString["CultureInfo"] != null)
                {
                    if (!uint.TryParse(Context.Request.QueryString["CultureInfo"], out uiLocaleID))
                    {
                        uiLocaleID = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
                    }
                }
                al = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.CheckConnection(pstrUserName, pintProductID, ipAddress,uiLocaleID);
            }
            catch
            {
            }
            return al;
        }

        /// <summary>
        /// Returns arraylist containing true in arrayitem[0], Client Count in arrayitem[1], Server Count in arrayitem[2], productid is in arrayitem[3].
        /// </summary>
        /// <param name="pstrUserName">User's name.</param>
        /// <param name="pintProductID">product Id enumerator id{Full, Customer,CustomerReadOnly}.</param>
        /// <param name="pstrSystemID">system id where product is being used {desktop, citrix terminal}.</param>
        /// <returns>arraylist containing true in arrayitem[0], Client Count in arrayitem[1], Server Count in arrayitem[2], productid is in arrayitem[3].</returns>
        [WebMethod]
        public ArrayList CheckConnectionV104(string pstrUserName, int pintProductID, string pstrSystemID)
        {
            string siteUri = string.Empty;
            if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
            {
                siteUri = SPContext.Current.Web.Url;
            }
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, siteUri);

            ArrayList al = null;
            try
            {
                // As in CheckConnection, any failure, including locale resolution, leaves the
                // result null.
                uint uiLocaleID = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
                if (Context.Request.QueryString["CultureInfo"] != null)
                {
                    if (!uint.TryParse(Context.Request.QueryString["CultureInfo"], out uiLocaleID))
                    {
                        uiLocaleID = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;
                    }
                }
                al = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.CheckConnectionV104(pstrUserName, pintProductID, pstrSystemID, uiLocaleID);
            }
            catch
            {
            }
            return al;
        }

    }
}
