/*
 * Lets a site administrator view and edit per-site client feature settings, shown in four grids by
 * category. On the first request for a site with no stored settings, OnLoad seeds one row per
 * known feature with its default value and then binds each grid. The row data-bound handler turns
 * each row's stored text into dropdown or text box editors. Saving walks the page's control tree,
 * writes every grid row back through the data layer and rebinds the grids. Every step depends on
 * the site configuration ID that OnLoad looks up on each request.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using BusinessAccessLayer = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using DataAccessLayer = Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;
using System.Web.UI.WebControls.WebParts;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Localization;


namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Most load, bind and save failures are logged and the request is transferred to the shared
    /// exception page. Failed row writes are shown in lblStatus instead.
    /// </summary>
    public class ManageClientFeatures : CentralLayoutsPageBase
    {
        /// <summary>
        /// The row handlers read every grid with the same ClientFeatureGridViewColumns positions,
        /// so all four grids must share one row layout.
        /// </summary>
        protected GridView dgvSApDefaults;
        protected GridView dgvAdvanceRunOption;
        protected GridView dgvAutoUpdate;
        protected GridView dgvProductionServer;
        protected Label lblClientFeatureId;
        protected Label lblFeature;
        protected CheckBox chkControlledByServer;
        protected Button btnSave;
        protected Label lblControlledByServer;
        protected Label lblDataType;
        protected Label lblStatus;
        protected LinkButton lbBack;
      
        /// <summary>
        /// Set in OnLoad on every request, postbacks included, because binding, seeding and saving
        /// all pass it to the data layer, and ASP.NET raises the save click only after Load.
        /// </summary>
        protected int intSiteConfigId;

        protected DropDownList ddlControlByServer;
        protected TextBox txtFeatureDefaultValue;
        protected DropDownList ddlFeatureDefaultValue;

        /// <summary>
        /// Checks admin rights and resolves intSiteConfigId on every request. It seeds and binds
        /// the grids on the first request only; postbacks are not rebound here.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            using (SPSite currentSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb currentWeb = currentSite.OpenWeb())
                {
                    try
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

                        // ToString gives the web GUID in lowercase hex; it is uppercased before
                        // the lookup.
                        string strCurrentSiteId = currentWeb.ID.ToString().ToUpper();
                        DataAccessLayer.SiteConfiguration _SiteConfiguration = new DataAccessLayer.SiteConfiguration();

                        try
                        {
                            intSiteConfigId = _SiteConfiguration.GetSiteConfigIDBySiteID(strCurrentSiteId);

                            if (!IsPostBack)
                            {
                                Logger.Debug("Page load started.");

                                // Seeding runs before binding, so a site with no stored features
                                // shows every feature with its default value rather than empty
                                // grids.
                                FillControlledClientFeatureTable();
                                // Each category string selects the features one grid shows. A
                                // category with no rows still gets one blank row from the bind
                                // method.
                                DgvManageClientFeaturesBind(dgvSApDefaults, "SAP Defaults");
                                DgvManageClientFeaturesBind(dgvAdvanceRunOption, "Advance Run Options");
                                DgvManageClientFeaturesBind(dgvAutoUpdate, "AutoUpdate");
                                DgvManageClientFeaturesBind(dgvProductionServer, "Production Server");

                                Logger.Debug("Page load ended.");
                            }

                            // The status label is cleared on every load, which also clears any
                            // message the seeding step wrote. The save click runs after Load, so
                            // the save's message is kept.
                            lblStatus.Text = string.Empty;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error occured: ", ex);
                            string msg = ex.Message.ToString();
                            string url = CommonFunctions.GetExceptionURL(msg);
                            Server.Transfer(url);
                        }
                        finally
                        {
                            _SiteConfiguration = null;
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        // Server.Transfer ends the request with a ThreadAbortException. Rethrowing
                        // it here keeps the generic handler below from logging it and transferring
                        // a second time.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in Page Load.", ex);
                        string msg = ex.Message.ToString();
                        string url = CommonFunctions.GetExceptionURL(msg);
                        Server.Transfer(url);
                    }
                }
            }
        }

        /// <summary>
        /// Saves every grid row and reports the result. Each top-level page control is searched in
        /// turn and lblStatus is overwritten for each one. The label therefore ends with the result
        /// for the last top-level control: error text if a grid under it failed, otherwise the
        /// success message.
        /// </summary>
        protected void BtnSave_Click(object sender, EventArgs e)
        {
            string strIsGridViewPreset = string.Empty;
            try
            {
                Logger.Debug("Button Click: ");

                foreach (Control ctl in Page.Controls)
                {
                    strIsGridViewPreset = FindGridViewControl(ctl);

                    if (strIsGridViewPreset.Length > 0)
                    {
                        lblStatus.Text = strIsGridViewPreset;
                        lblStatus.CssClass = "ms-error";
                    }
                    else
                    {
                        lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageClientFeatures_IDM_Success); ;
                        lblStatus.CssClass = "ms-successcolor";
                    }
                }

                // Rebinding reloads the stored values, so the grids show what was saved and the
                // row handler rebuilds the dropdowns.
                DgvManageClientFeaturesBind(dgvSApDefaults, "SAP Defaults");
                DgvManageClientFeaturesBind(dgvAdvanceRunOption, "Advance Run Options");
                DgvManageClientFeaturesBind(dgvAutoUpdate, "AutoUpdate");
                DgvManageClientFeaturesBind(dgvProductionServer, "Production Server");

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string msg = ex.Message.ToString();
                string url = CommonFunctions.GetExceptionURL(msg);
                Server.Transfer(url);
            }
        }

        /// <summary>
        /// Loads one category's features for the current site configuration and binds them to the
        /// given grid.
        /// </summary>
        protected void DgvManageClientFeaturesBind(GridView dgvManageClientFeatures, string strClientFeatureCategory)
        {
            Logger.Debug("Entering...");

            //Binding data to DatAGridView
            DataAccessLayer.ClientFeatures _ClientFeatures = new DataAccessLayer.ClientFeatures();
            DataTable dtClientFeaturesList = new DataTable();
            dtClientFeaturesList = _ClientFeatures.GetListOfCLientFeaturesBySiteIdAndCategory(intSiteConfigId, strClientFeatureCategory);

            // The table is assigned before a blank row may be added below. It is the same object,
            // so the added row is still bound.
            dgvManageClientFeatures.DataSource = dtClientFeaturesList;

            if (dtClientFeaturesList.Rows.Count == 0) //This will make the header visible if there are no records.
            {

                // The blank row leaves lblControlledByServer empty, which makes RowDataBound hide
                // the control-by-server dropdown and disable btnSave for the whole page.
                DataRow dr = dtClientFeaturesList.NewRow();
                dtClientFeaturesList.Rows.Add(dr);
            }

            dgvManageClientFeatures.DataBind();

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Seeds the current site with one setting per known client feature, but only when the site
        /// has none yet. Each setting gets the feature's DefaultValue, the current user's login and
        /// the UTC time as an ISO 8601 string. A failed insert does not stop the loop; it only
        /// leaves an error message. Exceptions are logged and not rethrown.
        /// </summary>
        protected void FillControlledClientFeatureTable()
        {
            int intClientFeatureId = 0;
            DataAccessLayer.ClientFeatures _ClientFeatures = null;
            bool isSaveSuccess = false;
            string strErrorCondition = string.Empty;
            bool IsClientFeatureExist = false;
            DataTable dtAllCLientFeaturesList = null;
            string strClientDefaultValue = string.Empty;

            try
            {
                Logger.Debug("Entering...");

                _ClientFeatures = new DataAccessLayer.ClientFeatures();

                IsClientFeatureExist = _ClientFeatures.IsClientFeaturExistForSite(intSiteConfigId);
                if (IsClientFeatureExist == false)
                {
                    Logger.Debug("Feature does not exist.");

                    dtAllCLientFeaturesList = _ClientFeatures.GetListOfCLientFeatures();

                    foreach (DataRow dr in dtAllCLientFeaturesList.Rows)
                    {
                        intClientFeatureId = Convert.ToInt32(dr["ClientFeatureId"]);
                        strClientDefaultValue = dr["DefaultValue"].ToString();
                        string strUser = this.Web.CurrentUser.LoginName;
                        string strDate = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());
                        isSaveSuccess = _ClientFeatures.AddClientFeatureBySiteConfigId(intSiteConfigId, intClientFeatureId, strClientDefaultValue, false, strUser, strDate);
                        if (isSaveSuccess == false)
                        {
                            strErrorCondition = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageClientFeatures_IDM_ErrorOccurred);
                        }
                    }
                }

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
            finally
            {
                _ClientFeatures = null;
                // The finally block runs even after an exception, so lblStatus always gets
                // ms-error styling. The text is empty when no insert failed.
                lblStatus.Text = strErrorCondition;
                lblStatus.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Builds each data row's editors from its bound labels. The control-by-server dropdown
        /// gets localized server and client items with values True and False, and the value
        /// dropdown gets True and False. Boolean features show the value dropdown, preselected from
        /// the text box's bound text. String features show the text box, and any other data type
        /// leaves both controls' visibility unchanged.
        /// </summary>
        protected void DgvManageClientFeatures_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {

                if (e.Row.RowType == DataControlRowType.DataRow)
                {

                    DropDownList ddlControlByServer = (DropDownList)e.Row.Cells[Convert.ToInt32(ClientFeatureGridViewColumns.ControlByServer)].FindControl("ddlControlByServer");
                    Label lblControlledByServer = (Label)e.Row.Cells[Convert.ToInt32(ClientFeatureGridViewColumns.IsControlled)].FindControl("lblControlledByServer");
                    Label lblDataType = (Label)e.Row.Cells[Convert.ToInt32(ClientFeatureGridViewColumns.DataType)].FindControl("lblDataType");
                    TextBox txtFeatureDefaultValue = (TextBox)e.Row.Cells[Convert.ToInt32(ClientFeatureGridViewColumns.Value)].FindControl("txtFeatureDefaultValue");
                    DropDownList ddlFeatureDefaultValue = (DropDownList)e.Row.Cells[Convert.ToInt32(ClientFeatureGridViewColumns.Value)].FindControl("ddlFeatureDefaultValue");

                    ListItem lItem = new ListItem(SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageClientFeatures_IDC_ControlledByServer), "True");
                    ListItem lItem1 = new ListItem(SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageClientFeatures_IDC_ControlledByClient), "False");
                    ddlControlByServer.Items.Add(lItem);
                    ddlControlByServer.Items.Add(lItem1);

                    ListItem lItem2 = new ListItem(SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageClientFeatures_IDC_True), "True");
                    ListItem lItem3 = new ListItem(SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageClientFeatures_IDC_False), "False");
                    ddlFeatureDefaultValue.Items.Add(lItem2);
                    ddlFeatureDefaultValue.Items.Add(lItem3);


                    // Trimming and uppercasing let System.Boolean and system.boolean match alike.
                    string strDataType = lblDataType.Text.Trim().ToUpper();
                    string strValue = txtFeatureDefaultValue.Text;

                    if (strDataType.Equals("SYSTEM.BOOLEAN"))
                    {
                        ddlFeatureDefaultValue.Visible = true;
                        txtFeatureDefaultValue.Visible = false;
                        // The bound text must match one of the item values, True or False. Any
                        // other text makes the SelectedValue setter throw, and the catch transfers
                        // to the exception page.
                        ddlFeatureDefaultValue.SelectedValue = strValue;
                    }

                    if (strDataType.Equals("SYSTEM.STRING"))
                    {
                        ddlFeatureDefaultValue.Visible = false;
                        txtFeatureDefaultValue.Visible = true;
                    }

                    // Empty text comes, for example, from the blank placeholder row that
                    // DgvManageClientFeaturesBind adds.
                    if (lblControlledByServer.Text.Length > 0)
                    {
                        bool isControlled = Convert.ToBoolean(lblControlledByServer.Text);
                        // Round-tripping through bool turns the stored text into the item values,
                        // e.g. true becomes True.
                        ddlControlByServer.SelectedValue = isControlled.ToString();

                    }
                    else
                    {
                        ddlControlByServer.Visible = false;
                        // A single placeholder row in any grid disables btnSave for the whole
                        // page.
                        btnSave.Enabled = false;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string msg = ex.Message.ToString();
                string url = CommonFunctions.GetExceptionURL(msg);
                Server.Transfer(url);
            }
        }

        protected void DgvManageClientFeatures_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
        }
        /// <summary>
        /// Searches a control tree depth-first for GridViews and saves every row of each one found,
        /// returning an error message or an empty string. A GridView's own children are not
        /// searched. For other controls each child is searched and the last non-empty child message
        /// is kept, so with two failing grids the later grid's message is returned.
        /// </summary>
        private string FindGridViewControl(Control ctl)
        {
            string strUpdateStatus = string.Empty;

            if (ctl is GridView)
            {
                bool isUpdateSuccess = false;
                DataAccessLayer.ClientFeatures _ClientFeatures = null;
                int intClientFeatureId = 0;
                string strIsControlled = string.Empty;
                string strDataType = string.Empty;
                string strFeatureDefaultValue = string.Empty;

                try
                {
                    GridView dgvTemp = (GridView)ctl;
                    _ClientFeatures = new DataAccessLayer.ClientFeatures();

                    // A failed update keeps the loop going: later rows are still saved, and only
                    // the message records the failure.
                    foreach (GridViewRow row in dgvTemp.Rows)
                    {
                        DropDownList ddlControlByServer = (DropDownList)row.Cells[Convert.ToInt32(ClientFeatureGridViewColumns.ControlByServer)].FindControl("ddlControlByServer");
                        Label lblCategory = (Label)row.Cells[Convert.ToInt32(ClientFeatureGridViewColumns.Category)].FindControl("lblCategory");
                        Label lblClientFeatureId = (Label)row.Cells[Convert.ToInt32(ClientFeatureGridViewColumns.ClientFeatureID)].FindControl("lblClientFeatureId");
                        TextBox txtFeatureDefaultValue = (TextBox)row.Cells[Convert.ToInt32(ClientFeatureGridViewColumns.Value)].FindControl("txtFeatureDefaultValue");
                        DropDownList ddlFeatureDefaultValue = (DropDownList)row.Cells[Convert.ToInt32(ClientFeatureGridViewColumns.Value)].FindControl("ddlFeatureDefaultValue");
                        Label lblDataType = (Label)row.Cells[Convert.ToInt32(ClientFeatureGridViewColumns.DataType)].FindControl("lblDataType");

                        strDataType = lblDataType.Text.Trim().ToUpper();
                        strFeatureDefaultValue = txtFeatureDefaultValue.Text;
                        if (strDataType.Equals("SYSTEM.BOOLEAN"))
                        {
                            // Each row's value depends on its data type. Any other type takes the
                            // value from the text box.
                            strFeatureDefaultValue = ddlFeatureDefaultValue.SelectedValue;
                        }
                        if (strDataType.Equals("SYSTEM.STRING"))
                        {
                            strFeatureDefaultValue = txtFeatureDefaultValue.Text;
                        }

                        // The feature ID label must hold an integer. If this throws, the catch
                        // stops this grid's remaining rows, and the user sees an error message.
                        intClientFeatureId = Convert.ToInt32(lblClientFeatureId.Text);
                        string strUser = this.Web.CurrentUser.LoginName;
                        string strDate = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

                        // The dropdown's True or False is parsed to a bool here. In this call the
                        // flag comes before the value, while the add call in
                        // FillControlledClientFeatureTable passes the value first.
                        isUpdateSuccess = _ClientFeatures.UpdateClientFeatureBySiteConfigId(intSiteConfigId, intClientFeatureId, Convert.ToBoolean((ddlControlByServer.SelectedValue)), strFeatureDefaultValue, strUser, strDate);
                        if (isUpdateSuccess == false)
                        {
                            strUpdateStatus = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageClientFeatures_IDM_ErrorWhileUpdating);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occured: ", ex);
                    strUpdateStatus = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageClientFeatures_IDM_ErrorWhileUpdating);
                }
            }
            else
            {
                foreach (Control ctlChild in ctl.Controls)
                {
                    string strChildStatus = FindGridViewControl(ctlChild);
                    if (strChildStatus.Length > 0)
                    {
                        strUpdateStatus = strChildStatus;
                    }
                }
            }
            return strUpdateStatus;
        }
    }
}
