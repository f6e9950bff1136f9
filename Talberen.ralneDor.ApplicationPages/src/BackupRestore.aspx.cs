using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Reflection;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using System.IO;
using System.Security;
using System.Data.SqlClient;
using System.Data;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using System.Diagnostics;
using System.Xml.XPath;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Talberen.ralneDor.ApplicationPages
{
    public class BackupRestore : CentralLayoutsPageBase
    {

        /// <summary>
        /// Gets or sets the schedule type list.
        /// </summary>
        /// <value>The schedule type list.</value>
        protected RadioButtonList scheduleTypeList;
        /// <summary>
        /// Gets or sets the rad operation.
        /// </summary>
        /// <value>The rad operation.</value>
        protected RadioButtonList radOperation;
        /// <summary>
        /// Gets or sets the save job button.
        /// </summary>
        /// <value>The save job button.</value>
        protected Button saveJobButton;
        /// <summary>
        /// Gets or sets the label error message.
        /// </summary>
        /// <value>The label error message.</value>
        protected Label lblErrorMessage;
        /// <summary>
        /// Gets or sets the label published message.
        /// </summary>
        /// <value>The label published message.</value>
        protected Label lblPublishedMessage;

        /// <summary>
        /// Gets or sets the schedule section.
        /// </summary>
        /// <value>The schedule section.</value>
        protected InputFormSection scheduleSection;
        /// <summary>
        /// Gets or sets the custom properties section.
        /// </summary>
        /// <value>The custom properties section.</value>
        protected InputFormSection customPropertiesSection;
        /// <summary>
        /// Gets or sets the file section.
        /// </summary>
        /// <value>The file section.</value>
        protected InputFormSection fileSection;
        /// <summary>
        /// Gets or sets the schedule panel.
        /// </summary>
        /// <value>The schedule panel.</value>
        protected Panel schedulePanel;
        /// <summary>
        /// Gets or sets the custom properties place holder.
        /// </summary>
        /// <value>The custom properties place holder.</value>
        protected PlaceHolder customPropertiesPlaceHolder;
        /// <summary>
        /// Gets or sets the hid scheduled date.
        /// </summary>
        /// <value>The hid scheduled date.</value>
        protected HtmlInputHidden hidScheduledDate;
        /// <summary>
        /// Gets or sets the chk backuprestore list.
        /// </summary>
        /// <value>The chk backuprestore list.</value>
        protected CheckBoxList chkBackuprestoreList;
        /// <summary>
        /// Gets or sets the txt download.
        /// </summary>
        /// <value>The txt download.</value>
        protected TextBox txtDownload;

        /// <summary>
        /// The page title.
        /// </summary>
        protected string pageTitle;
        /// <summary>
        /// The page title in area.
        /// </summary>
        protected string pageTitleInArea;

        /// <summary>
        /// The page description.
        /// </summary>
        protected string pageDescription;
        /// <summary>
        /// Gets or sets the chk overwrite.
        /// </summary>
        /// <value>The chk overwrite.</value>
        protected CheckBox chkOverwrite;
        /// <summary>
        /// Gets or sets the encoded literal1.
        /// </summary>
        /// <value>The encoded literal1.</value>
        protected EncodedLiteral encodedLiteral1;


        #region private variables
        /// <summary>
        /// The current job
        /// </summary>
        private SPJobDefinition currentJob;
        /// <summary>
        /// The schedule control
        /// </summary>
        private SPScheduleControl scheduleControl;
        /// <summary>
        /// The custom property field controls
        /// </summary>
        private List<Control> customPropertyFieldControls = new List<Control>();
        /// <summary>
        /// The custom property fields
        /// </summary>
        private List<MemberInfo> customPropertyFields = new List<MemberInfo>();
        #endregion

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                base.OnInit(e);

                // Cleared first so the panel holds exactly one schedule control.
                schedulePanel.Controls.Clear();
                // Loaded again on every request so the dynamically added schedule control exists
                // before postback data and events are processed. At Init the list's posted value
                // is not loaded yet, so the posted choice is read from the form when it matches an
                // item, and the current selection is used otherwise.
                ListItem postedType = scheduleTypeList.Items.FindByValue(Request.Form[scheduleTypeList.UniqueID]);
                scheduleControl = (SPScheduleControl)LoadControl("ScheduleControls/" + (postedType != null ? postedType.Value : scheduleTypeList.SelectedItem.Value) + "Control.ascx");
                // View state is off because the control may be of a different type from the one on
                // the previous request.
                scheduleControl.EnableViewState = false;
                schedulePanel.Controls.Add(scheduleControl);
            }
            catch (SecurityException ex)
            {
                Logger.Error("Error occured: ", ex);

                // Errors here are shown on the page rather than transferred, because the page has
                // not yet checked the user's rights.
                lblErrorMessage.Text = string.Format(ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDM_SecurityExceptionOccured), ex.Message);
                lblErrorMessage.CssClass = "ms-error";
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);

                lblErrorMessage.Text = string.Format(ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDM_TimerJobInitError), ex.Message);
                lblErrorMessage.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Load" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            Roles roles = null;
            try
            {
                roles = new Roles();

                // Only ralneDor site administrators may use this page; anyone else is transferred
                // to the error page before any controls are set up.
                bool validSiteAdmin = roles.CheckralneDorSiteAdmin(this.Web);
                if (!validSiteAdmin)
                {
                    //Redirect to error page
                    string message = ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
                    string messageParam = CommonFunctions.GetExceptionURL(message);
                    Server.Transfer(messageParam);
                }


                base.OnLoad(e);

                pageTitle = ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDPT);
                pageTitleInArea = ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDPT_InArea);
                pageDescription = ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDPD);

                // Auto postback makes a change of schedule type reach the server, where OnInit
                // loads the control that matches the new type.
                scheduleTypeList.SelectedIndexChanged += ScheduleTypeList_SelectedIndexChanged;
                scheduleTypeList.AutoPostBack = true;

                saveJobButton.Visible = true;

                // Set only on the first request; on later requests the title comes from view state
                // or from RadOperation_SelectedIndexChanged, which switches it between backup and
                // restore wording.
                if (!Page.IsPostBack)
                {
                    fileSection.Title = ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDC_BackupLocation);
                }

                // Loaded here only when OnInit did not load it, so the control that received the
                // posted data is kept. SelectedValue holds the posted choice, so the panel shows the
                // control for the type the user picked. The control
                // path is the item value plus "Control.ascx", e.g. "SPOneTimeSchedule" becomes
                // "ScheduleControls/SPOneTimeScheduleControl.ascx".
                if (scheduleControl == null)
                {
                    scheduleControl = (SPScheduleControl)LoadControl("ScheduleControls/" + scheduleTypeList.SelectedValue + "Control.ascx");
                    // View state is off because the control may be of a different type from the one on
                    // the previous request.
                    scheduleControl.EnableViewState = false;
                    schedulePanel.Controls.Clear();
                    schedulePanel.Controls.Add(scheduleControl);
                }

            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (SecurityException ex)
            {
                Logger.Error("Error occured: ", ex);

                string message = string.Format(ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDM_SecurityExceptionOccured), ex.Message);
                string messageParam = CommonFunctions.GetExceptionURL(message);
                Server.Transfer(messageParam);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);

                string message = string.Format(ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDM_PageLoadError), ex.Message);
                string messageParam = CommonFunctions.GetExceptionURL(message);
                Server.Transfer(messageParam);
            }
        }

        /// <summary>
        /// Schedules the type list_ selected index changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void ScheduleTypeList_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the RadOperation control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void RadOperation_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Value 1 means backup. Any other value is treated as restore, and ValidateInput
                // and CreateTimerJob read 2 as restore.
                if (Convert.ToInt32(radOperation.SelectedValue).Equals(1))
                {
                    schedulePanel.Enabled = true;
                    scheduleTypeList.Visible = true;
                    chkOverwrite.Visible = false;
                    encodedLiteral1.Visible = false;
                    fileSection.Title = ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDC_BackupLocation);
                    // Backup allows every schedule type, so any items disabled by an earlier
                    // restore choice are enabled again.
                    foreach (ListItem item in scheduleTypeList.Items)
                    {
                        item.Enabled = true;
                    }
                }
                else
                {
                    chkOverwrite.Visible = true;
                    encodedLiteral1.Visible = true;
                    fileSection.Title = ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDC_RestoreLocation);
                    // Restore runs once only, so the schedule is forced to the one-time type and
                    // its control is reloaded to match.
                    scheduleTypeList.SelectedValue = "SPOneTimeSchedule";
                    scheduleControl = (SPScheduleControl)LoadControl("ScheduleControls/" + scheduleTypeList.SelectedValue + "Control.ascx");
                    schedulePanel.Controls.Clear();
                    schedulePanel.Controls.Add(scheduleControl);
                    schedulePanel.Enabled = true;
                    scheduleTypeList.Visible = true;
                    // This assumes the schedule type list has exactly five items with the one-time
                    // type first. A different count raises an exception, which is sent to the
                    // error page.
                    scheduleTypeList.Items[0].Enabled = true;
                    scheduleTypeList.Items[1].Enabled = false;
                    scheduleTypeList.Items[2].Enabled = false;
                    scheduleTypeList.Items[3].Enabled = false;
                    scheduleTypeList.Items[4].Enabled = false;
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string message = ex.Message;
                string messageParam = CommonFunctions.GetExceptionURL(message);
                Server.Transfer(messageParam);
            }
        }


        /// <summary>
        /// Handles the SelectedIndexChanged event of the ChkBackuprestoreList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void ChkBackuprestoreList_SelectedIndexChnaged(object sender, EventArgs e)
        {
            bool isAllChecked = true;
            // SelectedIndex is the lowest selected index, and -1 when nothing is checked.
            if (chkBackuprestoreList.SelectedIndex != -1)
            {
                // Item 0 is the "ALL" entry. If the lowest checked item is a later, enabled item,
                // "ALL" is not involved and nothing is cascaded.
                if (chkBackuprestoreList.SelectedIndex > 0 && chkBackuprestoreList.SelectedItem.Enabled)
                {
                    isAllChecked = false;
                }

                // This runs when "ALL" was toggled. It also runs when the lowest checked item is
                // disabled, which only happens after "ALL" has been unchecked. In that case every
                // item is re-enabled and cleared. For example, with "ALL" on, A and B are disabled
                // and checked; when "ALL" is unchecked, A and B become enabled and unchecked.
                if (isAllChecked)
                {
                    bool selected = chkBackuprestoreList.Items[0].Selected;
                    foreach (ListItem item in chkBackuprestoreList.Items)
                    {
                        // "ALL" itself is skipped, so its own state drives the cascade. The other
                        // items stay disabled while "ALL" is on, which stops them being unchecked
                        // one by one.
                        if (!item.Value.Equals("ALL", StringComparison.InvariantCultureIgnoreCase))
                        {
                            item.Enabled = !selected;
                            item.Selected = selected;
                        }
                    }
                }
            }

            // Shows the published-services note whenever that item is checked. It requires an item
            // with the value "Published Web Services" to be in the list.
            lblPublishedMessage.Visible = chkBackuprestoreList.Items.FindByValue("Published Web Services").Selected;
        }

        /// <summary>
        /// Saves the job button_ on click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void SaveJobButton_OnClick(object sender, EventArgs e)
        {
            if (!Page.IsValid)
                return;

            try
            {
                TimerJob objTimerJob = new TimerJob();
                // Element 0 holds the pass/fail flag and element 1 holds the message shown on
                // failure.
                ArrayList returnValue = objTimerJob.ValidateTimerJob(Web.Url);
                if (Convert.ToBoolean(returnValue[0]))
                {
                    string listItems = string.Empty;
                    // When "ALL" is checked, every item value is sent, "ALL" included. For
                    // example, with items ALL, A and B the result is "ALL,A,B". Otherwise only the
                    // checked values are sent, in list order, e.g. "A,B".
                    bool selected = chkBackuprestoreList.Items[0].Selected;
                    foreach (ListItem item in chkBackuprestoreList.Items)
                    {
                        if (selected)
                        {
                            if (string.IsNullOrEmpty(listItems))
                                listItems = item.Value;
                            else
                                listItems = listItems + "," + item.Value;
                        }
                        else
                        {
                            if (item.Selected)
                            {
                                if (string.IsNullOrEmpty(listItems))
                                    listItems = item.Value;
                                else
                                    listItems = listItems + "," + item.Value;
                            }
                        }
                    }

                    // This is checked before the location, so a request with no operations never
                    // reaches ValidateInput.
                    if (string.IsNullOrEmpty(listItems))
                    {
                        lblErrorMessage.Text = ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDM_SpecifyOperations);
                        lblErrorMessage.CssClass = "ms-error";
                        return;
                    }

                    if (!ValidateInput())
                        return;

                    // iterate through the custom property controls, and assign the current value of the control to the corresponding
                    // job field
                    for (int i = 0; i < customPropertyFields.Count; i++)
                    {
                        FieldInfo fieldAsField = customPropertyFields[i] as FieldInfo;

                        TextBox control = customPropertyFieldControls[i] as TextBox;
                        if (fieldAsField != null && control != null)
                        {
                            fieldAsField.SetValue(currentJob, control.Text);
                        }
                    }

                    // The job is queued only after both the item list and the location have passed
                    // their checks.
                    CreateTimerJob(listItems);

                    lblErrorMessage.CssClass = "ms-successcolor";
                    lblErrorMessage.Text = ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDM_SettingsSavedSuccessful);
                }
                else
                {
                    lblErrorMessage.CssClass = "ms-error";
                    lblErrorMessage.Text = Convert.ToString(returnValue[1]);
                }
            }
            catch (SecurityException ex)
            {
                Logger.Error("Error occured: ", ex);

                string message = string.Format(ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDM_SecurityExceptionOccured), ex.Message);
                string messageParam = CommonFunctions.GetExceptionURL(message);
                Server.Transfer(messageParam);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);

                string message = string.Format(ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDM_PageLoadError), ex.Message);
                string messageParam = CommonFunctions.GetExceptionURL(message);
                Server.Transfer(messageParam);
            }
        }



        /// <summary>
        /// Validates the timer job.
        /// </summary>
        /// <returns></returns>
        private bool ValidateTimerJob()
        {
            Logger.Debug("Entering...");
            bool timerJobExists = false;

            try
            {
                // This returns true when the job already exists or when activating its feature
                // succeeds. If the feature is active but the job is missing, it returns false and
                // adds a message.
                if (!SPCommonFunctions.CheckTimerJobExists(Web.Url))
                {
                    Logger.Debug("Timer job does not exist.");

                    if (!SPCommonFunctions.CheckTimerJobFeatureActivated(Web.Url))
                    {
                        Logger.Debug("Talberen Timer Job feature not activated.");
                        ActivateTimerJob(ref timerJobExists);
                        Logger.Debug("Timer job feature activated successfully.");
                    }
                    else
                    {
                        // Messages are appended with += so that they add to any earlier message in
                        // the label instead of replacing it.
                        lblErrorMessage.Text += ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.ServerRunnerConfig_IDM_TimeJobNotFound);
                        lblErrorMessage.CssClass = "ms-error";
                        return false;
                    }
                }
                else
                {
                    timerJobExists = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error: ", ex);
                throw ex;
            }

            Logger.Debug("Exiting...");

            return timerJobExists;
        }

        /// <summary>
        /// Activates the timer job.
        /// </summary>
        /// <param name="timerJobExists">if set to <c>true</c> [timer job exists].</param>
        private void ActivateTimerJob(ref bool timerJobExists)
        {
            try
            {
                Logger.Debug("Exiting...");
                SPCommonFunctions.ActivateTimerJobFeature(Web.Url);
                timerJobExists = true;
            }
            catch (Exception ex)
            {
                // An activation failure is reported through the ref flag and the label, not
                // thrown, so ValidateTimerJob returns false.
                timerJobExists = false;
                Logger.Error("Error: ", ex);
                lblErrorMessage.Text += string.Format(ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.ServerRunnerConfig_IDM_TimeJobFeatureNotActivated), ex.Message);
                lblErrorMessage.CssClass = "ms-error";
            }
        }


        /// <summary>
        /// Validates the input.
        /// </summary>
        /// <returns></returns>
        private bool ValidateInput()
        {
            bool isValidInput = true;
            int selectedItem = Convert.ToInt32(radOperation.SelectedValue);
            string backuprestoreLocation = txtDownload.Text;
            int operation = Convert.ToInt32(radOperation.SelectedValue);

            // An empty location is rejected before the extension check.
            if (string.IsNullOrEmpty(backuprestoreLocation))
            {
                isValidInput = false;
                lblErrorMessage.Text = ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDM_SpecifyBackupLocation);
                lblErrorMessage.CssClass = "ms-error";
            }
            else
            {
                // Only restore checks the extension. The check ignores case, so "data.ZIP" passes,
                // while a path with no extension gives an empty string and fails. Backup accepts
                // any non-empty location.
                if (operation.Equals(2))
                {
                    string extension = Path.GetExtension(backuprestoreLocation);
                    if (!extension.Equals(".Zip", StringComparison.InvariantCultureIgnoreCase))
                    {
                        isValidInput = false;
                        lblErrorMessage.Text = string.Format(ralneDor.Localization.SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestore_IDM_SpecifyValidZipFile), backuprestoreLocation);
                        lblErrorMessage.CssClass = "ms-error";
                    }
                }
            }
            return isValidInput;
        }

        /// <summary>
        /// Creates the timer job.
        /// </summary>
        /// <param name="pstrselectedListItems">The PSTRSELECTEDLIST items.</param>
        private void CreateTimerJob(string pstrselectedListItems)
        {
            // The job settings travel as one Key/Value table that is serialised to XML and stored
            // with the queued job.
            DataSet timerJobData = new DataSet("JobInfo");

            DataTable tblStandardProperties = new DataTable();
            // Both columns are strings, so values such as the site GUID and the overwrite flag are
            // stored in their string form, e.g. "True".
            tblStandardProperties.Columns.Add("Key", System.Type.GetType("System.String"));
            tblStandardProperties.Columns.Add("Value", System.Type.GetType("System.String"));
            DataRow dataRow = tblStandardProperties.NewRow();

            dataRow["Key"] = "SiteURL";
            dataRow["Value"] = Web.Url;
            tblStandardProperties.Rows.Add(dataRow);

            dataRow = tblStandardProperties.NewRow();
            dataRow["Key"] = "SiteID";
            dataRow["Value"] = Web.Site.ID;
            tblStandardProperties.Rows.Add(dataRow);

            dataRow = tblStandardProperties.NewRow();
            // The same text is stored under BackupLocation and RestoreFile. The job reads
            // whichever one matches Action.
            dataRow["Key"] = "BackupLocation";
            dataRow["Value"] = txtDownload.Text;
            tblStandardProperties.Rows.Add(dataRow);

            dataRow = tblStandardProperties.NewRow();
            dataRow["Key"] = "RestoreFile";
            dataRow["Value"] = txtDownload.Text;
            tblStandardProperties.Rows.Add(dataRow);


            dataRow = tblStandardProperties.NewRow();
            dataRow["Key"] = "Action";
            // This is "1" for backup and "2" for restore, as set by radOperation.
            dataRow["Value"] = radOperation.SelectedValue;
            tblStandardProperties.Rows.Add(dataRow);

            dataRow = tblStandardProperties.NewRow();
            dataRow["Key"] = "Operations";
            dataRow["Value"] = pstrselectedListItems;
            tblStandardProperties.Rows.Add(dataRow);

            dataRow = tblStandardProperties.NewRow();
            dataRow["Key"] = "TriggerType";
            // TriggerType is always Immediate here. The actual timing comes from the schedule
            // passed to the queue.
            dataRow["Value"] = TriggerType.Immediate;
            tblStandardProperties.Rows.Add(dataRow);


            dataRow = tblStandardProperties.NewRow();
            dataRow["Key"] = "Overwrite";
            // This is stored for backups too. The page shows the overwrite checkbox only for
            // restore.
            dataRow["Value"] = chkOverwrite.Checked;
            tblStandardProperties.Rows.Add(dataRow);

            dataRow = tblStandardProperties.NewRow();
            dataRow["Key"] = "LocaleID";
            dataRow["Value"] = SPCommonFunctions.GetLocaleIDFromSiteUrl(Web.Url);
            tblStandardProperties.Rows.Add(dataRow);

            dataRow = tblStandardProperties.NewRow();
            dataRow["Key"] = "UserName";
            dataRow["Value"] = Web.CurrentUser.LoginName;
            tblStandardProperties.Rows.Add(dataRow);

            timerJobData.Tables.Add(tblStandardProperties);
            string strEncodeMessage = string.Empty;

            if (timerJobData != null)
                strEncodeMessage = CommonFunctions.DataSet2XmlString(timerJobData);

            // The description holds the resource property name, not localised text, so it stays
            // the same in every language. The title is localised.
            string jobDescription = SPResources.GetPropertyName(() => Resources.Talberen_Common._TimerJobType_IDS_Backup__);
            string jobTitle = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._TimerJobType_IDS_Backup__) + " " + scheduleControl.Schedule.ToString();


            int jobOperation = Convert.ToInt32(radOperation.SelectedValue);
            if (jobOperation.Equals(2))
            {
                jobDescription = SPResources.GetPropertyName(() => Resources.Talberen_Common._TimerJobType_IDS_Restore__);
                jobTitle = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._TimerJobType_IDS_Restore__) + " " + scheduleControl.Schedule.ToString();
            }

            string cronExpression = string.Empty;

            // Index 0 is the one-time type. It gets no recurrence expression, and only recurring
            // types pass their schedule text.
            if (scheduleTypeList.SelectedIndex != 0)
            {
                cronExpression = (scheduleControl.Schedule).ToString();
            }


            // The next run is computed in the user's local time, so a schedule entered as 09:00
            // means 09:00 for that user.
            DateTime schDateTime = scheduleControl.Schedule.NextOccurrence(SPCommonFunctions.GetCurrentDateTimeForUser());

            // Only one-time jobs have the run date added to the title, which tells apart several
            // one-time jobs with the same schedule text.
            if (scheduleTypeList.SelectedIndex == 0)
            {
                jobTitle += schDateTime.ToString();
            }

            // The run time is converted to UTC only after the title is built, so the title shows
            // the user's local time.
            schDateTime = SPCommonFunctions.GetUTCDateTimeForUser(schDateTime);
            TimerJob timerJobObj = new TimerJob();
            // The same UTC time is passed both as the scheduled time and as the next run time. The
            // schedule type index is passed so the job knows whether the schedule recurs.
            timerJobObj.AddUpdateJobToQueue(Web.Url, jobTitle, string.Empty, null, 1, schDateTime, Guid.Empty,
                TimerJobStatus.InQueue, schDateTime, Web.Site.WebApplication.Id, jobDescription, Web.CurrentUser.LoginName, Web.CurrentUser.LoginName, string.Empty, true, DateTime.UtcNow, cronExpression, string.Empty, string.Empty, 5001, scheduleTypeList.SelectedIndex, strEncodeMessage);

        }
    }
}
