/*
 * Lets a user schedule a file to run later on a SAP server. On the first request, OnLoad resolves
 * the file URL from either a file and list GUID pair or the fileURL query value, and keeps it in
 * ViewState. Unless the item already has a RunDateTime, it then fills the server list and defaults
 * the start date to now. BtnCompleteTask_Click parses the chosen server, asks ScheduledJobService
 * whether role and policy allow the run, writes the run details to the list item and queues a
 * pending timer job. Success and cancel both check chkTaskComplete, and failures show text in
 * lblMessage.
 */
using System;
using System.Collections;
using System.Linq.Expressions;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;
using WsftDataTable = System.Data.DataTable;

using System.Linq;


namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// This is the class RunLaterOnServer and used to schedule the jobs on server
    /// </summary>
    public class RunLaterOnServer : LayoutsPageBase
    {
        protected DateTimeControl dtStartDate;
        protected System.Web.UI.WebControls.Label lblFileNameValue;
        protected System.Web.UI.WebControls.Label lblMessage;
        protected System.Web.UI.WebControls.DropDownList ddlSAPServer;
        protected System.Web.UI.WebControls.CheckBox chkTaskComplete;
        protected System.Web.UI.WebControls.Button btnCompleteTask;
        protected HtmlGenericControl divScheduleControls;

        /// <summary>
        /// Field names requested from the list item's metadata. CheckIfFileAlreadyScheduled clears
        /// and refills this list on each call.
        /// </summary>
        ArrayList alstFields = new ArrayList();
        /// <summary>
        /// Instance fields are rebuilt on every request. OnLoad sets this on the first request and
        /// restores it from ViewState on later ones, and CheckIfFileAlreadyScheduled reads it.
        /// </summary>
        String strItemUrl = string.Empty;        

        /// <summary>
        /// This is the overloaded method for pre init event of the page
        /// </summary>
        /// <param name="e">EventArgs object</param>       
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            string strMasterURL = @"~/_layouts/" + ConfigurationSettings.AppSettings["CentralDefaultTaskMaster"].ToString();  
            // ASP.NET accepts a MasterPageFile change only up to PreInit. The master page named by
            // the CentralDefaultTaskMaster setting is therefore applied here, under the
            // _layouts/15 folder.
            strMasterURL = @"~/_layouts/15/" + ConfigurationSettings.AppSettings["CentralDefaultTaskMaster"].ToString();
            Page.MasterPageFile = strMasterURL;
        }
        /// <summary>
        /// This is the overloaded method used to intiliaze the initial culture of the page
        /// </summary>
        protected override void InitializeCulture()
        {
            Logger.Debug("Entering...");
            if (Request.QueryString["CultureInfo"] != null)
            {
                Logger.Debug("Query String = " + Request.QueryString["CultureInfo"].ToString());
                // The CultureInfo query value is applied only when the CentralSPVersion setting
                // starts with 14. Otherwise the page keeps the culture handling of
                // base.InitializeCulture.
                if (ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("14"))
                {
                    string language = Request.QueryString["CultureInfo"];
                    if (!String.IsNullOrEmpty(language))
                    {
                        this.UICulture = language;
                        this.Culture = language;
                        Logger.Debug("Language = " + language);
                        // CreateSpecificCulture turns a neutral name such as fr into a specific
                        // culture like fr-FR, which formatting requires. The UI culture may stay
                        // neutral for resource lookup.
                        Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(language);
                        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(language);
                    }
                }
            }         
          
            base.InitializeCulture();
            Logger.Debug("Exiting...");

        }
        /// <summary>
        /// This is the overloaded method used to intiliaze the required information when page load event fires
        /// </summary>
        /// <param name="e">Event</param>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                Logger.Debug("Page load started.");
                //STEP-1 CREATE VARIABLES
                string strFileName = string.Empty;               
                string strFileUniqueIds = string.Empty;
                Logger.Debug("strItemUrl : " + strItemUrl);
                
                    // URL resolution, the scheduling check and control setup run only on the first
                    // request. Postbacks rely on ViewState and posted control state.
                    if (!IsPostBack)
                    {
                        if (Request.QueryString["fileURL"] != null)
                        {
                            // With FileUniqueID present, the item URL is looked up from the file
                            // and list GUIDs. A value that is not a GUID makes new Guid throw
                            // FormatException, which the catch below turns into an error-page
                            // transfer.
                            if (Request.QueryString["FileUniqueID"] != null)
                            {
                                // For BID Scenario
                                strFileUniqueIds = CommonFunctions.GetQueryString(Request.RawUrl, "FileUniqueID=");
                                strFileUniqueIds = HttpUtility.UrlDecode(strFileUniqueIds);

                                string strListIDs = CommonFunctions.GetQueryString(Request.RawUrl, "ListID=");
                                strListIDs = HttpUtility.UrlDecode(strListIDs);

                                strItemUrl = CommonFunctions.CombineUrl(Web.Url, SPCommonFunctions.GetItemURLFromUniqueID(Web.Url, new Guid(strFileUniqueIds), new Guid(strListIDs)).Url);

                            }

                            // Falls back to the decoded fileURL value when the GUID lookup did not
                            // set a URL, including when FileUniqueID is absent.
                            if (String.IsNullOrEmpty(strItemUrl))
                            {
                                //Non BID Scenario
                                strItemUrl = CommonFunctions.GetQueryString(Request.RawUrl, "fileURL=");
                                strItemUrl = HttpUtility.UrlDecode(strItemUrl);
                            }
                        }
                        // Saved so that postbacks can recover a URL that was resolved from the
                        // query string only on the first request.
                        ViewState["URL"] = strItemUrl;

                        // When the item already has a RunDateTime, the check has already shown the
                        // message and disabled the controls, so the server list is not filled.
                        if (CheckIfFileAlreadyScheduled() == false)
                        {
                            //STEP-2 FILL METHOD TO BIND THE SAP SERVERS
                            if (FillSAPServers())
                            {
                                //STEP-3 GET THE FILE NAME
                                strFileName = System.IO.Path.GetFileName(strItemUrl);
                                // Defaults the picker to the user's current time. The click
                                // handler accepts only a later time, so the user must move it
                                // forward.
                                dtStartDate.SelectedDate = SPCommonFunctions.GetCurrentDateTimeForUser();
                                //STEP-4 DISPLAY NAME OF THE FILE
                                lblFileNameValue.Text = HttpUtility.HtmlEncode(strFileName);
                            }
                            else
                            {
                                // When no SAP server exists for which the user has credentials,
                                // the scheduling controls are disabled and the message set by
                                // FillSAPServers stays on the page.
                                DisableControls();
                            }
                        }

                        // Unchecked on first load. Only a queued job or Cancel checks it.
                        chkTaskComplete.Checked = false;
                      

                }

                // Restores the URL on every request, including postbacks, where the query-string
                // branch above is skipped.
                strItemUrl = ViewState["URL"].ToString();
                Logger.Debug("strItemUrl" + strItemUrl);
                
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);               
                string strMsgEN = ex.Message.ToString();
                // The exception message is handed to GetExceptionURL to build the error page
                // address, and Server.Transfer then ends processing of this page.
                string strURL = CommonFunctions.GetExceptionURL(strMsgEN);
                Server.Transfer(strURL);
            }
        }
        /// <summary>
        /// This event is uesd to schedule the jobs to be run on SAP Server
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event</param>
        protected void BtnCompleteTask_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: ");
                //STEP-1 IF THE PAGE IS NOT VALID THEN RETURN
                if (!Page.IsValid)
                {
                    return;
                }

                string strFileURL = string.Empty;
                //STEP-2 CREATE VARIABLES
                string strFileName = string.Empty;
                //STEP-3 DATE TIME PICKER VALUE IS COMPARED WITH THE CURRENT TIME

                if (DateTime.Compare(dtStartDate.SelectedDate, SPCommonFunctions.GetCurrentDateTimeForUser()) > 0)
                {
                    //STEP-4 HASH TABLE TO HOLD METADATA VALUES
                    Hashtable hstTimerJobParmeters = new Hashtable();
                    //STEP-5 DROP DOWN APPEND SELECTED TEXT TO STRING
                    string strServerConn = ddlSAPServer.SelectedItem.Text;
                    //STEP-6 SAP SYSTEMID AND CLIENT ARE OBTAINED FROM THE DROP DOWN LIST BY PARSING
                    int startIndex = strServerConn.IndexOf(":") + 2;
                    int endIndex = strServerConn.IndexOf("-");
                    string strSystemID = strServerConn.Substring(startIndex, endIndex - startIndex);
                    string strClient = strServerConn.Substring(endIndex + 1);

                    strFileURL = ViewState["URL"].ToString();
                    Logger.Debug("strFileURL" + strFileURL);
                    Logger.Debug("strSystemID : " + strSystemID + "strClient : " + strClient + "strFileURL : " + strFileURL);
                    SPListItem fileItem = null;
                    // The list item is fetched once and reused for the policy check, the Author
                    // and Reviewer lookups and the queued job.
                    fileItem = SPCommonFunctions.GetSPListItem(Web.Url, strFileURL);
                    
                    //STEP-7 DEFINE LOCAL VARIABLES
                    bool blnRoleCheck = false;
                    Roles objRole = new Roles();
                    // Whether the user holds the QUERY_SHUTTLE_SERVER role is not decided here but
                    // passed on to CheckRoleAndPolicyForRunLater.
                    blnRoleCheck = objRole.CheckRole(EnuUserRolesOnServer.QUERY_SHUTTLE_SERVER, Web);

                    ScheduledJobService objScheduledJob = new ScheduledJobService();
                    // The returned list carries a bool at index 0 saying whether the run may go
                    // ahead. When it may not, index 1 holds the message to show. The chosen time
                    // goes in as UTC converted back to server local time.
                    ArrayList lstRetVals = objScheduledJob.CheckRoleAndPolicyForRunLater(fileItem, strSystemID, strClient, blnRoleCheck, Web.Url, strFileURL, ((SPPrincipal)Web.CurrentUser).LoginName, ((SPPrincipal)Web.CurrentUser).Name, SPCommonFunctions.GetUTCDateTimeForUser(dtStartDate.SelectedDate).ToLocalTime(),Convert.ToUInt32(Web.Locale.LCID));
                    //If Condition Checks whether the file can be run i.e. Policy and Role Check should go through
                    if (Convert.ToBoolean(lstRetVals[0]))
                    {

                        //STEP-12 DEFINE VARIABLES
                        int intRunTakID = 0;
                        DateTime dtmScheduleDateandTime = new DateTime();

                        // Get RunTaskID from Task master
                        intRunTakID = SPCommonFunctions.GetRunTaskID(strFileURL, Web.Url);
                        Logger.Debug("intRunTakID : " + intRunTakID);
                        hstTimerJobParmeters = new Hashtable();

                        //STEP-13 GET THE FILE NAME
                        strFileName = System.IO.Path.GetFileName(strFileURL);
                        string strAuthor = string.Empty;
                        // The Author and Reviewer login names are passed to the job. Either one
                        // stays empty when its field has no value.
                        if (fileItem["Author"] != null)
                        {
                            SPUser fvUser = SPCommonFunctions.GetUser(fileItem, fileItem.Fields.GetFieldByInternalName("Author"));
                            strAuthor = fvUser.LoginName;
                        }
                        string strReviewer = string.Empty;
                        if (fileItem["Reviewer"] != null)
                        {
                            SPUser fvUser = SPCommonFunctions.GetUser(fileItem, fileItem.Fields.GetFieldByInternalName("Reviewer"));
                            strReviewer = fvUser.LoginName;
                        }
                        //STEP-14 ALLOW UNSAFE UPDATES ON THE WEB
                        Web.AllowUnsafeUpdates = true;

                        //STEP-15 SET THE RUN DETAILS FOR LIST
                        dtmScheduleDateandTime = SPCommonFunctions.GetUTCDateTimeForUser(dtStartDate.SelectedDate);
                        hstTimerJobParmeters.Add("SAPSystemID", strSystemID);
                        hstTimerJobParmeters.Add("SAPClient", strClient);

                        hstTimerJobParmeters.Add("RunDateTime", dtmScheduleDateandTime);
                        string strRunner = SPCommonFunctions.GetFormattedSPUser(((SPPrincipal)Web.CurrentUser).LoginName, Web);
                        hstTimerJobParmeters.Add("Runner", strRunner);

                        //  UPDATE LIST JOB
                        SPCommonFunctions.UpdateItem(Web.Url, strFileURL, hstTimerJobParmeters, true);
                        Logger.Debug("Item Updated");


                        //STEP-16 CREAT JOB TO RUN ON THE SERVER FOR THE FILE

                        TimerJob objTimerJob = new TimerJob();                        
                        // Queues the job as Pending at the UTC schedule time for this web
                        // application. The job type comes from the RunLaterServer resource
                        // property name, and the job carries the current user, the author and the
                        // reviewer.
                        objTimerJob.AddUpdateJobToQueue(Web.Url, strFileURL, strFileName, fileItem, 0, dtmScheduleDateandTime, new Guid(), TimerJobStatus.Pending, dtmScheduleDateandTime, Web.Site.WebApplication.Id, SPResources.GetPropertyName(() => Resources.Talberen_Common._TimerJobType_IDS_RunLaterServer__), ((SPPrincipal)Web.CurrentUser).LoginName, strAuthor, strReviewer, false, DateTime.Now, string.Empty, string.Empty, string.Empty, 1001, 0, string.Empty);
                        Logger.Debug("Job Created.");                        

                        //STEP-17 DISALLOW UNSAFE UPDATES
                        Web.AllowUnsafeUpdates = false;                        
                        // Checked only after both the item update and the job queueing succeed.
                        chkTaskComplete.Checked = true;
                    }
                    else
                    {
                        // When the service refuses the run, its message is shown and nothing is
                        // written to the item or the queue.
                        lblMessage.Text = lstRetVals[1].ToString();
                        lblMessage.CssClass = "ms-error";
                    }
                }
                else
                {
                    //STEP-19 DISPLAY MESSAGE TO THE USER
                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_PastDateTime);
                    lblMessage.CssClass = "ms-error";
                }
            }
            catch (SPDuplicateObjectException ex)
            {
                // A duplicate job raises SPDuplicateObjectException. It is caught before the
                // general handler so the user gets the localized duplicate-job message.
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_DuplicateTimerJob);
                lblMessage.CssClass = "ms-error";
            }

            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // Other failures show the raw exception message on the page, instead of
                // transferring to the error page as OnLoad does.
                lblMessage.Text = ex.Message;
                lblMessage.CssClass = "ms-error";
            }
            
            Logger.Debug("Exiting...");
        }
        /// <summary>
        /// This event us used to take cancel event
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event</param>
        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                //STEP-1 SETTING THE COPMLETE TASK CHECKBOX TO CHECKED
                chkTaskComplete.Checked = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);                
                string strMsgEN = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strMsgEN);
                Server.Transfer(strURL);
            }
            Logger.Debug("Exiting...");
        }
        /// <summary>
        /// This is used for retrieving sap server list in sharepoint
        /// </summary>
        /// <returns>boolean</returns>
        private bool FillSAPServers()
        {
            Logger.Debug("Entering...");
            bool blnRetValue = false;

            ShuttleServices objSSvc = new ShuttleServices();
            // Lists only servers for which the current user has SAP credentials. The SAPServer
            // column becomes the entry text that the click handler parses.
            WsftDataTable dtbSAPServers = objSSvc.GetSapServerListWithSAPCredentials(Web.Url, ((SPPrincipal)Web.CurrentUser).LoginName);

            if (dtbSAPServers != null && dtbSAPServers.Rows.Count > 0)
            {
                ddlSAPServer.DataTextField = "SAPServer";
                ddlSAPServer.DataSource = dtbSAPServers;
                ddlSAPServer.DataBind();
                blnRetValue = true;
            }
            else
            {
                // The localized no-credentials message is formatted with the user's login name as
                // its first placeholder.
                lblMessage.Text = String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_NoSAPCredentials), ((SPPrincipal)Web.CurrentUser).LoginName);
                lblMessage.CssClass = "ms-error";
            }
            Logger.Debug("Exiting...blnRetValue : " + blnRetValue);
            return blnRetValue;
        }

        /// <summary>
        /// Function to disable the controls if some exception has occurred
        /// </summary>
        private void DisableControls()
        {
            // Disables the schedule area and the complete button together. It is called when no
            // server can be offered or when the file is already scheduled.
            divScheduleControls.Disabled = true;
            btnCompleteTask.Enabled = false;
        }

        /// <summary>
        /// Reports whether the item at strItemUrl already has a RunDateTime. Any value that parses
        /// as a date counts, whether past or future. On true it also sets the error message and
        /// disables the controls. strItemUrl must be set before the call, as OnLoad does.
        /// </summary>
        private bool CheckIfFileAlreadyScheduled()
        {
            Logger.Debug("Entering...");
            bool blnIfAlreadyScheduled = false;
            alstFields.Clear();
            alstFields.Add("RunDateTime");
            Hashtable htbItemMetaInfo = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strItemUrl, alstFields);
            if (htbItemMetaInfo[("RunDateTime")] != null)
            {               
                if (DateTime.TryParse(htbItemMetaInfo[("RunDateTime")].ToString(), out DateTime dtmRunDateTime))
                {
                    blnIfAlreadyScheduled = true;
                }
            }
            if (blnIfAlreadyScheduled == true)
            {
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_FileAlreadyScheduled);
                lblMessage.CssClass = "ms-error";
                DisableControls();
            }
            Logger.Debug("blnIfAlreadyScheduled : " + blnIfAlreadyScheduled);
            return blnIfAlreadyScheduled;

        }
    }
}
