/*
 * Lets site administrators mark users as system post designers in a paged grid. OnLoad runs the
 * admin check first and transfers other users to an error page, then fills the grid from
 * ShuttleServices on the first request only. Paging rebinds from the same source. Saving a row
 * reads its checkbox and user-name label and writes the flag back, keyed by the web URL and user
 * name, with the result shown in lblError.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using DAL = Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using BAL = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;
using Logger = Talberen.ralneDor.Logging.Logger;

namespace Talberen.ralneDor.ApplicationPages
{
    #region [ Class - ManageTxDevRole ]

    public class ManageTxDevRole : CentralLayoutsPageBase
    {
        protected Label lblError;
        protected GridView dgvRoles;
        /// <summary>
        /// This method is called on the page load.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            Logger.Debug("Page load started.");

            #region Security Validation
            // The admin check runs outside the try block below, so its failures are not reported
            // with the metadata-retrieval message.
            using (SPSite currentSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb currentWeb = currentSite.OpenWeb())
                {
                    BAL.Roles _oRole = new BAL.Roles();
                    bool blnCheckralneDorSiteAdmin = _oRole.CheckralneDorSiteAdmin(currentWeb);
                    if (!blnCheckralneDorSiteAdmin)
                    {
                        string strMsgEn = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName,
                                                                        () => Resources.Talberen_Common.Messages_IDM_Unauthorised);

                        string strConURL = CommonFunctions.GetExceptionURL(strMsgEn);

                        Server.Transfer(strConURL);
                    }
                }
            }
            #endregion

            try
            {
                // The grid is loaded only on the first request. The paging handler reloads it
                // itself after changing the page.
                if (!Page.IsPostBack)
                {
                    Logger.Debug("Page load started.");
                    LoadUserOrGroupList();
                    Logger.Debug("Page load ended.");
                }

                // Hidden on every load so a message from an earlier postback does not linger.
                // RowUpdating runs after OnLoad and makes it visible again when needed.
                lblError.Visible = false;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // The localized prefix is joined directly to the exception message, and the
                // combined text is turned into an error URL.
                string msgEn = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageTxDevRole_IDM_ErrorOccuredWhileRetrivingMetaData) + ex.Message.ToString();

                string strConURL = CommonFunctions.GetExceptionURL(msgEn);

                Server.Transfer(strConURL);
            }

            Logger.Debug("Page load ended.");
        }
        protected void DgvRoles_PageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            Logger.Debug("Entering...");

            // This handler has no try block, so an exception while reloading the list is not
            // caught here.
            dgvRoles.PageIndex = e.NewPageIndex;
            LoadUserOrGroupList();

            Logger.Debug("Exiting...");
        }
        protected void DgvRoles_RowUpdating(Object sender, GridViewUpdateEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");

                // The success message is set only if the update returns without throwing.
                // Otherwise the label shows the localized error text, a new line, and the
                // exception message.
                UpdateTxDeveloperMetaDataList(e.RowIndex);

                lblError.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDM_ChangeUpdated);
                lblError.CssClass = "ms-successcolor";
                lblError.Visible = true;

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblError.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDM_ErrorOccuredWhileUpdatingSettings) + Environment.NewLine + ex.Message;
                lblError.Visible = true;

            }
            Logger.Debug("Exiting...");
        }

        private void UpdateTxDeveloperMetaDataList(Int32 pintRowIndex)
        {
            // The web URL is what ShuttleServices receives as the scid argument for both reading
            // and updating.
            string scid = Web.Url;

            GridViewRow row = dgvRoles.Rows[pintRowIndex];

            // The checkbox and the user-name label are found by ID in the edited row. The checkbox
            // state becomes the boolean flag written back for that user.
            CheckBox chkSystemPostDesigner = (CheckBox)row.FindControl("chkSystemPostDesigner");
            string userName = ((Label)row.FindControl("lblShuttleUserName")).Text;
            bool intRole = chkSystemPostDesigner.Checked;
            string strCurrentUserName = Web.CurrentUser.LoginName;

            BAL.ShuttleServices.UpdateTxDeveloperMetaDataListByUserName(scid, userName, intRole, strCurrentUserName);
        }

        private void LoadUserOrGroupList()
        {
            string scid = Web.Url;
            // The grid's rows come from ShuttleServices for this web URL, and the columns the grid
            // binds to depend on that returned table.
            DataTable dt = BAL.ShuttleServices.GetTxDevelopersListWithMetaData(scid);

            dgvRoles.DataSource = dt;
            dgvRoles.DataBind();
        }

        /// <summary>
        /// Builds an empty table with two columns, a string "User Name" and a boolean "Is System
        /// Post Designer". No rows are added.
        /// </summary>
        private DataTable GetTxDeveloperDataTable()
        {
            DataTable dt = new DataTable();

            var dc1 = new DataColumn("User Name");
            dc1.DataType = System.Type.GetType("System.String");
            dt.Columns.Add(dc1);

            dc1 = new DataColumn("Is System Post Designer");
            dc1.DataType = System.Type.GetType("System.Boolean");
            dt.Columns.Add(dc1);

            return dt;
        }
    }

    #endregion
}
