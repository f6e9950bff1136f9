/*
 * Shows and saves per-site preferences for two product areas, chosen by the PID query value:
 * transaction preferences with a review process and a completed-data library, and query
 * preferences with a data library and a list account setting. On the first request OnLoad checks
 * admin rights, binds the grids and drop-downs, and then sets checkboxes, radio buttons and
 * account fields from stored data. The grids must be bound before the Set methods run, because
 * those methods walk the grid rows. The save button builds an UPDATE statement from each grid's
 * checkbox rows and writes the library and account choices as site-level configuration entries.
 * The account setting is stored as a one-element XML string with an encrypted password attribute.
 * Most methods log a failure and transfer the request to an error page built from the exception
 * message.
 */
namespace Talberen.ralneDor.ApplicationPages
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using System.Data;
    using System.Xml;
    using System.IO;

    using CommonConstants = Talberen.ralneDor.ApplicationPages.Common;
    using SPCommonFunctions = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions;

    using Localization = Talberen.ralneDor.Localization;
    using Resources = Talberen.ralneDor.Localization.Resources;
    using Logger = Talberen.ralneDor.Logging.Logger;

    /// <summary>
    /// Summary description for PreferencesList.
    /// </summary>
    public class PreferencesList : CentralLayoutsPageBase
    {
        private const string EncryptKey = "<encryption-key>";

        /// <summary>
        /// Each row must hold a Label lblSitePrefrenceID in cell 0 and a CheckBox chkSitePrefrence
        /// in cell 1. The label text is used as a column name, both to read the stored row and to
        /// build the UPDATE statement.
        /// </summary>
        protected SPGridView dgvTxPreferences;
        /// <summary>
        /// Review process grid: each row holds a Label lblReviewProcessID in cell 0 and a
        /// RadioButton rdbtnReviewProcess in cell 1.
        /// </summary>
        protected SPGridView grdSitePreferences;
        /// <summary>
        /// Query preference grid, laid out the same way as dgvTxPreferences and read the same way.
        /// </summary>
        protected SPGridView dgvQsPreferences;
        /// <summary>
        /// Holds the selected review process id. It is set from the stored value on the first load
        /// and parsed as an integer on save, so it must always hold a whole number.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hidSelectedReviewProcessID;
        /// <summary>
        /// Shown or hidden by setting its display style from the PID value in
        /// BindGridToPreferences.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl divTxPreferences;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divQsPreferences;
        /// <summary>
        /// Wraps the user name and password inputs. It is visible only while the account type with
        /// value "1" is selected.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl SystemAccountInfo;
        /// <summary>
        /// Lists libraries with the CompletedDataFileDoc content type, with the library title as
        /// text and its ID as value. The selected value is saved under the TxRunCompletedDocLib
        /// key.
        /// </summary>
        protected DropDownList ddlRunCompletedDocLibs;
        /// <summary>
        /// Lists libraries with the QueryDataFileDoc content type, with the title as text and the
        /// ID as value. The selected value is saved under the QsDataDocLib key.
        /// </summary>
        protected DropDownList ddlQsDataLib;
        /// <summary>
        /// Value "1" means a named account with user name and password. FillSPListAccountSetting
        /// selects that choice by index 1, so the item order must match.
        /// </summary>
        protected RadioButtonList AccountTypeList;
        protected TextBox txtUserName;
        protected TextBox txtPassword;
        /// <summary>
        /// Shows the save result or a validation message, styled with ms-successcolor or ms-error.
        /// </summary>
        protected Label lblMessage;

        /// <summary>
        /// The page load service
        /// </summary>
        /// <param name="e">The e System.EventArgs.</param>
        protected override void OnLoad(EventArgs e)
        {
            // A new SPSite and SPWeb are opened from the current web URL and disposed by the using
            // blocks when the load ends.
            using (SPSite oSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oWeb = oSite.OpenWeb())
                {
                    try
                    {
                        BusinessAccessLayer.Roles objRole = new BusinessAccessLayer.Roles();
                        bool blIsAdmin = objRole.CheckralneDorSiteAdmin(oWeb);
                        // Users who are not ralneDor site admins are sent to the error page with
                        // the unauthorised message before anything is bound.
                        if (!(blIsAdmin))
                        {
                            string strMessage = Localization.SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => (Resources.Talberen_Common.Messages_IDM_Unauthorised));
                            string strURL = ralneDor.ApplicationPages.Common.CommonFunctions.GetExceptionURL(strMessage);

                            // Server.Transfer ends the current request by throwing
                            // ThreadAbortException, so nothing below runs for a non-admin.
                            this.Server.Transfer(strURL);
                        }

                        string strSiteID = oWeb.ID.ToString().ToUpper();
                        Logger.Debug("Page load started.");

                        // The preference grids and checkboxes, the review process radio buttons,
                        // the account setting and the library drop-downs are filled only on the
                        // first request, so a user's choice survives the postback that saves it.
                        if (IsPostBack == false)
                        {
                            /// Code to call the binding to Preferences
                            BindGridToPreferences();
                            // SetSitePrefrences and SetReviewProcess read the rows bound just
                            // above. If they ran first, they would find empty grids and set
                            // nothing.
                            SetSitePrefrences();
                            SetReviewProcess();
                            FillSPListAccountSetting();
                            // For PID 1002 or any unlisted value, BindGridToPreferences has
                            // already filled the drop-downs. This second bind rebuilds their items
                            // and redoes the selection.
                            BindRunCompletedDocLib();
                        }

                        Logger.Debug("Page load ended.");
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        // Rethrowing lets the abort raised by Server.Transfer end the request
                        // instead of being caught and transferred a second time below.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in Page Load.", ex);
                        string strErrorMessage = ex.Message.ToString();
                        string strURL = ralneDor.ApplicationPages.Common.CommonFunctions.GetExceptionURL(strErrorMessage);

                        this.Server.Transfer(strURL);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the account type list, panel and user name from the SpListAccountSetting entry,
        /// whose XML comes from CreatSPListAccountXML. Stored value "1" selects index 1, shows the
        /// panel and fills the user name; any other value selects index 0 and hides the panel. With
        /// no stored entry, the named-account choice is preselected with the panel open.
        /// </summary>
        private void FillSPListAccountSetting()
        {
            BusinessAccessLayer.SiteLevelConfiguration objConfiguration = new BusinessAccessLayer.SiteLevelConfiguration(SPContext.Current.Web.Url, "SpListAccountSetting");
            if (objConfiguration.Exists)
            {
                XmlDocument doc = new XmlDocument();

                using (XmlReader reader = XmlReader.Create(new StringReader(objConfiguration.Value)))
                {
                    while (reader.Read())
                    {
                        // The stored XML is a single empty AccountType element, so this match is
                        // met once per stored setting.
                        if (reader.Name.Equals("AccountType", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // If the Value attribute is missing, the list and panel keep whatever
                            // the markup set.
                            string strAccountType = reader.GetAttribute("Value");

                            if (strAccountType != null)
                            {
                                if (strAccountType.Equals("1", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    AccountTypeList.SelectedIndex = 1;
                                    SystemAccountInfo.Visible = true;

                                    txtUserName.Text = reader.GetAttribute("UserName");
                                    // Both Text and the value attribute are blanked so no earlier
                                    // value is rendered back into the password box. The stored
                                    // password is never sent to the browser.
                                    txtPassword.Text = string.Empty;
                                    txtPassword.Attributes.Add("value", string.Empty);
                                }
                                else
                                {
                                    AccountTypeList.SelectedIndex = 0;
                                    SystemAccountInfo.Visible = false;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                AccountTypeList.SelectedIndex = 1;
                SystemAccountInfo.Visible = true;
            }
        }

        /// <summary>
        /// Switching to value "1" shows the panel and clears both fields. If both are left blank,
        /// SaveSPListAccountSetting returns early and the stored account is kept unchanged.
        /// </summary>
        protected void AccountTypeList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (AccountTypeList.SelectedValue.Equals("1", StringComparison.InvariantCultureIgnoreCase))
            {
                SystemAccountInfo.Visible = true;
                txtPassword.Text = string.Empty;
                txtPassword.Attributes.Add("value", string.Empty);
                txtUserName.Text = string.Empty;
            }
            else
            {
                SystemAccountInfo.Visible = false;
            }
        }

        /// <summary>
        /// Shows the preference sections for the requested product and binds their grids
        /// </summary>
        protected void BindGridToPreferences()
        {
            int intPreferenceID;
            try
            {
                Logger.Debug("Entering...");

                // A missing PID gives null, which Convert.ToInt32 turns into 0 and so into the
                // default branch. A non-numeric PID throws FormatException, which the catch turns
                // into an error-page transfer.
                intPreferenceID = Convert.ToInt32(Request.QueryString["PID"]);

                switch (intPreferenceID)
                {
                    // PID 1001 shows and binds only the transaction section.
                    case 1001:
                        divTxPreferences.Attributes["Style"] = "display: block";
                        divQsPreferences.Attributes["Style"] = "display: none";
                        BindTxGrid();
                        BindReviewProcess();
                        break;
                    // PID 1003 shows and binds only the query section. The review process grid
                    // stays unbound, so SetReviewProcess then finds no rows.
                    case 1003:
                        divTxPreferences.Attributes["Style"] = "display: none";
                        divQsPreferences.Attributes["Style"] = "display: block";
                        BindQsGrid();
                        break;
                    // PID 1002, a missing PID (0) or any other number shows both sections and
                    // binds everything, including the library drop-downs.
                    case 1002:
                    default:
                        divTxPreferences.Attributes["Style"] = "display: block";
                        divQsPreferences.Attributes["Style"] = "display: block";
                        BindTxGrid();
                        BindReviewProcess();
                        BindRunCompletedDocLib();
                        BindQsGrid();
                        break;
                }

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = ex.Message.ToString();
                string strURL = ralneDor.ApplicationPages.Common.CommonFunctions.GetExceptionURL(strErrorMessage);

                this.Server.Transfer(strURL);
            }
        }

        /// <summary>
        /// This method is used to bind the site preferences for transaction module to grid.
        /// </summary>
        protected void BindTxGrid()
        {
            try
            {
                Logger.Debug("Entering...");

                // Each returned row becomes one checkbox row whose label carries the preference
                // column name.
                DataAccessLayer.SitePrefrences objSitePrefrences = new DataAccessLayer.SitePrefrences();
                DataTable dt = objSitePrefrences.GetSitePrefrenceList(CommonConstants.EnuProductType.Transaction);

                dgvTxPreferences.PagerTemplate = null;
                dgvTxPreferences.DataSource = dt;
                dgvTxPreferences.DataBind();

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = ex.Message.ToString();
                string strURL = ralneDor.ApplicationPages.Common.CommonFunctions.GetExceptionURL(strErrorMessage);

                this.Server.Transfer(strURL);
            }
        }

        /// <summary>
        /// This method is used to bind the site preferences for Queries module to grid.
        /// </summary>
        protected void BindQsGrid()
        {
            try
            {
                Logger.Debug("Entering...");

                DataAccessLayer.SitePrefrences objSitePrefrences = new DataAccessLayer.SitePrefrences();
                DataTable dt = objSitePrefrences.GetSitePrefrenceList(CommonConstants.EnuProductType.queryShuttle);

                dgvQsPreferences.PagerTemplate = null;
                dgvQsPreferences.DataSource = dt;
                dgvQsPreferences.DataBind();

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = ex.Message.ToString();
                string strURL = ralneDor.ApplicationPages.Common.CommonFunctions.GetExceptionURL(strErrorMessage);

                this.Server.Transfer(strURL);
            }
        }

        /// <summary>
        /// Purpose: To set the site preferences to page.
        /// </summary>
        protected void SetSitePrefrences()
        {
            try
            {
                Logger.Debug("Entering...");

                // PID 0 sets both grids. Any other number is passed as the product value itself,
                // and SetPreferencesByProduct fills the transaction grid only when that number
                // equals the Transaction product value, otherwise the query grid.
                int intPreferenceID = Convert.ToInt32(Request.QueryString["PID"]);

                if (intPreferenceID == 0)
                {
                    SetPreferencesByProduct((int)CommonConstants.EnuProductType.queryShuttle);
                    SetPreferencesByProduct((int)CommonConstants.EnuProductType.Transaction);
                }
                else
                {
                    SetPreferencesByProduct(intPreferenceID);
                }

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = ex.Message.ToString();
                string strURL = ralneDor.ApplicationPages.Common.CommonFunctions.GetExceptionURL(strErrorMessage);

                this.Server.Transfer(strURL);
            }
        }

        /// <summary>
        /// Ticks each checkbox in one product's grid from the site's stored preference row. The
        /// label text in cell 0 names the column to read from the first row of the returned table.
        /// </summary>
        protected void SetPreferencesByProduct(int intProduct)
        {
            DataAccessLayer.SitePrefrences objSitePrefrences = null;
            using (SPSite oSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oWeb = oSite.OpenWeb())
                {
                    try
                    {
                        Logger.Debug("Entering..." + intProduct.ToString());

                        string strSiteID = oWeb.ID.ToString().ToUpper();
                        objSitePrefrences = new DataAccessLayer.SitePrefrences();
                        // The first row of this table must have one column for each preference id
                        // shown in the grid. An empty table or a missing column throws, and the
                        // catch transfers to the error page.
                        DataTable dtSitePreferences = objSitePrefrences.GetSitePrefrencesBySiteID(strSiteID, (CommonConstants.EnuProductType)intProduct);

                        string strSitePrefrenceID = string.Empty;

                        //Setting checkboxes
                        if (intProduct == (int)CommonConstants.EnuProductType.Transaction)
                        {
                            foreach (GridViewRow dr in dgvTxPreferences.Rows)
                            {
                                // Convert.ToBoolean accepts only "True" or "False" text, so the
                                // stored value must convert to one of those; for example, a true
                                // bit value gives "True" and a ticked box.
                                strSitePrefrenceID = (((Label)dr.Cells[0].FindControl("lblSitePrefrenceID")).Text.ToString());
                                ((CheckBox)dr.Cells[1].FindControl("chkSitePrefrence")).Checked = Convert.ToBoolean(dtSitePreferences.Rows[0][strSitePrefrenceID].ToString());

                            }
                        }
                        else
                        {
                            foreach (GridViewRow dr in dgvQsPreferences.Rows)
                            {
                                strSitePrefrenceID = (((Label)dr.Cells[0].FindControl("lblSitePrefrenceID")).Text.ToString());
                                ((CheckBox)dr.Cells[1].FindControl("chkSitePrefrence")).Checked = Convert.ToBoolean(dtSitePreferences.Rows[0][strSitePrefrenceID].ToString());
                            }
                        }

                        Logger.Debug("Exiting..." + intProduct.ToString());
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error occured: ", ex);
                        string strErrorMessage = ex.Message.ToString();
                        string strURL = ralneDor.ApplicationPages.Common.CommonFunctions.GetExceptionURL(strErrorMessage);

                        this.Server.Transfer(strURL);
                    }
                    finally
                    {
                        objSitePrefrences = null;
                    }
                }
            }
        }

        /// <summary>
        /// Saves one product's checkbox states in a single UPDATE, stamped with the user and UTC
        /// time. It then saves the library setting and, for the query product, the account setting.
        /// On failure it shows an error message and rethrows to the caller.
        /// </summary>
        protected void SavePreferencesByProduct(int intProductID)
        {
            DataAccessLayer.SitePrefrences objSitePrefrences = null;
            using (SPSite oSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oWeb = oSite.OpenWeb())
                {
                    try
                    {
                        Logger.Debug("Entering..." + intProductID.ToString());

                        string strSiteID = oWeb.ID.ToString().ToUpper();

                        objSitePrefrences = new DataAccessLayer.SitePrefrences();

                        string strLoginName = Web.CurrentUser.LoginName;
                        // Quotes are doubled so the login name stays inside its SQL string
                        // literal; for example, O'Neil becomes O''Neil.
                        string strSqlLoginName = (strLoginName ?? string.Empty).Replace("'", "''");
                        // The modification time is taken in UTC and formatted as an ISO 8601
                        // string before being written into the statement.
                        string strCurrentDatetime = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

                        if (intProductID == (int)CommonConstants.EnuProductType.Transaction)
                        {
                            string strUpdateSitePreferences = " UPDATE TX_SITEPREFERENCES SET ";
                            string strSitePrefrenceID = string.Empty;
                            int intvalue = 0;

                            foreach (GridViewRow dr in dgvTxPreferences.Rows)
                            {
                                strSitePrefrenceID = (((Label)dr.Cells[0].FindControl("lblSitePrefrenceID")).Text.ToString());
                                intvalue = Convert.ToInt32(((CheckBox)dr.Cells[1].FindControl("chkSitePrefrence")).Checked);
                                // Each row adds "name = 0 or 1, ", since Convert.ToInt32 turns a
                                // bool into 1 or 0. Rows A ticked and B not ticked give " UPDATE
                                // TX_SITEPREFERENCES SET  A = 1,  B = 0, ".
                                strUpdateSitePreferences = strUpdateSitePreferences + " " + strSitePrefrenceID + " = " + intvalue + ", ";
                            }

                            // Drops the trailing ", " left by the loop. This assumes the grid has
                            // at least one row; with none, the cut would eat into the SET keyword.
                            strUpdateSitePreferences = strUpdateSitePreferences.Substring(0, strUpdateSitePreferences.Length - 2);

                            // The hidden field must parse as an integer. If it does not, the
                            // exception reaches the catch below.
                            int intReviewProcessId = Convert.ToInt32(hidSelectedReviewProcessID.Value.ToString());

                            strUpdateSitePreferences = strUpdateSitePreferences + ", REVIEWPROCESSID = " + intReviewProcessId + ", MODIFIEDBY = '" + strSqlLoginName + "', MODIFIEDON = '" + strCurrentDatetime + "'";
                            // Restricts the update to the configuration rows whose SITEIDENTIFIER
                            // equals the upper-case web id computed above.
                            strUpdateSitePreferences = strUpdateSitePreferences + " WHERE SITECONFIGID IN (SELECT SITECONFIGURATION.SITECONFIGID " +
                                                                                  " FROM SITECONFIGURATION WHERE SITECONFIGURATION.SITEIDENTIFIER= '" + strSiteID + "' )";

                            objSitePrefrences.UpdateSitePrefrencesBySiteID(strUpdateSitePreferences);

                            // The library setting is written only after the UPDATE returns. If the
                            // update throws, this step is skipped.
                            SaveTxCompletedLibSetting();
                        }
                        else
                        {
                            string strUpdateSitePreferences = " UPDATE QS_SITEPREFERENCES SET ";
                            string strSitePrefrenceID = string.Empty;
                            int intvalue = 0;

                            foreach (GridViewRow dr in dgvQsPreferences.Rows)
                            {
                                strSitePrefrenceID = (((Label)dr.Cells[0].FindControl("lblSitePrefrenceID")).Text.ToString());
                                intvalue = Convert.ToInt32(((CheckBox)dr.Cells[1].FindControl("chkSitePrefrence")).Checked);
                                // Builds the SET list the same way as the transaction branch; this
                                // statement carries no review process column.
                                strUpdateSitePreferences = strUpdateSitePreferences + " " + strSitePrefrenceID + " = " + intvalue + ", ";
                            }

                            strUpdateSitePreferences = strUpdateSitePreferences.Substring(0, strUpdateSitePreferences.Length - 2);

                            strUpdateSitePreferences = strUpdateSitePreferences + ", MODIFIEDBY = '" + strSqlLoginName + "', MODIFIEDON = '" + strCurrentDatetime + "'";
                            strUpdateSitePreferences = strUpdateSitePreferences + " WHERE SITECONFIGID IN (SELECT SITECONFIGURATION.SITECONFIGID " +
                                                                                  " FROM SITECONFIGURATION WHERE SITECONFIGURATION.SITEIDENTIFIER= '" + strSiteID + "' )";

                            objSitePrefrences.UpdateSitePrefrencesBySiteID(strUpdateSitePreferences);

                            SaveQsDataLibSetting();
                            // Saves the account setting, then refills the account controls. This
                            // blanks the password box and sets the panel visibility from what is
                            // now stored.
                            SaveSPListAccountSetting();
                            FillSPListAccountSetting();
                        }

                        // The success message is set only after every step above has completed.
                        lblMessage.Text = Localization.SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => (Resources.Talberen_Products.PreferencesList_IDM_SavedSuccessfully));
                        lblMessage.CssClass = "ms-successcolor";
                        Logger.Debug("Exiting..." + intProductID.ToString());
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error occured: ", ex);
                        lblMessage.Text = Localization.SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => (Resources.Talberen_Products.PreferencesList_IDM_ErrorWhileSaving));
                        lblMessage.CssClass = "ms-error";
                        // The caller's catch logs the error again and transfers to the error page.
                        throw ex;
                    }
                    finally
                    {
                        objSitePrefrences = null;
                    }
                }
            }
        }

        /// <summary>
        /// Save button click
        /// </summary>
        /// <param name="sender">The object sender</param>
        /// <param name="e">The EventArgs e </param>
        protected void BtnSaveSettings_click(object sender, EventArgs e)
        {
            int intProductID;
            try
            {
                Logger.Debug("Button Click: ");

                // The PID value maps to the same three cases used when binding: 1001, 1003, and
                // everything else.
                intProductID = Convert.ToInt32(Request.QueryString["PID"]);

                switch (intProductID)
                {
                    case 1001:
                        SavePreferencesByProduct((int)CommonConstants.EnuProductType.Transaction);
                        break;
                    case 1003:
                        // These checks apply only to the named-account choice on the query-only
                        // page. The default branch saves both products without them.
                        if (AccountTypeList.SelectedValue.Equals("1", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A user name with a blank password is accepted only if a password is
                            // already stored for that same user name, compared case-insensitively.
                            // For example, a stored "svc" lets "SVC" be saved with a blank
                            // password.
                            if (!string.IsNullOrEmpty(txtUserName.Text.Trim()) && string.IsNullOrEmpty(txtPassword.Text.Trim())
                                && GetStoredSPListPassword(txtUserName.Text.Trim()) == null)
                            {
                                lblMessage.Text = Localization.SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => (Resources.Talberen_Products.PreferenceList_PasswordRequired));
                                lblMessage.CssClass = "ms-error";
                                return;
                            }
                            else if (string.IsNullOrEmpty(txtUserName.Text.Trim()) && !string.IsNullOrEmpty(txtPassword.Text.Trim()))
                            {
                                lblMessage.Text = Localization.SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName, () => (Resources.Talberen_Products.PreferenceList_UserNameRequired));
                                lblMessage.CssClass = "ms-error";
                                return;
                            }
                        }

                        SavePreferencesByProduct((int)CommonConstants.EnuProductType.queryShuttle);

                        break;
                    case 1002:
                    default:
                        // The transaction save runs first. If it throws, the query save is not
                        // attempted and the catch transfers to the error page.
                        SavePreferencesByProduct((int)CommonConstants.EnuProductType.Transaction);
                        SavePreferencesByProduct((int)CommonConstants.EnuProductType.queryShuttle);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = ex.Message.ToString();
                string strURL = ralneDor.ApplicationPages.Common.CommonFunctions.GetExceptionURL(strErrorMessage);

                this.Server.Transfer(strURL);
            }
        }

        /// <summary>
        /// Header and footer rows are skipped because only data rows hold the label and radio
        /// button. Clicking cell 1 calls the client-side Checked function with the radio's client
        /// id and the row's review process id.
        /// </summary>
        protected void GrdSitePreferences_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    Label lbl = ((Label)e.Row.Cells[0].FindControl("lblReviewProcessID"));
                    RadioButton rdbtn = ((RadioButton)e.Row.FindControl("rdbtnReviewProcess"));
                    e.Row.Cells[1].Attributes.Add("onclick", "javascript:Checked('" + rdbtn.ClientID + "','" + lbl.Text + "')");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = ex.Message.ToString();
                string strURL = ralneDor.ApplicationPages.Common.CommonFunctions.GetExceptionURL(strErrorMessage);

                this.Server.Transfer(strURL);
            }
        }

        /// <summary>
        /// Bind the review processes grid
        /// </summary>
        protected void BindReviewProcess()
        {
            Logger.Debug("Entering...");
            DataAccessLayer.SitePrefrences objReview = new DataAccessLayer.SitePrefrences();
            DataTable datatable = objReview.GetReviewProcesses();

            grdSitePreferences.PagerTemplate = null;
            grdSitePreferences.DataSource = datatable;
            grdSitePreferences.DataBind();
            objReview = null;
            datatable = null;

            Logger.Debug("Exiting...");
        }

        protected void BindRunCompletedDocLib()
        {
            int intPreferenceID;

            Logger.Debug("Entering...");

            // Uses the same PID mapping as BindGridToPreferences, so each library drop-down is
            // filled only for its own section.
            intPreferenceID = Convert.ToInt32(Request.QueryString["PID"]);

            switch (intPreferenceID)
            {
                case 1001:
                    FillTxCompletedDocLib();
                    break;
                case 1003:
                    FillQsDataDocLib();
                    break;
                case 1002:
                default:
                    FillTxCompletedDocLib();
                    FillQsDataDocLib();
                    break;
            }

            Logger.Debug("Exiting...");
        }

        protected void FillTxCompletedDocLib()
        {
            // The returned table must have Title and ID columns, which become the drop-down text
            // and value.
            DataTable dtDocLibs = ralneDor.ApplicationPages.Common.SPCommonFunctions.GetDoclibOfSpecificCotentType("CompletedDataFileDoc", SPContext.Current.Web.Url);

            ddlRunCompletedDocLibs.DataSource = dtDocLibs;
            ddlRunCompletedDocLibs.DataTextField = "Title";
            ddlRunCompletedDocLibs.DataValueField = "ID";
            ddlRunCompletedDocLibs.DataBind();

            BusinessAccessLayer.SiteLevelConfiguration objConfiguration = new BusinessAccessLayer.SiteLevelConfiguration(SPContext.Current.Web.Url, "TxRunCompletedDocLib");
            // The stored value is matched against the library ID. If that library no longer
            // exists, nothing is selected explicitly and the list shows its first item.
            if (objConfiguration.Exists)
            {
                var li = ddlRunCompletedDocLibs.Items.FindByValue(objConfiguration.Value);

                if (li != null)
                {
                    li.Selected = true;
                }
            }
            else
            {
                // With no stored setting, the library with this exact title is preselected when
                // present.
                var li = ddlRunCompletedDocLibs.Items.FindByText("Completed Data Files");

                if (li != null)
                {
                    li.Selected = true;
                }
            }
        }

        protected void FillQsDataDocLib()
        {
            DataTable dtDocLibs = ralneDor.ApplicationPages.Common.SPCommonFunctions.GetDoclibOfSpecificCotentType("QueryDataFileDoc", SPContext.Current.Web.Url);

            ddlQsDataLib.DataSource = dtDocLibs;
            ddlQsDataLib.DataTextField = "Title";
            ddlQsDataLib.DataValueField = "ID";
            ddlQsDataLib.DataBind();

            BusinessAccessLayer.SiteLevelConfiguration objConfiguration = new BusinessAccessLayer.SiteLevelConfiguration(SPContext.Current.Web.Url, "QsDataDocLib");
            if (objConfiguration.Exists)
            {
                // The stored value is matched against the library ID. With no match, nothing is
                // selected explicitly.
                var li = ddlQsDataLib.Items.FindByValue(objConfiguration.Value);

                if (li != null)
                {
                    li.Selected = true;
                }

            }
            else
            {
                // With no stored setting, the library with this exact title is preselected when
                // present.
                var li = ddlQsDataLib.Items.FindByText("QUERY Data Files");

                if (li != null)
                {
                    li.Selected = true;
                }
            }
        }

        /// <summary>
        /// Writes the selected completed-data library ID under the TxRunCompletedDocLib key. With
        /// an empty drop-down it writes nothing and returns false.
        /// </summary>
        protected bool SaveTxCompletedLibSetting()
        {
            bool blResult = false;

            if (ddlRunCompletedDocLibs.Items.Count > 0)
            {
                string createdby = Web.CurrentUser.LoginName;
                string createdon = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

                BusinessAccessLayer.SiteLevelConfiguration SiteConfiguration = new BusinessAccessLayer.SiteLevelConfiguration();
                SiteConfiguration.SiteURL = this.Web.Url;
                SiteConfiguration.Key = "TxRunCompletedDocLib";
                SiteConfiguration.Value = ddlRunCompletedDocLibs.SelectedValue;
                SiteConfiguration.DataType = "SYSTEM.STRING";
                SiteConfiguration.Description = Localization.SPResources.GetPropertyName(() => Resources.Talberen_Common.IDDD_TXRunCompletedDocLibName);
                SiteConfiguration.Configurationtype = Localization.SPResources.GetPropertyName(() => Resources.Talberen_Common._AD_IDS_DocLibConfiguration__);

                BusinessAccessLayer.ConfigurationManager objConfigMgmt = new BusinessAccessLayer.ConfigurationManager();
                blResult = objConfigMgmt.AddSiteLevelConfiguration(SiteConfiguration, createdby, createdon);
            }

            return blResult;
        }

        /// <summary>
        /// Writes the selected query data library ID under the QsDataDocLib key. With an empty
        /// drop-down it writes nothing and returns false.
        /// </summary>
        protected bool SaveQsDataLibSetting()
        {
            bool blResult = false;

            if (ddlQsDataLib.Items.Count > 0)
            {
                string createdby = Web.CurrentUser.LoginName;
                string createdon = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

                BusinessAccessLayer.SiteLevelConfiguration SiteConfiguration = new BusinessAccessLayer.SiteLevelConfiguration();
                SiteConfiguration.SiteURL = this.Web.Url;
                SiteConfiguration.Key = "QsDataDocLib";
                SiteConfiguration.Value = ddlQsDataLib.SelectedValue;
                SiteConfiguration.DataType = "SYSTEM.STRING";
                SiteConfiguration.Description = Localization.SPResources.GetPropertyName(() => Resources.Talberen_Common.IDDD_QsDataDocLibName);
                SiteConfiguration.Configurationtype = Localization.SPResources.GetPropertyName(() => Resources.Talberen_Common._AD_IDS_DocLibConfiguration__);

                BusinessAccessLayer.ConfigurationManager objConfigMgmt = new BusinessAccessLayer.ConfigurationManager();
                blResult = objConfigMgmt.AddSiteLevelConfiguration(SiteConfiguration, createdby, createdon);
            }

            return blResult;
        }

        /// <summary>
        /// Writes the account type, user name and encrypted password under SpListAccountSetting,
        /// with a blank password reusing the stored one.
        /// </summary>
        protected bool SaveSPListAccountSetting()
        {
            bool blResult = false;

            // Named account with both fields blank returns true without writing, so the stored
            // setting stays as it was.
            if (AccountTypeList.SelectedValue.Equals("1", StringComparison.InvariantCultureIgnoreCase)
                && string.IsNullOrEmpty(txtUserName.Text.Trim())
                && string.IsNullOrEmpty(txtPassword.Text.Trim()))
            {
                return true;
            }

            string createdby = Web.CurrentUser.LoginName;
            string createdon = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

            BusinessAccessLayer.SiteLevelConfiguration SiteConfiguration = new BusinessAccessLayer.SiteLevelConfiguration();
            SiteConfiguration.SiteURL = this.Web.Url;
            SiteConfiguration.Key = "SpListAccountSetting";
            string strPassword = txtPassword.Text.Trim();
            // A blank password with a user name reuses the stored password for that name,
            // decrypted here and encrypted again in CreatSPListAccountXML. With none stored, an
            // empty string is encrypted instead.
            if (string.IsNullOrEmpty(strPassword) && !string.IsNullOrEmpty(txtUserName.Text.Trim()))
            {
                strPassword = GetStoredSPListPassword(txtUserName.Text.Trim()) ?? string.Empty;
            }

            SiteConfiguration.Value = CreatSPListAccountXML(AccountTypeList.SelectedValue, txtUserName.Text.Trim(), strPassword);
            SiteConfiguration.DataType = "SYSTEM.STRING";
            SiteConfiguration.Description = Localization.SPResources.GetPropertyName(() => Resources.Talberen_Common.IDDD_QsDataDocLibName);
            SiteConfiguration.Configurationtype = Localization.SPResources.GetPropertyName(() => Resources.Talberen_Common._AD_IDS_DocLibConfiguration__);

            BusinessAccessLayer.ConfigurationManager objConfigMgmt = new BusinessAccessLayer.ConfigurationManager();
            blResult = objConfigMgmt.AddSiteLevelConfiguration(SiteConfiguration, createdby, createdon);

            return blResult;
        }

        /// <summary>
        /// Returns the decrypted stored password only when the stored UserName matches, ignoring
        /// case, and its Password attribute is not empty. Otherwise it returns null, including when
        /// no setting exists. BtnSaveSettings_click uses null to require a password.
        /// </summary>
        private string GetStoredSPListPassword(string userName)
        {
            BusinessAccessLayer.SiteLevelConfiguration objConfiguration = new BusinessAccessLayer.SiteLevelConfiguration(SPContext.Current.Web.Url, "SpListAccountSetting");
            if (!objConfiguration.Exists)
            {
                return null;
            }

            using (XmlReader reader = XmlReader.Create(new StringReader(objConfiguration.Value)))
            {
                while (reader.Read())
                {
                    if (reader.Name.Equals("AccountType", StringComparison.InvariantCultureIgnoreCase)
                        && string.Equals(reader.GetAttribute("UserName"), userName, StringComparison.OrdinalIgnoreCase))
                    {
                        string strStoredPassword = reader.GetAttribute("Password");
                        if (!string.IsNullOrEmpty(strStoredPassword))
                        {
                            return UtilityFunctions.EncryptionDecryption.EncryptionHandler.DecryptString(strStoredPassword);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a single empty element. For type "1" and user "svc" the result is an AccountType
        /// element with Value="1", UserName="svc" and Password holding the EncryptString result.
        /// </summary>
        private string CreatSPListAccountXML(string accountType, string userName, string password)
        {
            string xmlString = string.Empty;

            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("AccountType");
            node.SetAttribute("Value", accountType);
            node.SetAttribute("UserName", userName);
            // The password is encrypted even when empty. GetStoredSPListPassword reverses this
            // with DecryptString, so the two calls must stay paired.
            string strPassword = UtilityFunctions.EncryptionDecryption.EncryptionHandler.EncryptString(password);
            node.SetAttribute("Password", strPassword);

            doc.AppendChild(node);
            return doc.OuterXml;
        }

        /// <summary>
        /// Copies the site's stored review process id into the hidden field and checks the radio
        /// button of the grid row whose label holds that id. If no row matches, no radio is checked
        /// but the hidden field still holds the id.
        /// </summary>
        protected void SetReviewProcess()
        {
            DataAccessLayer.SiteConfiguration objSiteConfiguration = null;
            DataAccessLayer.SitePrefrences objSitePrefrences = null;
            using (SPSite oSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oWeb = oSite.OpenWeb())
                {
                    try
                    {
                        Logger.Debug("Entering...");

                        string strSiteID = oWeb.ID.ToString().ToUpper();
                        objSiteConfiguration = new DataAccessLayer.SiteConfiguration();
                        objSitePrefrences = new DataAccessLayer.SitePrefrences();

                        // Get Site Review Processes
                        int intReviewProcessId = objSitePrefrences.GetReviewProcessBySiteID(strSiteID);
                        hidSelectedReviewProcessID.Value = intReviewProcessId.ToString();

                        string strSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID).ToString();

                        foreach (GridViewRow dr in grdSitePreferences.Rows)
                        {
                            // The row label must hold a whole number, or Convert.ToInt32 throws
                            // and the catch transfers to the error page.
                            int intSitePreferenceReviewProcessID = Convert.ToInt32(((Label)dr.Cells[0].FindControl("lblReviewProcessID")).Text.ToString());
                            if (intSitePreferenceReviewProcessID == intReviewProcessId)
                            {
                                ((RadioButton)dr.Cells[1].FindControl("rdbtnReviewProcess")).Checked = true;
                            }
                        }

                        Logger.Debug("Exiting...");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error occured: ", ex);
                        string strErrorMessage = ex.Message.ToString();
                        string strURL = ralneDor.ApplicationPages.Common.CommonFunctions.GetExceptionURL(strErrorMessage);

                        this.Server.Transfer(strURL);
                    }
                    finally
                    {
                        objSiteConfiguration = null;
                    }
                }
            }
        }
    }
}
