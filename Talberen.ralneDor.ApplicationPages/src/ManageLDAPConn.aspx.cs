using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using System.Linq.Expressions;

namespace Talberen.ralneDor.ApplicationPages
{
    public class ManageLDAPConn : CentralLayoutsPageBase
    {
        protected TextBox txtLDAPName;
        protected TextBox txtUserName;
        protected TextBox txtPassword;
        protected TextBox txtDomainName;
        protected TextBox txtOU;
        protected Button btnTestConn;
        protected Button btnSave;
        protected Button btnDelete;
        protected Label lblMsg;
        protected Label lblLDAPSiteSettingDescription;
        protected Button btnSetLDAPSiteSetting;

        /// <summary>
        /// Localized domain group texts.
        /// </summary>

        private string strEnableDomainGrp = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDC_EnableDomainGroups);
        private string strDisableDomainGrp = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDC_DisableDomainGrp);
        private string strEnableDomainGrpDescription = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_EnableDomainGrpOnSite);
        private string strDisableDomainGrpDescription = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_DisableDomainGrpOnSite);
        /// <summary>
        /// Loads the page and the saved LDAP connection.
        /// </summary>
        /// <param name="e"></param>

        protected override void OnLoad(EventArgs e)
        {
            
            //Instaniate LDAP Connection
            LDAPConnections objLDAP = new LDAPConnections();
            SitePrefrences objSitePreference = new SitePrefrences();
            SiteConfiguration objSiteconfg = new SiteConfiguration();
            Roles objRole = null;
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        strEnableDomainGrp = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDC_EnableDomainGroups);
                        strDisableDomainGrp = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDC_DisableDomainGrp);
                        strEnableDomainGrpDescription = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_EnableDomainGrpOnSite);
                        strDisableDomainGrpDescription = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_DisableDomainGrpOnSite);

                        //Check if the Post Back is happened by the first Page Load.
                        if (!Page.IsPostBack)
                        {
                            Logger.Debug("Page load started.");

                            string strSiteId = web.ID.ToString().ToUpper();

                            objRole = new Roles();

                            bool ralneDorSiteAdmin = objRole.CheckralneDorSiteAdmin(web);

                            if (ralneDorSiteAdmin == false && !Web.CurrentUser.IsSiteAdmin)
                            {
                                var msgError = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_Unauthorised);

                                var strnURL = CommonFunctions.GetExceptionURL(msgError);

                                Server.Transfer(strnURL);

                            }

                            int iSiteConfigID = objSiteconfg.GetSiteConfigIDBySiteID(web.ID.ToString().ToUpper());

                            bool bPreferences = objSitePreference.GetDomainGroupPreference(iSiteConfigID);

                            btnSetLDAPSiteSetting.Text = (bPreferences) ? strDisableDomainGrp : strEnableDomainGrp;
                            lblLDAPSiteSettingDescription.Text = (bPreferences) ? strDisableDomainGrpDescription : strEnableDomainGrpDescription;

                            //It will hold the LDAP connections data from SharePoint List.
                            DataTable dtLDAPConnDetails = new DataTable();

                            //Query on LDAP List
                            dtLDAPConnDetails = objLDAP.GetLDAPConnection();

                            //Check for the LDAP List returns any value.
                            if (dtLDAPConnDetails.Rows.Count > 0)
                            {
                                Logger.Debug("LDAP data received.");

                                txtUserName.Text = Convert.ToString(dtLDAPConnDetails.Rows[0]["USERNAME"]);
                                txtLDAPName.Text = Convert.ToString(dtLDAPConnDetails.Rows[0]["SERVERNAME"]);
                                txtOU.Text = Convert.ToString(dtLDAPConnDetails.Rows[0]["TARGETOU"]);

                                //Set the Value Attributes of Password Text Box
                                this.txtPassword.Attributes.Add("value", string.Empty);
                                txtDomainName.Text = Convert.ToString(dtLDAPConnDetails.Rows[0]["DOMAINNAME"]);

                                btnDelete.Visible = true;

                                btnSetLDAPSiteSetting.Enabled = true;

                                lblLDAPSiteSettingDescription.Enabled = true;
                            }
                            else
                            {
                                Logger.Debug("LDAP data empty.");
                                btnDelete.Visible = false;

                                btnSetLDAPSiteSetting.Enabled = false;
                                lblLDAPSiteSettingDescription.Enabled = false;
                            }

                            Logger.Debug("Page load ended.");
                        }


                        //Script Function That will get executed when Delete Button is clicked
                        string strConfirmDelete = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_ConfirmDelete);
                        btnDelete.Attributes.Add("onclick", "javascript:return confirm('" + strConfirmDelete + "')");

                    }

                    catch (System.Threading.ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error occured: ", ex);
                        string strErr = ex.Message.ToString();
                        var strnURL = CommonFunctions.GetExceptionURL(strErr);
                        Server.Transfer(strnURL);
                    }
                    finally
                    {
                        objLDAP = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the entered password, or the saved one when none was entered.
        /// </summary>
        private string GetLDAPPassword()
        {
            if (!string.IsNullOrEmpty(txtPassword.Text))
                return txtPassword.Text;
            DataTable dtStored = new LDAPConnections().GetLDAPConnection();
            return (dtStored.Rows.Count > 0) ? Convert.ToString(dtStored.Rows[0]["PASSWORD"]) : txtPassword.Text;
        }

        /// <summary>
        /// Event Handler when the Save Button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnbtnSave_click(object sender, EventArgs e)
        {
            // Initialize LDAP Connection object
            LDAPConnections objLDAP = new LDAPConnections();
            LDAPConnect objLDAPConn = new LDAPConnect();

            try
            {
                Logger.Debug("Button Click: ");

                //Declare boolean to Save the Value
                bool bLDAPSettingCheck = false;

                //Test the connection with the entered values
                string strPassword = GetLDAPPassword();
                bLDAPSettingCheck = objLDAPConn.TestLDAPConnection(txtLDAPName.Text, txtUserName.Text, strPassword, txtDomainName.Text, txtOU.Text);

                //Test the Connection Check
                if (bLDAPSettingCheck == true)
                {
                    Logger.Debug("LDAP Test passed.");
                    //It will hold the LDAP connections data from SharePoint List.
                    DataTable dtLDAPConnDetails = new DataTable();

                    //Query on LDAP List
                    dtLDAPConnDetails = objLDAP.GetLDAPConnection();

                    txtPassword.Attributes.Add("value", txtPassword.Text);

                    string strCreatedByLogin = SPContext.Current.Web.CurrentUser.LoginName;

                    var CreatedOn = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

                    //Check the Connection is there in database Exists
                    if (dtLDAPConnDetails.Rows.Count > 0)
                    {
                        Logger.Debug("LDAP connection exists and hence is updated.");

                        //Update the Entry
                        objLDAP.UpdateLDAPConnection(txtLDAPName.Text, txtUserName.Text, strPassword, txtDomainName.Text, txtOU.Text, strCreatedByLogin, CreatedOn);
                    }
                    else
                    {
                        Logger.Debug("New LDAP connection saved.");

                        //Add entry in Database
                        objLDAP.AddLDAPConnection(txtLDAPName.Text, txtUserName.Text, strPassword, txtDomainName.Text, txtOU.Text, strCreatedByLogin, CreatedOn);
                    }

                    //Print the Sucess message
                    lblMsg.Text = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_ConnectionSaved);
                    lblMsg.CssClass = "ms-successcolor";

                    //Set the Delete Button to visible
                    btnDelete.Visible = true;

                    btnSetLDAPSiteSetting.Enabled = true;

                    lblLDAPSiteSettingDescription.Enabled = true;
                }
                else
                {
                    //Print the Error Message
                    Logger.Debug("LDAP test failed.");

                    lblMsg.Text = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_NotSavedConnectionFail);
                    lblMsg.CssClass = "ms-error";
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErr = ex.Message.ToString();
                var strnURL = CommonFunctions.GetExceptionURL(strErr);
                Server.Transfer(strnURL);
            }
            finally
            {
                objLDAP = null;
                objLDAPConn = null;
            }
        }

        /// <summary>
        /// Event Handler When the Delete Button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnbtnDelete_click(object sender, EventArgs e)
        {
            // Initialize LDAP Connection object
            LDAPConnections objLDAP = new LDAPConnections();

            SitePrefrences objSitePreference = new SitePrefrences();

            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        Logger.Debug("Button Click: ");

                        //Delete connection
                        objLDAP.DeleteLDAPConnection(SPContext.Current.Web.CurrentUser.LoginName);

                        //Clear the Value
                        lblMsg.Text = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_ConnectionDeleted);
                        lblMsg.CssClass = "ms-successcolor";



                        string sSiteId = web.ID.ToString().ToUpper();

                        //Create Delete query
                        string sQueryDelete = "UPDATE SITEPREFERENCES SET DOMAINGROUP = 0, " +
                                    "MODIFIEDBY = '" + SPContext.Current.Web.CurrentUser.LoginName.Replace("'", "''") + "', " +
                                    "MODIFIEDON = '" + SPCommonFunctions.GetISO8601FormattedString(System.DateTime.Now.ToUniversalTime()) + "' " +
                                    " WHERE SITECONFIGID IN (SELECT SITECONFIGURATION.SITECONFIGID " +
                                    "FROM SITECONFIGURATION WHERE SITECONFIGURATION.SITEIDENTIFIER= '" + sSiteId + "' )";
                        


                        //Execute the Query
                        objSitePreference.UpdateSitePrefrencesBySiteID(sQueryDelete);

                        //Refresh the Page.
                        CommonFunctions.NavigateToPage(Request.RawUrl, "ManageLDAPConn.aspx", Response, Server);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error occured: ", ex);
                        //Resolve Localized Errors
                        string strErr = SPResources.ReplaceIdsWithLocalizedString((ex.Message.ToString()), Talberen_Common.ResourceManager.BaseName, (uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                        var strnURL = CommonFunctions.GetExceptionURL(strErr);
                        Server.Transfer(strnURL);
                    }
                    finally
                    {
                        objLDAP = null;
                        objSitePreference = null;
                    }
                }
            }
        }

        /// <summary>
        /// Event Handler When the Test Button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnbtnTestConn_click(object sender, EventArgs e)
        {
            Logger.Debug("Button Click: ");

            //Save the Password
            txtPassword.Attributes.Add("value", txtPassword.Text);

            //Declare boolean to Save the Value
            bool bLDAPSettingCheck = false;

            LDAPConnect objLDAPConn = new LDAPConnect();

            bLDAPSettingCheck = objLDAPConn.TestLDAPConnection(txtLDAPName.Text, txtUserName.Text, GetLDAPPassword(), txtDomainName.Text, txtOU.Text);

            //Test the Connection Check

            if (bLDAPSettingCheck == true)
            {
                //Print the Sucess message
                lblMsg.Text = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_ConnectionTestSuccess);
                lblMsg.CssClass = "ms-successcolor";
            }
            else
            {
                //Print the Error Message
                lblMsg.Text = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_ConnectionTestFail);
                lblMsg.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Event Handler When the Set LDAP Site Setting Button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnbtnSetLDAPSetting_click(object sender, EventArgs e)
        {
            LDAPConnections objLDAP = null;

            SitePrefrences objSitePreference = null;
            //Default Value Set to Disable
            Boolean bUpdateValue = false;

            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    //Check the condition of Button , It must be opposite to original state. Therefore if Button Text is the User Group is Disable then Update to Enble user Group
                    if (btnSetLDAPSiteSetting.Text.Equals(strEnableDomainGrp))
                        bUpdateValue = true;
                    else
                        bUpdateValue = false;

                    try
                    {
                        Logger.Debug("Button Click: ");
                        //Check the Condition of Enable to Disable of Domain Group
                        if (bUpdateValue)
                        {
                            Logger.Debug("Enable domain group.");

                            //Create instance of LDAP COnnections Object
                            objLDAP = new LDAPConnections();

                            //Execute Query on LDAP Connections 
                            using (DataTable dt = objLDAP.GetLDAPConnection())
                            {

                                //Based upon Data table results , Check if the Results count is Zero or not
                                //If Zero no Row are there in the LDAP Connections then print Message to tell user to save Connection first else diable all working 
                                if (dt.Rows.Count == 0)
                                {
                                    lblMsg.Text = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_ConnectionNotExist);
                                    lblMsg.CssClass = "ms-error";
                                    return;
                                }
                            }

                        }
                        //Get the Current User Login Name
                        string strWebCurrentUser = SPContext.Current.Web.CurrentUser.LoginName;

                        //Get the Current Date Time
                        string _TimeStamp = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

                        //Create Instance of Site Prefernces Class
                        objSitePreference = new SitePrefrences();

                        //Get the Site ID.
                        string sSiteId = web.ID.ToString().ToUpper();

                        //Create Query to update the Domain Group in Site Preferences
                        string query = "UPDATE SITEPREFERENCES SET DOMAINGROUP = " + Convert.ToInt32(bUpdateValue);

                        query = query + " , MODIFIEDBY = '" + strWebCurrentUser.Replace("'", "''") + "', MODIFIEDON = '" + _TimeStamp + "' ";

                        query = query + " WHERE SITECONFIGID IN (SELECT SITECONFIGURATION.SITECONFIGID " +
                                        "FROM SITECONFIGURATION WHERE SITECONFIGURATION.SITEIDENTIFIER= '" + sSiteId + "' )";

                        //Update Site Preferences
                        bool bUpdateResult = objSitePreference.UpdateSitePrefrencesBySiteID(query);
                        //Check if the Query Update Returns True
                        if (bUpdateResult)
                        {
                            Logger.Debug("Changes done.");

                            lblMsg.Text = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.LogSettings_IDM_UpdateSuccess);

                            lblMsg.CssClass = "ms-successcolor";

                            //Set the Button Name according to its use
                            btnSetLDAPSiteSetting.Text = (bUpdateValue) ? strDisableDomainGrp : strEnableDomainGrp;
                            lblLDAPSiteSettingDescription.Text = (bUpdateValue) ? strDisableDomainGrpDescription : strEnableDomainGrpDescription;
                        }
                        else
                        {
                            Logger.Debug("No changes to make.");

                            lblMsg.Text = SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageLDAPConn_IDM_NoChangesMade);
                            lblMsg.CssClass = "ms-successcolor";

                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error occured: ", ex);
                        string strErr = ex.Message.ToString();
                        var strnURL = CommonFunctions.GetExceptionURL(strErr);
                        Server.Transfer(strnURL);
                    }
                    finally
                    {
                        objSitePreference = null;
                        objLDAP = null;
                    }
                }
            }
        }
    }
}
