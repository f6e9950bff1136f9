/*
 * Lets site administrators view and maintain a paged grid of authorization field entries for the
 * current site configuration. OnLoad first checks the admin role and transfers other users to an
 * error page, then binds the grid only on the first request. Each grid handler (edit, cancel,
 * update, delete, add-new, paging) changes grid state or data and then calls BindGrid to reload.
 * BindGrid finds the site configuration ID from the web URL and fetches rows for that ID and the
 * current user. Handler failures are shown in lblStatus, while load and bind failures transfer to
 * an error page built from the exception message.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Logger = Talberen.ralneDor.Logging.Logger;

namespace Talberen.ralneDor.ApplicationPages
{
    #region [ Class - AuthorizationFields ]

    public class AuthorizationFields : CentralLayoutsPageBase
    {
        /// <summary>
        /// Holds the table last fetched by BindGrid. It is replaced on every bind and is not kept
        /// between requests by this class.
        /// </summary>
        protected System.Data.DataTable dtAuthorizationFields;

        protected GridView dgvAuthorizationFields;
        /// <summary>
        /// Written with the requested page index by DgvAuthorizationFields_PageIndexChanging,
        /// before that index is clamped.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hidGridPageindex;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hidSecTableChanged;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divDgvAuthorizationFields;
        /// <summary>
        /// Status line for handler results. OnLoad clears its text on every request, and handlers
        /// set both the text and the CSS class (ms-successcolor or ms-error).
        /// </summary>
        protected Label lblStatus;


        /// <summary>
        /// Load event
        /// </summary>
        /// <param name="e">event</param>
        protected override void OnLoad(EventArgs e)
        {
            // A separate SPSite/SPWeb pair is opened from the context URL and disposed by the
            // using blocks. Here it serves only the admin check and the web ID.
            using (SPSite currentSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb currentWeb = currentSite.OpenWeb())
                {
                    Roles _oRole = null;
                    SiteConfiguration siteconfig = null;
                    try
                    {
                        // The web's ID as an upper-case GUID string, used for the configuration
                        // lookup by site ID on the first request.
                        string strsiteconfigID = currentWeb.ID.ToString().ToUpper();
                        _oRole = new Roles();

                        bool blnCheckralneDorSiteAdmin = _oRole.CheckralneDorSiteAdmin(currentWeb);
                        // Non-admins are sent to the error page with a localized "unauthorised"
                        // message, built into a URL by CommonFunctions.GetExceptionURL.
                        if (!blnCheckralneDorSiteAdmin)
                        {
                            string strMsgEn = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
                            string strConURL = CommonFunctions.GetExceptionURL(strMsgEn);

                            Server.Transfer(strConURL);
                        }
                        // Cleared on every request before any handler runs, so a status message
                        // shows only on the postback whose handler set it.
                        lblStatus.Text = string.Empty;

                        // The grid is bound here only on the first request. On postbacks the event
                        // handlers rebind after changing the edit index, page index or data.
                        if (!IsPostBack)
                        {
                            Logger.Debug("Page load started.");
                            siteconfig = new SiteConfiguration();
                            siteconfig.GetSiteConfigIDBySiteID(strsiteconfigID);
                            BindGrid();
                            Logger.Debug("Page load ended.");
                        }
                    }
                    catch (Exception exp)
                    {
                        Logger.Error("Error in Page Load.", exp);
                        string strMsgEn = exp.Message.ToString();
                        string strConURL = CommonFunctions.GetExceptionURL(strMsgEn);

                        Server.Transfer(strConURL);
                    }
                    finally
                    {
                        _oRole = null;
                    }
                }
            }
        }
        /// <summary>
        /// When RowEditing event fires, this method is executed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvAuthorizationFields_RowEditing(object sender, GridViewEditEventArgs e)
        {
            try
            {
                // Setting EditIndex takes effect only after rebinding, which renders the chosen
                // row with its edit controls.
                dgvAuthorizationFields.EditIndex = e.NewEditIndex;
                BindGrid();
            }
            catch (Exception exp)
            {
                Logger.Error("Error: ", exp);
                lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_ErrorEnablingEditing);
                lblStatus.CssClass = "ms-error";
            }
        }
        /// <summary>
        /// When RowCancelingEdit event fires, this method is executed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvAuthorizationFields_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            try
            {
                // -1 means no row is in edit mode. Rebinding renders every row read-only and drops
                // the values typed into the edit row.
                dgvAuthorizationFields.EditIndex = -1;
                BindGrid();
            }
            catch (Exception exp)
            {
                Logger.Error("Error: ", exp);
                lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_ErrorCanceling);
                lblStatus.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// When RowUpdating event fires, this method is executed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvAuthorizationFields_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                // The edit controls are found by ID inside fixed cell positions 1 to 5. If the
                // column order or control IDs change in the markup, FindControl returns null, the
                // .Text access throws, and the catch reports an update error.
                TextBox txtTableName = (TextBox)dgvAuthorizationFields.Rows[e.RowIndex].Cells[1].FindControl("txtTableName");
                TextBox txtAuthorizationObject = (TextBox)dgvAuthorizationFields.Rows[e.RowIndex].Cells[2].FindControl("txtAuthorizationObject");
                TextBox txtFieldName = (TextBox)dgvAuthorizationFields.Rows[e.RowIndex].Cells[3].FindControl("txtFieldName");
                TextBox txtFieldText = (TextBox)dgvAuthorizationFields.Rows[e.RowIndex].Cells[4].FindControl("txtFieldText");
                TextBox txtAuthorizationText = (TextBox)dgvAuthorizationFields.Rows[e.RowIndex].Cells[5].FindControl("txtAuthorizationText");
                // All five fields must be non-empty. Unlike the add path, the text is not trimmed
                // here, so a value of only spaces passes this check.
                if (txtTableName.Text.Length != 0 && txtAuthorizationObject.Text.Length != 0 && txtFieldName.Text.Length != 0 && txtFieldText.Text.Length != 0 && txtAuthorizationText.Text.Length != 0)
                {
                    // The row's key comes from a label in cell 1. Convert.ToInt32 throws on
                    // non-numeric text, which ends in the catch block's update error.
                    Label lblQs_SecurityID = (Label)dgvAuthorizationFields.Rows[e.RowIndex].Cells[1].FindControl("lblQs_SecurityID");

                    int intqs_SecurityID = Convert.ToInt32(lblQs_SecurityID.Text);

                    SiteConfiguration siteconfig = new SiteConfiguration();

                    siteconfig.GetSiteConfigIDBySiteUrl(Web.Url);
                    Qs_Security qs_security = new Qs_Security();
                    // On success, edit mode is left and the grid reloaded. On a false result,
                    // EditIndex is unchanged, so the row stays editable for another try.
                    if (qs_security.Update(txtTableName.Text, txtAuthorizationObject.Text, txtFieldName.Text, txtFieldText.Text, txtAuthorizationText.Text, intqs_SecurityID, Web.CurrentUser.LoginName))
                    {
                        lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_SuccessfullyUpdated);
                        lblStatus.CssClass = "ms-successcolor";
                        dgvAuthorizationFields.EditIndex = -1;
                        BindGrid();
                    }
                    else
                    {
                        lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_EntryNotUpdated);
                        lblStatus.CssClass = "ms-error";
                    }
                }
                else
                {
                    lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_FieldsEmpty);
                    lblStatus.CssClass = "ms-error";
                }
                Logger.Debug("Exiting...");
            }
            catch (Exception exp)
            {
                Logger.Error("Error: ", exp);
                lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_ErrorUpdatingFields);
                lblStatus.CssClass = "ms-error";
            }
        }


        /// <summary>
        /// When RowDeleting event fires, this method is executed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvAuthorizationFields_RowDeleting(object sender, System.Web.UI.WebControls.GridViewDeleteEventArgs e)
        {
            try
            {
                // The key is read from the same cell-1 label that RowUpdating uses, and the
                // current user's login name is passed along with it.
                Label lblQs_SecurityID = (Label)dgvAuthorizationFields.Rows[e.RowIndex].Cells[1].FindControl("lblQs_SecurityID");

                Qs_Security qs_security = new Qs_Security();
                bool isdeleted = qs_security.DeleteAuthorizationFieldsById(Convert.ToInt32(lblQs_SecurityID.Text), Web.CurrentUser.LoginName);
                // The grid is reloaded only after a successful delete. On failure the rows already
                // shown stay as they are.
                if (isdeleted)
                {
                    lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_SuccessfullyDeleted);
                    lblStatus.CssClass = "ms-successcolor";
                    BindGrid();
                }
                else
                {
                    lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_EntryCannotBeDeleted);
                    lblStatus.CssClass = "ms-error";
                }

            }
            catch (Exception exp)
            {
                Logger.Error("Error: ", exp);
                lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_ErrorDeletingEntry);
                lblStatus.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// When RowCommand event fires, this method is executed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvAuthorizationFields_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // RowCommand is raised for every grid command, but only AddNew is handled here.
                // Other command names pass through this method without action and are handled by
                // their own events.
                if (e.CommandName.Equals("AddNew"))
                {
                    Logger.Debug("Entering...");

                    // The new-entry inputs sit in the footer row, so the grid must render a footer
                    // for these lookups to find the controls.
                    TextBox txtNewTableName = (TextBox)dgvAuthorizationFields.FooterRow.Cells[1].FindControl("txtNewTableName");
                    TextBox txtNewAuthorizationObject = (TextBox)dgvAuthorizationFields.FooterRow.Cells[2].FindControl("txtNewAuthorizationObject");
                    TextBox txtNewFieldName = (TextBox)dgvAuthorizationFields.FooterRow.Cells[3].FindControl("txtNewFieldName");
                    TextBox txtNewFieldText = (TextBox)dgvAuthorizationFields.FooterRow.Cells[4].FindControl("txtNewFieldText");
                    TextBox txtNewAuthorizationText = (TextBox)dgvAuthorizationFields.FooterRow.Cells[5].FindControl("txtNewAuthorizationText");

                    // Each value is trimmed only for this emptiness check, so input of only
                    // whitespace is rejected. The untrimmed text is what gets passed to Add.
                    if (txtNewTableName.Text.Trim().Length != 0 && txtNewAuthorizationObject.Text.Trim().Length != 0 && txtNewFieldName.Text.Trim().Length != 0 && txtNewFieldText.Text.Trim().Length != 0 && txtNewAuthorizationText.Text.Trim().Length != 0)
                    {
                        SiteConfiguration siteconfig = new SiteConfiguration();
                        // The site configuration ID found from the web URL is passed to Add, which
                        // ties the new entry to this site's configuration.
                        int IntsiteconfigID = siteconfig.GetSiteConfigIDBySiteUrl(Web.Url);

                        Qs_Security qs_security = new Qs_Security();
                        if (qs_security.Add(txtNewTableName.Text, txtNewAuthorizationObject.Text, txtNewFieldName.Text, txtNewFieldText.Text, txtNewAuthorizationText.Text, IntsiteconfigID, Web.CurrentUser.LoginName))
                        {
                            lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_SuccessfullyAdded);
                            lblStatus.CssClass = "ms-successcolor";
                            BindGrid();
                        }
                        else
                        {
                            lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_EntryCannotBeAdded);
                            lblStatus.CssClass = "ms-error";
                        }
                    }
                    else
                    {
                        // Only Text is set on this branch, so the label keeps whatever CSS class
                        // it already had.
                        lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_FieldsEmpty);
                    }
                    Logger.Debug("Exiting...");
                }
            }
            catch (Exception exp)
            {
                Logger.Error("Error: ", exp);
                lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_AnErrorOccurred);
                lblStatus.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// When PageIndexChanging event fires, this method is executed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvAuthorizationFields_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                hidGridPageindex.Value = e.NewPageIndex.ToString();

                // An index at or past PageCount falls back to the first page. For example, with 3
                // pages (indexes 0 to 2), a request for index 3 shows page 0.
                if (dgvAuthorizationFields.PageCount <= e.NewPageIndex)
                {
                    dgvAuthorizationFields.PageIndex = 0;
                }
                else
                {
                    dgvAuthorizationFields.PageIndex = e.NewPageIndex;
                }

                // The new PageIndex changes which rows display only once the data is bound again.
                BindGrid();
            }
            catch (Exception exp)
            {
                Logger.Error("Error: ", exp);
                lblStatus.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_ErrorChangingPageIndex);
                lblStatus.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// This method binds the list to the grid.
        /// </summary>
        private void BindGrid()
        {
            try
            {
                Logger.Debug("Entering...");
                SiteConfiguration siteconfig = new SiteConfiguration();
                // Rows are selected by the integer configuration ID found from the web URL,
                // together with the current user's login name.
                int intSiteconfigID = siteconfig.GetSiteConfigIDBySiteUrl(Web.Url);

                string strsiteconfigID = Web.ID.ToString().ToUpper();
                Qs_Security qs_security = new Qs_Security();

                dtAuthorizationFields = qs_security.GetAuthorizationFieldsBySiteConfigId(intSiteconfigID, Web.CurrentUser.LoginName);

                // Rebinding rebuilds the rows and footer from the fresh table, so values typed
                // into the edit or footer row are not shown again afterwards.
                dgvAuthorizationFields.DataSource = dtAuthorizationFields;
                dgvAuthorizationFields.DataBind();

                Logger.Debug("Exiting...");
            }
            catch (Exception exp)
            {
                Logger.Error("Error occured: ", exp);
                string strMsgEn = exp.Message.ToString();
                string strConURL = CommonFunctions.GetExceptionURL(strMsgEn);

                // A failure while binding leaves the page through an error-page transfer that
                // carries the exception message. The row handlers, by contrast, show their errors
                // in lblStatus.
                Server.Transfer(strConURL);
            }
        }
    }

    #endregion
}
