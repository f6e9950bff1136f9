/*
 * Lets ralneDor site administrators view and edit the editable configuration settings in an
 * SPGridView. OnLoad checks the admin role first and transfers anyone else to the exception page.
 * The grid is bound from RalneDorConfiguration only on the first request, and the edit, cancel and
 * update handlers change EditIndex and rebind through BindGridToPreferences. An update reads the
 * key, data type and new value from controls in the row's second cell and checks the value against
 * its type in ValidateInput. It then stores the value with the current user's login name and
 * reports the outcome in lblErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;
using System.Web.UI.WebControls;
using System.IO;
using LocalizationResources = Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages
{
    public class ManageApplicationSettings : CentralLayoutsPageBase
    {
        #region Protected Memebers

        /// <summary>
        /// Filled from the settings resources on every request, after the admin check and any
        /// first-time binding have succeeded.
        /// </summary>
        protected string pageTitle;
        protected string pageTitleInArea;
        protected string pageDescription;

        #region "Timer Job configuration control"
        protected TextBox txtRecurrence;
        protected TextBox txtRecurrenceTime;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divTimerJobConfig;
        /// <summary>
        /// Carries both failure and success messages, and its CssClass switches between ms-error
        /// and ms-successcolor to tell them apart.
        /// </summary>
        protected Label lblErrorMessage;
        protected Label lblMessage;        
        protected HyperLink hlnkTimerJobHistory;
        #endregion

        #endregion

        #region Private Members
        /// <summary>
        /// Each row's second cell holds the lblKey, lblDataType and txtValue controls that the
        /// update handler and ValidateInput look up by ID.
        /// </summary>
        protected SPGridView grdApplicationSettings;
        #endregion

        #region Event Methods
        /// <summary>
        /// Raising event when the page loads.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // A separate SPSite and SPWeb are opened from the current web's URL, the admin check
            // runs against them, and the using blocks dispose both.
            using (SPSite mySite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb myWeb = mySite.OpenWeb())
                {
                    try
                    {
                        Roles role = new Roles();
                        // The role check runs before logging or binding, so a non-admin reaches
                        // none of it. Server.Transfer ends the request by throwing
                        // ThreadAbortException, so nothing after it runs for that user.
                        bool bIsSiteAdmin = role.CheckralneDorSiteAdmin(myWeb);
                        if (bIsSiteAdmin == false)
                        {
                            string m_strSecurityMsg = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Common.ResourceManager.BaseName, () => LocalizationResources.Talberen_Common.Messages_IDM_Unauthorised);
                            string m_message = CommonFunctions.GetExceptionURL(m_strSecurityMsg);
                            Server.Transfer(m_message);
                        }
                        var listId = myWeb.ID.ToString().ToUpper();
                        Logger.Debug("Page load started.");
                        // Postbacks are not rebound here, so the grid keeps its view state and the
                        // event handlers rebind after changing EditIndex.
                        if (!IsPostBack)
                        {
                            BindGridToPreferences();
                        }
                        Logger.Debug("Page load ended.");

                        pageTitle = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Settings.ResourceManager.BaseName, () => LocalizationResources.Talberen_Settings.ManageApplicationSettings_IDPT);
                        pageTitleInArea = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Settings.ResourceManager.BaseName, () => LocalizationResources.Talberen_Settings.ManageApplicationSettings_IDPT_InArea);
                        pageDescription = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Settings.ResourceManager.BaseName, () => LocalizationResources.Talberen_Settings.ManageApplicationSettings_IDPD);
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        // Rethrowing keeps the abort from a Server.Transfer above out of the
                        // general handler below, which would otherwise start a second transfer.
                        throw;
                    }
                    catch (Exception oEx)
                    {
                        Logger.Error("Error in Page Load.", oEx);

                        // Any other failure goes to the exception page carrying the raw exception
                        // message.
                        string message = oEx.Message.ToString();

                        string strCustomURLAfterTransfer = CommonFunctions.GetExceptionURL(message);
                        Server.Transfer(strCustomURLAfterTransfer);                        
                    }
                }
            }
        }
        #endregion

        #region User Defined Methods
        /// <summary>
        /// This method returns a list of preferences 
        /// </summary>
        protected void BindGridToPreferences()
        {
            try
            {
                Logger.Debug("Entering...");
                // DataBind renders the row at the grid's current EditIndex in edit mode, so
                // callers must set EditIndex before calling.
                DataTable dtTbl = RalneDorConfiguration.GetOnlyEditableSettings(null);
                // Remove pager row if its in edit mode.
                grdApplicationSettings.PagerTemplate = null;
                grdApplicationSettings.DataSource = dtTbl;
                grdApplicationSettings.DataBind();

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                // A binding failure leaves the page through the exception page, while the grid
                // handlers that call this show their own errors in lblErrorMessage.
                Logger.Error("Error occured: ", ex);
                string message = ex.Message.ToString();
                string strCustomURLAfterTransfer = CommonFunctions.GetExceptionURL(message);
                Server.Transfer(strCustomURLAfterTransfer);
            }
        }

        #region Apppication Settings Grid
        protected void GrdApplicationSettings_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                switch (e.Row.RowType)
                {
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string message = ex.Message.ToString();
                string strCustomURLAfterTransfer = CommonFunctions.GetExceptionURL(message);
                Server.Transfer(strCustomURLAfterTransfer);
            }
        }
        /// <summary>
        /// Puts the selected row into edit mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvAuthorizationFields_RowEditing(object sender, GridViewEditEventArgs e)
        {
            try
            {
                // NewEditIndex is the clicked row, and the grid must be rebound before that row
                // renders its edit template.
                grdApplicationSettings.EditIndex = e.NewEditIndex;
                BindGridToPreferences();
            }
            catch (Exception ex)
            {
                Logger.Error("Error: ", ex);
                // The failure stays on the page as a localized message instead of transferring
                // away.
                lblErrorMessage.Text = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Settings.ResourceManager.BaseName, () => LocalizationResources.Talberen_Settings.ManageApplicationSettings_IDM_ErrorWhileEnabling);
                lblErrorMessage.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Cancels editing of the selected row.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvAuthorizationFields_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            try
            {
                // An EditIndex of -1 puts no row in edit mode, and rebinding discards whatever was
                // typed into the row.
                grdApplicationSettings.EditIndex = -1;
                BindGridToPreferences();

            }
            catch (Exception ex)
            {
                Logger.Error("Error: ", ex);
                lblErrorMessage.Text = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Settings.ResourceManager.BaseName, () => LocalizationResources.Talberen_Settings.ManageApplicationSettings_IDM_ErrorWhileCancelling);
                lblErrorMessage.CssClass = "ms-error";

            }
        }

        protected void DgvAuthorizationFields_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                // The updated row is found by e.RowIndex and its controls by ID in cell 1, and
                // ValidateInput reads the same controls again.
                TextBox txtValue = (TextBox)grdApplicationSettings.Rows[e.RowIndex].Cells[1].FindControl("txtValue");
                string strError = string.Empty;
                // ValidateInput may rewrite txtValue.Text for integer settings, so the value saved
                // below is whatever it left in the box.
                if (ValidateInput(e.RowIndex, ref strError))
                {
                    Label lblKey = (Label)grdApplicationSettings.Rows[e.RowIndex].Cells[1].FindControl("lblKey");
                    string strKey = lblKey.Text;
                    // The value is stored under the row's key together with the current user's
                    // login name. A false result shows the not-updated message and leaves the row
                    // in edit mode.
                    if (RalneDorConfiguration.UpdateKeyValue(strKey, txtValue.Text, base.Web.CurrentUser.LoginName))
                    {
                        lblErrorMessage.Text = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Settings.ResourceManager.BaseName, () => LocalizationResources.Talberen_Settings.IDM_SuccessfullyUpdated);
                        lblErrorMessage.CssClass = "ms-successcolor";
                        // On success the row leaves edit mode and
                        // ConfigurationSettings.DisposeAppSettings runs, and only then is the grid
                        // rebound from configuration.
                        grdApplicationSettings.EditIndex = -1;
                        ConfigurationSettings.DisposeAppSettings();
                        BindGridToPreferences();
                    }
                    else
                    {
                        lblErrorMessage.Text = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Settings.ResourceManager.BaseName, () => LocalizationResources.Talberen_Settings.ManageApplicationSettings_IDM_EntryNotUpdated);
                        lblErrorMessage.CssClass = "ms-error";
                    }
                }
                else
                {
                    // Shows the message ValidateInput set and keeps the row in edit mode, since
                    // EditIndex is untouched. For a data type that matches none of ValidateInput's
                    // cases, this is the empty string set above.
                    lblErrorMessage.Text = strError;
                    lblErrorMessage.CssClass = "ms-error";
                }
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                // Any exception here, such as an integer too large for Convert.ToInt32 in
                // ValidateInput, shows the generic update error.
                Logger.Error("Error: ", ex);
                lblErrorMessage.Text = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Settings.ResourceManager.BaseName, () => LocalizationResources.Talberen_Settings.ManageApplicationSettings_IDM_ErrorWhileUpdating);
                lblErrorMessage.CssClass = "ms-error";
            }
        }
        protected void DgvAuthorizationFields_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (e.CommandName.Equals("AddNew"))
                {
                    Logger.Debug("Entering...");

                    TextBox txtValue = (TextBox)grdApplicationSettings.FooterRow.Cells[1].FindControl("txtValue");

                    Logger.Debug("Exiting...");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error: ", ex);
                lblErrorMessage.Text = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Settings.ResourceManager.BaseName, () => LocalizationResources.Talberen_Settings.IDM_ErrorOccurred);
                lblErrorMessage.CssClass = "ms-error";
            }
        }
        #endregion
        /// <summary>
        /// Value Entered is validated alongwith the DataType.
        /// </summary>
        /// <param name="pintRowIndex"></param>
        /// <param name="pstrError"></param>
        /// <returns></returns>
        private bool ValidateInput(int pintRowIndex, ref string pstrError)
        {
            // Returns true only when the value fits the row's data type, which is upper-cased
            // invariantly before the switch, and puts any error text in pstrError. A type other
            // than System.String, System.Int32 or System.Boolean matches no case, so it returns
            // false and leaves pstrError unchanged.
            Logger.Debug("Entering...pintRowIndex: = " + pintRowIndex.ToString());
            Label lblDataType = (Label)grdApplicationSettings.Rows[pintRowIndex].Cells[1].FindControl("lblDataType");
            string strDataType = lblDataType.Text.ToString().ToUpperInvariant();
            TextBox txtValue = (TextBox)grdApplicationSettings.Rows[pintRowIndex].Cells[1].FindControl("txtValue");
            string strValue = txtValue.Text;
            Label lblKey = (Label)grdApplicationSettings.Rows[pintRowIndex].Cells[1].FindControl("lblKey");
            string strKey = lblKey.Text;
            bool blnValid = false;
            Logger.Debug("Value: = " + strValue + " DataType: = " + strDataType);
            switch (strDataType)
            {
                case "SYSTEM.STRING":
                    // An empty value is rejected before the file-name check, but a value of only
                    // spaces goes on to ValidateFileName.
                    if (strValue == string.Empty)
                    {
                        pstrError = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Settings.ResourceManager.BaseName, () => LocalizationResources.Talberen_Settings.Messages_IDM_CanNotBlank);
                        break;
                    }
                    // For string settings, the result of ValidateFileName becomes the return
                    // value.
                    blnValid = CommonFunctions.ValidateFileName(strValue);
                    if (blnValid == false)
                    {
                        pstrError = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Settings.ResourceManager.BaseName, () => LocalizationResources.Talberen_Settings.Messages_IDM_StringNotAllowed);
                    }

                    break;
                case "SYSTEM.INT32":
                    // The text is checked by ValidateNumericInput before Convert.ToInt32 parses
                    // it. If a value beyond the Int32 range passes that check, OverflowException
                    // reaches the caller's catch.
                    blnValid = CommonFunctions.ValidateNumericInput(strValue);
                    int ivalueint;
                    if (blnValid == false)
                    {
                        pstrError = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Common.ResourceManager.BaseName, () => LocalizationResources.Talberen_Common.Messages_IDM_IntegerOnly);
                    }
                    else
                    {
                        ivalueint = Convert.ToInt32(strValue);
                        // Every other integer key must be above zero, but the two log-job keys
                        // skip this rule and get their own ranges instead.
                        // TalberenServerLogJobHour accepts 0 and rejects 24,
                        // TalberenServerLogJobMints accepts 59 and rejects 60, and any other key
                        // rejects 0.
                        if (ivalueint <= 0 && !strKey.Equals("TalberenServerLogJobHour") && !strKey.Equals("TalberenServerLogJobMints"))
                        {
                            blnValid = false;
                            pstrError = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Common.ResourceManager.BaseName, () => LocalizationResources.Talberen_Common.Messages_IDM_NumericShouldbeGreaterThanZero);
                        }

                        if (strKey.Equals("TalberenServerLogJobHour"))
                        {
                            if (ivalueint < 0 || ivalueint > 23)
                            {
                                blnValid = false;
                                pstrError = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Common.ResourceManager.BaseName, () => LocalizationResources.Talberen_Common.Messages_IDM_HoursValueFrom0To23);
                            }
                        }
                        if (strKey.Equals("TalberenServerLogJobMints"))
                        {
                            if (ivalueint < 0 || ivalueint > 59)
                            {
                                blnValid = false;
                                pstrError = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Common.ResourceManager.BaseName, () => LocalizationResources.Talberen_Common.Messages_IDM_MinutesValueFrom0To59);
                            }
                        }

                        // The parsed number is written back even when a range check failed, so an
                        // accepted entry such as "007" shows as "7".
                        txtValue.Text = ivalueint.ToString();
                    }
                    break;
                case "SYSTEM.BOOLEAN":
                    // TryParse's return value overwrites the parsed result it stored in blnValid,
                    // so validity means parseable, not true. "False" is valid and "yes" is not,
                    // and case and surrounding white space are ignored.
                    blnValid = bool.TryParse(strValue, out blnValid);
                    if (blnValid == false)
                    {
                        pstrError = SPResources.GetLocalizedString<string>(LocalizationResources.Talberen_Common.ResourceManager.BaseName, () => LocalizationResources.Talberen_Common.Messages_IDM_InvalidBool);
                    }

                    break;
            }
            Logger.Debug("Exiting...Return Value: = " + blnValid.ToString());
            return blnValid;
        }

        /// <summary>
        /// Sets the default center application page master page
        /// </summary>
        /// <param name="strNewMaster"></param>
        /// <returns></returns>
        private bool UpdateDefaultMasterPage(string strNewMaster)
        {
            // Replaces the file name in both the custom and the system master page URLs of the
            // current web with strNewMaster, keeps their folders, and returns whether the web
            // update went through.
            Logger.Debug("MasterPage invoked");
            bool blnSetMaster = false;

            // The SPSite is opened inside the elevated delegate so it uses the elevated identity,
            // and blnSetMaster is captured by the delegate and read after it returns.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    using (SPSite currentSite = new SPSite(SPContext.Current.Web.Url))
                    {
                        using (SPWeb rootWeb = currentSite.OpenWeb())
                        {
                            string strCustomMaster = rootWeb.CustomMasterUrl;
                            string strMaster = rootWeb.MasterUrl;
                            string strCustomMasterFileName = strNewMaster;
                            // Everything after the last slash is replaced, so
                            // "/_catalogs/masterpage/old.master" with "new.master" gives
                            // "/_catalogs/masterpage/new.master". With no slash, LastIndexOf gives
                            // -1, Remove(0) empties the string, and only the new name remains.
                            strCustomMaster = strCustomMaster.Remove(strCustomMaster.LastIndexOf('/') + 1) + strCustomMasterFileName;
                            strMaster = strMaster.Remove(strMaster.LastIndexOf('/') + 1) + strCustomMasterFileName;

                            //Set master page
                            rootWeb.CustomMasterUrl = strCustomMaster;
                            rootWeb.MasterUrl = strMaster;
                            // AllowUnsafeUpdates is turned on only around Update and switched off
                            // again right after it.
                            rootWeb.AllowUnsafeUpdates = true;
                            rootWeb.Update();
                            rootWeb.AllowUnsafeUpdates = false;
                            blnSetMaster = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure is reported in lblErrorMessage and the log, and the method returns
                    // false.
                    blnSetMaster = false;
                    lblErrorMessage.Text = ex.Message;
                    Logger.Error("Error Occured while setting Master Page " + ex.Message);
                }
            });
            Logger.Debug("Exiting set MasterPage");
            return blnSetMaster;
        }
        #endregion

        /// <summary>
        /// Checks whether the file exists under the given setup folder.
        /// </summary>
        /// <param name="strFileName"></param>
        /// <param name="strFolders"></param>
        /// <returns></returns>
        private bool CheckVirtualPathExists(string strFileName, string strFolders)
        {
            // Builds a physical path from SPUtility's generic setup path for strFolders plus
            // strFileName, and returns whether a file exists there.
            string strCompletePath = string.Empty;
            bool blnExist = false;
            strCompletePath = System.IO.Path.Combine(SPUtility.GetGenericSetupPath(strFolders), strFileName);
            // A \14\ folder segment in the path is changed to \15\, so the check looks under that
            // folder instead.
            strCompletePath = strCompletePath.Replace("\\14\\", "\\15\\");
            FileInfo Fil = new FileInfo(strCompletePath);
            // A directory at that path counts as absent, because FileInfo.Exists is true only for
            // files.
            if (Fil.Exists)
            {
                blnExist = true;
            }
            return blnExist;
        }

    }
}
