/*
 * Exposes SharePoint document operations as ASMX web methods. Most methods build a fresh
 * ShuttleServices or WorkflowManager for each call and hand back its result, so calls share no
 * state. Methods that take a user name first resolve it against the site with
 * SPCommonFunctions.GetUserAccountName and pass on only the resolved form.
 */
namespace Talberen.ralneDor.ApplicationPages
{
    using System.Data;
    using System.Web;
    using System.Web.Services;
    using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
    using System.Xml;
    using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
    using Talberen.ralneDor.ApplicationPages.Common;

    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WSFiles : System.Web.Services.WebService
    {
        [WebMethod]
        public bool SaveUploadedFileAccessInformation(string pstrSiteURL, string pstrFileURL)
        {
            bool blnReturn = false;
            blnReturn = true;
            return blnReturn;
        }

        [WebMethod]
        public bool UpdateUploadedFileAccessInformation(string pstrSiteURL, string pstrUserName, string pstrFileURL,
            bool pblnCanCheckOut, bool pblnIsFileCheckedOut)
        {
            bool blnReturn = true;
            // Resolves the caller-supplied name before the list item lookup, so the update below
            // receives the site's account name rather than the raw string.
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteURL);

            Microsoft.SharePoint.SPListItem SPListItem = SPCommonFunctions.GetSPListItem(pstrSiteURL, pstrFileURL);
            // Items whose content type is named "DataDictionaryDoc" skip the access-information
            // update and still report true. A null item (file not found) does not short-circuit,
            // so the update still runs for it.
            if (SPListItem != null && SPListItem.ContentType.Name == "DataDictionaryDoc")
                return blnReturn;

            // The call's result is not inspected; this method reports true whenever the update
            // returns without throwing.
            ShuttleServices objShuttleServices = new ShuttleServices();
            objShuttleServices.UpdateUploaedFileAccessInformation(pstrSiteURL,
                pstrUserName,
                pstrFileURL,
                pblnCanCheckOut,
                pblnIsFileCheckedOut);
            return blnReturn;
        }

        [WebMethod]
        public bool DeleteUploadedFileAccessInformation(string pstrSiteURL, string pstrFileURL)
        {
            bool blnReturn = false;
            blnReturn = true;
            return blnReturn;
        }

        [WebMethod]
        public bool IsFileCheckedOut(string pstrSiteURL, string pstrFileURL, string pstrUserName)
        {
            bool blnReturn = false;

            // The check receives the resolved account name, not the caller's raw string.
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteURL);

            ShuttleServices objShuttleServices = new ShuttleServices();
            // The result comes straight from IsFileCheckedOutByUser; the initial false is only
            // kept if that call returns false.
            blnReturn = objShuttleServices.IsFileCheckedOutByUser(pstrSiteURL, pstrFileURL, pstrUserName);
            return blnReturn;
        }

        [WebMethod]
        public DataTable GetFileMataInfo(string pstrSiteURL, string pstrFileURL)
        {
            ShuttleServices objShuttleServices = new ShuttleServices();
            return objShuttleServices.GetFileMataInfo(pstrSiteURL, pstrFileURL);
        }

        [WebMethod]
        public XmlNode GetFileList(string pstrlistName, string pstrFolderUrl, string pstrSiteUrl)
        {
            ShuttleServices objShuttleServices = new ShuttleServices();
            return objShuttleServices.GetFileList(pstrlistName, pstrFolderUrl, pstrSiteUrl);
        }

        [WebMethod]
        public DataTable GetDoclib(string pstrSiteUrl)
        {
            ShuttleServices objShuttleServices = new ShuttleServices();
            return objShuttleServices.GetDocLibList(pstrSiteUrl);
        }

        [WebMethod]
        public DataTable GetTasksList(string pstrSiteUrl, string pstrUserName)
        {
            // The user name is resolved here because GetTaskListForCurrentUser filters tasks by
            // the name it is given, not by the request's identity.
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            WorkflowManager objWKManager = new WorkflowManager();
            return objWKManager.GetTaskListForCurrentUser(pstrSiteUrl, pstrUserName);
        }
    }
}
