/*
 * Lets a site admin view, save, edit and delete the host and port stored for the current web's
 * site configuration. On first load the page checks admin rights, finds the site configuration ID
 * from the upper-cased web GUID, and shows either read-only labels or editable text boxes,
 * depending on whether a row exists. The Save button's text holds the page's mode. With Save text,
 * a click pings host:port and stores the values only if the ping succeeds. With Edit text, a click
 * just switches back to the editable view. Delete removes the row and returns to the empty
 * editable view, and Test Connection only pings.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Principal;
using System.Globalization;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.Configuration;


using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages
{
    public partial class SqlSHUTTLEConfig : CentralLayoutsPageBase
    {
        /// <summary>
        /// Filled from localized resources on every request, postbacks included, before any other
        /// work.
        /// </summary>
        protected string strPageTitle;
        protected string strPageTitleInArea;
        protected override void OnLoad(EventArgs e)
        {
            strPageTitle = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDPT);
            strPageTitleInArea = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDPT_InArea);

            SQLSHUTTLEIPConfiguration objConfig = null;
            SiteConfiguration objSiteConfiguration = null;
            // A separate SPSite and SPWeb are opened from the current URL for the admin check and
            // the web ID. Both are disposed when the using blocks end.
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        // Only the first request fills the fields. On postback, view state keeps
                        // the labels, boxes and button text that the click handlers read to decide
                        // their mode.
                        if (!IsPostBack)
                        {
                            Logger.Debug("Page load started.");
                            objSiteConfiguration = new SiteConfiguration();
                            objConfig = new SQLSHUTTLEIPConfiguration();
                            // The click handlers build this key the same way (GUID string,
                            // upper-cased), so every path reaches the same site configuration ID.
                            string strSiteID = web.ID.ToString().ToUpper();
                            Roles roles = new Roles();
                            var blnCheckAdmin = roles.CheckralneDorSiteAdmin(web);
                            // Server.Transfer ends the request with a ThreadAbortException. The
                            // first catch below rethrows it, so the non-admin redirect is not
                            // logged as an error.
                            if (!blnCheckAdmin)
                            {

                                var strExceptionCaption = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
                                var strExceptionURL = CommonFunctions.GetExceptionURL(strExceptionCaption);
                                this.Server.Transfer(strExceptionURL);
                            }

                            int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);
                            DataTable dataTable = new DataTable();
                            dataTable = objConfig.GetSqlShuttleIPConfig(intSiteConfigID);
                            // Only the first row is read. The stored values go into both the
                            // labels and the hidden boxes, and the button becomes Edit with Delete
                            // shown.
                            if (dataTable.Rows.Count > 0)
                            {
                                txtSQLShuttleIPAddress.Visible = false;
                                txtSQLSHUTTLEPortAddress.Visible = false;
                                lblSQLShuttleIPAddress.Visible = true;
                                lblSQLSHUTTLEPortAddress.Visible = true;
                                txtSQLShuttleIPAddress.Text = dataTable.Rows[0]["SQLSHUTTLEIP"].ToString();
                                txtSQLSHUTTLEPortAddress.Text = dataTable.Rows[0]["SQLSHUTTLEPORT"].ToString();
                                lblSQLShuttleIPAddress.Text = dataTable.Rows[0]["SQLSHUTTLEIP"].ToString();
                                lblSQLSHUTTLEPortAddress.Text = dataTable.Rows[0]["SQLSHUTTLEPORT"].ToString();
                                btnSave.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDS_Edit);
                                btnDelete.Visible = true;

                            }
                            else
                            {
                                // With no row, the page shows empty editable boxes and the Save
                                // text, and hides Delete.
                                lblSQLShuttleIPAddress.Visible = false;
                                lblSQLSHUTTLEPortAddress.Visible = false;
                                txtSQLShuttleIPAddress.Visible = true;
                                txtSQLShuttleIPAddress.Text = string.Empty;
                                txtSQLSHUTTLEPortAddress.Visible = true;
                                txtSQLSHUTTLEPortAddress.Text = string.Empty;
                                btnSave.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDS_Save);
                                btnDelete.Visible = false;
                            }
                            Logger.Debug("Page load ended.");
                        }

                        // This runs on every request, so the confirm prompt stays attached after
                        // postbacks. Returning false from confirm cancels the delete postback.
                        string pstrMsg = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDM_CofirmDeleteConfiguration);
                        btnDelete.Attributes.Add("onclick", "javascript:return confirm('" + pstrMsg + "')");
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        // Lets the transfer's thread abort pass through instead of reaching the
                        // general handler.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure moves to the exception page with the raw exception
                        // message.
                        Logger.Error("Error occured: ", ex);
                        string strErrMsg = ex.Message.ToString();
                        string strExceptionURL = CommonFunctions.GetExceptionURL(strErrMsg);
                        this.Server.Transfer(strExceptionURL);
                    }
                    finally
                    {
                        objSiteConfiguration = null;
                    }
                }
            }
        }

        /// <summary>
        /// Save Button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnbtnSave_click(object sender, EventArgs e)
        {
            SQLSHUTTLEIPConfiguration objConfig = null;
            SiteConfiguration objSiteConfiguration = null;
            try
            {
                Logger.Debug("Button Click: ");
                objConfig = new SQLSHUTTLEIPConfiguration();
                objSiteConfiguration = new SiteConfiguration();
                DataTable dataTable = new DataTable();

                // Host and port are trimmed and joined, so "host1" and " 8080" give "host1:8080",
                // the form the ping expects.
                string SQLSHUTTLEIPAddressAndPort = txtSQLShuttleIPAddress.Text.Trim() + ":" + txtSQLSHUTTLEPortAddress.Text.Trim();
                // The mode comes from comparing the localized button text with each resource
                // string. If the text matches neither, the last branch reports a failed connection
                // test.
                if (btnSave.Text == SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDS_Save))
                {
                    Logger.Debug("Button text is Save i.e. sqlSHUTTLE Configuration is not present");
                    bool blnResult = false;
                    // Nothing is stored unless this ping succeeds.
                    blnResult = ScheduledJobService.PingServerRunnerObject(SQLSHUTTLEIPAddressAndPort);
                    if (blnResult)
                    {
                        int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(Web.ID.ToString().ToUpper());
                        // The table is read again rather than trusting the button text. An
                        // existing row is then updated instead of a second one being added.
                        dataTable = objConfig.GetSqlShuttleIPConfig(intSiteConfigID);
                        if (dataTable.Rows.Count == 0)
                        {
                            // The current user's login name is stored with the values.
                            objConfig.AddSqlShuttleIPConfig(txtSQLShuttleIPAddress.Text.Trim(), txtSQLSHUTTLEPortAddress.Text.Trim(), intSiteConfigID, Web.CurrentUser.LoginName);
                        }
                        else
                        {
                            objConfig.UpdateSqlShuttleIPConfig(txtSQLShuttleIPAddress.Text.Trim(), txtSQLSHUTTLEPortAddress.Text.Trim(), intSiteConfigID, Web.CurrentUser.LoginName);
                        }
                        lblMsg.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDM_QueryIPSaved);
                        lblMsg.CssClass = "ms-successcolor";
                        btnDelete.Visible = true;
                        btnSave.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDS_Edit);

                        // Switches to the read-only view, and the labels take the trimmed values
                        // that were just saved.
                        lblSQLShuttleIPAddress.Visible = true;
                        lblSQLSHUTTLEPortAddress.Visible = true;
                        txtSQLShuttleIPAddress.Visible = false;
                        lblSQLShuttleIPAddress.Text = txtSQLShuttleIPAddress.Text.Trim();
                        txtSQLSHUTTLEPortAddress.Visible = false;
                        lblSQLSHUTTLEPortAddress.Text = txtSQLSHUTTLEPortAddress.Text.Trim();
                    }
                    else
                    {
                        // A failed ping leaves the boxes editable, so the user can correct the
                        // values and retry.
                        lblMsg.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDM_ConnectionTestFailed);
                        lblMsg.CssClass = "ms-error";
                    }

                }
                else if (btnSave.Text == SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDS_Edit))
                {
                    // Edit mode only flips the view: the boxes are refilled from the labels and
                    // the button goes back to Save. Nothing is stored until the next click.
                    Logger.Debug("Button text is Edit i.e. sqlSHUTTLE Configuration is already present");
                    lblMsg.Text = string.Empty;
                    lblSQLShuttleIPAddress.Visible = false;
                    lblSQLSHUTTLEPortAddress.Visible = false;
                    txtSQLShuttleIPAddress.Visible = true;
                    txtSQLShuttleIPAddress.Text = lblSQLShuttleIPAddress.Text;
                    txtSQLSHUTTLEPortAddress.Visible = true;
                    txtSQLSHUTTLEPortAddress.Text = lblSQLSHUTTLEPortAddress.Text;
                    btnSave.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDS_Save);
                }
                else
                {
                    lblMsg.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDM_ConnectionTestFailed);
                    lblMsg.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // The exception message is passed to the common-resource lookup, and the result is
                // then prefixed with the localized could-not-add text. The user stays on the page.
                string strErr = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, ex.Message);
                strErr = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDM_ConnectionCannotAdded) + strErr;
                lblMsg.Text = strErr;
                lblMsg.CssClass = "ms-error";
            }
            finally
            {
                objConfig = null;
                objSiteConfiguration = null;
            }


        }


        /// <summary>
        /// Delete Button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnbtnDelete_click(object sender, EventArgs e)
        {
            SQLSHUTTLEIPConfiguration objConfig = null;
            SiteConfiguration objSiteConfiguration = null;
            try
            {
                Logger.Debug("Button Click: ");
                objConfig = new SQLSHUTTLEIPConfiguration();
                objSiteConfiguration = new SiteConfiguration();
                // Uses the page's own Web, with the same upper-cased GUID key as OnLoad.
                int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(Web.ID.ToString().ToUpper());
                objConfig.DeleteSqlShuttleIPConfig(intSiteConfigID, Web.CurrentUser.LoginName);
                lblMsg.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDM_ConnectionDeleted);
                lblMsg.CssClass = "ms-successcolor";
                // Resets the page to the same no-configuration state that OnLoad shows when no row
                // exists.
                lblSQLShuttleIPAddress.Visible = false;
                lblSQLSHUTTLEPortAddress.Visible = false;
                txtSQLShuttleIPAddress.Visible = true;
                txtSQLSHUTTLEPortAddress.Visible = true;
                txtSQLShuttleIPAddress.Text = string.Empty;
                txtSQLSHUTTLEPortAddress.Text = string.Empty;
                btnSave.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDS_Save);
                btnDelete.Visible = false;

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // Unlike Save, a delete failure leaves the page. IDs in the message are replaced
                // with text for the current UI culture's LCID before the transfer.
                string strErrMsg = SPResources.ReplaceIdsWithLocalizedString(ex.Message.ToString(), Resources.Talberen_Common.ResourceManager.BaseName, Convert.ToUInt32(CultureInfo.CurrentUICulture.LCID));
                string strExceptionURL = CommonFunctions.GetExceptionURL(strErrMsg);
                this.Server.Transfer(strExceptionURL);
            }
            finally
            {
                objConfig = null;
                objSiteConfiguration = null;
            }
        }


        /// <summary>
        /// Test Connection Button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnbtnTestConn_click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: ");
                // Uses the same host:port form as Save. The result only sets the message, and
                // nothing is stored or toggled.
                string SQLSHUTTLEIPAddressAndPort = txtSQLShuttleIPAddress.Text.Trim() + ":" + txtSQLSHUTTLEPortAddress.Text.Trim();
                if (ScheduledJobService.PingServerRunnerObject(SQLSHUTTLEIPAddressAndPort))
                {
                    lblMsg.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDM_ConnectionTestSuccessful);
                    lblMsg.CssClass = "ms-successcolor";
                }
                else
                {
                    lblMsg.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDM_ConnectionFailed);
                    lblMsg.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                // An exception from the ping shows the same failure message as an unreachable
                // server.
                Logger.Error("Error occured: ", ex);
                lblMsg.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.sqlSHUTTLEConfig_IDM_ConnectionFailed);
                lblMsg.CssClass = "ms-error";
            }
        }
    }
}
