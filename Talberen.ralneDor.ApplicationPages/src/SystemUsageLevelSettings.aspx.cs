/*
 * Lets a site administrator view and edit the row limit and timeout for the Low, Medium and High
 * query system usage levels of the current site. OnLoad turns away users who fail the site admin
 * check and wires client-side scripts. On first load it fills the form from the site
 * configuration's settings table, reading rows 0, 1 and 2 as Low, Medium and High. A stored row
 * limit of 0 means no limit and is shown as a ticked checkbox beside a disabled textbox. On
 * postback OnLoad re-applies that checkbox state before BtnUpdate_Click runs, which turns each
 * level back into integers and saves Low, then Medium, then High.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;

using Talberen.ralneDor.Localization;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages
{
    public partial class SystemUsageLevelSettings : CentralLayoutsPageBase
    {
        #region Variables Declaration

        /// <summary>
        /// Each usage level has a row-limit textbox, a timeout textbox and a no-limit checkbox, and
        /// these fields are bound by ID to the controls in the page markup.
        /// </summary>
        protected TextBox txtLowMaxResultRows;
        protected TextBox txtLowTimeout;
        protected TextBox txtMediumMaxResultRows;
        protected TextBox txtMediumTimeout;
        protected TextBox txtHighMaxResultRows;
        protected TextBox txtHighTimeout;
        protected Button btnUpdate;
        protected Button btnCancel;
        protected CheckBox chkLowNoLimit;
        protected CheckBox chkMediumNoLimit;
        protected CheckBox chkHighNoLimit;
        /// <summary>
        /// Shows the outcome of a load or a save, and its CssClass switches between ms-error and
        /// ms-successcolor.
        /// </summary>
        protected Label lblStatus;

        #endregion

        #region Page_Load

        /// <summary>
        /// Runs on every request, and in the ASP.NET page lifecycle it runs before postback events
        /// such as BtnUpdate_Click, so the textbox state it sets is what the click handler reads.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Roles roles = null;
            SiteConfiguration siteConfiguration = null;
            QsSystemUsage qsSystemUsage = null;
            // A separate SPSite and SPWeb are opened from the current web's URL and are disposed
            // by the using blocks when the method ends.
            using (SPSite spsite = new SPSite(SPContext.Current.Web.Url))
            using (SPWeb spweb = spsite.OpenWeb())
            {
                try
                {
                    // The web's GUID in upper case is passed to GetSiteConfigIDBySiteID on first
                    // load to find the site configuration ID.
                    string localSiteId = spweb.ID.ToString().ToUpper();
                    roles = new Roles();
                    qsSystemUsage = new QsSystemUsage();

                    bool isValidUser = roles.CheckralneDorSiteAdmin(spweb);
                    if (!isValidUser)
                    {
                        string strMessage = SPResources.GetLocalizedString<String>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
                        string strLocation = CommonFunctions.GetExceptionURL(strMessage);
                        // Server.Transfer ends the request by throwing ThreadAbortException, and
                        // the first catch rethrows it so the general handler below does not treat
                        // it as an error.
                        this.Server.Transfer(strLocation);
                    }

                    // These handlers are attached on every request, postbacks included. Each
                    // checkbox names its own row-limit textbox, and each row-limit textbox checks
                    // its own input as the user types.
                    chkLowNoLimit.Attributes.Add("onclick", "javascript:ShowHideMaxNoRows('" + chkLowNoLimit.ClientID + "', '" + txtLowMaxResultRows.ClientID + "')");
                    chkMediumNoLimit.Attributes.Add("onclick", "javascript:ShowHideMaxNoRows('" + chkMediumNoLimit.ClientID + "', '" + txtMediumMaxResultRows.ClientID + "')");
                    chkHighNoLimit.Attributes.Add("onclick", "javascript:ShowHideMaxNoRows('" + chkHighNoLimit.ClientID + "', '" + txtHighMaxResultRows.ClientID + "')");
                    txtLowMaxResultRows.Attributes.Add("onkeyup", "javascript:CheckIsNumber('" + txtLowMaxResultRows.ClientID + "')");
                    txtMediumMaxResultRows.Attributes.Add("onkeyup", "javascript:CheckIsNumber('" + txtMediumMaxResultRows.ClientID + "')");
                    txtHighMaxResultRows.Attributes.Add("onkeyup", "javascript:CheckIsNumber('" + txtHighMaxResultRows.ClientID + "')");

                    if (!IsPostBack)
                    {
                        Logger.Debug("Page load started.");
                        siteConfiguration = new SiteConfiguration();
                        // Looks up the site configuration ID, then the usage level rows for it,
                        // which are read by position rather than by a level column.
                        int intSCID = siteConfiguration.GetSiteConfigIDBySiteID(localSiteId);
                        System.Data.DataTable dtblUsageData = qsSystemUsage.GetSystemUsageLevelSettingsBySiteConfigId(intSCID);

                        if (dtblUsageData.Rows.Count > 0)
                        {
                            txtLowMaxResultRows.Text = dtblUsageData.Rows[0]["MaxResultRows"].ToString();
                            txtLowTimeout.Text = dtblUsageData.Rows[0]["TimeOut"].ToString();
                            txtMediumMaxResultRows.Text = dtblUsageData.Rows[1]["MaxResultRows"].ToString();
                            txtMediumTimeout.Text = dtblUsageData.Rows[1]["TimeOut"].ToString();
                            txtHighMaxResultRows.Text = dtblUsageData.Rows[2]["MaxResultRows"].ToString();
                            txtHighTimeout.Text = dtblUsageData.Rows[2]["TimeOut"].ToString();

                            // A stored limit of 0 stands for no limit. Example: if Low is read as
                            // 0, chkLowNoLimit is ticked and a disabled box shows 1000000.
                            // BtnUpdate_Click saves 0 again for a ticked box, so the 1000000 shown
                            // here is never stored.
                            if (txtLowMaxResultRows.Text == "0")
                            {
                                chkLowNoLimit.Checked = true;
                                txtLowMaxResultRows.Text = "1000000";
                                txtLowMaxResultRows.Enabled = false;
                            }

                            if (txtMediumMaxResultRows.Text == "0")
                            {
                                chkMediumNoLimit.Checked = true;
                                txtMediumMaxResultRows.Text = "1000000";
                                txtMediumMaxResultRows.Enabled = false;
                            }

                            if (txtHighMaxResultRows.Text == "0")
                            {
                                chkHighNoLimit.Checked = true;
                                txtHighMaxResultRows.Text = "1000000";
                                txtHighMaxResultRows.Enabled = false;
                            }
                            Logger.Debug("Page load ended.");
                        }
                        else
                        {
                            // With no settings rows the page shows an error and disables
                            // btnUpdate, so nothing can be saved for this site.
                            lblStatus.Visible = true;
                            lblStatus.Text = SPResources.GetLocalizedString<String>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.SystemUsageLevelSettings_IDM_NoEntry);
                            lblStatus.CssClass = "ms-error";
                            btnUpdate.Enabled = false;
                        }
                    }
                    else
                    {
                        // On postback each checkbox carries the user's choice, and its textbox is
                        // put back in step with it before the click handler reads it. A ticked
                        // level shows 1000000 in a disabled box, and an unticked level is
                        // editable.
                        if (chkLowNoLimit.Checked)
                        {
                            txtLowMaxResultRows.Text = "1000000";
                            txtLowMaxResultRows.Enabled = false;
                        }
                        else
                        {
                            txtLowMaxResultRows.Enabled = true;
                        }

                        if (chkMediumNoLimit.Checked)
                        {
                            txtMediumMaxResultRows.Text = "1000000";
                            txtMediumMaxResultRows.Enabled = false;
                        }
                        else
                        {
                            txtMediumMaxResultRows.Enabled = true;
                        }

                        if (chkHighNoLimit.Checked)
                        {
                            txtHighMaxResultRows.Text = "1000000";
                            txtHighMaxResultRows.Enabled = false;
                        }
                        else
                        {
                            txtHighMaxResultRows.Enabled = true;
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged, and the user is sent to the error page built
                    // from the exception message.
                    Logger.Error("Error occured: ", ex);

                    string strErrorMessage = ex.Message.ToString();
                    string location = CommonFunctions.GetExceptionURL(strErrorMessage);
                    HttpContext.Current.Server.Transfer(location);
                }
                finally
                {
                    roles = null;
                }
            }
        }

        #endregion

        #region Button Click Event

        /// <summary>
        /// Reads all six values, then writes the three levels in the order Low, Medium, High, each
        /// only if the one before reported success. Example: if the Medium update returns false,
        /// Low is already saved, High is not attempted and the error message is shown.
        /// </summary>
        protected void BtnUpdate_Click(object sender, EventArgs e)
        {
            Logger.Debug("Button Click: ");
            SiteConfiguration siteConfiguration = null;
            QsSystemUsage qsSystemUsage = null;

            try
            {
                int intLowMaxResultRows;
                int intMediumMaxResultRows;
                int intHighMaxResultRows;
                // A ticked no-limit box saves 0 whatever the textbox holds. Otherwise the text
                // must parse as an Int32, and empty, non-numeric or out-of-range text throws and
                // goes to the catch below.
                if (chkLowNoLimit.Checked)
                    intLowMaxResultRows = 0;
                else
                    intLowMaxResultRows = Convert.ToInt32(txtLowMaxResultRows.Text);

                if (chkMediumNoLimit.Checked)
                    intMediumMaxResultRows = 0;
                else
                    intMediumMaxResultRows = Convert.ToInt32(txtMediumMaxResultRows.Text);

                if (chkHighNoLimit.Checked)
                    intHighMaxResultRows = 0;
                else
                    intHighMaxResultRows = Convert.ToInt32(txtHighMaxResultRows.Text);

                // Timeouts have no no-limit option and are always parsed, so for example "30"
                // becomes 30.
                int intLowTimeout = Convert.ToInt32(txtLowTimeout.Text);
                int intMediumTimeout = Convert.ToInt32(txtMediumTimeout.Text);
                int intHighTimeout = Convert.ToInt32(txtHighTimeout.Text);

                qsSystemUsage = new QsSystemUsage();
                siteConfiguration = new SiteConfiguration();

                // Uses the page's Web, because the SPWeb opened in OnLoad is already disposed. The
                // same upper-case GUID finds the site configuration ID.
                string localSiteId = base.Web.ID.ToString().ToUpper();
                int intSCID = siteConfiguration.GetSiteConfigIDBySiteID(localSiteId);

                bool isUpdated = false;
                // The current user's login name is passed with every level as the updating user.
                string updatedUser = base.Web.CurrentUser.LoginName;

                isUpdated = qsSystemUsage.Update(EnuQuerySystemUsageLevel.Low, intSCID, intLowMaxResultRows, intLowTimeout, updatedUser);
                if (isUpdated)
                {
                    isUpdated = qsSystemUsage.Update(EnuQuerySystemUsageLevel.Medium, intSCID, intMediumMaxResultRows, intMediumTimeout, updatedUser);
                }
                if (isUpdated)
                {
                    isUpdated = qsSystemUsage.Update(EnuQuerySystemUsageLevel.High, intSCID, intHighMaxResultRows, intHighTimeout, updatedUser);
                }
                if (isUpdated)
                {
                    lblStatus.Visible = true;
                    lblStatus.Text = SPResources.GetLocalizedString<String>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDM_ChangeUpdated);
                    lblStatus.CssClass = "ms-successcolor";
                }
                else
                {
                    lblStatus.Visible = true;
                    lblStatus.Text = SPResources.GetLocalizedString<String>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.SystemUsageLevelSettings_IDM_ErrorInSaving);
                    lblStatus.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);

                string strErrorMessage = ex.Message.ToString();
                string location = CommonFunctions.GetExceptionURL(strErrorMessage);
                HttpContext.Current.Server.Transfer(location);
            }
            finally
            {
                qsSystemUsage = null;
                siteConfiguration = null;
            }

        }

        /// <summary>
        /// Discards any edits and navigates to Administration.aspx, passing the current raw URL to
        /// CommonFunctions.NavigateToPage.
        /// </summary>
        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            CommonFunctions.NavigateToPage(Request.RawUrl, "Administration.aspx", Response, Server);
        }

        #endregion

    }
}
