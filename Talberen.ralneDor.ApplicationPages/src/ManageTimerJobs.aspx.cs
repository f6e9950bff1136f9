/*
 * Backs a SharePoint administration page that lists the current user's scheduled timer jobs in a
 * grid, filtered by status and product, and lets the user cancel jobs that are still scheduled.
 * Data comes from ScheduledJobService through GetTimerJobViewByStatus, which every bind path
 * (first load, filter button, paging, sorting and the refresh after delete) calls again because
 * page fields do not survive between requests. Checkbox selections travel in the hidden field
 * hidJobIds as a semicolon-separated list; row binding reads it to restore checks, and the delete
 * handler consumes and clears it. Sort column and direction live in ViewState, so paging keeps the
 * order chosen by the last sort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Runs the site-admin role check at the start of every load, postbacks included, before any
    /// control is set up or bound.
    /// </summary>
    public class ManageTimerJobs : CentralLayoutsPageBase
    {
        protected string pageTitle;
        protected string pageTitleInArea;
        protected string pageDescription;
        protected System.Web.UI.WebControls.TextBox txtRecurrence;
        protected System.Web.UI.WebControls.TextBox txtRecurrenceTime;
        protected System.Web.UI.WebControls.Label lblErrorMessage;
        protected System.Web.UI.WebControls.Label lblMessage;
        protected SPGridView grdJobItems;
        protected System.Web.UI.WebControls.HyperLink hlnkTimerJobHistory;
        /// <summary>
        /// Semicolon-separated job ids, e.g. "12;15;", read by row binding to restore checks and by
        /// the delete handler; a trailing semicolon yields an empty entry that the delete loop
        /// skips.
        /// </summary>
        protected HtmlInputHidden hidJobIds;
        protected System.Web.UI.WebControls.Button btnDelete;
        protected System.Web.UI.WebControls.Button btnViewLog;
        protected System.Web.UI.WebControls.Label lblErrorCode;
        protected System.Web.UI.WebControls.DropDownList ddlStatusID;
        protected System.Web.UI.WebControls.Panel pnlSortingTimerJobHistory;
        protected System.Web.UI.WebControls.DropDownList ddlProduct;
        protected System.Web.UI.WebControls.Label lblProduct;
        /// <summary>
        /// View over the loaded table for the current request only; it is null at the start of
        /// every postback, so paging and sorting reload it.
        /// </summary>
        private DataView dvJobItems;
        /// <summary>
        /// Last table returned by the service after localization; its DefaultView is what the grid
        /// binds to.
        /// </summary>
        private DataTable dtTimerJobs;

        #region protected override void OnLoad(EventArgs e)
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);
                Logger.Debug("Page load started.");

                Roles objRole = new Roles();
                // Comes before any control setup so the role check applies to every request.
                objRole.CheckralneDorSiteAdmin(Web);

                grdJobItems.GridLines = GridLines.Both;
                grdJobItems.PagerTemplate = null;
                grdJobItems.HeaderStyle.Font.Bold = true;
                pageTitle =SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>)(() => Talberen_Products.ManageTimerJobs_IDPT_ManageScheduledJobs));
                pageTitleInArea = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>)(() => Talberen_Products.ManageTimerJobs_IDS_ManageScheduledJobs));
                pageDescription = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>)(() => Talberen_Products.ManageTimerJobs_IDPD_ManageScheduledJobs));

                // Reset to visible on every request; the empty-grid checks below and in the
                // handlers are what hide it again.
                btnDelete.Visible = true;

                // Dropdowns and grid are bound only on the first request; on postbacks the event
                // handlers rebind the grid.
                if (!Page.IsPostBack)
                {
                    hlnkTimerJobHistory.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "TimerJobHistory.aspx");
                    pnlSortingTimerJobHistory.GroupingText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>)(() => Talberen_Products.ManageTimerJobs_IDS_GroupingText));
                    
                    // Both dropdowns must be bound before GetTimerJobViewByStatus, which reads
                    // their selections.
                    BindStatusIDDropDown();
                    BindProductsDropDown();

                    lblErrorCode.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>) (() => Talberen_Products.IDC_Operation));
                    lblProduct.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>) (() => (Talberen_Products.IDC_Product)));

                    grdJobItems.DataSource = GetTimerJobViewByStatus();
                    grdJobItems.DataBind();

                    if (grdJobItems.Rows.Count == 0)
                    {                        
                        btnDelete.Visible = false;
                    }
                }
                // ConfirmDelete is a page script; when it returns false the browser stops the
                // postback.
                btnDelete.Attributes.Add("onclick", "javascript:return ConfirmDelete()");

                Logger.Debug("Page load ended.");
            }
            catch (Exception ex)
            {
                // Load errors stay on the page as a red message with the exception text, unlike
                // the row and delete handlers, which transfer to an error page.
                Logger.Error("Error occured: ", ex);
            
                lblMessage.CssClass = "ms-error";
                lblMessage.Text =SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>) (() => Talberen_Products.ManageTimerJobs_IDM_ErrorWhileLoading)) + ex.Message.ToString();
            }
        }
        #endregion

        #region protected void GrdJobItems_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)

        /// <summary>
        /// Runs once per grid row during DataBind; only data rows are handled, so header, footer
        /// and pager rows pass through.
        /// </summary>
        protected void GrdJobItems_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");

                if (e.Row.RowType == System.Web.UI.WebControls.DataControlRowType.DataRow)
                {

                    DataRowView drv = (DataRowView)e.Row.DataItem;
                    string jobId = drv["TimerJobQueueingID"].ToString();

                    // Finds the checkbox by a substring of its client id in each cell's child
                    // controls, not by a fixed column index.
                    foreach (System.Web.UI.Control c in e.Row.Controls)
                    {
                        foreach (System.Web.UI.Control control in c.Controls)
                        {
                            if (control.ClientID.Contains("chkDelete"))
                            {
                                System.Web.UI.WebControls.CheckBox chkDelete = (System.Web.UI.WebControls.CheckBox)control;

                                // Split plus LINQ Contains compares whole entries, so id 12
                                // matches "12;15" but not "112"; this restores checks made on
                                // other pages or before a sort.
                                if (hidJobIds.Value.Split(';').Contains(jobId))
                                {
                                    chkDelete.Checked = true;
                                }

                                // Passes this row's job id to the page script SaveJobId when the
                                // box is clicked.
                                chkDelete.Attributes.Add("onclick", "javascript:SaveJobId('" + jobId + "')");
                            }
                        }
                    }
                }
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);

                // Errors here end the request by transferring to the URL CommonFunctions builds
                // from the message.
                String strMessageText = ex.Message.ToString();
                string sURL = CommonFunctions.GetExceptionURL(strMessageText);
                Server.Transfer(sURL);
            }
        }
        #endregion

        #region protected void OnbtnDeleteJob_click(object sender, EventArgs e)

        /// <summary>
        /// Cancels each selected job that belongs to the current user and is still in Scheduled
        /// status, logs and notifies for each, then clears the selection and rebinds.
        /// </summary>
        protected void OnbtnDeleteJob_click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");

                string strJobIds = hidJobIds.Value;
                string[] arrJobIds = strJobIds.Split(';');
                string jobFileUrl = string.Empty;

                ScheduledJobService objService = new ScheduledJobService();

                List<int> userJobIds = new List<int>();
                // Loads all of the current user's jobs with 0 for status and product, the same
                // values this page sends when All is chosen, so ownership can be checked per id.
                DataTable dtUserJobs = objService.GetScheduledJobsForCurrentUserByStatusId(Web.Url,
                    Web.CurrentUser.LoginName, 0, 0);
                if (dtUserJobs != null)
                {
                    foreach (DataRow userJobRow in dtUserJobs.Rows)
                    {
                        userJobIds.Add(Convert.ToInt32(userJobRow["TimerJobQueueingID"]));
                    }
                }

                foreach (string strJobId in arrJobIds)
                {
                    // Empty entries, such as the one after a trailing semicolon, are skipped.
                    if (!string.IsNullOrEmpty(strJobId))
                    {
                        DataTable dtJobDetails = objService.GetScheduledJobDetails(Convert.ToInt32(strJobId));
                        // An id the user does not own, or one without details, throws and sends
                        // the request to the error page; jobs already deleted earlier in the loop
                        // stay deleted and hidJobIds is not cleared.
                        if (userJobIds.Contains(Convert.ToInt32(strJobId)) && dtJobDetails != null && dtJobDetails.Rows.Count > 0)
                        {
                            Logger.Debug("Job found for given job id.");

                            int intStatusID = Convert.ToInt32(dtJobDetails.Rows[0]["StatusID"]);

                            //cannot delete jobs which are already preprocessed or in progress/skipped
                            if (intStatusID == (int)TimerJobStatus.Scheduled)
                            {
                                // Jobs in any other status are passed over with no message.
                                bool deleteResult = objService.DeleteJob(Convert.ToInt32(strJobId));

                                if (deleteResult)
                                {
                                    // Follow-up steps run only when DeleteJob reports success: a
                                    // history entry marked Cancelled, mail to the runner and, for
                                    // SPDataReview jobs, an item update.
                                    AutoPost objPost = new AutoPost();
                                    objPost.InsertHistoryLog(dtJobDetails.Rows[0]["FileURL"].ToString(),
                                        "Cancelled",
                                        Web.CurrentUser.LoginName, Web.Url,
                                        dtJobDetails.Rows[0]["CreatedBy"].ToString(),
                                        dtJobDetails.Rows[0]["ReviewedBy"].ToString(),
                                        Convert.ToInt32(dtJobDetails.Rows[0]["ProductId"]));

                                    // WinEDT jobs keep the stored URL; for the others spaces are
                                    // encoded, e.g. "Shared Docs/a b.docx" becomes
                                    // "Shared%20Docs/a%20b.docx", before it goes into the mail.
                                    jobFileUrl = Convert.ToInt32(dtJobDetails.Rows[0]["ProductId"].ToString()) == (int) ProductId.WinEDT ? dtJobDetails.Rows[0]["FileURL"].ToString() : dtJobDetails.Rows[0]["FileURL"].ToString().Replace(" ", "%20");
                                    SendJobDeletedEmail(dtJobDetails.Rows[0]["SiteURL"].ToString(), jobFileUrl, dtJobDetails.Rows[0]["Runner"].ToString());
                                    if (Convert.ToInt32(dtJobDetails.Rows[0]["ProductId"].ToString()) == (int)ProductId.SPDataReview)
                                    {
                                        Hashtable fields = new Hashtable();
                                        fields.Add("Status", "Job cancelled");
                                        // The item update uses the raw stored URL, not the encoded
                                        // one built above.
                                        SPCommonFunctions.UpdateItem(Web.Url, dtJobDetails.Rows[0]["FileURL"].ToString(), fields, true);
                                        // OutOfBoxWorkflow is stored as text and parsed with
                                        // Convert.ToBoolean, which accepts True or False in any
                                        // case and throws on other text.
                                        objPost.SPDataReviewRunTaskComplete(dtJobDetails.Rows[0]["SiteURL"].ToString(), dtJobDetails.Rows[0]["FileURL"].ToString(), Convert.ToBoolean(dtJobDetails.Rows[0]["OutOfBoxWorkflow"].ToString()));
                                    }
                                    // Set after SendJobDeletedEmail, so it replaces any mail error
                                    // that method wrote to the same label.
                                    lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>) (() => Talberen_Products.JobEdit_IDM_JobDeleteSuccess));
                                    lblMessage.CssClass = "ms-successcolor";
                                }

                                Logger.Debug("Job Deleted : " + deleteResult);
                            }
                        }
                        else
                        {
                            throw new Exception(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>) (() => Talberen_Products.JobEdit_IDM_JobNotFound)));
                        }
                    }
                }

                // Cleared only after the whole loop succeeds, so the rebind below shows no boxes
                // checked.
                hidJobIds.Value = string.Empty;

                // GetTimerJobViewByStatus applies no sort, so the grid returns to the service's
                // order after a delete.
                grdJobItems.DataSource = GetTimerJobViewByStatus();
                grdJobItems.DataBind();

                if (grdJobItems.Rows.Count == 0)
                {
                    btnDelete.Visible = false;
                }

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);

                String strMessageText = ex.Message.ToString();
                string sURL = CommonFunctions.GetExceptionURL(strMessageText);
                Server.Transfer(sURL);
            }
        }
        #endregion

        #region protected void SPgrdJobItems_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)

        /// <summary>
        /// Reloads the data because the view field is empty on a new request, applies the saved
        /// sort, then moves to the requested page.
        /// </summary>
        protected void SPgrdJobItems_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");

                if (dvJobItems == null)
                {
                    dvJobItems = GetTimerJobViewByStatus();
                }

                if (this.ViewState["SortDirection"] != null && this.ViewState["SortExpression"] != null)
                {
                    // Both values must be present; e.g. expression Col with direction desc gives
                    // the DataView sort string "Col desc".
                    dvJobItems.Sort = this.ViewState["SortExpression"].ToString() + " " + this.ViewState["SortDirection"].ToString();
                }

                grdJobItems.PageIndex = e.NewPageIndex;
                grdJobItems.DataSource = dvJobItems;
                grdJobItems.DataBind();

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);

                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>) (() => Talberen_Products.ManageTimerJobs_IDM_Error)) + ex.Message;
            }
        }
        #endregion

        #region protected void SPgrdJobItems_Sorting(object sender, System.Web.UI.WebControls.GridViewSortEventArgs e)

        /// <summary>
        /// Works out the new direction from the previous sort kept in ViewState, saves it, and
        /// rebinds the sorted view.
        /// </summary>
        protected void SPgrdJobItems_Sorting(object sender, System.Web.UI.WebControls.GridViewSortEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");

                if (dvJobItems == null)
                {
                    dvJobItems = GetTimerJobViewByStatus();
                }

                string sortExpression = String.Empty;
                if (this.ViewState["SortExpression"] != null)
                {
                    sortExpression = this.ViewState["SortExpression"].ToString();
                }

                string sortDirection = "asc";
                if (this.ViewState["SortDirection"] != null)
                {
                    sortDirection = this.ViewState["SortDirection"].ToString();
                }

                string strNewSortDirection = "asc";

                // Clicking the column already sorted flips the direction; any other column starts
                // at asc. Trace: first click on A with nothing saved gives asc, a second click on
                // A gives desc, a third gives asc, and a click on B then gives asc.
                if (e.SortExpression == sortExpression)
                {
                    strNewSortDirection = sortDirection == "asc" ? "desc" : "asc";
                }

                // Saved so that paging reapplies this order.
                ViewState["SortExpression"] = e.SortExpression;
                ViewState["SortDirection"] = strNewSortDirection;

                // The page index is left as it was, so the grid shows the same page number of the
                // reordered data.
                dvJobItems.Sort = e.SortExpression + " " + strNewSortDirection;
                grdJobItems.DataSource = dvJobItems;
                grdJobItems.DataBind();

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);

                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>) (() => Talberen_Products.ManageTimerJobs_IDM_Error)) + ex.Message;
            }
        }
        #endregion

        #region protected void BtnViewLog_Click(System.Object sender, System.EventArgs e)

        /// <summary>
        /// Filter button: rebinds with the current dropdown selections; the saved sort is not
        /// applied.
        /// </summary>
        protected void BtnViewLog_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");

                grdJobItems.DataSource = GetTimerJobViewByStatus();
                grdJobItems.DataBind();

                // OnLoad made btnDelete visible again, so it is hidden only when the new result is
                // empty.
                if (grdJobItems.Rows.Count == 0)
                {
                    btnDelete.Visible = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);

                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, (Expression<Func<string>>) (() => Talberen_Products.IDM_ErrorOccurred)) + ex.Message.ToString();
            }
        }
        #endregion

        #region private DataView GetTimerJobViewByStatus()

        /// <summary>
        /// Builds the grid's data from the dropdown selections for the current web and user.
        /// </summary>
        private DataView GetTimerJobViewByStatus()
        {
            Logger.Debug("Entering...");
            
            Logger.Debug("Error code selected"+ this.ddlStatusID.SelectedValue);

            // The status filter sent is the position of the selected item, not its value; position
            // 0 is the inserted All entry.
            int ErrorCodeID = ddlStatusID.SelectedIndex;

            int productID = 0;
            // Product All carries value 0; any other value is parsed as the product id.
            if (this.ddlProduct.SelectedValue != "0")
            {
                Logger.Debug("Product selected" + this.ddlProduct.SelectedValue);
                productID = Convert.ToInt32(ddlProduct.SelectedValue);
            }

            dtTimerJobs = new DataTable();
            ScheduledJobService objJobService = new ScheduledJobService();
            dtTimerJobs = objJobService.GetScheduledJobsForCurrentUserByStatusId(Web.Url,
                Web.CurrentUser.LoginName, ErrorCodeID, productID);

            // Localizes the table's text for the current UI culture before binding.
            dtTimerJobs = Talberen.ralneDor.Localization.SPResources.GetLocalizedTable(dtTimerJobs, (uint)CultureInfo.CurrentUICulture.LCID);

            Logger.Debug("Exiting...");

            // Returns the table's default view so callers can set Sort on it without changing the
            // table.
            return dtTimerJobs.DefaultView;
        }
        #endregion

        #region private void SendJobDeletedEmail(string pstrSiteUrl, string pstrFileName, string pstrRunner)

        /// <summary>
        /// Mails the job's runner that the current user cancelled it, using the job's own site URL
        /// to open the web and send.
        /// </summary>
        private void SendJobDeletedEmail(string pstrSiteUrl, string pstrFileName, string pstrRunner)
        {
            try
            {
                // SPSite and SPWeb are opened by URL and disposed by the using blocks.
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        String body = String.Empty;
                        String subject = String.Empty;

                        SPUser runner = SPCommonFunctions.EnsureUser(pstrRunner, pstrSiteUrl);
                        SPUser currentUser = web.CurrentUser;
                        // Body and subject are filled by reference, in the web's locale.
                        WorkFlowEmailBody.JobDeleted(pstrSiteUrl, pstrFileName, currentUser.LoginName, DateTime.Now.ToString(), ref body, ref subject, web.Locale.LCID);
                        // Sent to the runner's e-mail address with appendHtmlTag true and
                        // htmlEncode false.
                        SPUtility.SendEmail(web, true, false, runner.Email, body, subject);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are shown on the label but not rethrown, so a mail error does not stop
                // the remaining deletions.
                lblMessage.Text = ex.Message;
            }
        }
        #endregion

        #region private void BindStatusIDDropDown()

        /// <summary>
        /// Fills the status filter from the service, then puts All in front with value 0.
        /// </summary>
        private void BindStatusIDDropDown()
        {
            Logger.Debug("Entering...");

            ScheduledJobService pObjJobService = new ScheduledJobService();

            DataSet dsTimerJobStatus = pObjJobService.GetTimerJobStatusDataSet();
            if (dsTimerJobStatus != null && dsTimerJobStatus.Tables[0] != null)
            {
                ddlStatusID.DataSource = Talberen.ralneDor.Localization.SPResources.GetLocalizedTable(dsTimerJobStatus.Tables[0]);
                ddlStatusID.DataTextField = "Description";
                ddlStatusID.DataValueField = "StatusID";
                ddlStatusID.DataBind();
            }
            ListItem defaultItem = new ListItem(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, (Expression<Func<string>>) (() => Talberen_Common.IDC_All)), "0");
            ddlStatusID.Items.Insert(0, defaultItem);

            // Index 1 is the first status bound from the data, so the page opens filtered on that
            // status rather than on All.
            ddlStatusID.SelectedIndex = 1;

            Logger.Debug("Exiting...");
        }
        #endregion

        #region private void BindProductsDropDown()

        /// <summary>
        /// Fills the product filter from the products the service returns for the current web and
        /// login.
        /// </summary>
        private void BindProductsDropDown()
        {
            Logger.Debug("Entering...");

            ScheduledJobService scheduledJobService = new ScheduledJobService();

            DataTable dtproducts = scheduledJobService.GetProductsList(Web.Url, Web.CurrentUser.LoginName);
            ddlProduct.DataSource = dtproducts;
            ddlProduct.DataTextField = "ProductName";
            ddlProduct.DataValueField = "ProductId";
            ddlProduct.DataBind();

            ListItem defaultProductsItem = new ListItem(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, (Expression<Func<string>>) (() => Talberen_Common.IDC_All)), "0");
            ddlProduct.Items.Insert(0, defaultProductsItem);

            // Unlike the status filter, products default to All, so GetTimerJobViewByStatus sends
            // product 0 on first load.
            ddlProduct.SelectedIndex = 0;

            Logger.Debug("Exiting...");
        }
        #endregion
    }
}
