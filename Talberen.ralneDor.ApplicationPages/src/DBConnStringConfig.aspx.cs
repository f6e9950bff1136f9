/*
 * Serves an administration page where authorised users view, test and save the central database
 * connection details and restore a database master key. OnLoad admits the caller if either the
 * product site-admin check or SharePoint's own site-admin flag passes. On the first request it
 * then fills the form from the stored details read through CentralDBConnectionManager. The test
 * and update handlers read the same controls and require a user name for SQL authentication. When
 * the password box is empty, both fall back to the stored password through GetStoredPassword.
 * Results and errors are shown in lblMessage, with its CSS class switched between success and
 * error styles.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using SqlConnectionStringBuilder = System.Data.SqlClient.SqlConnectionStringBuilder;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// DB Connection string configuration class.
    /// </summary>
    public class DBConnStringConfig : CentralLayoutsPageBase
    {
        /// <summary>
        /// Page text fields for the markup; nothing in this class assigns them.
        /// </summary>
        protected string pageTitle;
        protected string pageTitleInArea;
        protected string pageDescription;
        protected Label lblMessage;
        /// <summary>
        /// Authentication selector: value "0" means integrated security, and any other value (the
        /// page itself sets "1") means SQL user name and password.
        /// </summary>
        protected DropDownList ddlAuthType;
        protected TextBox txtSQLServer;
        protected TextBox txtDBName;
        protected TextBox txtUserName;
        protected TextBox txtPassword;
        protected Button btnUpdate;
        /// <summary>
        /// Wraps the user name and password boxes and is shown or hidden to match the
        /// authentication type.
        /// </summary>
        protected HtmlGenericControl divCredentials;

        #region Overridden functions

        /// <summary>
        /// On page load.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            Roles spRoles = null;

            try
            {
                Logger.Debug("Page load started.");

                // is user authorised?
                spRoles = new Roles();
                // Only when both this check and SharePoint's IsSiteAdmin flag are false is the
                // request transferred to the error page built from the localized unauthorised
                // message.
                Boolean blnIsAuthorised = spRoles.CheckralneDorSiteAdmin(Web);
                Logger.Debug("checking for user is IssiteAdmin: " + blnIsAuthorised.ToString());
                if ((blnIsAuthorised == false) && (Web.CurrentUser.IsSiteAdmin == false))       // not authorised, go away
                {
                    string exMessage = SPResources.GetLocalizedString<string>(
                    Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_Unauthorised);
                    string redirectionurl = CommonFunctions.GetExceptionURL(exMessage);

                    Server.Transfer(redirectionurl);
                }

                base.OnLoad(e);

                // The form is filled from storage only on the first request, so on postback the
                // posted values, including unsaved edits, are kept. The onChange handler passes
                // the selected value to the client-side ShowHideCredentials function.
                if (!IsPostBack)
                {
                    FillConnectionDetails();
                    ddlAuthType.Attributes.Add("onChange", "ShowHideCredentials(this.value)");
                }
                // Runs on every request, postbacks included, so the server-rendered visibility of
                // the credentials block follows the current selection; for example, a postback
                // with "1" selected renders the block with display: block.
                if (ddlAuthType.SelectedValue == "0")
                {
                    divCredentials.Attributes["Style"] = "display: none";
                }
                else
                {
                    divCredentials.Attributes["Style"] = "display: block";
                }

                Logger.Debug("Page load ended.");
            }
            catch (Exception ex)
            {
                // Load failures, including errors while reading the stored details, are shown on
                // this page with the exception text appended instead of redirecting.
                Logger.Error("Error in Page Load.", ex);
                lblMessage.Text = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured) + ex.Message;
                lblMessage.CssClass = "ms-error";
            }
        }
        #endregion

        #region Control events

        /// <summary>
        /// Update button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                // Validation messages are set on lblMessage inside SaveConnectionString; only
                // exceptions reach the catch below, which appends the exception text to the
                // not-updated message.
                SaveConnectionString();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_ConnStringNotUpdated) + ex.Message;
                lblMessage.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Restore database master key click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnRestoreDBMasterKey_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("BtnRestoreDBMasterKey_Click started");
                // Restoring the key is left to LicensesActivated; the success message appears only
                // if RestoreDBMasterKey returns without throwing.
                LicensesActivated licensesActivated = new LicensesActivated();
                licensesActivated.RestoreDBMasterKey();
                Logger.Debug("Master key updated successfully");
                lblMessage.Text = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_MasterKeyUpdateSuccess);
                lblMessage.CssClass = "ms-successcolor";
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_MasterKeyUpdateFail) + ex.Message;
                lblMessage.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Test db connection button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnTestConn_Click(object sender, EventArgs e)
        {
            try
            {
                //get user entered credentials.
                Boolean integratedSecurity = ddlAuthType.SelectedValue == "0";
                //Fix for Infragistis: Password should be stored in Value attribute.
                txtPassword.Attributes.Add("value", txtPassword.Text);
                
                // Server and database names are trimmed, while the user name and password are used
                // exactly as entered.
                String sqlServer = txtSQLServer.Text.Trim();
                String dbName = txtDBName.Text.Trim();
                String userName = string.Empty;
                String password = string.Empty;
                // With integrated security, the user name and password stay empty and are passed
                // that way to build the connection string.
                if (integratedSecurity == false)
                {
                    userName = txtUserName.Text;
                    password = txtPassword.Text;

                    if (string.IsNullOrEmpty(userName))
                    {
                        lblMessage.Text = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_UserNameEmpty);
                        lblMessage.CssClass = "ms-error";
                        return;
                    }

                    // An empty password box means keep the stored password, since it is never sent
                    // to the page. GetStoredPassword returns it only if the server and user name
                    // match the stored details. For example, entering a new user name with an
                    // empty password ends at the password-empty message below.
                    if (string.IsNullOrEmpty(password))
                    {
                        password = GetStoredPassword(sqlServer, userName);
                    }

                    if (string.IsNullOrEmpty(password))
                    {
                        lblMessage.Text = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_PasswordEmpty);
                        lblMessage.CssClass = "ms-error";
                        return;
                    }
                }

                //Update connection string with new details.
                String connString = CentralDBConnectionManager.GetConnStringFromParams(integratedSecurity, sqlServer, dbName, userName, password);
                //Test connection string.
                Boolean connStatus = CentralDBConnectionManager.TestConnectionString(connString);
                // A false result shows the failure message without detail; an exception shows the
                // same message with the exception text appended.
                if (connStatus == true)
                {
                    lblMessage.Text = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_ConnStringTestSuccess);
                    lblMessage.CssClass = "ms-successcolor";
                }
                else
                {
                    lblMessage.Text = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_ConnStringTestFailed);
                    lblMessage.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_ConnStringTestFailed) + ex.Message;
                lblMessage.CssClass = "ms-error";
            }
        }

        #endregion

        #region helper functions

        /// <summary>
        /// Fetch connection string from xml and fill text boxes.
        /// </summary>
        private void FillConnectionDetails()
        {
            Logger.Debug("Filling connection details.");

            //Get connection string from xml.
            SqlConnectionStringBuilder connStringSetup = CentralDBConnectionManager.GetDBConnectionDetails();
            //Fill text boxes
            txtSQLServer.Text = connStringSetup.DataSource;
            txtDBName.Text = connStringSetup.InitialCatalog;
            // Integrated security selects "0" and hides the credentials. Otherwise "1" is selected
            // and only the user ID is copied into the form, so the password box starts empty.
            if (connStringSetup.IntegratedSecurity == true)
            {
                Logger.Debug("Integrated security true.");
                
                ddlAuthType.SelectedValue = "0";
                divCredentials.Attributes["Style"] = "display: none";
            }
            else
            {
                Logger.Debug("Integrated security false.");

                ddlAuthType.SelectedValue = "1";
                divCredentials.Attributes["Style"] = "display: block";
                txtUserName.Text = connStringSetup.UserID;

                //The stored password is not sent to the page; leaving the field empty keeps the stored one.
            }
        }

        /// <summary>
        /// Returns the stored password when server and user name match the stored connection details.
        /// </summary>
        private string GetStoredPassword(String sqlServer, String userName)
        {
            SqlConnectionStringBuilder storedDetails = CentralDBConnectionManager.GetDBConnectionDetails();
            // The stored details are read again on each call. Returns empty if they use integrated
            // security, if the server differs (ignoring case) or if the user name differs
            // (case-sensitive). For example, stored server "SQL01" with user "svc" matches input
            // "sql01" and "svc", but not "Svc".
            if (storedDetails.IntegratedSecurity
                || !string.Equals(storedDetails.DataSource, sqlServer, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(storedDetails.UserID, userName, StringComparison.Ordinal))
            {
                return string.Empty;
            }
            return storedDetails.Password;
        }

        /// <summary>
        /// Take the stuff on UI and save connection string in xml.
        /// </summary>
        private void SaveConnectionString()
        {
            Logger.Debug("Save connection string started");

            // Each early return below shows its validation message and leaves the stored
            // connection string unchanged.
            Boolean integratedSecurity = ddlAuthType.SelectedValue == "0";
            String sqlServer = txtSQLServer.Text.Trim();
            String dbName = txtDBName.Text.Trim();
            String userName = string.Empty;
            String password = string.Empty;
            if (integratedSecurity == false)
            {
                userName = txtUserName.Text;
                password = txtPassword.Text;

                if (string.IsNullOrEmpty(userName))
                {
                    lblMessage.Text = SPResources.GetLocalizedString<string>(
                    Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_UserNameEmpty);
                    lblMessage.CssClass = "ms-error";
                    return;
                }

                if (string.IsNullOrEmpty(password))
                {
                    password = GetStoredPassword(sqlServer, userName);
                }

                if (string.IsNullOrEmpty(password))
                {
                    lblMessage.Text = SPResources.GetLocalizedString<string>(
                    Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_PasswordEmpty);
                    lblMessage.CssClass = "ms-error";
                    return;
                }
            }

            //Update connection string.
            Boolean status = CentralDBConnectionManager.UpdateDBConnectionString(integratedSecurity, sqlServer, dbName, userName, password);
            // A false return shows the not-updated message. Exceptions are not caught here and go
            // to BtnUpdate_Click, which shows the same message plus the exception text.
            if (status)
            {
                Logger.Debug("Connection string updated");

                lblMessage.Text = SPResources.GetLocalizedString<string>(
                    Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_ConnStringUpdateSuccess);
                lblMessage.CssClass = "ms-successcolor";
            }
            else
            {
                Logger.Debug("Connection string not updated");

                lblMessage.Text = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.DBConnStringConfig_IDM_ConnStringNotUpdated);
                lblMessage.CssClass = "ms-error";
            }
        }
        #endregion
    }
}
