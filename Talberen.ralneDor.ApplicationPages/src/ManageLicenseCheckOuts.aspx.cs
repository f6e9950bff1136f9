/*
 * Shows the active license checkouts in a paged grid and lets a user with the reports viewer role
 * reset one checkout or all of them, or download the list as a tab-delimited file. OnLoad checks
 * the role and binds the grid only on the first request; paging, row commands, reset-all and row
 * editing each rebind through DgvManageLicenseCheckOutsBind. The ActiveUser query string decides
 * which data set is read: "0" means all active users, and any other value, or none, means current
 * active users. Each reset writes an audit entry that records the last reset time from before the
 * reset and from after it.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using System.IO;
using BusinessRoles = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.Roles;
using System.Text;
using System.Globalization;
using AuditLogManager = Talberen.ralneDor.ApplicationPages.DataAccessLayer.AuditLogManager;
using SiteConfiguration = Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Every handler that meets an exception logs it and transfers to the error page built from the
    /// exception message, so the user does not see a partly drawn grid.
    /// </summary>
    public class ManageLicenseCheckOuts : CentralLayoutsPageBase
    {
        /// <summary>
        /// Grid of checkout rows; its template holds the lblId, lblProductId, lblUserName and
        /// lblLastResetTime labels that the row command reads back.
        /// </summary>
        protected GridView dgvManageLicenseCheckOuts;
        protected Label lblId;
        protected Label lblUserName;
        protected Label lblProductName;
        protected Label lblSessions;
        protected Label lblMsg;
        protected Button btnExportToExcel;
        protected LinkButton lnkResetAll;

        /// <summary>
        /// Page Load.
        /// </summary>
        /// <param name="e">Event Data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // The web opened here is used only for the role check. The later handlers use the
            // page's Web property.
            BusinessRoles common = null;
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        common = new BusinessRoles();
                        // A user without the reports viewer role is sent to the error page with
                        // the localized unauthorised message instead of seeing the grid.
                        bool IsAuthenticatedUser = common.CheckeReportsViewerRole(web);
                        if (!IsAuthenticatedUser)
                        {
                            string ERRORMESSAGE = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_Unauthorised);
                            string ERRORURL = CommonFunctions.GetExceptionURL(ERRORMESSAGE);
                            this.Server.Transfer(ERRORURL);
                        }

                        try
                        {
                            // Both buttons are shown again on every request, and the bind hides
                            // them when there are no rows. On a postback without a rebind they
                            // stay visible.
                            btnExportToExcel.Visible = true;
                            lnkResetAll.Visible = true;
                            // Binding happens only on the first request. Postbacks keep the grid
                            // from view state unless a handler rebinds it.
                            if (!IsPostBack)
                            {
                                Logger.Debug("Page load started.");
                                // Clears the SharePoint page flag that marks the form as already
                                // submitted, so that clicks inside the grid can post back again.
                                dgvManageLicenseCheckOuts.Attributes.Add("onClick", "_spFormOnSubmitCalled = false;");
                                // With no pager template, the grid draws its default pager.
                                dgvManageLicenseCheckOuts.PagerTemplate = null;
                                DgvManageLicenseCheckOutsBind();
                                Logger.Debug("Page load ended.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error occured: ", ex);
                            string errorMessage = ex.Message.ToString();
                            string strsessiontimeouturl = CommonFunctions.GetExceptionURL(errorMessage);
                            this.Server.Transfer(strsessiontimeouturl);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in Page Load.", ex);
                        string errorMessage = ex.Message.ToString();
                        string strsessiontimeouturl = CommonFunctions.GetExceptionURL(errorMessage);
                        this.Server.Transfer(strsessiontimeouturl);
                    }
                }
            }
        }
        /// <summary>
        /// This is to bind data in datagrid
        /// </summary>
        protected void DgvManageLicenseCheckOutsBind()
        {
            Logger.Debug("Entering...");
            DataTable tbl = GetUsersDataTable();
            // The data source is assigned even when the table is empty, but DataBind runs only in
            // the else branch.
            dgvManageLicenseCheckOuts.DataSource = tbl;
            if (tbl.Rows.Count == 0)
            {
                btnExportToExcel.Visible = false;
                lnkResetAll.Visible = false;
                lblMsg.Text = Localization.SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageLicenseCheckOuts_IDM_NoActiveUser);
                dgvManageLicenseCheckOuts.Visible = false;
                
            }
            else
            {

                dgvManageLicenseCheckOuts.DataBind();
                
            }
           
               
            Logger.Debug("Exiting...");

        }

        /// <summary>
        /// This is object sender method for Page Index Events
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">event args</param>
        protected void DgvManageLicenseCheckOuts_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                // Takes the page the user chose and rebinds, because the grid does not page
                // without a fresh bind.
                dgvManageLicenseCheckOuts.PageIndex = e.NewPageIndex;
                dgvManageLicenseCheckOuts.PagerTemplate = null;
                DgvManageLicenseCheckOutsBind();
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error in Page Load.", ex);
                string errorMessage = ex.Message.ToString();
                string strsessiontimeouturl = CommonFunctions.GetExceptionURL(errorMessage);
                this.Server.Transfer(strsessiontimeouturl);
            }
        }

        /// <summary>
        /// This is an object sender method for Row command event.
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event args</param>
        protected void DgvManageLicenseCheckOuts_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            LicenseAssignment licenseAssignment = null;
            try
            {

                // Page commands are already handled by PageIndexChanging, so every other command
                // is treated as a reset of the clicked row.
                if (e.CommandName != "Page")
                {
                    Logger.Debug("Entering...");
                    // CommandArgument is read as an index into the grid's rendered Rows. For
                    // example, "2" is the third row on the current page.
                    var rows = ((GridView)e.CommandSource).Rows[Convert.ToInt32(e.CommandArgument)];
                    var id = (Label)rows.FindControl("lblId");
                    string Id = id.Text;

                    var productId = (Label)rows.FindControl("lblProductId");
                    int ProductId = Convert.ToInt32(productId.Text);

                    var userName = (Label)rows.FindControl("lblUserName");
                    string UserName = userName.Text;

                    // The time shown in the row is kept as the value from before the reset, for
                    // the audit entry.
                    var lastResetTimeLabel = (Label)rows.FindControl("lblLastResetTime");
                    string lastResetTimeLabelText = lastResetTimeLabel.Text;

                    licenseAssignment = new LicenseAssignment();
                    // The reset is keyed by user name and product id. ResetAll false limits it to
                    // this one pair.
                    licenseAssignment.Reset(UserName, ProductId, ResetAll: false);

                    //product's Name
                    string ProductName = new Products().GetProductNameById(ProductId);

                    ShuttleUsers users = new ShuttleUsers();
                    // This read comes after the reset, so the row found here gives the last reset
                    // time after it. It always reads all active users, whatever the ActiveUser
                    // mode is.
                    DataTable dtresult = users.ViewAllActiveUsers();
                    // Quotes inside the names are doubled so that the filter string stays valid.
                    // If no row matches, the audit gets an empty after value.
                    DataRow[] rowUpdate = dtresult.Select("NAME='" + EscapeFilterValue(ProductName) + "' AND USERNAME='" + EscapeFilterValue(UserName) + "'");
                    string lastResetTimeFromDb = string.Empty;
                    if (rowUpdate.Length > 0)
                    {
                        lastResetTimeFromDb = rowUpdate[0]["LASTRESETTIME"].ToString();
                    }

                    //updating audit for reset license
                    Logger.Debug("Audit log entry write started.");
                    // The audit records who reset it, the site configuration id for this web's
                    // URL, the user and product, and the before and after times.
                    AuditLogManager.UpdateLicenseResetAuditLog(Web.CurrentUser.LoginName, (new SiteConfiguration()).GetSiteConfigIDBySiteUrl(Web.Url), UserName, ProductName, lastResetTimeLabelText, lastResetTimeFromDb);
                    Logger.Debug("Audit log entry written successfully.");

                    // The grid is rebound so that the reset row shows its new values.
                    DgvManageLicenseCheckOutsBind();
                    Logger.Debug("Exiting...");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string errorMessage = ex.Message.ToString();
                string strsessiontimeouturl = CommonFunctions.GetExceptionURL(errorMessage);
                this.Server.Transfer(strsessiontimeouturl);
            }
            finally
            {
                // Only the local reference is cleared here. The same happens when an exception was
                // caught.
                licenseAssignment = null;
            }
        }

        /// <summary>
        /// This is an object sender method for Row editing.
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event args</param>
        protected void DgvManageLicenseCheckOuts_RowEditing(object sender, GridViewEditEventArgs e)
        {
            // An edit index of -1 keeps the grid out of edit mode, so an Edit click only redraws
            // the rows.
            dgvManageLicenseCheckOuts.EditIndex = -1;
            DgvManageLicenseCheckOutsBind();
        }

        /// <summary>
        /// This is object sender method for reset all event.
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Object event args</param>
        protected void ResetAll(object sender, EventArgs e)
        {
            LicenseAssignment licenseAssignment = null;
            try
            {
                Logger.Debug("Entering... ResetAll");
                
                ShuttleUsers users = new ShuttleUsers();
                DataTable dtemail = new DataTable();
                // This snapshot has to be read before the reset call. Otherwise the before times
                // would already show the reset.
                dtemail = users.ViewAllActiveUsers();

                licenseAssignment = new LicenseAssignment();
                // An empty user name and product id -1 are passed with ResetAll true, which asks
                // for all checkouts instead of one pair.
                licenseAssignment.Reset(string.Empty, -1, ResetAll: true);
               
                DataTable dt = new DataTable();
                // The second read gives the state after the reset, which the loop matches pair by
                // pair.
                dt = new ShuttleUsers().ViewAllActiveUsers();
                DataRow[] rows = null;
                DataRow[] rowsUpdate = null;
                if (dtemail != null && dt != null)
                {
                    // One audit entry is written for each row in the snapshot taken before the
                    // reset. The user and product for that entry are taken from that snapshot row.
                    for (int i = 0; i < dtemail.Rows.Count; i++)
                    {
                        string UserName = dtemail.Rows[i]["USERNAME"].ToString();
                        string ProductName = dtemail.Rows[i]["NAME"].ToString();
                        // Filtering the snapshot by its own row's pair returns the first row with
                        // that pair. For duplicate pairs, every entry gets the time of the first
                        // duplicate.
                        rows = dtemail.Select("NAME='" + EscapeFilterValue(ProductName) + "' AND USERNAME='" + EscapeFilterValue(UserName) + "'");
                        rowsUpdate = dt.Select("NAME='" + EscapeFilterValue(ProductName) + "' AND USERNAME='" + EscapeFilterValue(UserName) + "'");
                        string lastResetTimeFromDb = string.Empty;
                        string lastResetTime = string.Empty;

                        if (rows.Length > 0)
                        {
                            lastResetTime = rows[0]["LASTRESETTIME"].ToString();
                        }

                        // A pair that is gone after the reset finds no row, and its after value
                        // stays empty.
                        if (rowsUpdate.Length > 0)
                        {
                            lastResetTimeFromDb = rowsUpdate[0]["LASTRESETTIME"].ToString();
                        }

                        //updating audit for reset license
                        AuditLogManager.UpdateLicenseResetAuditLog(Web.CurrentUser.LoginName, (new SiteConfiguration()).GetSiteConfigIDBySiteUrl(Web.Url), UserName, ProductName, lastResetTime, lastResetTimeFromDb);
                    }
                }
                // The grid is rebound even when either table was null and no audit entries were
                // written.
                DgvManageLicenseCheckOutsBind();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string errorMessage = ex.Message.ToString();
                string strsessiontimeouturl = CommonFunctions.GetExceptionURL(errorMessage);
                this.Server.Transfer(strsessiontimeouturl);
            }
        }

        /// <summary>
        /// Escapes a value for use inside a quoted row filter expression.
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns>Escaped value</returns>
        private static string EscapeFilterValue(string value)
        {
            // Doubles each single quote, so ab'c becomes ab''c inside a quoted filter literal.
            // Null stays null, and when it is joined into the filter it adds nothing, which gives
            // NAME=''.
            return value == null ? null : value.Replace("'", "''");
        }

        #region export excel
        /// <summary>
        /// Exporting log data
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">object event</param>
        protected void BtnExportToExcel_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: ");
                ShuttleUsers users = new ShuttleUsers();
                DataTable theDataTable = new DataTable();
                string activeUser = Request.QueryString["ActiveUser"];
                // Same mode choice as GetUsersDataTable: only "0" selects all active users.
                if (activeUser == "0")
                {
                    theDataTable = users.ViewAllActiveUsers();
                }
                else
                {
                    theDataTable = users.ViewCurrentActiveUsers();
                }
                // The grid is bound here too, so the page shows the same rows when there are no
                // rows to export.
                dgvManageLicenseCheckOuts.DataSource = theDataTable;
                if (theDataTable.Rows.Count == 0)
                {
                    // When there is nothing to export, the button hides itself and the message is
                    // shown, and no file is sent.
                    btnExportToExcel.Visible = false;
                    lblMsg.Text = Localization.SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageLicenseCheckOuts_IDM_NoActiveUser);
                    dgvManageLicenseCheckOuts.Visible = false;
                }
                else
                {
                    Logger.Debug("Row count not equal to zero. Export log started.");

                    dgvManageLicenseCheckOuts.DataBind();

                    //change header text
                    string name = Localization.SPResources.GetLocalizedString<string>(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDG_ProductName);
                    string username = Localization.SPResources.GetLocalizedString<string>(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.AdminAuditReport_IDG_Username);
                    string sessioncount = Localization.SPResources.GetLocalizedString<string>(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDG_SessionCount);
                    string clientversion = Localization.SPResources.GetLocalizedString<string>(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDG_ClientVersion);
                    string lastlogintime = Localization.SPResources.GetLocalizedString<string>(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDG_LastLoginTime);
                    string lastresettime = Localization.SPResources.GetLocalizedString<string>(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDG_LastResetTime);

                    // Columns are renamed by their database names to the localized headers. This
                    // needs those six column names to exist, or the lookup returns null and the
                    // rename throws.
                    theDataTable.Columns["NAME"].ColumnName = name;
                    theDataTable.Columns["USERNAME"].ColumnName = username;
                    theDataTable.Columns["SESSIONCOUNT"].ColumnName = sessioncount;
                    theDataTable.Columns["CLIENTVERSION"].ColumnName = clientversion;
                    theDataTable.Columns["LASTLOGINTIME"].ColumnName = lastlogintime;
                    theDataTable.Columns["LASTRESETTIME"].ColumnName = lastresettime;

                    //end
                    theDataTable.Columns.RemoveAt(0);
                    theDataTable.Columns.RemoveAt(0);
                    theDataTable.Columns.RemoveAt(0);
                 

                    theDataTable = Localization.SPResources.GetLocalizedTable(theDataTable);
                    StringBuilder theStringBuilder = CommonFunctions.GetDelimitedData(theDataTable, "\t");
                    // Each insert goes at position 0, so the lines end up in the reverse of the
                    // order they are inserted: site name, then site URL, then export date, then
                    // the data.
                    theStringBuilder.Insert(0, Localization.SPResources.GetLocalizedString<string>(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDC_DateOfExport) + SPCommonFunctions.GetCurrentDateTimeForUser().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + Environment.NewLine + Environment.NewLine + Environment.NewLine);
                    theStringBuilder.Insert(0, Localization.SPResources.GetLocalizedString<string>(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDC_SiteURL) + Web.Url + Environment.NewLine + Environment.NewLine);
                    theStringBuilder.Insert(0, Localization.SPResources.GetLocalizedString<string>(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDC_Sitename) + Web.Title + Environment.NewLine + Environment.NewLine);
                    Response.Clear();
                    Response.ClearHeaders();
                    // The file name stamp uses the server clock in yyyyMMdd_HHmmss form: eight
                    // digits, an underscore, then six digits. The date in the header line uses the
                    // user's time.
                    Response.AddHeader("content-disposition", "attachment;filename=Exported Active Users Report " + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".xls");
                    Response.Charset = string.Empty;
                    Response.ContentEncoding = System.Text.Encoding.GetEncoding("iso-8859-1");
                    Response.Cache.SetCacheability(HttpCacheability.Private);
                    // The length given is the builder's character count. With the single-byte
                    // ISO-8859-1 encoding chosen above, each character is written as one byte.
                    Response.AppendHeader("Content-Length", theStringBuilder.Length.ToString());
                    Response.ContentType = "application/excel";
                    StringWriter theStringWriter = new StringWriter();
                    HtmlTextWriter theHtmlTextWriter = new HtmlTextWriter(theStringWriter);
                    Response.Write(theStringBuilder.ToString());
                    Response.Flush();
                    // Response.End ends the request by throwing ThreadAbortException, so the log
                    // line after it does not run.
                    Response.End();
                    Logger.Debug("Export log completed.");
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // The abort from Response.End is thrown on here, so the general catch below does
                // not turn a finished download into an error page.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string errorMessage = ex.Message.ToString();
                string strsessiontimeouturl = CommonFunctions.GetExceptionURL(errorMessage);
                this.Server.Transfer(strsessiontimeouturl);
            }
        }

        /// <summary>
        /// This function returns the details as datatable.
        /// </summary>
        /// <returns>Details as DataTable</returns>
        private DataTable GetUsersDataTable()
        {
            ShuttleUsers users = new ShuttleUsers();
            // This empty table is always replaced by one of the two reads below.
            DataTable theDataTable = new DataTable();
            string activeUser = Request.QueryString["ActiveUser"];
            if (activeUser == "0")
            {
                theDataTable = users.ViewAllActiveUsers();
            }
            else
            {
                theDataTable = users.ViewCurrentActiveUsers();
            }

            users = null;

            return theDataTable;
        }
        #endregion
    }
}
