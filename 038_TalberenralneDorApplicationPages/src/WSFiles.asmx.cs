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
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteURL);

            Microsoft.SharePoint.SPListItem SPListItem = SPCommonFunctions.GetSPListItem(pstrSiteURL, pstrFileURL);
            if (SPListItem != null && SPListItem.ContentType.Name == "DataDictionaryDoc")
                return blnReturn;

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

            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteURL);

            ShuttleServices objShuttleServices = new ShuttleServices();
            blnReturn = objShuttleServices.IsFileCheckedOutByUser(pstrSiteURL, pstrFileURL, pstrUserName);
            return blnReturn;
        }

        [WebMethod]
        public DataTable GetFileMataInfo(string pstrSiteURL, string pstrFileURL)
        {
            ShuttleServices objShuttleServices = new ShuttleServices();
            DataTable dt = objShuttleServices.GetFileMataInfo(pstrSiteURL, pstrFileURL);
            return dt;
        }

        [WebMethod]
        public XmlNode GetFileList(string pstrlistName, string pstrFolderUrl, string pstrSiteUrl)
        {
            ShuttleServices objShuttleServices = new ShuttleServices();
            XmlNode xn = objShuttleServices.GetFileList(pstrlistName, pstrFolderUrl, pstrSiteUrl);
            return xn;
        }

        [WebMethod]
        public DataTable GetDoclib(string pstrSiteUrl)
        {
            ShuttleServices objShuttleServices = new ShuttleServices();
            DataTable dtReturn = objShuttleServices.GetDocLibList(pstrSiteUrl);
            return dtReturn;
        }

        [WebMethod]
        public DataTable GetTasksList(string pstrSiteUrl, string pstrUserName)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            WorkflowManager objWKManager = new WorkflowManager();
            DataTable dt = objWKManager.GetTaskListForCurrentUser(pstrSiteUrl, pstrUserName);
            return dt;
        }
    }
}
