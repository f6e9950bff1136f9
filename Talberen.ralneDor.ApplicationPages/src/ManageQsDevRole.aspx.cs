/*
 * Lets a site administrator edit per-user developer settings: a proficiency level and two checkbox
 * flags for each user returned by ShuttleServices. OnLoad checks admin rights and binds the grid
 * only on the first request; paging rebinds it. The row-updating event saves just the edited row
 * through ShuttleServices and shows the result in lblError. The row data-bound handler preselects
 * each row's proficiency dropdown from its bound label.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using BusinessAccessLayer = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages
{
    public class ManageQsDevRole : CentralLayoutsPageBase
    {
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.GridView dgvRoles;
        protected System.Web.UI.WebControls.Button btnUpdate;

        #region Protected Methods
        /// <summary>
        /// The admin check runs on every request, outside the try. The using blocks dispose the
        /// SPSite and SPWeb on exit, also when Server.Transfer ends the request.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Logger.Debug("Page load started.");

            using (SPSite currentSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb currentWeb = currentSite.OpenWeb())
                {
                    BusinessAccessLayer.Roles Roles = new BusinessAccessLayer.Roles();
                    bool isSiteAdmin = Roles.CheckralneDorSiteAdmin(currentWeb);
                    //Redirect to Exception Page if the User is not a Site Admin
                    if (!isSiteAdmin)
                    {
                        string strErrorMessage = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_Unauthorised);
                        string url = CommonFunctions.GetExceptionURL(strErrorMessage);
                        Server.Transfer(url);
                    }
                }
            }

            try
            {
                // Only the first request binds the grid. Postbacks rely on the grid keeping its
                // rows, and paging rebinds explicitly.
                if (!IsPostBack)
                {
                    Logger.Debug("Page load started.");

                    LoadUserOrGroupList();

                    Logger.Debug("Page load ended.");
                }

                // lblError is hidden on every load. RowUpdating runs after Load and shows it again
                // with its result.
                lblError.Visible = false;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // The localized prefix and the exception text are joined with no separator.
                string msg = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageQsDevRole_IDM_ErrorGettingQueryMetaData) + ex.Message.ToString();
                string url = CommonFunctions.GetExceptionURL(msg);
                Server.Transfer(url);
            }
            Logger.Debug("Page load ended.");

        }

        /// <summary>
        /// Cells 2 and 3 hold the proficiency label and dropdown, and the dropdown is preselected
        /// with the label's text, which must match one of its item values. Otherwise the setter
        /// throws, the error is logged and the row keeps the dropdown's default selection.
        /// </summary>
        protected void DgvRoles_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                try
                {
                    DropDownList ddlProfLvl = (DropDownList)e.Row.Cells[3].FindControl("ddlProfLvl");
                    Label lblProficiencyLevel = (Label)e.Row.Cells[2].FindControl("lblProficiencyLevel");
                    ddlProfLvl.SelectedValue = lblProficiencyLevel.Text;//to default the dropdown value
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occurred: " + ex);
                }
            }
        }

        /// <summary>
        /// The grid is bound only on the first request, so it must be rebound after the page index
        /// changes for the new page to show.
        /// </summary>
        protected void DgvRoles_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            Logger.Debug("Entering...");

            dgvRoles.PageIndex = e.NewPageIndex;
            LoadUserOrGroupList();

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Saves only the edited row, chosen by e.RowIndex, and reports the outcome in lblError. On
        /// error the exception message is appended on a new line.
        /// </summary>
        protected void DgvRoles_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");

                UpdateQsDeveloperMetaDataList(e.RowIndex);

                this.lblError.Text = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.IDM_ChangesUpdatedSuccessfully);
                this.lblError.CssClass = "ms-successcolor";
                this.lblError.Visible = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                this.lblError.Text = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.IDM_ErrorOccuredWhileUpdatingSettings) + Environment.NewLine + ex.Message;
                this.lblError.Visible = true;
            }

            Logger.Debug("Exiting...");
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Bulk form of the save. It copies every grid row into a table shaped by
        /// GetQsDeveloperDataTable, loads the stored list and passes both, with the user's login,
        /// to ShuttleServices. It records each dropdown's item text through SelectedItem.ToString,
        /// while the single-row overload sends the item value.
        /// </summary>
        private void UpdateQsDeveloperMetaDataList()
        {
            string strSiteUrl = this.Web.Url;

              //Create a datatable
               DataTable dtQsDeveloperModifiedData = GetQsDeveloperDataTable();
               DataRow dr = null;

               foreach (GridViewRow gvr in this.dgvRoles.Rows)
               {
                   CheckBox chkDDA = (CheckBox)gvr.FindControl("chkDDA");
                   CheckBox chkSystemPostDesigner = (CheckBox)gvr.FindControl("chkSystemPostDesigner");
                   string strShuttleUserName = ((Label)gvr.FindControl("lblShuttleUserName")).Text;
                   string strDevProfvalue = ((DropDownList)gvr.FindControl("ddlProfLvl")).SelectedItem.ToString();
                   bool isChkDDAEnabled = chkDDA.Checked;
                   bool isSystemPostDesignerEnabled = chkSystemPostDesigner.Checked;

                   dr = dtQsDeveloperModifiedData.NewRow();
                   // These names must match the columns defined in GetQsDeveloperDataTable; an
                   // unknown name makes the DataRow indexer throw.
                   dr["User Name"] = strShuttleUserName ;
                   dr["Developer Proficiency Level"] = strDevProfvalue;
                   dr["Is DDA"] = isChkDDAEnabled;
                   dr["Is System Post Designer"] = isSystemPostDesignerEnabled;
                   dtQsDeveloperModifiedData.Rows.Add(dr);
               }

               DataTable dtQsDeveloper = BusinessAccessLayer.ShuttleServices.GetQsDevelopersListWithMetaData(strSiteUrl);

               BusinessAccessLayer.ShuttleServices.UpdateQsDeveloperMetaDataList(strSiteUrl, dtQsDeveloperModifiedData, dtQsDeveloper, this.Web.CurrentUser.LoginName); 
        }

        /// <summary>
        /// Binds the grid to the developer list for the current web and hides the update button
        /// when the list is empty.
        /// </summary>
        private void LoadUserOrGroupList()
        {
            string strSiteUrl = this.Web.Url;

            //Binding data to DatAGridView
            DataTable dtQsDeveloperslist = BusinessAccessLayer.ShuttleServices.GetQsDevelopersListWithMetaData(strSiteUrl);
            dgvRoles.DataSource = dtQsDeveloperslist;
            dgvRoles.DataBind();

            if (dtQsDeveloperslist.Rows.Count == 0)
            {
                btnUpdate.Visible = false;
            }
        }

        /// <summary>
        /// Builds an empty table with the four columns the bulk save fills: strings for user name
        /// and proficiency level, booleans for the two flags.
        /// </summary>
        private DataTable GetQsDeveloperDataTable()
        {
            DataTable dtQsDeveloper = new DataTable();

            //Define datatable columns
            DataColumn column = new DataColumn("User Name");
            column.DataType = System.Type.GetType("System.String");
            dtQsDeveloper.Columns.Add(column);

            column = new DataColumn("Developer Proficiency Level");
            column.DataType = System.Type.GetType("System.String");
            dtQsDeveloper.Columns.Add(column);

            column = new DataColumn("Is DDA");
            column.DataType = System.Type.GetType("System.Boolean");
            dtQsDeveloper.Columns.Add(column);

            column = new DataColumn("Is System Post Designer");
            column.DataType = System.Type.GetType("System.Boolean");
            dtQsDeveloper.Columns.Add(column);

            return dtQsDeveloper;
        }
        /// <summary>
        /// Saves one grid row by its index in the grid's current Rows, which hold only the
        /// displayed page. It sends the user name, both flags, the dropdown's selected value and
        /// the current user's login to ShuttleServices.
        /// </summary>
        private void UpdateQsDeveloperMetaDataList(int pintRowIndex)
        {
            string strSiteUrl = this.Web.Url;
            GridViewRow gvr = dgvRoles.Rows[pintRowIndex];
            CheckBox chkSystemPostDesigner = (CheckBox)gvr.FindControl("chkSystemPostDesigner");
            string strShuttleUserName = ((Label)gvr.FindControl("lblShuttleUserName")).Text;
            CheckBox chkDDA = (CheckBox)gvr.FindControl("chkDDA");
            string strDevProfValue = ((DropDownList)gvr.FindControl("ddlProfLvl")).SelectedItem.Value.ToString();
            bool isChkSystemPostDesignerEnabled = chkSystemPostDesigner.Checked;
            bool isChkDDAEnabled = chkDDA.Checked;
            string strLastModifiedBy = this.Web.CurrentUser.LoginName;
            ralneDor.ApplicationPages.BusinessAccessLayer.ShuttleServices.UpdateQsDeveloperMetaDataListByUserName(strSiteUrl, strShuttleUserName, isChkSystemPostDesignerEnabled, isChkDDAEnabled, strDevProfValue, strLastModifiedBy);
        }

        #endregion

       
    }
}
