/*
 * Drives a workflow task form on which the creator of a linked document picks a reviewer, a review
 * process and, for some processes, SAP posting options, and then completes the task. Each request
 * finds the linked document's URL through the task item's workflow link field and classifies it by
 * file type. That type decides which controls are filled, shown, locked and validated. The first
 * load fills the review process list, the reviewer tree and the SAP server list; every request
 * then recomputes the posting controls and locks the form if the task is already done. On
 * completion, the checked choices are written as metadata to the document, and for some types to
 * related files or a data template, and the task item is marked Completed.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Workflows;

namespace Talberen.ralneDor.ShuttleReviewWorkflow
{
    /// <summary>
    /// Task form where the document's creator picks a reviewer and a review process, and optionally
    /// SAP posting. What the page shows and saves depends on the file type of the document linked
    /// to the workflow task (FileBase, ScriptBase, MultiplralneDorBase or MultipleScriptBase).
    /// </summary>
    public class ShuttleDataCollectorTaskForm : CentralWorkflowsPageBase
    {
        #region Protected variables

        protected TreeView treeViewReviewers;
        protected Label lblMessage;
        protected Label lblDataReviewProcess;
        protected Label lblDataReviewProcessMultiple;
        protected Label lblSAPServer;
        protected Label lblSelectedReviewer;
        protected Label lblEnterData;
        protected Label lblFileNameValue;
        protected Label lblReviewer;
        protected DropDownList ddlDataReviewProcess;
        protected RadioButton rdoNone;
        protected RadioButton rdoReviewCreator;
        protected RadioButton rdoSystemPost;
        protected RadioButton rdoAutoPostNow;
        protected DateTimeControl dtStartDate;
        protected RadioButton rdoAutoPostSchedule;
        protected DropDownList ddlSAPServer;
        protected XmlDataSource xmlDataSource1;
        protected Button btnCompleteTask;
        protected HtmlGenericControl divAutoPost;
        protected HtmlGenericControl divSAPServer;
        protected HtmlGenericControl divSelectedReviewer;
        protected HtmlGenericControl divAuto;
        protected HtmlGenericControl divAutoSchedule;
        protected HtmlGenericControl divSchedule;
        protected HtmlGenericControl divPublishAsWebService;
        protected CheckBox chkTaskComplete;
        protected CheckBox chkPublishAsWebService;
        protected CheckBox chkFileAsAttachment;
        protected SPGridView grdMultiple;

        protected string strPageTitle;
        protected string strPageHeader;
        protected Label lblReviewProcessDesc;
        protected Label lblSelectReviewerDesc;

        /// <summary>
        /// Site preferences for this site and product. Several methods reload them from
        /// ShuttleServices and read only the first row of the first table, so the service must
        /// return at least one row.
        /// </summary>
        DataSet dsetPrefrences;
        DataRow drowPrefrence;
        /// <summary>
        /// Starts as FileBase and is reset from the linked document on each request and in each
        /// handler, because page fields are created anew for every request.
        /// </summary>
        EnuFileType objEnuFileType = EnuFileType.FileBase;
        /// <summary>
        /// Review process table with the placeholder row at index 0. It is filled only by
        /// FillDataReviewProcess on the first load, so on postbacks it is an empty table.
        /// </summary>
        DataTable dtblDataReviewProcess = new DataTable();
        /// <summary>
        /// Set by SetAutoPostUI: for FileBase and MultipleScriptBase from site preferences and the
        /// chosen process, for ScriptBase from the shuttle file's stored flags.
        /// </summary>
        bool blnAllowAutoPost, blnAllowSystemPost;
        string strItemUrl = string.Empty;
        /// <summary>
        /// Site preference used as a dropdown index, not as a value. A value of 0 leaves the choice
        /// open, and 0 is also what it holds on postbacks, where it is not reloaded.
        /// </summary>
        int intReviewProcessId;
        /// <summary>
        /// Column name of the site preference that is read into intReviewProcessId.
        /// </summary>
        const string MstrReviewProcessId = "ReviewProcessId";
        /// <summary>
        /// Holds the linked document's XML after ReadXML; FillDataMultiple and the
        /// MultipleScriptBase completion path read it.
        /// </summary>
        XmlDocument xmlDocMultiple = new XmlDocument();
        /// <summary>
        /// Selected grid indices gathered while validating MultiplralneDorBase items, then checked
        /// by CheckForDiffReviewProcess.
        /// </summary>
        ArrayList alstDataReviewProcessMultiple = new ArrayList();
        /// <summary>
        /// Shared list of field names for metadata lookups. Most callers clear it first; callers
        /// that only add to it also request whatever earlier calls left in it.
        /// </summary>
        ArrayList alstFields = new ArrayList();
        #endregion

        /// <summary>
        /// Applies a culture from the CultureInfo query parameter only when the configured
        /// CentralSPVersion starts with "14"; otherwise the base behaviour alone decides. The page
        /// properties and both thread cultures are set before base.InitializeCulture runs.
        /// </summary>
        protected override void InitializeCulture()
        {
            if (Request.QueryString["CultureInfo"] != null && 
                Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("14"))
            {
                String cultureString = Request.QueryString["CultureInfo"];
                if (!string.IsNullOrEmpty(cultureString))
                {
                    this.UICulture = cultureString;
                    this.Culture = cultureString;
                    // CreateSpecificCulture turns a neutral name such as "fr" into a specific
                    // culture such as "fr-FR", which date and number formatting needs. The UI
                    // culture may stay neutral for resource lookup.
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(cultureString);
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(cultureString);
                }
            }
            base.InitializeCulture();
        }

        #region Event Handlers

        /// <summary>
        /// Runs on every request. The linked document's URL and file type are worked out first
        /// because everything below branches on them. Lists and bindings are filled only on the
        /// first load and rely on view state across postbacks, while SetAutoPostUI and
        /// DisableIfTaskComplete run every time. Any exception sends the request to an error page
        /// built from the exception's message.
        /// </summary>
        protected override void OnLoad(EventArgs ea)
        {
            try
            {
                Logger.Debug("Page load started.");
                
                strItemUrl = GetListItemURL();
                objEnuFileType = CommonFunctions.GetFileType(strItemUrl);

                    // ScriptBase items get the data-review wording and every other type gets the
                    // shuttle wording. The page title and the header share one string.
                    if (objEnuFileType == EnuFileType.ScriptBase)
                    {
                        this.lblReviewProcessDesc.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_ReviewProcessDesc_Data);
                        this.lblSelectReviewerDesc.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_SelectReviewerDesc_Data);
                        this.strPageHeader = this.strPageTitle = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_DataCollectorTitle_Data);
                        this.lblEnterData.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ShuttleDataCollectorTask_IDC_DataReviewInformation);
                    }
                    else
                    {
                        this.lblReviewProcessDesc.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_ReviewProcessDesc_Shuttle);
                        this.lblSelectReviewerDesc.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_SelectReviewerDesc_Shuttle);
                        this.strPageHeader = this.strPageTitle = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_DataCollectorTitle_Shuttle);
                        this.lblEnterData.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ShuttleDataCollectorTask_IDC_ScriptReviewInformation);
                    }

                if (!IsPostBack)
                {
                    lblFileNameValue.Text = System.IO.Path.GetFileName(strItemUrl);

                    // Must run before the fill calls below, because it builds
                    // dtblDataReviewProcess and reads intReviewProcessId, which the single
                    // dropdown and each grid row bind to.
                    FillDataReviewProcess();

                    // MultiplralneDorBase shows one process dropdown per listed file in a grid;
                    // the other types use the single dropdown.
                    if (objEnuFileType == EnuFileType.MultiplralneDorBase)
                        FillDataMultiple();
                    else
                        FillDataReviewProcess_single();

                    FillReviewersList();

                    FillSAPServers();

                    // The schedule picker defaults to the user's current local time as given by
                    // SPCommonFunctions.
                    dtStartDate.SelectedDate = SPCommonFunctions.GetCurrentDateTimeForUser();

                    // Each radio button calls the named client-side function when clicked. These
                    // attributes are added only on the first load.
                    rdoNone.Attributes.Add("onclick", "javascript:EnableServerList()");
                    rdoReviewCreator.Attributes.Add("onclick", "javascript:EnableServerList()");
                    rdoSystemPost.Attributes.Add("onclick", "javascript:EnableServerList()");

                    rdoAutoPostNow.Attributes.Add("onclick", "javascript:ScheduleAutoPost()");
                    rdoAutoPostSchedule.Attributes.Add("onclick", "javascript:ScheduleAutoPost()");

                    // Hidden on the first load; TreeViewReviewers_SelectedNodeChanged shows it
                    // once a user node is picked.
                    divSelectedReviewer.Visible = false;
                    Logger.Debug("Page load ended.");
                }
                // Runs on every request and after the fills, because it reads the dropdown's
                // selected index and sets which posting controls are visible and enabled.
                SetAutoPostUI();

                // Comes last so that locking a completed task overrides any enabling done above.
                DisableIfTaskComplete();
            }
            catch (Exception ex)
            {
                // Logs the error, then transfers to the error page whose URL CommonFunctions
                // builds from the exception message.
                Logger.Error("Error occured: ", ex);
                string errEx = ex.Message.ToString();
                string errorURL = CommonFunctions.GetExceptionURL(errEx);
                Server.Transfer(errorURL);
            }  
        }

        /// <summary>
        /// Accepts a tree selection as the reviewer. For ScriptBase items the selection is always
        /// considered; for the other three types it is refused with a no-review message when the
        /// site preference ShuttleFileApproval is false. Only nodes whose tooltip equals the
        /// localized user label count as users; any other node is rejected with the
        /// group-as-reviewer error.
        /// </summary>
        protected void TreeViewReviewers_SelectedNodeChanged(object sender, EventArgs e)
        {
            Logger.Debug("Entering...");
            try
            {
                Boolean isExecute = true;
                strItemUrl = GetListItemURL();
                objEnuFileType = CommonFunctions.GetFileType(strItemUrl);
                switch (objEnuFileType)
                {
                    case EnuFileType.FileBase:
                    case EnuFileType.MultiplralneDorBase:
                    case EnuFileType.MultipleScriptBase:
                        dsetPrefrences = ShuttleServices.GetSitePrefrences(Web.Url, EnuProductType.ralneDor);
                        drowPrefrence = dsetPrefrences.Tables[0].Rows[0];

                        if (Convert.ToBoolean(drowPrefrence["ShuttleFileApproval"]) == false)
                        {
                            isExecute = false;
                        }
                        break;
                }


                if (isExecute)
                {
                    if (treeViewReviewers.SelectedNode.ToolTip.Equals(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common._BAL_IDS_User__), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // CommonFunctions turns the node value into a login name.
                        // BtnCompleteTask_Click later resolves this label text to an SPUser.
                        lblSelectedReviewer.Text = CommonFunctions.GetReviewerLoginNameFromTreeNode(treeViewReviewers.SelectedNode.Value);
                        divSelectedReviewer.Visible = true;
                        lblMessage.Text = string.Empty;
                    }
                    else
                    {
                        lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_GroupAsReviewer);
                        lblMessage.CssClass = "ms-error";
                    }
                }
                else
                {
                    lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDC_NoReviewRequired);
                    lblMessage.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string errEx = ex.Message.ToString();
                string errorURL = CommonFunctions.GetExceptionURL(errEx);
                Server.Transfer(errorURL);
            }
            Logger.Debug("Entering...");
        }

        /// <summary>
        /// Works out the file type again, because it is not kept between requests, and reruns
        /// SetAutoPostUI for the newly chosen process.
        /// </summary>
        protected void DdlDataReviewProcess_indexchanged(object sender, EventArgs e)
        {
            Logger.Debug("Entering...");
            try
            {
                strItemUrl = GetListItemURL();
                objEnuFileType = CommonFunctions.GetFileType(strItemUrl);
                SetAutoPostUI();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string errEx = ex.Message.ToString();
                string errorURL = CommonFunctions.GetExceptionURL(errEx);
                Server.Transfer(errorURL);
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Completes the task in this order: page validators, a past-date check for scheduled
        /// posting, PerformValidations, the reviewer lookup, a set of metadata keys that depends on
        /// the file type, one update of the linked document, and finally marking the task
        /// Completed. Each failed check sets lblMessage and returns before any item is updated;
        /// exceptions go to the error page.
        /// </summary>
        protected void BtnCompleteTask_Click(object sender, EventArgs e)
        {
            Logger.Debug("Button Click: ");


            try
            {
                if (!Page.IsValid)
                {
                    return;
                }

                Hashtable htblMetaInfo = new Hashtable();
                strItemUrl = GetListItemURL();

                // Only the schedule option needs this check, and both sides use the user's local
                // time. Example: a selected 09:00 against a current 09:05 compares below 0 and is
                // refused.
                if (rdoAutoPostSchedule.Checked &&
                    DateTime.Compare(dtStartDate.SelectedDate, SPCommonFunctions.GetCurrentDateTimeForUser()) < 0)
                {
                    lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_PastDateTime);
                    lblMessage.CssClass = "ms-error ";
                    return;
                }
                

                objEnuFileType = CommonFunctions.GetFileType(strItemUrl);
                // Item 0 of the result is the pass flag, and item 1 is the message to show when it
                // fails.
                ArrayList arrlValidations = PerformValidations(objEnuFileType);
                if (Convert.ToBoolean(arrlValidations[0]) == true)
                {
                    bool blnUploadTypeFile = false;

                    dsetPrefrences = ShuttleServices.GetSitePrefrences(Web.Url, EnuProductType.ralneDor);
                    drowPrefrence = dsetPrefrences.Tables[0].Rows[0];
                    SPUser reviewer = null;

                    // A reviewer is needed when the site requires file approval, and always for
                    // ScriptBase items.
                    if (Convert.ToBoolean(drowPrefrence["ShuttleFileApproval"]) || objEnuFileType == EnuFileType.ScriptBase)
                    {
                        // The service returns the text "-1" when the label's name matches no user.
                        // In that case nothing is stored and the message names the name that
                        // failed. The SPUser found by name is what gets stored under Reviewer.
                        string strReviewerId = ShuttleServices.GetUserIDByName(lblSelectedReviewer.Text, Web.Url);
                        reviewer = SPCommonFunctions.GetSPUserFromName(Web, lblSelectedReviewer.Text);
                        if (strReviewerId.Equals("-1", StringComparison.InvariantCultureIgnoreCase))
                        {
                            lblMessage.Text = string.Format(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_UserNotFound), lblSelectedReviewer.Text);
                            lblMessage.CssClass = "ms-error ";
                            return;
                        }
                        htblMetaInfo.Add("Reviewer", reviewer);
                    }

                    switch (objEnuFileType)
                    {
                        case EnuFileType.FileBase:
                            // FileBase stores the process text. Only indices above 1 allow posting
                            // (the placeholder is 0 and the first process is 1), which matches
                            // SetAutoPostUI.
                            htblMetaInfo.Add("DataReviewProcess", ddlDataReviewProcess.SelectedItem.Text);
                            if (ddlDataReviewProcess.SelectedIndex > 1)
                            {
                                // In this branch the flags are stored as "True"/"False" strings,
                                // while the non-posting branch stores booleans.
                                htblMetaInfo.Add("AutoPost", rdoReviewCreator.Checked.ToString());
                                htblMetaInfo.Add("SystemPost", rdoSystemPost.Checked.ToString());
                                if (rdoSystemPost.Checked || rdoReviewCreator.Checked)
                                {
                                    blnUploadTypeFile = chkFileAsAttachment.Checked;
                                    string strServer = ddlSAPServer.SelectedItem.Text;
                                    // Parses the server text as "<label>: <system>-<client>".
                                    // Example "Server: ABC-100": the ':' at 6 gives a start of 8
                                    // and the '-' at 11 gives system "ABC" (length 3) and client
                                    // "100". Text with no '-', or with a '-' before the system
                                    // start, gives a negative length, and Substring throws.
                                    int intIndexSAPSystem = strServer.IndexOf(":") + 2;
                                    int intSeperateIndex = strServer.IndexOf("-");
                                    string strSAPSystemID = strServer.Substring(intIndexSAPSystem, (intSeperateIndex - intIndexSAPSystem));
                                    string strSAPClient = strServer.Substring(intSeperateIndex + 1);

                                    htblMetaInfo.Add("SAPSystemID", strSAPSystemID);
                                    htblMetaInfo.Add("SAPClient", strSAPClient);
                                    // Also copies the SAP choice onto the document's data template
                                    // item.
                                    FillAutoPostPropDataTemplate(strSAPSystemID, strSAPClient, rdoReviewCreator.Checked,
						                                rdoSystemPost.Checked);
                                }
                            }
                            else
                            {
                                // The publish-as-web-service choice is stored only when the
                                // process does not allow posting.
                                htblMetaInfo.Add("PublishAsWebService", chkPublishAsWebService.Checked.ToString());
                                htblMetaInfo.Add("AutoPost", false);
                                htblMetaInfo.Add("SystemPost", false);
                            }
                            // False unless a posting option was chosen and the attachment box was
                            // checked.
                            htblMetaInfo.Add("FileAsAttachment", blnUploadTypeFile);
                            break;
                        // MultipleScriptBase stores the same keys as FileBase except
                        // PublishAsWebService. It then also writes the process, and the attachment
                        // flag when posting is chosen, onto every file listed in the document's
                        // XML.
                        case EnuFileType.MultipleScriptBase:
                            htblMetaInfo.Add("DataReviewProcess", ddlDataReviewProcess.SelectedItem.Text);
                            if (ddlDataReviewProcess.SelectedIndex > 1)
                            {
                                htblMetaInfo.Add("AutoPost", rdoReviewCreator.Checked.ToString());
                                htblMetaInfo.Add("SystemPost", rdoSystemPost.Checked.ToString());
                                if (rdoSystemPost.Checked || rdoReviewCreator.Checked)
                                {
                                    blnUploadTypeFile = chkFileAsAttachment.Checked;
                                    string strScriptServer = ddlSAPServer.SelectedItem.Text;
                                    int intIndexScriptSAPSystem = strScriptServer.IndexOf(":") + 2;
                                    int intSeperateScriptIndex = strScriptServer.IndexOf("-");
                                    string strScriptSAPSystemID = strScriptServer.Substring(intIndexScriptSAPSystem, (intSeperateScriptIndex - intIndexScriptSAPSystem));
                                    string strScriptSAPClient = strScriptServer.Substring(intSeperateScriptIndex + 1);

                                    htblMetaInfo.Add("SAPSystemID", strScriptSAPSystemID);
                                    htblMetaInfo.Add("SAPClient", strScriptSAPClient);
                                    FillAutoPostPropDataTemplate(strScriptSAPSystemID, strScriptSAPClient, rdoReviewCreator.Checked,
						                                rdoSystemPost.Checked);
                                }
                            }
                            else
                            {
                                htblMetaInfo.Add("AutoPost", false);
                                htblMetaInfo.Add("SystemPost", false);
                            }
                            htblMetaInfo.Add("FileAsAttachment", blnUploadTypeFile);
                            // ReadXML loads from strItemUrl, which GetListItemURL set above.
                            ReadXML();
                            XmlNodeList xnodeMultipleFiles = xmlDocMultiple.SelectNodes("DocumentElement/MultiplralneDorFiles");
                            string strTempFilePath = string.Empty;
                            string web = Web.Url;
                            Hashtable htblMetaInfoMultiple = new Hashtable();
                            if(rdoSystemPost.Checked || rdoReviewCreator.Checked)
                            {
                                htblMetaInfoMultiple.Add("FileAsAttachment", blnUploadTypeFile);
                            }
                            htblMetaInfoMultiple.Add("DataReviewProcess", ddlDataReviewProcess.SelectedItem.Text);
                            // Elements with no child nodes are skipped. Every other element needs
                            // a FilePath child, or node["FilePath"] is null and the call throws.
                            foreach (XmlNode node in xnodeMultipleFiles)
                            {
                                if (node.ChildNodes.Count != 0)
                                {
                                    strTempFilePath = node["FilePath"].InnerText;
                                    SPCommonFunctions.UpdateItem(web, strTempFilePath, htblMetaInfoMultiple, true);
                                }
                            }
                            break;
                        // ScriptBase takes its process and posting settings from the stored
                        // version of its shuttle file rather than from the form, so the locked
                        // controls on the page do not decide them.
                        case EnuFileType.ScriptBase:
                            alstFields.Clear();
                            alstFields.Add("ShuttleFilePath");
                            alstFields.Add("ShuttleFileVersion");
                            Hashtable htblDataMetaInfo = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strItemUrl, alstFields);
                            alstFields.Clear();

                            // The scheduled run time is stored in UTC, converted from the user's
                            // local selection.
                            if (rdoAutoPostSchedule.Checked)
                            {
                                DateTime dtRunDateTime = SPCommonFunctions.GetUTCDateTimeForUser(dtStartDate.SelectedDate);
                                htblMetaInfo["RunDateTime"] = dtRunDateTime;
                            }

                            string strShuttleFilePath = htblDataMetaInfo["ShuttleFilePath"].ToString();
                            // A path containing "MultiplralneDorFiles" points to a link item. The
                            // real shuttle file is found through that item's "MetaInfo FilePath"
                            // field.
                            if (strShuttleFilePath.Contains("MultiplralneDorFiles"))
                            {
                                Logger.Debug("Link Shuttle file.");
                                alstFields.Clear();
                                alstFields.Add("MetaInfo FilePath");
                                Hashtable htblLinkMetaInfo = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strShuttleFilePath, alstFields);
                                strShuttleFilePath = htblLinkMetaInfo["MetaInfo FilePath"].ToString();
                                Logger.Debug("Corresponding ShuttleFilePath: " + strShuttleFilePath);
                            }

                            // The version taken from the data item pins the metadata read below to
                            // that exact shuttle file version.
                            string strShuttleFileVersion = htblDataMetaInfo["ShuttleFileVersion"].ToString();
                            alstFields.Add("DataReviewProcess");
                            alstFields.Add("AutoPost");
                            alstFields.Add("SystemPost");
                            alstFields.Add("SAPSystemID");
                            alstFields.Add("SAPClient");
                            alstFields.Add("FileAsAttachment");

                            Hashtable htblShuttleMetaInfo = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strShuttleFilePath, alstFields, strShuttleFileVersion);
                            // Without a stored process the form is locked and an error is shown.
                            // The keys below are still filled from whatever that version holds.
                            if (htblShuttleMetaInfo["DataReviewProcess"] != null)
                            {
                                htblMetaInfo["DataReviewProcess"] = htblShuttleMetaInfo["DataReviewProcess"].ToString();
                            }
                            else
                            {
                                DisableAllControls();
                                lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_ShuttleFileDataReviewProcessNotSet);
                                lblMessage.CssClass = "ms-error";
                            }

                            bool blnShuttleAutoPost = false;
                            bool blnShuttleSystemPost = false;
                            // Missing flags count as false, and flags that are present must read
                            // "True" or "False" for Convert.ToBoolean. Both are written back as
                            // strings.
                            if (htblShuttleMetaInfo.ContainsKey("AutoPost"))
                            {
                                blnShuttleAutoPost = Convert.ToBoolean(htblShuttleMetaInfo["AutoPost"].ToString());
                            }
                            if (htblShuttleMetaInfo.ContainsKey("SystemPost"))
                            {
                                blnShuttleSystemPost = Convert.ToBoolean(htblShuttleMetaInfo["SystemPost"].ToString());
                            }
                            htblMetaInfo["AutoPost"] = blnShuttleAutoPost.ToString();
                            htblMetaInfo["SystemPost"] = blnShuttleSystemPost.ToString();

                            // The SAP keys are copied only when one of the flags is set, and in
                            // that case they must be present on the shuttle file.
                            if (blnShuttleAutoPost || blnShuttleSystemPost)
                            {
                                htblMetaInfo["SAPSystemID"] = htblShuttleMetaInfo["SAPSystemID"].ToString();
                                htblMetaInfo["SAPClient"] = htblShuttleMetaInfo["SAPClient"].ToString();
                            }

                            // FileAsAttachment is copied only when the shuttle file has it;
                            // otherwise the key is left out of the update.
                            if (htblShuttleMetaInfo["FileAsAttachment"] != null)
                            {
                                htblMetaInfo["FileAsAttachment"] = htblShuttleMetaInfo["FileAsAttachment"].ToString();
                            }
                            break;
                        // Each grid row's choice is written to its own file, and the main document
                        // gets the process with the highest selected index. Example: rows at
                        // indices 2, 1 and 3 give the third row's text. On a tie the first such
                        // row wins, because the test is strictly greater.
                        case EnuFileType.MultiplralneDorBase:
                            string strMaxReviewProcess = string.Empty;
                            int intMaxReviewIndex = -1;
                            string strWebUrl = Web.Url;
                            string strFilePath = string.Empty;
                            string strRowReviewProcess = string.Empty;
                            Label lblFilePath = null;
                            DropDownList ddlRowReviewProcess = null;
                            Hashtable htblRowMetaInfo = new Hashtable();
                            foreach (SPGridViewRow row in grdMultiple.Rows)
                            {
                                ddlRowReviewProcess = (DropDownList)row.Cells[0].FindControl("DdlDataReviewProcessMultiple");
                                lblFilePath = (Label)row.Cells[0].FindControl("lblFilePath");
                                // The text of the row's selected item is what gets stored; the
                                // index only decides the document-level value.
                                strRowReviewProcess = ddlRowReviewProcess.Items[ddlRowReviewProcess.SelectedIndex].Text;
                                if (ddlRowReviewProcess.SelectedIndex > intMaxReviewIndex)
                                {
                                    strMaxReviewProcess = strRowReviewProcess;
                                    intMaxReviewIndex = ddlRowReviewProcess.SelectedIndex;
                                }
                                strFilePath = lblFilePath.Text;
                                // One table is reused and cleared for each row, because
                                // Hashtable.Add throws on a repeated key.
                                htblRowMetaInfo.Add("DataReviewProcess", strRowReviewProcess);
                                SPCommonFunctions.UpdateItem(strWebUrl, strFilePath, htblRowMetaInfo, true);
                                htblRowMetaInfo.Clear();
                            }
                            htblMetaInfo.Add("DataReviewProcess", strMaxReviewProcess);
                            break;
                        default:
                            break;
                    }

                    // One write of all collected keys to the linked document. Every UpdateItem
                    // call in this form passes true as the last argument.
                    SPCommonFunctions.UpdateItem(Web.Url, strItemUrl, htblMetaInfo, true);

                    // Setting both Status and CentralWorkflowOutcome to Completed closes the task
                    // item.
                    Hashtable htblTaskMetaInfo = new Hashtable();
                    htblTaskMetaInfo["Status"] = "Completed";
                    htblTaskMetaInfo["CentralWorkflowOutcome"] = "Completed";
                    SPCommonFunctions.UpdateWorkflowTask(Web.Url, GetTaskListItemURL(), htblTaskMetaInfo);

                    lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_CompletedSuccessfully);
                    lblMessage.CssClass = "ms-successcolor";
                    // The controls are locked and chkTaskComplete is checked, so the page shows
                    // completion without a reload.
                    btnCompleteTask.Enabled = false;
                    rdoNone.Enabled = false;
                    rdoReviewCreator.Enabled = false;
                    rdoSystemPost.Enabled = false;
                    chkTaskComplete.Checked = true;

                    // Redirects to the site's Tasks list unless the CallApp query parameter is
                    // present or CentralSPVersion starts with "14.". Passing false and then
                    // calling CompleteRequest ends the request without the thread abort that a
                    // plain Redirect raises.
                    if (Request.QueryString["CallApp"] == null &&
                        !Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("14."))
                    {
                        Response.Redirect((CommonFunctions.CombineUrl(Web.Url, "Lists/Tasks/AllItems.aspx")), false);
                        Context.ApplicationInstance.CompleteRequest();
                    }
                }
                else
                {
                    lblMessage.Text = arrlValidations[1].ToString();
                    lblMessage.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string errEx = ex.Message.ToString();
                string errorURL = CommonFunctions.GetExceptionURL(errEx);
                Server.Transfer(errorURL);
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Called for each grid row while FillDataMultiple binds the grid, which happens only on
        /// the first load, when dtblDataReviewProcess is filled. Each data row's dropdown uses
        /// column 1 as text and column 0 as value. A positive ReviewProcessId preference selects
        /// that index and locks the row. Example: 2 selects the item at index 2, which is the
        /// second real process after the placeholder.
        /// </summary>
        protected void GrdMultiple_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            Logger.Debug("Entering...");
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DropDownList ddl = (DropDownList)e.Row.Cells[0].FindControl("DdlDataReviewProcessMultiple");

                ddl.DataSource = this.dtblDataReviewProcess;
                ddl.DataTextField = this.dtblDataReviewProcess.Columns[1].ToString();
                ddl.DataValueField = this.dtblDataReviewProcess.Columns[0].ToString();
                ddl.DataBind();

                if (intReviewProcessId > 0)
                {
                    ddl.SelectedIndex = intReviewProcessId;
                    ddl.Enabled = false;
                }
            }
            Logger.Debug("Exiting...");
        }
        #endregion

        #region Private functions

        /// <summary>
        /// Returns false when the gathered indices contain both 2 and 3. Otherwise it returns true
        /// and sorts the list in place. ArrayList.Contains compares the boxed ints with Equals, so
        /// 2 matches a stored SelectedIndex of 2. Example: indices 1, 2, 2 pass; 2, 3 fail.
        /// </summary>
        private bool CheckForDiffReviewProcess()
        {
            Logger.Debug("Entering...");
            bool blnReturnValue = true;
            bool blnFoundOrderProcessing = alstDataReviewProcessMultiple.Contains(2);
            bool blnFoundDataUpload = alstDataReviewProcessMultiple.Contains(3);

            if (blnFoundOrderProcessing && blnFoundDataUpload != false)
            {
                blnReturnValue = false;
            }
            else
            {
                alstDataReviewProcessMultiple.Sort();
            }
            Logger.Debug("Exiting...");
            return blnReturnValue;
        }

        /// <summary>
        /// Reads ows_Completed from the task item and, when it reads true, locks the form and shows
        /// the already-complete message. The field must be present and hold text that
        /// Convert.ToBoolean accepts, or the exception ends in OnLoad's error transfer.
        /// </summary>
        private void DisableIfTaskComplete()
        {
            Logger.Debug("Entering...");
            string strTaskItemUrl = GetTaskListItemURL();
            ArrayList metaFields = new ArrayList();
            metaFields.Add("ows_Completed");
            Hashtable htblTaskMetaInfo = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strTaskItemUrl, metaFields);
            bool isTaskComplete = Convert.ToBoolean(htblTaskMetaInfo["ows_Completed"].ToString());
            if (isTaskComplete)
            {
                DisableAllControls();
                lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_TaskAlreadyComplete);
                lblMessage.CssClass = "ms-error";
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Decides which posting controls are shown, enabled and checked for the current file type.
        /// It is called on every request and again when the process selection changes.
        /// </summary>
        private void SetAutoPostUI()
        {
            Logger.Debug("Entering...");
            switch (objEnuFileType)
            {
                case EnuFileType.FileBase:
                case EnuFileType.MultipleScriptBase:
                    {
                        // This local variable hides the field of the same name. The local means
                        // the chosen process allows posting (index above 1); the field
                        // additionally needs the site's ALLOWAUTOPOST preference.
                        bool blnAllowAutoPost = false;
                        if (ddlDataReviewProcess.SelectedIndex > 1)
                        {
                            blnAllowAutoPost = true;
                        }
                        divAuto.Visible = blnAllowAutoPost;
                        divAutoSchedule.Visible = false;
                        divSchedule.Visible = false;


                        dsetPrefrences = ShuttleServices.GetSitePrefrences(Web.Url, EnuProductType.ralneDor);
                        drowPrefrence = dsetPrefrences.Tables[0].Rows[0];

                        if (Convert.ToBoolean(drowPrefrence["ALLOWAUTOPOST"]))
                        {
                            if (blnAllowAutoPost)
                            {
                                this.blnAllowAutoPost = true;
                            }
                        }

                        // System posting also needs the SYSTEMPOST preference and, as
                        // ShuttleServices checks it, the designer role for the current user.
                        if (Convert.ToBoolean(drowPrefrence["SYSTEMPOST"]) &&
                            ShuttleServices.CheckSystemPostDesignerRole(Web.Url, Web.CurrentUser.LoginName))
                        {
                            if (blnAllowAutoPost)
                            {
                                this.blnAllowSystemPost = true;
                            }
                        }

                        // The fields start false on each request, so these results depend only on
                        // this request's checks. Example: process at index 2, ALLOWAUTOPOST true,
                        // SYSTEMPOST false: divAuto shows, rdoSystemPost is hidden and the server
                        // list is enabled.
                        divAuto.Visible = blnAllowAutoPost && this.blnAllowAutoPost;
                        rdoNone.Checked = blnAllowAutoPost && this.blnAllowAutoPost;
                        rdoAutoPostNow.Checked = true;

                        // The reviewer-or-creator option shows only when the REVIEWERORCREATOR
                        // preference is true and the process allows posting.
                        rdoReviewCreator.Visible = Convert.ToBoolean(drowPrefrence["REVIEWERORCREATOR"]) == false
                                                       ? false
                                                       : blnAllowAutoPost;
                        rdoSystemPost.Visible = this.blnAllowAutoPost && this.blnAllowSystemPost;

                        if(rdoReviewCreator.Checked)
                        {
                            lblSAPServer.Visible = true;
                        }

                        // Enabled only when at least one posting permission field is set and the
                        // process allows posting.
                        ddlSAPServer.Enabled = this.blnAllowAutoPost || this.blnAllowSystemPost ? blnAllowAutoPost : false;

                        // Documents flagged as upload type cannot auto-post, so the posting
                        // section is hidden and a message is shown. The message is cleared when
                        // the process would not allow posting anyway.
                        bool blnIsDocUploadType = IsDocumentUploadType();

                        if (blnIsDocUploadType)
                        {
                            if (blnAllowAutoPost)
                            {
                                divAuto.Visible = false;
                                ddlSAPServer.Enabled = false;
                                lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_CantAutoPostUploadType);
                                lblMessage.CssClass = "ms-error";
                            }
                            else
                            {
                                lblMessage.Text = string.Empty;
                            }
                        }
                        break;
                    }
                // ScriptBase mirrors the settings stored on the shuttle file version and locks
                // every posting control, so the user sees them but cannot change them. Names are
                // added to the field list without clearing it first, so these lookups also request
                // any names it already holds.
                case EnuFileType.ScriptBase:
                    {
                        chkFileAsAttachment.Visible = false;
                        string strTempListItemUrl = GetListItemURL();
                        alstFields.Add("ShuttleFilePath");
                        alstFields.Add("ShuttleFileVersion");



                        Hashtable htblMetaInfoTemp = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strTempListItemUrl, alstFields);
                        String shuttleFilePath = htblMetaInfoTemp["ShuttleFilePath"].ToString();

                        // As in BtnCompleteTask_Click, a path containing "MultiplralneDorFiles"
                        // points to a link item, and that item's "MetaInfo FilePath" field gives
                        // the real shuttle file.
                        if(shuttleFilePath.Contains("MultiplralneDorFiles")){
                            Logger.Debug("Link Shuttle file.");
                            alstFields.Add("MetaInfo FilePath");
                            Hashtable htblTempMetaInfo = SPCommonFunctions.GetListItemMetaInfo(Web.Url, shuttleFilePath, alstFields);
                            shuttleFilePath = htblTempMetaInfo["MetaInfo FilePath"].ToString();
                            Logger.Debug("Corresponding ShuttleFilePath: " + shuttleFilePath);
                        }

                        String shuttleFileVersion = htblMetaInfoTemp["ShuttleFileVersion"].ToString();
                        alstFields.Clear();
                        alstFields.Add("AutoPost");
                        alstFields.Add("SystemPost");
                        alstFields.Add("SAPSystemID");
                        alstFields.Add("SAPClient");

                        // Posting flags and the server are read from the pinned shuttle file
                        // version.
                        Hashtable htblShuttleFileMetaInfo = SPCommonFunctions.GetListItemMetaInfo(Web.Url, shuttleFilePath, alstFields, shuttleFileVersion);
                        blnAllowAutoPost = false;
                        blnAllowSystemPost = false;
                        rdoAutoPostNow.Checked = true;
                        if (htblShuttleFileMetaInfo["AutoPost"] != null)
                        {
                            blnAllowAutoPost = Convert.ToBoolean(htblShuttleFileMetaInfo["AutoPost"].ToString());
                        }

                        if (htblShuttleFileMetaInfo["SystemPost"] != null)
                        {
                            blnAllowSystemPost = Convert.ToBoolean(htblShuttleFileMetaInfo["SystemPost"].ToString());
                        }

                        // The stored system and client are mapped to a server configuration id.
                        // Only a positive id is accepted, and it selects the matching row in the
                        // list after it is bound again. No match throws an exception naming the
                        // system and client.
                        if (blnAllowAutoPost || blnAllowSystemPost)
                        {
                            ShuttleServices objShuttleServices = new ShuttleServices();
                            DataSet dsetSap = objShuttleServices.GetSapServers(Web.Url);
                            string strSAPSystemID = htblShuttleFileMetaInfo["SAPSystemID"].ToString();
                            string strSAPClient = htblShuttleFileMetaInfo["SAPClient"].ToString();

                            int intSAPCentralServerConfigID = objShuttleServices.GetSAPServerConfigID(Web.Url, strSAPSystemID, strSAPClient);

                            if (intSAPCentralServerConfigID > 0)
                            {
                                ddlSAPServer.DataTextField = "SAPServer";
                                ddlSAPServer.DataValueField = "ID";
                                ddlSAPServer.DataSource = dsetSap.Tables[0];
                                ddlSAPServer.DataBind();
                                ddlSAPServer.SelectedValue = intSAPCentralServerConfigID.ToString();

                                divSAPServer.Visible = true;
                                divAutoSchedule.Visible = true;
                                divSchedule.Visible = true;
                            }
                            else
                            {
                                throw new Exception(string.Format(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_SAPServerNotFound), strSAPSystemID, strSAPClient));
                            }
                        }
                        else
                        {
                            divSAPServer.Visible = false;
                            divAuto.Visible = false;
                            divAutoSchedule.Visible = false;
                            divSchedule.Visible = false;
                        }
                        // The radio buttons show the stored flags but are disabled, and rdoNone is
                        // always unchecked.
                        rdoReviewCreator.Checked = blnAllowAutoPost;
                        rdoReviewCreator.Enabled = false;

                        rdoSystemPost.Checked = blnAllowSystemPost;
                        rdoSystemPost.Enabled = false;

                        rdoNone.Checked = false;
                        rdoNone.Enabled = false;

                        // The server section ends up visible whichever branch ran above, and the
                        // list is always locked.
                        divSAPServer.Visible = true;
                        ddlSAPServer.Enabled = false;
                        break;
                    }
                // MultiplralneDorBase never offers posting, so every posting control and section
                // is hidden and disabled.
                case EnuFileType.MultiplralneDorBase:
                    {
                        divAutoSchedule.Visible = false;
                        divSchedule.Visible = false;
                        rdoReviewCreator.Enabled = false;
                        rdoReviewCreator.Visible = false;

                        rdoSystemPost.Enabled = false;
                        rdoSystemPost.Visible = false;

                        rdoNone.Enabled = false;
                        rdoNone.Visible = false;

                        ddlSAPServer.Enabled = false;
                        divSAPServer.Visible = false;
                        divAuto.Visible = false;
                        break;
                    }
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Binds the SAP server list, with SAPServer as text and ID as value, from the first table
        /// ShuttleServices returns for the site. It runs only on the first load.
        /// </summary>
        private void FillSAPServers()
        {
            Logger.Debug("Entering...");
            // MultiplralneDorBase gets no server list because it never posts.
            switch (objEnuFileType)
            {
                case EnuFileType.FileBase:
                case EnuFileType.ScriptBase:
                case EnuFileType.MultipleScriptBase:
                    {
                        ShuttleServices objShuttleServices = new ShuttleServices();
                        DataSet dsetSap = objShuttleServices.GetSapServers(Web.Url);
                        ddlSAPServer.DataTextField = "SAPServer";
                        ddlSAPServer.DataValueField = "ID";
                        ddlSAPServer.DataSource = dsetSap.Tables[0];
                        ddlSAPServer.DataBind();


                        break;
                    }
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Builds the shared review process table. The first row the service returns is dropped and
        /// a placeholder (id -1 with the localized Select text) is inserted at index 0, so real
        /// processes start at index 1. It also loads the ReviewProcessId preference. Example:
        /// service rows A, B, C, D become Select, B, C, D.
        /// </summary>
        private void FillDataReviewProcess()
        {
            Logger.Debug("Entering...");

            DataSet dsetReviewProcess = ShuttleServices.GetReviewProcessList(Web.Url);
            DataTable dtblReviewProcess = dsetReviewProcess.Tables[0];
            dtblReviewProcess.Rows.RemoveAt(0);

            DataRow drowNew = dtblReviewProcess.NewRow();
            drowNew[0] = -1;
            drowNew[1] = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.WebPart_IDC_Select);
            dtblReviewProcess.Rows.InsertAt(drowNew, 0);

            dtblDataReviewProcess = dtblReviewProcess;

            dsetPrefrences = ShuttleServices.GetSitePrefrences(Web.Url, EnuProductType.ralneDor);
            drowPrefrence = dsetPrefrences.Tables[0].Rows[0];
            intReviewProcessId = Convert.ToInt32(drowPrefrence[MstrReviewProcessId]);

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Switches the page to grid mode and fills the grid from the linked XML document.
        /// </summary>
        private void FillDataMultiple()
        {
            Logger.Debug("Entering...");

            ddlDataReviewProcess.Visible = false;
            this.lblDataReviewProcess.Visible = false;
            this.lblDataReviewProcessMultiple.Visible = true;
            this.grdMultiple.Visible = true;

            ReadXML();

            // Each non-empty MultiplralneDorFiles element becomes one grid row. FileName,
            // DataReviewProcess and FilePath must all exist, or the null element throws.
            XmlNodeList xnodeMultipleFiles = xmlDocMultiple.SelectNodes("DocumentElement/MultiplralneDorFiles");
            DataTable dt = new DataTable();

            dt.Columns.Add("FileName", typeof(string));
            dt.Columns.Add("FilePath", typeof(string));
            dt.Columns.Add("DataReviewProcess", typeof(string));
            DataRow dr = null;
            foreach (XmlNode node in xnodeMultipleFiles)
            {
                if (node.ChildNodes.Count != 0)
                {
                    dr = dt.NewRow();
                    dr["FileName"] = node["FileName"].InnerText;
                    dr["DataReviewProcess"] = node["DataReviewProcess"].InnerText;
                    dr["FilePath"] = node["FilePath"].InnerText;
                    dt.Rows.Add(dr);
                }
            }

            // Binding raises GrdMultiple_RowDataBound for each row, which fills that row's process
            // dropdown.
            grdMultiple.DataSource = dt;
            grdMultiple.DataBind();

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Loads the linked document into xmlDocMultiple; strItemUrl must already be set, as
        /// GetListItemURL does. A null XmlResolver stops the loader from fetching external DTDs or
        /// entities referenced by the file.
        /// </summary>
        private void ReadXML()
        {
            Logger.Debug("Entering...");

            Stream strFile = SPCommonFunctions.GetFile(Web.Url, strItemUrl);
            xmlDocMultiple.XmlResolver = null;
            xmlDocMultiple.Load(strFile);

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Binds the single process dropdown, then chooses and possibly locks its selection
        /// according to file type. FileBase and MultipleScriptBase follow the document's
        /// DataSourceName: "XMLForms" fixes index 1 and turns on publish-as-web-service, "MSAccess"
        /// hides the dropdown, and any other value or none falls back to a positive ReviewProcessId
        /// preference. The other branch serves ScriptBase and takes the process from the shuttle
        /// file.
        /// </summary>
        private void FillDataReviewProcess_single()
        {
            Logger.Debug("Entering...");
            ddlDataReviewProcess.DataSource = dtblDataReviewProcess;
            ddlDataReviewProcess.DataTextField = dtblDataReviewProcess.Columns[1].ToString();
            ddlDataReviewProcess.DataValueField = dtblDataReviewProcess.Columns[0].ToString();
            ddlDataReviewProcess.DataBind();

            if (objEnuFileType == EnuFileType.FileBase || objEnuFileType == EnuFileType.MultipleScriptBase)
            {
                alstFields.Clear();
                alstFields.Add("DataSourceName");
                Hashtable htblMetaInfoTemp = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strItemUrl, alstFields);

                string strDataSourceName = string.Empty;
                if (htblMetaInfoTemp.ContainsKey("DataSourceName"))
                {
                    strDataSourceName = htblMetaInfoTemp["DataSourceName"].ToString();
                }

                if (strDataSourceName.Equals("XMLForms", StringComparison.InvariantCultureIgnoreCase))
                {
                    ddlDataReviewProcess.SelectedIndex = 1;
                    ddlDataReviewProcess.Enabled = false;
                    divPublishAsWebService.Visible = true;
                    chkPublishAsWebService.Checked = true;
                }
                else if (strDataSourceName.Equals("MSAccess", StringComparison.InvariantCultureIgnoreCase))
                {
                    ddlDataReviewProcess.Visible = false;
                    divPublishAsWebService.Visible = false;
                }
                else if (intReviewProcessId > 0)
                {
                    ddlDataReviewProcess.SelectedIndex = intReviewProcessId;
                    ddlDataReviewProcess.Enabled = false;
                }
            }
            else
            {
                // Both ShuttleFilePath and ShuttleFileVersion must be on the data item. If either
                // is absent, a not-found message naming the item and the field is thrown.
                string strTempListItemUrl = GetListItemURL();
                alstFields.Clear();
                alstFields.Add("ShuttleFilePath");
                alstFields.Add("ShuttleFileVersion");
                Hashtable htblMetaInfoTemp = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strTempListItemUrl, alstFields);
                string shuttleFilePath = string.Empty;
                if (htblMetaInfoTemp.Contains("ShuttleFilePath"))
                {
                    shuttleFilePath = htblMetaInfoTemp["ShuttleFilePath"].ToString();
                }
                else
                {
                    throw new Exception(string.Format(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_MetaDataNotFound), strTempListItemUrl, "ShuttleFilePath"));
                }

                string shuttleFileVersion = string.Empty;
                if (htblMetaInfoTemp.Contains("ShuttleFileVersion"))
                {
                    shuttleFileVersion = htblMetaInfoTemp["ShuttleFileVersion"].ToString();
                }
                else
                {
                    throw new Exception(string.Format(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_MetaDataNotFound), strTempListItemUrl, "ShuttleFileVersion"));
                }

                // Confirms that the shuttle file exists before its versioned metadata is read.
                SPCommonFunctions.CheckFileExistsOnSite(Web.Url, shuttleFilePath);
                alstFields.Clear();
                alstFields.Add("DataReviewProcess");
                string dataReviewProcess = string.Empty;
                htblMetaInfoTemp = SPCommonFunctions.GetListItemMetaInfo(Web.Url, shuttleFilePath, alstFields, shuttleFileVersion);

                if (htblMetaInfoTemp.ContainsKey("DataReviewProcess"))
                {
                    dataReviewProcess = htblMetaInfoTemp["DataReviewProcess"].ToString();
                }
                else
                {
                    DisableAllControls();
                    lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_ShuttleFileDataReviewProcessNotSet);
                    lblMessage.CssClass = "ms-error";
                }

                // The process name is mapped to an enum whose numeric value is used directly as
                // the dropdown index. The enum order must therefore match the list order, with the
                // placeholder at 0.
                EnuDataReviewProcess dataProcess = CommonFunctions.GetDataReviewProcessFromName(dataReviewProcess);
                ddlDataReviewProcess.SelectedIndex = Convert.ToInt32(dataProcess);
                ddlDataReviewProcess.Enabled = false;
            }



            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Prepares the reviewer tree. For every type except ScriptBase, a false
        /// ShuttleFileApproval preference replaces the tree with a no-review text put in
        /// lblSelectedReviewer, which also gives that label a non-empty value for the reviewer
        /// checks in PerformValidations. The tree's XML always comes from ShuttleServices for the
        /// current user: data reviewers for ScriptBase and shuttle reviewers otherwise.
        /// </summary>
        private void FillReviewersList()
        {
            Logger.Debug("Entering...");
            switch (objEnuFileType)
            {
                case EnuFileType.FileBase:
                case EnuFileType.MultiplralneDorBase:
                case EnuFileType.MultipleScriptBase:
                    dsetPrefrences = ShuttleServices.GetSitePrefrences(Web.Url, EnuProductType.ralneDor);
                    drowPrefrence = dsetPrefrences.Tables[0].Rows[0];
                    if (Convert.ToBoolean(drowPrefrence["ShuttleFileApproval"]) == false)
                    {
                        lblSelectedReviewer.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDC_NoReviewRequired);
                        divSelectedReviewer.Visible = true;
                        treeViewReviewers.Visible = false;
                        lblSelectReviewerDesc.Visible = false;
                        lblReviewer.Visible = false;
                    }
                    break;
            }
            XmlDocument xmlDoc = null;
            if (objEnuFileType == EnuFileType.ScriptBase)
            {
                xmlDoc = ShuttleServices.GetDataReviewers_XML(Web.Url, SPContext.Current.Web.CurrentUser.LoginName);
            }
            else
            {
                xmlDoc = ShuttleServices.GetShuttleReviewers_XML(Web.Url, SPContext.Current.Web.CurrentUser.LoginName);
            }

            // The tree binds through xmlDataSource1, so the document is passed over as its full
            // XML text.
            xmlDataSource1.Data = xmlDoc.OuterXml;
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Returns a two-item list: a pass flag and the message of the first failed check, which is
        /// empty when all checks pass. Only the document's author, matched by login or display
        /// name, or a site collection administrator may complete the task. After that, the checks
        /// for the file type run in order and stop at the first failure.
        /// </summary>
        private ArrayList PerformValidations(EnuFileType objEnuFileType)
        {
            Logger.Debug("Entering...");
            ArrayList returnValidations = new ArrayList();
            bool blnValidCheck = true;
            string strMessage = string.Empty;
            // The shared field list is not cleared here, so Author is requested together with any
            // names left by earlier lookups.
            alstFields.Add("Author");
            Hashtable htblMetaInfoTemp = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strItemUrl, alstFields);

            if (htblMetaInfoTemp["Author"] != null)
            {
                string strAuthor = htblMetaInfoTemp["Author"].ToString();
                // The author value has the lookup form "<id>;#<name>", and everything up to and
                // including the first '#' is removed. Example: "5;#user1" gives "user1". With no
                // '#', IndexOf returns -1 and Remove(0, 0) leaves the text unchanged.
                int intposn = strAuthor.IndexOf('#');
                strAuthor = strAuthor.Remove(0, intposn + 1);

                string curUserLogin = Web.CurrentUser.LoginName;
                string curUserName = Web.CurrentUser.Name;

                if (!strAuthor.Equals(curUserLogin, StringComparison.InvariantCultureIgnoreCase)
                    && !strAuthor.Equals(curUserName, StringComparison.InvariantCultureIgnoreCase)
                    && !Web.CurrentUser.IsSiteAdmin)
                {
                    blnValidCheck = false;
                    strMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_TaskNotOfCurrentUser);
                }
                else
                {
                    switch (objEnuFileType)
                    {
                        case EnuFileType.FileBase:
                        case EnuFileType.MultipleScriptBase:
                            // FileBase and MultipleScriptBase need a reviewer and a real process
                            // (index 0 is the placeholder and -1 means no selection). When a
                            // posting option is checked for a process that allows posting, they
                            // also need a selected server.
                            if (lblSelectedReviewer.Text.Length == 0)
                            {
                                blnValidCheck = false;
                                strMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_SelectReviewer);
                            }
                            else if (ddlDataReviewProcess.SelectedIndex <= 0)
                            {
                                blnValidCheck = false;
                                strMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ShuttleDataCollectorTask_IDM_SelectDataReviewProcess);
                            }
                            else if ((rdoReviewCreator.Checked || rdoSystemPost.Checked)
                                     && ddlDataReviewProcess.SelectedIndex > 1
                                     && ddlSAPServer.SelectedIndex == -1)
                            {
                                blnValidCheck = false;
                                strMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ShuttleDataCollectorTask_IDM_SelectSAPServer);
                            }
                            break;
                        case EnuFileType.ScriptBase:
                            if (lblSelectedReviewer.Text.Length == 0)
                            {
                                blnValidCheck = false;
                                strMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_SelectReviewer);
                            }
                            break;
                        // Every grid row needs a real process, and then a reviewer is needed.
                        // After that, all row indices are collected and CheckForDiffReviewProcess
                        // refuses any set that contains both index 2 and index 3.
                        case EnuFileType.MultiplralneDorBase:
                            {
                                DropDownList ddlDataReviewGrid = null;
                                foreach (SPGridViewRow row in grdMultiple.Rows)
                                {
                                    ddlDataReviewGrid =
                                        (DropDownList)row.Cells[0].FindControl("DdlDataReviewProcessMultiple");
                                    if (ddlDataReviewGrid.SelectedIndex <= 0)
                                    {
                                        blnValidCheck = false;
                                        strMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ShuttleDataCollectorTask_IDM_SelectDataReviewProcess);
                                        break;
                                    }
                                }

                                if (blnValidCheck)
                                {
                                    if (lblSelectedReviewer.Text.Length == 0)
                                    {
                                        blnValidCheck = false;
                                        strMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_SelectReviewer);
                                    }
                                    else
                                    {
                                        DropDownList ddlDataReview = null;
                                        foreach (SPGridViewRow row in grdMultiple.Rows)
                                        {
                                            ddlDataReview =
                                                (DropDownList)row.Cells[0].FindControl("DdlDataReviewProcessMultiple");
                                            alstDataReviewProcessMultiple.Add(ddlDataReview.SelectedIndex);
                                        }

                                        blnValidCheck = CheckForDiffReviewProcess();
                                        if (!blnValidCheck)
                                        {
                                            strMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ShuttleDataCollectorTask_IDM_MultipleReviewProcess);
                                        }
                                    }
                                }
                                break;
                            }
                    }
                }
            }
            returnValidations.Add(blnValidCheck);
            returnValidations.Add(strMessage);
            Logger.Debug("Exiting...");
            return returnValidations;
        }

        /// <summary>
        /// Finds the task item from the ID and List query parameters and reads its ows_WorkflowLink
        /// field. The text before the first comma is the linked document's URL, and it is also
        /// stored in strItemUrl. Example: "Docs/a.xml, a.xml" gives "Docs/a.xml". A link without a
        /// comma makes IndexOf return -1, and Substring throws.
        /// </summary>
        private string GetListItemURL()
        {
            Logger.Debug("Entering...");
            int intListItemId = Convert.ToInt32(Request.QueryString["ID"]);
            string listGuid = string.Empty;
            if (Request.QueryString["List"] != null)
            {
                listGuid = Server.UrlDecode(Request.QueryString["List"].ToString());
            }
            // A missing List parameter leaves an empty string, which the Guid constructor rejects
            // with a FormatException.
            Guid guidList = new Guid(listGuid);
            string strListItemUrlTemp = SPCommonFunctions.GetListItemUrl(Web.Url, guidList, intListItemId);


            alstFields.Clear();
            alstFields.Add("ows_WorkflowLink");
            Hashtable htblMetaInfoTemp = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strListItemUrlTemp, alstFields);
            string strLinkTemp = htblMetaInfoTemp["ows_WorkflowLink"].ToString();
            strLinkTemp = strLinkTemp.Substring(0, strLinkTemp.IndexOf(","));
            strItemUrl = strLinkTemp;
            Logger.Debug("Exiting...");
            return strLinkTemp;
        }

        /// <summary>
        /// Uses the same item lookup as GetListItemURL but returns the task item's own URL, which
        /// is used to read and update the task.
        /// </summary>
        private string GetTaskListItemURL()
        {
            Logger.Debug("Entering...");
            int intListItemId = Convert.ToInt32(Request.QueryString["ID"]);
            string listGuid = string.Empty;

            if (Request.QueryString["List"] != null)
            {
                listGuid = Server.UrlDecode(Request.QueryString["List"].ToString());
            }

            Guid guidList = new Guid(listGuid);
            string strListItemUrlTemp = SPCommonFunctions.GetListItemUrl(Web.Url, guidList, intListItemId);
            Logger.Debug("Exiting...");
            return strListItemUrlTemp;
        }

        /// <summary>
        /// Locks the main button, the tree, the radio buttons and both dropdowns; grid row
        /// dropdowns, check boxes and the date control keep their state.
        /// </summary>
        private void DisableAllControls()
        {
            btnCompleteTask.Enabled = false;
            treeViewReviewers.Enabled = false;
            rdoNone.Enabled = false;
            rdoReviewCreator.Enabled = false;
            rdoSystemPost.Enabled = false;
            ddlDataReviewProcess.Enabled = false;
            ddlSAPServer.Enabled = false;
        }

        /// <summary>
        /// Writes the chosen SAP system, client and posting flags onto the item named by the
        /// document's DataTemplatePath field, so the template carries the same posting settings as
        /// the document. Here the flags are stored as booleans.
        /// </summary>
        private void FillAutoPostPropDataTemplate(String pstrSystemId, String pstrClientId, bool pblnAutoPost, bool pblnSystemPost)
        {
            alstFields.Clear();
            alstFields.Add("DataTemplatePath");
            alstFields.Add("DataTemplateVersion");

            Hashtable htblMetaInfoTemp = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strItemUrl, alstFields);

            string strListItemUrlTemp = string.Empty;
            if (htblMetaInfoTemp["DataTemplatePath"] != null)
            {
                strListItemUrlTemp = htblMetaInfoTemp["DataTemplatePath"].ToString();
            }

            Hashtable htblMetaInfoAutoPost = new Hashtable();
            htblMetaInfoAutoPost.Add("SAPSystemID", pstrSystemId);
            htblMetaInfoAutoPost.Add("SAPClient", pstrClientId);
            htblMetaInfoAutoPost.Add("AutoPost", pblnAutoPost);
            htblMetaInfoAutoPost.Add("SystemPost", pblnSystemPost);

            SPCommonFunctions.UpdateItem(Web.Url, strListItemUrlTemp, htblMetaInfoAutoPost, true);
        }

        /// <summary>
        /// Reads the document's IsDocumentUploadType field. An absent field means false; a present
        /// one must parse as "True" or "False".
        /// </summary>
        private bool IsDocumentUploadType()
        {
            alstFields.Clear();
            alstFields.Add("IsDocumentUploadType");

            Hashtable htblMetaInfoTemp = SPCommonFunctions.GetListItemMetaInfo(Web.Url, strItemUrl, alstFields);

            bool isDocUploadType = false;
            if (htblMetaInfoTemp["IsDocumentUploadType"] != null)
            {
                isDocUploadType = bool.Parse(htblMetaInfoTemp["IsDocumentUploadType"].ToString());
            }

            return isDocUploadType;
        }
        #endregion
    }
}
