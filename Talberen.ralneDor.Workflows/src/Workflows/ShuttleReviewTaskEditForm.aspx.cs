/*
 * Drives a SharePoint workflow task edit page where a reviewer approves, rejects or reassigns a
 * review task for a document item, with data files and shuttle files handled differently. OnLoad
 * resolves the reviewed item's URL from the task's workflow link and picks wording by file type.
 * On first load it reads the item's metadata to show either the SAP server picker and schedule for
 * auto-posted data files or the publish-as-web-service option for other files, and
 * DisableIfTaskComplete then locks the form for finished or in-progress tasks. Choosing status "3"
 * reveals a reviewer tree filled from XML, and BtnCompleteTask_Click checks role and assignment,
 * validates, writes item fields back and updates the task. The fields strItemUrl, objEnuFileType
 * and the reused alstFields list carry state between these steps, and the handlers rely on OnLoad
 * having set them earlier in the same request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System.Data;
using Talberen.ralneDor.ApplicationPages.Common;
using System.Xml;
using Microsoft.SharePoint.Administration;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Microsoft.SharePoint.Workflow;



namespace Talberen.ralneDor.Workflows
{
    /// <summary>
    /// Summary description for ShuttleReviewTaskEditForm.
    /// </summary>
    public class ShuttleReviewTaskEditForm : CentralWorkflowsPageBase
    {
        protected System.Web.UI.WebControls.TreeView  treeViewReviewers;
        protected System.Web.UI.WebControls.Label lblMessage;
        protected System.Web.UI.WebControls.Label lblReviewer;
        protected System.Web.UI.WebControls.Label lblSelectedReviewer;
        protected System.Web.UI.WebControls.Label lblEnterData;
        protected System.Web.UI.WebControls.Label lblSelectReviewerDesc;
        protected System.Web.UI.WebControls.Label lblScheduleDateTime;
        protected System.Web.UI.WebControls.TextBox txtComments;
        protected System.Web.UI.WebControls.DropDownList ddlStatus;
        protected System.Web.UI.WebControls.XmlDataSource xmlDataSource1;
        protected System.Web.UI.WebControls.Button btnCompleteTask;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divSAPServer;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divSelectedReviewer;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divSchedule;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divPublishAsWebService;
        protected System.Web.UI.WebControls.DropDownList ddlSAPServer;
        protected System.Web.UI.WebControls.CheckBox chkTaskComplete;
        protected System.Web.UI.WebControls.CheckBox chkPublishAsWebService;
        protected string strPageTitle;
        protected string strPageHeader;
        /// <summary>
        /// URL of the list item under review, taken from the task's workflow link in
        /// GetListItemUrl; every later metadata read and update targets it.
        /// </summary>
        string strItemUrl = string.Empty;
        /// <summary>
        /// Reused list of field names handed to GetListItemMetaInfo, refilled before the reads that
        /// need a specific set of fields.
        /// </summary>
        ArrayList alstFields = new ArrayList();
        /// <summary>
        /// Starts as ShuttleFile and is replaced in OnLoad, so handlers that run after OnLoad see
        /// the type derived from the item URL.
        /// </summary>
        EnuFileType objEnuFileType = EnuFileType.ShuttleFile;

        /// <summary>
        /// Initializes the culture info
        /// </summary>
        protected override void InitializeCulture()
        {
            // Culture switching only happens when a CultureInfo query value is present and the
            // configured CentralSPVersion starts with "14"; otherwise the culture is left to the
            // base implementation.
            if (Request.QueryString["CultureInfo"] != null)
            {
                if (Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("14"))
                {
                    string strCulture = Request.QueryString["CultureInfo"];

                    if (!string.IsNullOrEmpty(strCulture))
                    {                        
                        // Culture and UICulture get the same name; on the thread,
                        // CreateSpecificCulture turns a neutral name such as "fr" into a specific
                        // culture for formatting, while the UI culture keeps the name as given.
                        this.UICulture = this.Culture = strCulture;

                        Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(strCulture);
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(strCulture);
                    }
                }
            }

            // The base implementation is called in every case, including when no culture value is
            // supplied.
            base.InitializeCulture();
        }

        /// <summary>
        /// This method is for OnLoad Event
        /// </summary>
        protected override void OnLoad(EventArgs ea)
        {
            try
            {
                // Resolved on every request, postbacks included, because the click handler and
                // validations read strItemUrl and objEnuFileType, which are not kept between
                // requests.
                strItemUrl = GetListItemUrl();
                objEnuFileType = CommonFunctions.GetFileType(strItemUrl);
                // Description, page title and approval caption are set on every request, with
                // data-file or shuttle-file wording chosen from the resolved type.
                if (objEnuFileType == EnuFileType.DataFile)
                {
                    lblSelectReviewerDesc.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_SelectReviewerDesc_Data);
                    strPageTitle = strPageHeader = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_ReviewTaskTitle_Data);
                    lblEnterData.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ShuttleReviewTask_IDC_DataApprovalStatus);
                }
                else
                {
                    lblSelectReviewerDesc.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_SelectReviewerDesc_Shuttle);
                    strPageTitle = strPageHeader = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_ReviewTaskTitle_Shuttle);
                    lblEnterData.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ShuttleReviewTask_IDC_TransactionApprovalStatus);        
                }
               // Let us proceed only if the page is not a Post back operation
                if (!IsPostBack)
                {
                    Logger.Debug("Page load started.");

                    if (objEnuFileType == EnuFileType.DataFile)
                    {
                        // Data files hide the selected-reviewer panel on first load; it reappears
                        // only when a user node is picked in the tree.
                        divSelectedReviewer.Visible = false;
                        alstFields.Clear();                    
                        alstFields.Add("SAPSystemID");
                        alstFields.Add("SAPClient");
                        alstFields.Add("AutoPost");
                        alstFields.Add("SystemPost");
                        alstFields.Add("RunDateTime");
                        // Reads only the listed fields; a name with no entry is a null lookup in
                        // the Hashtable, which IsFileAutoPost and the RunDateTime check treat as
                        // absent.
                        Hashtable phstItemFields = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strItemUrl, alstFields);
                        // Only auto-posted or system-posted data files get the SAP server picker
                        // and schedule; other data files hide both.
                        if (IsFileAutoPost(phstItemFields))
                        {
                            ShuttleServices objShuttleServices = new ShuttleServices();
                            DataSet dsSAPServers = objShuttleServices.GetSapServers(Web.Url);
                            string strSAPSystemID = phstItemFields["SAPSystemID"].ToString();
                            string strSAPClient = phstItemFields["SAPClient"].ToString();
                            string strRunDateTime = string.Empty;
                            // A null RunDateTime hides the schedule; an empty but non-null value
                            // leaves the label and panel as the markup set them.
                            if (phstItemFields["RunDateTime"] != null)
                            {
                                if (!string.IsNullOrEmpty(phstItemFields["RunDateTime"].ToString()))
                                {
                                    strRunDateTime = phstItemFields["RunDateTime"].ToString();  //2013-07-10 12:00:00
                                    // The stored value is parsed, converted from UTC to the user's
                                    // time and written in yyyy-MM-dd HH:mm:ss form, which the
                                    // click handler later parses to reject an elapsed schedule.
                                    DateTime dt = DateTime.Parse(strRunDateTime);
                                    dt = SPCommonFunctions.GetUserDateTimeFromUTC(dt);
                                    lblScheduleDateTime.Text = dt.ToString(@"yyyy-MM-dd HH:mm:ss");
                                    divSchedule.Visible = true;
                                }
                            }
                            else
                            {
                                lblScheduleDateTime.Text = string.Empty;
                                divSchedule.Visible = false;
                            }
                            
                            // Finds the configuration ID matching the item's stored system ID and
                            // client, so the picker starts on the server the item was saved with.
                            int nSAPConfigId = objShuttleServices.GetSAPServerConfigID(Web.Url, strSAPSystemID, strSAPClient);


                            ddlSAPServer.DataTextField = "SAPServer";
                            ddlSAPServer.DataValueField = "ID";
                            ddlSAPServer.DataSource = dsSAPServers.Tables[0];
                            ddlSAPServer.DataBind();

                            // Set after DataBind so the items exist; the ID must match one bound
                            // row's ID, since DropDownList throws when SelectedValue names no
                            // item, and the catch then transfers to the error page.
                            ddlSAPServer.SelectedValue = nSAPConfigId.ToString();

                            divSAPServer.Visible = true;
                        }
                        else
                        {
                            divSAPServer.Visible = false;
                            divSchedule.Visible = false;
                        }
                    }
                    else
                    {
                        // Shuttle files never show the SAP picker or schedule; the publish option
                        // appears only if the item already has PublishAsWebService set.
                        SetPublishAsWebServiceUI();
                        divSelectedReviewer.Visible = false;
                        divSAPServer.Visible = false;
                        divSchedule.Visible = false;
                    }   
                    Logger.Debug("Page load ended.");
                }

                // Runs on every request after the branches above, so it can override their
                // visibility settings for a completed or in-progress task.
                DisableIfTaskComplete();
            }
            catch (Exception ex)
            {
                // Any failure is logged and execution moves to an error page whose URL is built
                // from the exception message.
                Logger.Error("Error occured: ", ex);
                string strError = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strURL);
            }
        }        

        /// <summary>
        /// Handler for selected node change event for reviewer tree view control. 
        /// </summary>
        protected void TreeViewReviewers_SelectedNodeChanged(object sender, EventArgs e)
        {
            Logger.Debug("Entering...");           
            try
            {
                // Only nodes whose tooltip equals the localized user label, compared ignoring
                // case, count as a user; any other node leaves the current selection unchanged and
                // shows an error.
                if (treeViewReviewers.SelectedNode.ToolTip.Equals(SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common._BAL_IDS_User__), StringComparison.InvariantCultureIgnoreCase))
                {
                    // The node text is reduced to a login name and kept in the label, which
                    // PerformValidations and the click handler read on the next postback.
                    lblSelectedReviewer.Text = CommonFunctions.GetReviewerLoginNameFromTreeNode(treeViewReviewers.SelectedNode.Text);
                    divSelectedReviewer.Visible = true;
                    //Earlier error message 'IDM_GroupAsReviewer' was getting cleared when selecting may be a group. Resetting the message only when new selection is visible and non-zero length
                    lblMessage.Text = string.Empty;
                }
                else
                {                    
                    lblMessage.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_GroupAsReviewer);
                    lblMessage.CssClass = "ms-error";                    
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strError = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strURL);
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Handler for Index change of drop down list
        /// </summary>
        protected void DdlStatus_indexchanged(object sender, EventArgs e)
        {
            Logger.Debug("Entering...");
            try
            {
                // Value "3" is the reassign choice: it shows the reviewer tree and its captions,
                // while any other value hides them along with the selected-reviewer panel.
                if (ddlStatus.SelectedItem.Value.Equals("3"))
                {
                    treeViewReviewers.Visible = true;
                    lblReviewer.Visible = true;
                    lblSelectReviewerDesc.Visible = true;
                    // The reviewer XML is refilled only when the data source already holds data,
                    // then the tree is bound to the data source by its ID.
                    if (xmlDataSource1.Data != null)
                    {
                        FillReviewersList();
                    }
                    treeViewReviewers.DataSourceID = xmlDataSource1.ID;
                }
                else
                {
                    treeViewReviewers.Visible = false;
                    lblReviewer.Visible = false;
                    divSelectedReviewer.Visible = false;
                    lblSelectReviewerDesc.Visible = false;
                }
                // Clears any earlier message whichever status was chosen.
                lblMessage.Text = string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strError = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strURL);
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// This method handles completion of the task
        /// </summary>
        protected void BtnCompleteTask_Click(object sender, EventArgs e)
        {
            Logger.Debug("Entering...");
            // Both tables start empty, so the task update carries only the fields chosen below.
            Hashtable phstItemFields = new Hashtable();
            Hashtable phstTaskFields = new Hashtable();
            try
            {
                // Nothing happens unless the caller passes CheckReviewer, which has already shown
                // its own error message when it fails.
                if (CheckReviewer())
                {
                    // Comments longer than 256 characters stop the request before any item or task
                    // is written.
                    if (txtComments.Text.Length > 256)
                    {
                        lblMessage.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_MoreCharacters);
                        lblMessage.CssClass = "ms-error";
                        return;
                    }
                
                    bool blnIsAutoPost = false;

                    // Element 0 is the pass flag and element 1 the message shown on failure.
                    ArrayList alstReturnValues = PerformValidations(objEnuFileType);
                    if (Convert.ToBoolean(alstReturnValues[0]))
                    {
                        // Reads the item's current SAP, comment and posting fields; this same
                        // Hashtable, with edited entries, is what UpdateItem receives below.
                        alstFields.Clear();
                        alstFields.Add("SAPSystemID");
                        alstFields.Add("SAPClient");
                        alstFields.Add("Comments");
                        alstFields.Add("AutoPost");
                        alstFields.Add("SystemPost");
                        phstItemFields = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strItemUrl, alstFields);

                        // Lets the item and task updates below go through on this SPWeb without
                        // the form digest check.
                        Web.AllowUnsafeUpdates = true;

                        // SAP details are written back only for data files whose status is not
                        // "2", the reject value, and only when the item is auto- or system-posted.
                        if (objEnuFileType == EnuFileType.DataFile && !ddlStatus.SelectedItem.Value.Equals("2"))
                        {
                            blnIsAutoPost = IsFileAutoPost(phstItemFields);

                            if (blnIsAutoPost)
                            {
                                // The picker text is read as a label, colon and space, system ID,
                                // hyphen and client: for "Server: PRD-100" the start is 6 + 2 = 8,
                                // the hyphen is at 11, so the system ID is Substring(8, 3) = "PRD"
                                // and the client is "100".
                                string strSAPServerDetails = ddlSAPServer.SelectedItem.Text;
                                int nStartIndex = strSAPServerDetails.IndexOf(":") + 2;
                                int nEndIndex = strSAPServerDetails.IndexOf("-");
                                string strSAPSystemId = strSAPServerDetails.Substring(nStartIndex, nEndIndex - nStartIndex);
                                string strSAPClient = strSAPServerDetails.Substring(nEndIndex + 1);

                                phstItemFields["SAPSystemID"] = strSAPSystemId;
                                phstItemFields["SAPClient"] = strSAPClient;

                                SPCommonFunctions.UpdateItem(Web.Url, strItemUrl, phstItemFields, true);
                            }
                        }

                        // The publish panel is visible only when SetPublishAsWebServiceUI found
                        // the flag set on first load; its visibility survives postbacks in view
                        // state, and the checkbox state is saved to the item.
                        if (divPublishAsWebService.Visible)
                        {
                            phstItemFields["PublishAsWebService"] = chkPublishAsWebService.Checked;                            
                            SPCommonFunctions.UpdateItem(Web.Url, strItemUrl, phstItemFields, true);
                        }

                        // Maps the status choice to task status text: "1" gives Approval In
                        // Progress, "2" Rejected, "3" Reassigned, and any other value leaves Not
                        // Started.
                        string strTaskStatus = "Not Started";

                        if (ddlStatus.SelectedItem.Value.Equals("1"))
                        {                           
                            // For approval, a shown schedule time earlier than the user's current
                            // time stops the request; SAP and publish fields written above are
                            // already saved when this returns.
                            if (!string.IsNullOrEmpty(lblScheduleDateTime.Text) && DateTime.Compare(DateTime.Parse(lblScheduleDateTime.Text), SPCommonFunctions.GetCurrentDateTimeForUser()) < 0)
                            {                                
                                lblMessage.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_ElapsedDateTime);
                                lblMessage.CssClass = "ms-error";  
                                
                                return;
                            }
                            
                            strTaskStatus = "Approval In Progress";
                        }
                        else if (ddlStatus.SelectedItem.Value.Equals("2"))
                        {
                            // Site preferences decide whether a rejection needs a reason: the
                            // first row's DataRejectReasonRequired applies to data files and
                            // TxrRejectReasonRequired to others, and an empty or whitespace-only
                            // comment then stops the request.
                            DataSet objDataSet = ShuttleServices.GetSitePrefrences(Web.Url, EnuProductType.Workflow);
                            DataRow objDataRow = objDataSet.Tables[0].Rows[0];

                            if (objEnuFileType == EnuFileType.DataFile)
                            {
                                if (Convert.ToBoolean(objDataRow["DataRejectReasonRequired"]) && string.IsNullOrEmpty(txtComments.Text.Trim()))
                                {
                                    lblMessage.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_FillComment);
                                    lblMessage.CssClass = "ms-error";
                                    return;
                                }
                            }
                            else
                            {
                                if (Convert.ToBoolean(objDataRow["TxrRejectReasonRequired"]) && string.IsNullOrEmpty(txtComments.Text.Trim()))
                                {
                                    lblMessage.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_FillComment);
                                    lblMessage.CssClass = "ms-error";
                                    return;
                                }
                            }
                            strTaskStatus = "Rejected";
                        }
                        else if (ddlStatus.SelectedItem.Value.Equals("3"))
                        {
                            string strReviewerDetails = string.Empty;
                            // The assignee is written in lookup form ID;#name, using the user ID
                            // looked up from the login name that the tree selection stored.
                            string strUserName = ShuttleServices.GetUserIDByName(lblSelectedReviewer.Text, Web.Url);
                            strReviewerDetails = strUserName + ";#" + lblSelectedReviewer.Text;
                            phstTaskFields.Add("AssignedTo", strReviewerDetails);
                            
                            strTaskStatus = "Reassigned";
                        }
                        phstTaskFields.Add("Status", strTaskStatus);
                        string sComment  = string.Empty;
                        // Existing item comments are kept and the new text is appended after " ;
                        // ", so "ok" plus "see row 4" gives "ok ; see row 4"; with no earlier
                        // comment only the new text is stored.
                        if(phstItemFields.ContainsKey("Comments") && phstItemFields["Comments"] != null)
                        {
                        sComment = phstItemFields["Comments"].ToString();
                        }
                        if(string.IsNullOrEmpty(sComment))
                            phstTaskFields.Add("ralneDorComments", txtComments.Text);
                        else
                            phstTaskFields.Add("ralneDorComments", sComment + " ; " + txtComments.Text);
                        // The task itself, not the reviewed item, receives the status, comments
                        // and any new assignee.
                        string strTaskListItemURL = GetTaskListItemURL();
                        SPCommonFunctions.UpdateWorkflowTask(Web.Url, strTaskListItemURL, phstTaskFields);

                        // Success message
                        lblMessage.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_RequestSent);
                        lblMessage.CssClass = "ms-successcolor";
                        // Disabling the button and ticking the completion box marks the form as
                        // done for this response.
                        btnCompleteTask.Enabled = false;
                        chkTaskComplete.Checked = true;
                        // Redirects to the task list only when there is no CallApp query value and
                        // the version setting does not start with "14."; Redirect with false plus
                        // CompleteRequest ends the request without aborting the thread.
                        if(Request.QueryString["CallApp"]==null && !Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("14."))
                        {
                            Response.Redirect(Talberen.ralneDor.ApplicationPages.Common.CommonFunctions.CombineUrl(Web.Url, "Lists/Tasks/AllItems.aspx"), false);
                            Context.ApplicationInstance.CompleteRequest();
                        }
                    }
                    else
                    {
                        // Shows the message chosen by PerformValidations.
                        lblMessage.Text = alstReturnValues[1].ToString();
                        lblMessage.CssClass = "ms-error";
                    }                                       
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strError = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strURL);
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Toggle PublishAsWebService checkbox
        /// </summary>
        private void SetPublishAsWebServiceUI()
        {
            // Reads only PublishAsWebService; the panel and checkbox are turned on when the stored
            // value converts to true and are otherwise left as the markup set them.
            alstFields.Clear();                
            alstFields.Add("PublishAsWebService");
            Hashtable phstItemFields = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strItemUrl, alstFields);
            
            if (phstItemFields["PublishAsWebService"] != null && Convert.ToBoolean(phstItemFields["PublishAsWebService"].ToString()))
            {
                divPublishAsWebService.Visible = true;
                chkPublishAsWebService.Checked = true;
            }
        }

        /// <summary>
        /// Disable edit if task is already complete
        /// </summary>
        private void DisableIfTaskComplete()
        {
            Logger.Debug("Entering...");
            // Reads the task item, not the reviewed item.
            string strTaskListItemURL = GetTaskListItemURL();

            ArrayList alstTaskFields = new ArrayList();
            alstTaskFields.Add("ows_Completed");
            alstTaskFields.Add("Status");
            Hashtable htTask = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strTaskListItemURL, alstTaskFields);            
            // The completed flag must be text that Convert.ToBoolean accepts, True or False in any
            // case; other text throws, and the calling handler's catch deals with it.
            bool isComplete = Convert.ToBoolean(htTask["ows_Completed"].ToString());
            // A completed task and a task whose status reads Approval In Progress, ignoring case,
            // both get the button and tree disabled and the SAP and schedule panels hidden; only
            // the message differs.
            if (isComplete)
            {
                btnCompleteTask.Enabled = false;
                treeViewReviewers.Enabled = false;
                divSAPServer.Visible = false;
                divSchedule.Visible = false;

                lblMessage.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_TaskAlreadyComplete);
                lblMessage.CssClass = "ms-error";                
            }
            else if(htTask["Status"].ToString().Equals("Approval In Progress", StringComparison.InvariantCultureIgnoreCase))
            {
                btnCompleteTask.Enabled = false;
                treeViewReviewers.Enabled = false;
                divSAPServer.Visible = false;
                divSchedule.Visible = false;
                 
                lblMessage.Text = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_TaskApprovalAlreadyInProgress);
                lblMessage.CssClass = "ms-error";
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Fills reviewers list to be populated in dropdown list
        /// </summary>
        private void FillReviewersList()
        {
            Logger.Debug("Entering...");
            XmlDocument objReviewers = null;
            // Derives the file type again from the item URL, then loads data or shuttle reviewers
            // for the current user's login name.
            EnuFileType objEnuFileType = CommonFunctions.GetFileType(strItemUrl);
             
            if (objEnuFileType == EnuFileType.DataFile)
            {
                objReviewers = ShuttleServices.GetDataReviewers_XML(Web.Url, SPContext.Current.Web.CurrentUser.LoginName );
            }
            else
            {
                objReviewers = ShuttleServices.GetShuttleReviewers_XML(Web.Url, SPContext.Current.Web.CurrentUser.LoginName);
            }

            if ((xmlDataSource1.Data).Length > 0)
            {
                xmlDataSource1.Data.Remove(0);
            }

            // The data source's XML string is replaced by the reviewers document, which the tree
            // binds to through DataSourceID.
            xmlDataSource1.Data = objReviewers.OuterXml;
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// To perform any validations
        /// </summary>
        /// <param name="pobjEnuFileType"> objEnuFileType of type EnuFileType </param>
        /// <returns> status of validation operation </returns>
        private ArrayList PerformValidations(EnuFileType pobjEnuFileType)
        {
            Logger.Debug("Entering...");
            ArrayList alstReturnValues = new ArrayList();
            bool blnReturnValue = true;
            string strValidationMessage = string.Empty;

            // Reassign ("3") needs a reviewer already chosen in the label.
            if (ddlStatus.SelectedItem.Value.Equals("3") && lblSelectedReviewer.Text.Length == 0)
            {
                blnReturnValue = false;
                strValidationMessage = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_SelectReviewer);
            }

            if (pobjEnuFileType == EnuFileType.DataFile)
            {                
                alstFields.Clear();
                alstFields.Add("SAPSystemID");
                alstFields.Add("SAPClient");
                alstFields.Add("AutoPost");
                alstFields.Add("SystemPost");
                Hashtable phstItemFields = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strItemUrl, alstFields);
                // For auto- or system-posted data files, a non-reject status needs an SAP server
                // chosen, and SelectedIndex -1 means none; when both checks fail, this later
                // message replaces the reviewer one.
                if (IsFileAutoPost(phstItemFields) && ddlSAPServer.SelectedIndex == -1 && !ddlStatus.SelectedItem.Value.Equals("2"))
                {
                    blnReturnValue = false;
                    strValidationMessage = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_SelectSAPServer);
                }
            }

            alstReturnValues.Add(blnReturnValue);
            alstReturnValues.Add(strValidationMessage);
            Logger.Debug("Exiting...");
            return alstReturnValues;
        }

        /// <summary>
        /// To get the current list item's url for the task
        /// </summary>
        /// <returns> string of type ItemUrl </returns>
        private string GetListItemUrl()
        {
            Logger.Debug("Entering...");
            // ID is the task item ID and List the task list GUID from the query string; a missing
            // List leaves an empty string, which the Guid constructor rejects with a
            // FormatException.
            int iTaskID = Convert.ToInt32(Request.QueryString["ID"]);

            string strListID = string.Empty;
            if (Request.QueryString["List"] != null)
                strListID = Server.UrlDecode(Request.QueryString["List"].ToString());

            Guid objGuid = new Guid(strListID);

            string strTaskItemUrl = SPCommonFunctions.GetListItemUrl(Web.Url, objGuid, iTaskID);
            
            alstFields.Clear();
            alstFields.Add("ows_WorkflowLink");
            Hashtable phstItemFields = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strTaskItemUrl, alstFields);            
            // The workflow link holds the item URL, a comma and a description; only the text
            // before the first comma is kept, so "Docs/a.xml, Review" gives "Docs/a.xml", and with
            // no comma IndexOf returns -1 and Substring throws.
            string strItemUrl = phstItemFields["ows_WorkflowLink"].ToString();
            strItemUrl = strItemUrl.Substring(0, strItemUrl.IndexOf(","));
            // Stores the URL in the field as well as returning it.
            this.strItemUrl = strItemUrl;
            Logger.Debug("Exiting...");
            return strItemUrl;
        }

        /// <summary>
        /// To check whether this file is being used by autopost process
        /// </summary>
        /// <param name="phstItemFields"> Hashtable of type ItemFields </param>
        /// <returns> bool of type IsFileAutoPost </returns>
        private bool IsFileAutoPost(Hashtable phstItemFields)
        {
            // Returns true when either AutoPost or SystemPost converts to true; a null field
            // counts as false, while a non-null value must be text that Convert.ToBoolean accepts.
            Logger.Debug("Entering...");
            bool blnIsToBeRunNow = false;
            bool blnIsSystemPost = false;

            if (phstItemFields["AutoPost"] != null)
            {
                blnIsToBeRunNow = Convert.ToBoolean(phstItemFields["AutoPost"].ToString());
            }

            if (phstItemFields["SystemPost"] != null)
            {
                blnIsSystemPost = Convert.ToBoolean(phstItemFields["SystemPost"].ToString());
            }
            Logger.Debug("Exiting...");
            return blnIsToBeRunNow || blnIsSystemPost;   
        }

        /// <summary>
        /// To get the current task's list item's url for the task
        /// </summary>
        /// <returns> string of type ItemUrl </returns>
        private string GetTaskListItemURL()
        {
            Logger.Debug("Entering...");
            // Builds the task item's URL from the same ID and List query values that
            // GetListItemUrl uses, without following the workflow link.
            int iTaskID = Convert.ToInt32(Request.QueryString["ID"]);

            string strListID = string.Empty;
            if (Request.QueryString["List"] != null)
            {
                strListID = Server.UrlDecode(Request.QueryString["List"].ToString());
            }

            Guid objGuid = new Guid(strListID);

            string strTaskItemUrl = SPCommonFunctions.GetListItemUrl(Web.Url, objGuid, iTaskID);
            
            Logger.Debug("Exiting...");
            return strTaskItemUrl;
        }

        /// <summary>
        /// Site administrators pass without further checks; others need the data or shuttle
        /// reviewer role for the file type and, when the item has a Reviewer value, must match it
        /// by login name or display name, ignoring case. On failure the message is shown and false
        /// is returned.
        /// </summary>
        private bool CheckReviewer()
        {
            bool blnIsReviewer = false;
            string strMsg = string.Empty;

            if (Web.CurrentUser.IsSiteAdmin)
            {
                blnIsReviewer = true;
            }
            else
            {
                Roles objRoles = new Roles();
                if (objEnuFileType == EnuFileType.DataFile)
                {
                    blnIsReviewer = objRoles.CheckRole(EnuUserRolesOnServer.DataReviewer, Web);
                    strMsg = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_DataRevRoleReqd);
                }
                else
                {
                    blnIsReviewer = objRoles.CheckRole(EnuUserRolesOnServer.ShuttleReviewer, Web);
                    strMsg = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_TxRevRoleReqd);
                }

                if (blnIsReviewer)
                {
                    alstFields.Add("Reviewer");
                    Hashtable phstItemFields = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strItemUrl, alstFields);
                    if (phstItemFields["Reviewer"] != null)
                    {
                        string strReviewerName = phstItemFields["Reviewer"].ToString();
                        int nReviewerTokenPosition = strReviewerName.IndexOf('#');
                        strReviewerName = strReviewerName.Remove(0, nReviewerTokenPosition + 1);

                        string strTaskAssignee = Web.CurrentUser.LoginName;
                        string strTaskAssigneeName = Web.CurrentUser.Name;
                        if (!(strReviewerName.Equals(strTaskAssignee, StringComparison.InvariantCultureIgnoreCase) ||
                            strReviewerName.Equals(strTaskAssigneeName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            blnIsReviewer = false;
                            strMsg = SPResources.GetLocalizedString<String>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_UserNotReviewer);
                        }
                    }
                }
            }

            // strMsg holds the role message unless the reviewer match replaced it; a site
            // administrator never reaches this branch.
            if (!blnIsReviewer)
            {
                lblMessage.Text = strMsg;
                lblMessage.CssClass = "ms-error";
            }

            return blnIsReviewer;
        }
    }
}
