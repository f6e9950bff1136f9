/*
 * Backs a SharePoint administration page that edits one stored scheduled job, named by the JobId
 * query string value, and lets an administrator save a new schedule, suspend or resume the job, or
 * cancel it. OnInit loads a schedule user control chosen from the schedule type list. OnLoad reads
 * the job row through ScheduledJobService into dtbJobDetails and, on the first request only,
 * SetJobEditUI fills the transaction, query or central admin section. The button handlers rely on
 * the fields OnLoad sets in the same request (intJobId, intProductId, jobTriggerType, strFileUrl,
 * dtbJobDetails). Query schedules are stored as short three-field strings that CreateCronString
 * builds and SetQueryJobUI parses back. Central admin schedules are stored as the SPSchedule
 * string of the loaded control, and successful changes are recorded as history entries through
 * AutoPost.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;

using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;

using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

using Microsoft.SharePoint.WebControls;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using System.Reflection;
using System.Linq;


using System.Diagnostics;
using System.Web;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;


namespace Talberen.ralneDor.ApplicationPages
{
    #region Code Summary

    /*********************
     * CLASS NAME: JobEdit
     * PURPOSE: Provide UI and service to edit, suspend, resume and cancel a timer job.
     * NOTES:   Based on picked product, timer types and corresponding UI/validation functionlaties are implemented in this class.
      *         We create an instance of the schedule control in OnInit and when page load the visual controls are
      *         set with context specific values.
     * *******************/
    #endregion Code Summary
    public class JobEdit : CentralLayoutsPageBase
    {
        #region SPWeb access controls

        /// <summary>
        /// This is to use controls' name as similar as in existing aspx file, which will allow us to unchange all existing code.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox jobClassNameTextBox;
        protected global::System.Web.UI.WebControls.TextBox jobNameTextBox;
        protected global::System.Web.UI.WebControls.TextBox txtDayofMonth;

        /// <summary>
        /// Its selected value names the user control file to load
        /// (ScheduleControls/&lt;value&gt;Control.ascx), and for products other than query its
        /// selected index is cast straight to TriggerType.
        /// </summary>
        protected global::System.Web.UI.WebControls.RadioButtonList scheduleTypeList;
        protected global::System.Web.UI.WebControls.DropDownList jobLockTypeDdl;
        /// <summary>
        /// Query jobs use this list instead of scheduleTypeList; its index is cast to TriggerType
        /// and also decides which of the once, weekly and monthly panels is shown.
        /// </summary>
        protected global::System.Web.UI.WebControls.DropDownList ddlPerformTask;
        protected global::System.Web.UI.WebControls.DropDownList ddlWeeklyWeekDays;
        /// <summary>
        /// Indexes 0 to 3 stand for the first to fourth week and become a '#1' to '#4' suffix in
        /// the stored string; index 4 stands for the last week and becomes an 'L' suffix.
        /// </summary>
        protected global::System.Web.UI.WebControls.DropDownList ddlWeekOfMonth;
        protected global::System.Web.UI.WebControls.DropDownList ddlMonthlyDaysOfWeek;

        protected global::System.Web.UI.WebControls.Button deleteJobButton;
        protected global::System.Web.UI.WebControls.Button saveJobButton;
        /// <summary>
        /// The caption doubles as the job's enabled state: SuspendResumeButton_OnClick compares it
        /// with the localized suspend text to decide whether to suspend or resume.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button suspendButton;

        protected global::System.Web.UI.WebControls.Label lblMessage;
        protected global::System.Web.UI.WebControls.Label lblFileNameValue;
        protected global::System.Web.UI.WebControls.CheckBox disabledCheckBox;

        protected global::Microsoft.SharePoint.WebControls.InputFormSection scheduleSection;
        protected global::Microsoft.SharePoint.WebControls.InputFormSection customPropertiesSection;

        protected global::System.Web.UI.WebControls.Panel schedulePanel;
        protected global::System.Web.UI.WebControls.Panel pnlScheduleOnce;
        protected global::System.Web.UI.WebControls.Panel pnlWeekly;
        protected global::System.Web.UI.WebControls.Panel pnlMonthly;

        /// <summary>
        /// Monthly query schedules use one of these two options: a fixed day number typed into
        /// txtDayofMonth, or a weekday within a chosen week of the month.
        /// </summary>
        protected global::System.Web.UI.WebControls.RadioButton rdoDayOfMonth;
        protected global::System.Web.UI.WebControls.RadioButton rdoFirstLast;

        protected global::System.Web.UI.WebControls.PlaceHolder customPropertiesPlaceHolder;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidScheduledDate;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl transactionDiv;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl queryDiv;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl centralDiv;

        protected global::System.Web.UI.WebControls.Label lblSchedule;
        protected global::System.Web.UI.WebControls.HyperLink hlnkManageTimerJobs;

        /// <summary>
        /// Transaction jobs pick date and time in a single control, while query jobs split them
        /// across dtQsRunDateOnly and dtQsRunTimeOnly and the code joins the two parts back
        /// together.
        /// </summary>
        protected global::Microsoft.SharePoint.WebControls.DateTimeControl dtTxRunDateTime;
        protected global::Microsoft.SharePoint.WebControls.DateTimeControl dtQsRunDateOnly;
        protected global::Microsoft.SharePoint.WebControls.DateTimeControl dtQsRunTimeOnly;

        /// <summary>
        /// Protected so the page markup can bind them; OnLoad fills them from localized resources
        /// on every request.
        /// </summary>
        protected string pageTitle;
        protected string pageTitleInArea;
        protected string pageDescription;
        #endregion SPWeb access controls

        #region Fields

        /// <summary>
        /// Stores url of Manage timer job page
        /// </summary>
        private string strManageTimerJobsPageUrl = String.Empty;
        
        /// <summary>
        /// Parsed from the JobId query string in OnLoad; Convert.ToInt32 turns a missing parameter
        /// into 0 and throws on text that is not a number.
        /// </summary>
        private int intJobId;
        /// <summary>
        /// Starts as the stored trigger type from the job row, then is overwritten from the current
        /// list selection in ValidateDate and SaveJobButton_OnClick before anything is saved.
        /// </summary>
        private TriggerType jobTriggerType;
        /// <summary>
        /// Keeps the query product as the default when no job row is found or the row gives no
        /// ProductId; the value decides which UI section and which save path apply.
        /// </summary>
        private int intProductId = (int)ProductId.Query;
        /// <summary>
        /// Only Rows[0] is read, and the handlers index it directly, so a job row must have been
        /// found in OnLoad for them to work.
        /// </summary>
        private DataTable dtbJobDetails;
        /// <summary>
        /// Shown in the file name label and passed as the item key of every history entry this page
        /// writes.
        /// </summary>
        private string strFileUrl = String.Empty;

        /// <summary>
        /// List of control which will be created by dynamically by storing custom properties.
        /// </summary>
        private List<Control> customPropertyFieldControls = new List<Control>();
        private List<MemberInfo> customPropertyFields = new List<MemberInfo>();
       
        /// <summary>
        /// Declare an instance of sharepoint schedule control
        /// </summary>
        private SPScheduleControl scheduleControl;

        #endregion Fields

        #region Page Events

        /// <summary>
        ///  In page initialize we dynamically load the sharepoint schedule control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                base.OnInit(e);
                // The control tree is rebuilt on each request, so clearing first leaves exactly
                // one schedule control in the panel.
                this.schedulePanel.Controls.Clear();
                // At Init the list's posted value is not loaded yet, so the posted choice is read
                // from the form when it matches an item, and the current selection is used otherwise.
                ListItem postedType = scheduleTypeList.Items.FindByValue(Request.Form[scheduleTypeList.UniqueID]);
                // The path is built from the item value, so every value in the schedule type list
                // needs a matching .ascx file under ScheduleControls; for a value X the file
                // loaded is ScheduleControls/XControl.ascx.
                this.scheduleControl = (SPScheduleControl)this.LoadControl("ScheduleControls/" + (postedType != null ? postedType.Value : scheduleTypeList.SelectedItem.Value) + "Control.ascx");
                scheduleControl.IsEditMode = true;
                // With view state off, the control gets its state from the posted form or from the
                // Schedule that SetCentralJobUI assigns on the first request.
                scheduleControl.EnableViewState = false;

                this.schedulePanel.Controls.Add(this.scheduleControl);
            }
            catch (System.Security.SecurityException se)
            {
                // Errors are logged and swallowed, so the page goes on with scheduleControl
                // possibly null; the postback branch in OnLoad loads the control again in that
                // case.
                Logger.Error("Error occured: ", se);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
        }

        /// <summary>
        /// This method will execute on loading event of page.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                Logger.Debug("Page load started.");
                base.OnLoad(e);


                // The back link is derived from the current raw URL through
                // CommonFunctions.ReplaceURL, so it follows whatever path this page was opened
                // from.
                this.hlnkManageTimerJobs.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ManageTimerJobs.aspx");

                // Each string is looked up by the resource base name plus a lambda that selects
                // the resource property, so the text follows the SharePoint resource culture.
                this.pageTitle = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDPT);

                this.pageTitleInArea = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDPT);
                this.pageDescription = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDPD);

                strManageTimerJobsPageUrl = "ManageTimerJobs.aspx";

                // Handlers attached in code are lost between requests, so this runs on every load;
                // AutoPostBack makes a new choice post back at once so OnInit can load the
                // matching control.
                scheduleTypeList.SelectedIndexChanged += new EventHandler(this.ScheduleTypeList_SelectedIndexChanged);
                scheduleTypeList.AutoPostBack = true;
                saveJobButton.Visible = true;
               
                // A missing JobId yields 0 here, while a non-numeric one throws and lands in the
                // catch below, which shows the load error message.
                intJobId = Convert.ToInt32(Request.QueryString["JobId"]);
                Logger.Debug("JobID ; " + intJobId);

                //Here JobInfo datatable contains properties for corresponding for only product.
                ScheduledJobService objJobService = new ScheduledJobService();
                dtbJobDetails = objJobService.GetScheduledJobDetails(intJobId);

                // Without a job row SetJobEditUI is never called, so no product section is filled
                // and intProductId keeps its default.
                if (dtbJobDetails != null && dtbJobDetails.Rows.Count > 0)
                {
                    if (dtbJobDetails.Rows[0]["FileURL"] != null)
                    {
                        strFileUrl = dtbJobDetails.Rows[0]["FileURL"].ToString();
                        // The same value is reused as the item key for history entries written by
                        // the save, suspend and cancel handlers.
                        lblFileNameValue.Text = strFileUrl;
                    }

                    if (dtbJobDetails.Rows[0]["ProductId"] != null)
                    {
                        intProductId = Convert.ToInt32(dtbJobDetails.Rows[0]["ProductId"].ToString());
                    }

                    if (dtbJobDetails.Rows[0]["TriggerType"] != null)
                    {
                        // The stored number is cast to the enum, so the enum order must match both
                        // the stored values and the list indexes that are later cast to it.
                        jobTriggerType = (TriggerType)Convert.ToInt32(dtbJobDetails.Rows[0]["TriggerType"].ToString());
                    }
                    
                    // The controls are filled from the stored job only on the first request; on
                    // postback they keep what the user entered.
                    if (!Page.IsPostBack)
                    {
                        SetJobEditUI();
                    }
                    else if (scheduleControl == null)
                    {
                        //During postback this part loads the control only when OnInit did not, so the
                        //control that received the posted data is kept.
                        scheduleControl = (SPScheduleControl)this.LoadControl("ScheduleControls/" + scheduleTypeList.SelectedValue + "Control.ascx");

                        this.schedulePanel.Controls.Clear();
                        this.schedulePanel.Controls.Add(this.scheduleControl);
                    }
                }

                string strConfirmCancelJobMsg = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDM_ConfirmCancelJob);
                // Returning the confirm result lets the browser skip the postback when the user
                // declines; the localized message sits inside a single-quoted JavaScript string.
                deleteJobButton.Attributes["onclick"] = "return confirm(' " + strConfirmCancelJobMsg + " ')";

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // Any load failure is shown to the user with the exception message appended to the
                // localized error text.
                this.lblMessage.CssClass = "ms-error";
                this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDM_ErrorWhileLoadingJob) + ex.Message.ToString();
            }
        }

        /// <summary>
        /// Called when user selects a new schedule type clicking the radio button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        protected void ScheduleTypeList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs during postback event handling, after OnLoad; it only sets the view state flag
            // of the control already loaded for this request.
            scheduleControl.EnableViewState = false;
        }

        /// <summary>
        /// This method updates based on timer job schedule.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void SaveJobButton_OnClick(Object sender, EventArgs e)
        {
            Logger.Debug("Entering...");

            // Stops when any validator on the page has failed, leaving the validators' own
            // messages on screen.
            if (!this.Page.IsValid)
                return;

            try
            {
                bool blnUpdated = false;

                DateTime executionTime;
                string strCronString = string.Empty;
                string strUTCOffsetForUser = string.Empty;

                // ValidateDate writes its own error into lblMessage when it fails, so this method
                // then saves nothing and adds no message.
                if (ValidateDate())
                {
                    Logger.Debug("Date Validated");

                    ScheduledJobService objJobService = new ScheduledJobService();

                    // The type comes from the current selection, not from the stored job; the
                    // index is cast straight to TriggerType, so the list order must match the enum
                    // order.
                    jobTriggerType = intProductId == (int)ProductId.Query ? ((TriggerType)ddlPerformTask.SelectedIndex) : (TriggerType)scheduleTypeList.SelectedIndex;

                    // This default stays only when no branch below assigns a time, for example a
                    // recurring job whose product is neither query nor central admin.
                    executionTime = new DateTime();

                    Logger.Debug("jobTriggerType is : " + jobTriggerType);

                    // Once schedules of every product go through GetOnceExecutionTime, which
                    // already returns UTC, and they store an empty cron string.
                    if (jobTriggerType == TriggerType.Once)
                    {
                        Logger.Debug("Trigger type is once.");
                        executionTime = GetOnceExecutionTime();
                        
                    }
                    else if (intProductId == (int)ProductId.Query)
                    {
                        Logger.Debug("Editing is for QUERY.");
                        int selectedDayOfMonth = 0;
                        if (rdoDayOfMonth.Checked)
                        {
                            Logger.Debug("rdoDayOfMonth is checked.");
                            // The day must parse and lie between 1 and 31; it is checked here
                            // before CreateCronString, which calls Convert.ToInt32 on the same
                            // text. A value of 31 passes for every month, since no month length is
                            // checked in this method.
                            if (string.IsNullOrEmpty(txtDayofMonth.Text) || !int.TryParse(txtDayofMonth.Text, out selectedDayOfMonth)
                                || Convert.ToInt32(txtDayofMonth.Text) <= 0 || Convert.ToInt32(txtDayofMonth.Text) > 31)
                            {
                                Logger.Debug("Invalid Date.");
                                this.lblMessage.CssClass = "ms-error";
                                this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDM_DayNotInRange);
                               
                                return;
                            }
                        }

                        QueryScheduling objQueryScheduling = new QueryScheduling();
                        // Daily gives '* * ?', weekly '? * ' plus a day name, monthly either 'N *
                        // ?' or '? * D#W' or '? * DL'.
                        strCronString = CreateCronString(jobTriggerType);
                        // The offset is the user's local time minus UTC, using the user's regional
                        // time zone when one is set and the site's otherwise; for a zone at
                        // UTC+5:30 the difference is about 05:30:00.
                        TimeSpan tsUTCOffsetForUser = (Web.CurrentUser.RegionalSettings == null) ?
                            Web.RegionalSettings.TimeZone.UTCToLocalTime(DateTime.UtcNow) - DateTime.UtcNow :
                            Web.CurrentUser.RegionalSettings.TimeZone.UTCToLocalTime(DateTime.UtcNow) - DateTime.UtcNow;

                        tsUTCOffsetForUser = CommonFunctions.RoundOffTimeSpan(tsUTCOffsetForUser);
                        // The two DateTime.UtcNow readings differ by a few ticks, which is why the
                        // value is rounded first; it is then stored as a TimeSpan string such as
                        // 05:30:00.
                        strUTCOffsetForUser = tsUTCOffsetForUser.ToString();

                        // Date and time come from separate controls and are joined here;
                        // milliseconds are dropped.
                        DateTime selectedTime = new DateTime(dtQsRunDateOnly.SelectedDate.Year,
                                                             dtQsRunDateOnly.SelectedDate.Month,
                                                             dtQsRunDateOnly.SelectedDate.Day,
                                                             dtQsRunTimeOnly.SelectedDate.Hour,
                                                             dtQsRunTimeOnly.SelectedDate.Minute,
                                                             dtQsRunTimeOnly.SelectedDate.Second);

                        // The user's local choice is converted to UTC before the next run is
                        // worked out from the cron string and the offset.
                        executionTime = objQueryScheduling.SetNextExecutionTime(SPCommonFunctions.GetUTCDateTimeForUser(selectedTime), strCronString, strUTCOffsetForUser);

                    }
                    else if (intProductId == (int)ProductId.CentralAdmin)
                    {
                        // The control's SPSchedule is stored as a string, which SetCentralJobUI
                        // reads back with SPSchedule.FromString on the next visit.
                        if(scheduleTypeList.SelectedIndex != 0)
                        strCronString = scheduleControl.Schedule.ToString();
                        // The next occurrence is found from the user's current local time and then
                        // converted to UTC for storage, as for once jobs.
                        executionTime = scheduleControl.Schedule.NextOccurrence(SPCommonFunctions.GetCurrentDateTimeForUser());
                        executionTime = SPCommonFunctions.GetUTCDateTimeForUser(executionTime);
                    }

                    // The stored JobInfo is passed back unchanged, so only the schedule fields of
                    // the job change.
                    blnUpdated = objJobService.SaveJobInfo(intJobId, executionTime, (int)jobTriggerType, strCronString, strUTCOffsetForUser, dtbJobDetails.Rows[0]["JobInfo"].ToString());
                     Logger.Debug("blnUpdated : " + blnUpdated);

                    // The history entry is written only after the service reports a successful
                    // save; a false result just shows the saving error.
                    if (blnUpdated)
                    {
                        AutoPost objPost = new AutoPost();
                        objPost.InsertHistoryLog(strFileUrl, "Schedule Changed", Web.CurrentUser.LoginName, Web.Url, dtbJobDetails.Rows[0]["CreatedBy"].ToString(), dtbJobDetails.Rows[0]["ReviewedBy"].ToString(), intProductId);
                        this.lblMessage.CssClass = "ms-successcolor";

                        this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDM_JobSavedSuccess);
                    }
                    else
                    {
                        this.lblMessage.CssClass = "ms-error";
                        this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDM_JobSavingError);
                        
                    }
                    // Removes the client-side DateValidation check that SetJobEditUI may attach to
                    // the suspend button for a past transaction date.
                    suspendButton.Attributes.Remove("onclick");
                   
                }

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                this.lblMessage.CssClass = "ms-error";
                this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDM_JobSavingError) + ex.Message.ToString();
            }
        }

        /// <summary>
        /// In this function we show the schedule panels matching the perform a task selection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        protected void DdlPerformTask_SelectedIndexChanged(Object sender, EventArgs e)
        {
            // The time is reset to now on every change of type, so a previously loaded time is
            // lost as soon as the user picks another schedule type.
            dtQsRunTimeOnly.SelectedDate = SPCommonFunctions.GetCurrentDateTimeForUser();
            // Index 1 (daily) hides all three panels and leaves only the time control; index 3
            // (monthly) opens with the day-of-month option selected.
            switch (ddlPerformTask.SelectedIndex)
            {
                case 0:
                    pnlScheduleOnce.Visible = true;
                    dtQsRunDateOnly.SelectedDate = SPCommonFunctions.GetCurrentDateTimeForUser();
                    pnlWeekly.Visible = false;
                    pnlMonthly.Visible = false;
                    break;
                case 1:
                    pnlScheduleOnce.Visible = false;
                    pnlWeekly.Visible = false;
                    pnlMonthly.Visible = false;
                    break;
                case 2:
                    pnlWeekly.Visible = true;
                    pnlScheduleOnce.Visible = false;
                    pnlMonthly.Visible = false;
                    break;
                case 3:
                    pnlMonthly.Visible = true;
                    pnlScheduleOnce.Visible = false;
                    rdoDayOfMonth.Checked = true;
                    pnlWeekly.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// This method suspend or resume the job based on users' choice.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void SuspendResumeButton_OnClick(Object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");

                AutoPost objHistory = new AutoPost();
                ScheduledJobService objJobService = new ScheduledJobService();

                // The decision rests on the caption set by SetJobEditUI on the first request or by
                // the last click of this button.
                if (suspendButton.Text == SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_suspendJob))
                {
                    Logger.Debug("Suspending the job.");
                    // Passing false disables the job; the resume branch below passes true to
                    // enable it again.
                    objJobService.ResumeOrSuspendJob(intJobId, false);
                    
                    Logger.Debug("Job Suspended.");
                    suspendButton.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_resumeJob);
                    Logger.Debug("Text Changed.");
                    this.lblMessage.CssClass = "ms-successcolor";
                    this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDM_JobSuspendSuccess);
                    // The job row is read again here to get the user and product fields recorded
                    // with the history entry.
                    DataTable dtbAutoPostDetails = objJobService.GetScheduledJobDetails(intJobId);
                    objHistory.InsertHistoryLog(strFileUrl, "Suspended", Web.CurrentUser.LoginName, Web.Url, dtbAutoPostDetails.Rows[0]["CreatedBy"].ToString(), dtbAutoPostDetails.Rows[0]["ReviewedBy"].ToString(), Convert.ToInt32(dtbAutoPostDetails.Rows[0]["ProductId"].ToString()));
                    Logger.Debug("History log inserted successfully.");
                }
                else
                {
                    Logger.Debug("Resuming the job.");

                    DataTable dtbTimerJob = objJobService.GetScheduledJobDetails(intJobId);
                    // Only recurring query jobs, whose stored trigger type is above zero, have
                    // their next run moved forward before resuming.
                    if ((Convert.ToInt32(dtbTimerJob.Rows[0]["ProductId"].ToString()) == (int)ProductId.Query) && (Convert.ToInt32(dtbTimerJob.Rows[0]["TriggerType"].ToString()) > 0))
                    {
                       
                            Logger.Debug("Query Reccurring type job.");
                            QueryScheduling objQueryScheduling = new QueryScheduling();

                            // The stored ExecutionTime is compared with UtcNow, so it is treated
                            // as a UTC value.
                            if (DateTime.Parse(dtbTimerJob.Rows[0]["ExecutionTime"].ToString()) < DateTime.UtcNow)
                            {
                                Logger.Debug("execution time is elapsed.");
                                // When Recurrence is above zero the resume stops here: the job
                                // stays suspended, the error is shown and no history entry is
                                // written.
                                if (Convert.ToInt32(dtbTimerJob.Rows[0]["Recurrence"].ToString()) > 0)
                                {
                                    Logger.Debug("previously failed job.");
                                    this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDM_JobSuspendAfterValidationFail);
                                    this.lblMessage.CssClass = "ms-error";
                                    return;
                                }
                                TimeSpan tsOffsetForUser = (Web.CurrentUser.RegionalSettings == null) ? Web.RegionalSettings.TimeZone.UTCToLocalTime(DateTime.UtcNow) - DateTime.UtcNow : Web.CurrentUser.RegionalSettings.TimeZone.UTCToLocalTime(DateTime.UtcNow) - DateTime.UtcNow;
                                tsOffsetForUser = CommonFunctions.RoundOffTimeSpan(tsOffsetForUser);
                                Logger.Debug("Utc offset for the user : " + tsOffsetForUser.ToString());
                                // The next run is computed from the elapsed stored time, the
                                // stored cron string and the user's offset, and it is saved before
                                // the job is enabled again.
                                DateTime dtNextExecutionTime = objQueryScheduling.SetNextExecutionTime(DateTime.Parse(dtbTimerJob.Rows[0]["ExecutionTime"].ToString()), dtbTimerJob.Rows[0]["CronString"].ToString(), tsOffsetForUser.ToString());
                                objJobService.SaveExectionDateTime(intJobId, dtNextExecutionTime);
                                Logger.Debug("Next execution time updated.");
                            }
                    }
                    objJobService.ResumeOrSuspendJob(intJobId, true);
                    Logger.Debug("Job resumed successfully.");
                    suspendButton.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_suspendJob);
                    this.lblMessage.CssClass = "ms-successcolor";
                    this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDM_JobResumeSuccess);
                    Logger.Debug("Button text changed to resume.");
                    // The history entry uses the row read before resuming, which carries the
                    // creator, reviewer and product of the job.
                    objHistory.InsertHistoryLog(strFileUrl, "Resumed", Web.CurrentUser.LoginName, Web.Url, dtbTimerJob.Rows[0]["CreatedBy"].ToString(), dtbTimerJob.Rows[0]["ReviewedBy"].ToString(), Convert.ToInt32(dtbTimerJob.Rows[0]["ProductId"].ToString()));
                    Logger.Debug("History log insertes successfully.");
                }
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                this.lblMessage.CssClass = "ms-error";
                this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_JobNotResumed) + ex.Message.ToString();
            }
        }

        /// <summary>
        /// This method delete the timerjob and navigates to manage job page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DeleteJobButton_OnClick(Object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                bool blnJobDeleted = false;
                Logger.Debug("Entering...");

                ScheduledJobService objJobService = new ScheduledJobService();

                DataTable dtbTimerJob = objJobService.GetScheduledJobDetails(intJobId);
                // A missing job raises an exception carrying the localized not-found text, which
                // the catch below shows with the not-deleted message.
                if (dtbTimerJob != null && dtbTimerJob.Rows.Count > 0)
                {
                    Logger.Debug("Job found for given job id.");
                    blnJobDeleted = objJobService.DeleteJob(intJobId);

                    Logger.Debug("Job Deleted : " + blnJobDeleted);
                }
                else
                {
                    throw new Exception(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDM_JobNotFound));
                }

                // When DeleteJob returns false, no history entry, email or item update happens,
                // but navigation below still runs.
                if (blnJobDeleted)
                {
                    Logger.Debug("Job deleted true");

                    AutoPost objHistory = new AutoPost();
                    objHistory.InsertHistoryLog(strFileUrl, "Cancelled", Web.CurrentUser.LoginName, Web.Url, dtbTimerJob.Rows[0]["CreatedBy"].ToString(), dtbTimerJob.Rows[0]["ReviewedBy"].ToString(), intProductId);
                    Logger.Debug("Logged in timer job history.");

                    // For products other than central admin, spaces in the file URL are written as
                    // %20 before it goes into the email.
                    string strFileNameInURL = intProductId == (int)ProductId.CentralAdmin ? dtbTimerJob.Rows[0]["FileURL"].ToString() : dtbTimerJob.Rows[0]["FileURL"].ToString().Replace(" ", "%20");
                    SendJobDeletedEmail(dtbTimerJob.Rows[0]["SiteURL"].ToString(), strFileNameInURL, dtbTimerJob.Rows[0]["Runner"].ToString());
                    // Transaction jobs also get their list item marked as cancelled and their
                    // review task completed through AutoPost.
                    if (Convert.ToInt32(dtbTimerJob.Rows[0]["ProductId"].ToString()) == (int)ProductId.Transaction)
                    {
                        UpdateItemStatus(dtbTimerJob.Rows[0]["FileURL"].ToString());
                        objHistory.SPDataReviewRunTaskComplete(dtbTimerJob.Rows[0]["SiteURL"].ToString(), dtbTimerJob.Rows[0]["FileURL"].ToString(), Convert.ToBoolean(dtbTimerJob.Rows[0]["OutOfBoxWorkflow"].ToString()));
                    }

                    this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDM_JobDeleteSuccess);
                    this.lblMessage.CssClass = "ms-successcolor";
                }
                Logger.Debug("Exiting...");
                // Reached whether or not DeleteJob returned true; only an exception before this
                // point keeps the user on the page with an error.
                CommonFunctions.NavigateToPage(Request.RawUrl, "ManageTimerJobs.aspx", Response, Server);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_JobNotDeleted) + ex.Message.ToString();
                this.lblMessage.CssClass = "ms-error";
                
            }
        }

        #endregion Page Events

        #region Private Functions

        /// <summary>
        /// This method will fetch execution time when timer type is "once"
        /// </summary>
        /// <returns></returns>
        private DateTime GetOnceExecutionTime()
        {
            // Stays at its default for any product id not listed below, and that default is still
            // passed through the UTC conversion at the end.
            DateTime executionTime = new DateTime();
           
            switch (intProductId)
            {
                case (int)ProductId.Transaction:
                    executionTime = dtTxRunDateTime.SelectedDate;
                    break;
                case (int)ProductId.Query:

                    // Takes the date from one control and the hour, minute and second from the
                    // other; a date of 5 March with a time of 14:30:00 gives 5 March at 14:30:00.
                    DateTime selectedDate = dtQsRunDateOnly.SelectedDate;
                    executionTime = new DateTime(selectedDate.Year, dtQsRunDateOnly.SelectedDate.Month, dtQsRunDateOnly.SelectedDate.Day, 
                                                    dtQsRunTimeOnly.SelectedDate.Hour, dtQsRunTimeOnly.SelectedDate.Minute, dtQsRunTimeOnly.SelectedDate.Second);

                    break;
                case (int)ProductId.CentralAdmin: //Central Admin service

                    // For central admin the once time is the next occurrence of the control's
                    // schedule after the user's current local time.
                    executionTime = scheduleControl.Schedule.NextOccurrence(SPCommonFunctions.GetCurrentDateTimeForUser());

                    break;
                case 1002:
                    break;
            }
            // Every branch produces user-local time, so the single conversion to UTC happens here.
            return SPCommonFunctions.GetUTCDateTimeForUser(executionTime);
        }

        /// <summary>
        /// This method returns crons string based on options. This string has to be passed to Timer jobservice class
        /// for updating schedule.
        /// </summary>
        /// <param name="objTypeOfTrigger"></param>
        /// <returns></returns>
        private string CreateCronString(TriggerType objTypeOfTrigger)
        {
            string strCronString = string.Empty;
            int dayOfMonth = 0;
            DaysOfTheWeek selctedDayOfTheWeek;
            // The result has three space-separated fields: the first holds a day of month, the
            // third a day of week, the middle is always '*', and '?' marks whichever day field is
            // unused.
            switch (objTypeOfTrigger)
            {
                case TriggerType.Once:
                    strCronString = String.Empty;
                    break;
                case TriggerType.Daily:
                    strCronString = "* * ?";
                    break;
                case TriggerType.Weekly:
                    selctedDayOfTheWeek = CommonFunctions.GetWeekDayOfMonth(ddlWeeklyWeekDays.SelectedIndex);
                    // The day is stored as text from ConvertToStringFromDaysOfWeek, which
                    // SetQueryJobUI maps back to a list index through ConvertToIntFromDaysOfWeek.
                    strCronString = "? * " + CommonFunctions.ConvertToStringFromDaysOfWeek(selctedDayOfTheWeek);

                    break;
                case TriggerType.Monthly:
                    selctedDayOfTheWeek = CommonFunctions.GetWeekDayOfMonth(ddlMonthlyDaysOfWeek.SelectedIndex);
                    // Day-of-month form: a typed 15 gives '15 * ?'.
                    if (rdoDayOfMonth.Checked && Convert.ToInt32(txtDayofMonth.Text) > 0 && Convert.ToInt32(txtDayofMonth.Text) <= 31)
                    {
                        dayOfMonth = Convert.ToInt32(txtDayofMonth.Text);
                        strCronString = dayOfMonth + " * ?";
                    }
                    // Weekday-in-week form uses a weekday number: indexes 0 to 3 add '#1' to '#4'
                    // and index 4 adds 'L', so a weekday number of 3 gives '? * 3#2' for the
                    // second week or '? * 3L' for the last. When neither option is checked the
                    // result stays empty.
                    if (rdoFirstLast.Checked)
                    {
                        if (ddlWeekOfMonth.SelectedIndex != 4)
                        {
                            strCronString = "? * " + CommonFunctions.ConvertToIntFromDaysOfWeek(selctedDayOfTheWeek) + "#" + (ddlWeekOfMonth.SelectedIndex + 1).ToString();
                        }
                        else
                        {
                            strCronString = "? * " + CommonFunctions.ConvertToIntFromDaysOfWeek(selctedDayOfTheWeek) + "L";
                        }
                    }
                    break;
            }
            return strCronString;
        }
        /// <summary>
        /// This function does thevconversion from days of week to int.
        /// </summary>
        /// <param name="strDayOfWeek"></param>
        /// <returns></returns>
        private int ConvertToIntFromDaysOfWeek(string strDayOfWeek)
        {
            // Maps a three-letter day name to a zero-based list index with Monday as 0, matching
            // the order in which BindWeekDaysDropDown adds the days; any other text gives 0, which
            // selects Monday.
            int intSelectedDay = 0;
            string weekDay = strDayOfWeek;
            switch (weekDay)
            {
                case "MON":
                    intSelectedDay = 0;
                    break;
                case "TUE":
                    intSelectedDay = 1;
                    break;
                case "WED":
                    intSelectedDay = 2;
                    break;
                case "THU":
                    intSelectedDay = 3;
                    break;
                case "FRI":
                    intSelectedDay = 4;
                    break;
                case "SAT":
                    intSelectedDay = 5;
                    break;
                case "SUN":
                    intSelectedDay = 6;
                    break;
                default:
                    break;
            }
            return intSelectedDay;
        }
        /// <summary>
        /// This method sets UI based on timer job schedule.
        /// </summary>
        private void SetJobEditUI()
        {
            Roles objRoles = new Roles();

            // Only site admins of this product may change the job; other users see it with all
            // three action buttons disabled.
            bool IsAdminLogged = objRoles.CheckralneDorSiteAdmin(Web);

            //To check whether the timer job current status is Active
            bool blnJobStatus = true;

            // The caption set from the IsEnabled column is the state that
            // SuspendResumeButton_OnClick reads back on the next click.
            if (Convert.ToBoolean(dtbJobDetails.Rows[0]["IsEnabled"].ToString()))
            {
                suspendButton.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_suspendJob);
            }
            else
            {
                suspendButton.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_resumeJob);
            }

            switch (intProductId)
            {
                case (int)ProductId.Transaction:
                    transactionDiv.Visible = true;

                    if (dtbJobDetails.Rows[0]["ExecutionTime"] != null)
                    {
                        // The stored time is UTC and is shown in the user's local time.
                        dtTxRunDateTime.SelectedDate = SPCommonFunctions.GetUserDateTimeFromUTC(DateTime.Parse(dtbJobDetails.Rows[0]["ExecutionTime"].ToString()));
                    }

                    // When the stored run time has already passed, clicking suspend or resume
                    // first runs the client-side DateValidation function, whose return value can
                    // cancel the postback.
                    if (dtTxRunDateTime.SelectedDate < SPCommonFunctions.GetCurrentDateTimeForUser())
                    {
                        suspendButton.Attributes.Add("onclick", "javascript:return DateValidation()");
                    }

                    break;
                case (int)ProductId.Query:
                    // The week and day lists must be filled before SetQueryJobUI sets their
                    // selected indexes, and this only happens on the first request.
                    queryDiv.Visible = true;

                    //Fill Day Of Week Control
                    BindWeekDaysDropDown(0, ref ddlMonthlyDaysOfWeek);
                    BindWeekDaysDropDown(0, ref ddlWeeklyWeekDays);
                    BindWeekOfMonthDropDown(0);
                    SetQueryJobUI(); // second half of this function set the selected one from joblistitem
                    break;
                case (int)ProductId.CentralAdmin:

                    centralDiv.Visible = true;
                    SetCentralJobUI();
                    break;
                case 1002:
                    break;
            }

            // The buttons are also disabled when StatusID is anything other than 1, whatever the
            // user's role.
            if (dtbJobDetails != null && dtbJobDetails.Rows.Count > 0)
            {
                int i = Convert.ToInt32(dtbJobDetails.Rows[0]["StatusID"]);
                if (i != 1)
                {
                    blnJobStatus = false;
                }
            }

            if (!IsAdminLogged || !blnJobStatus)
            {
                saveJobButton.Enabled = false;
                suspendButton.Enabled = false;
                deleteJobButton.Enabled = false;
            }
        }
        /// <summary>
        /// This method sets central job ui based on timer job schedule.
        /// </summary>
        private void SetCentralJobUI()
        {
            string cronString;
            int actionType;

         
            // The stored trigger value is used as the list index, and the item value at that index
            // then names the control file to load.
            scheduleTypeList.SelectedIndex = (int)jobTriggerType;
            // A new control replaces the one OnInit loaded, because OnInit chose from the list's
            // selection before the stored type was applied.
            this.scheduleControl = (SPScheduleControl)this.LoadControl("ScheduleControls/" + scheduleTypeList.SelectedValue + "Control.ascx");
            

            cronString = dtbJobDetails.Rows[0]["CronString"].ToString();
            // JobInfo holds XML whose first table is read as key/value pairs; its Action entry
            // must be present and numeric or this throws.
            DataSet ds = CommonFunctions.XmlString2DataSet(dtbJobDetails.Rows[0]["JobInfo"].ToString());
            Hashtable ht = CommonFunctions.GetHashTableFromKeyPairDatatable(ds.Tables[0]);
            actionType = Convert.ToInt32(ht["Action"].ToString());

            if (jobTriggerType == TriggerType.Once)
            {
               // A once job is shown from its stored UTC execution time converted to user time;
               // recurring jobs are rebuilt from the stored SPSchedule string.
               SPOneTimeSchedule objsch = new SPOneTimeSchedule(SPCommonFunctions.GetUserDateTimeFromUTC(DateTime.Parse(dtbJobDetails.Rows[0]["ExecutionTime"].ToString())));
                scheduleControl.Schedule = objsch;
            }
            else
            {
                scheduleControl.Schedule = SPSchedule.FromString(cronString);
            }
           
            
            // The panel is cleared so that only the newly loaded control, with its Schedule
            // already set, is rendered.
            schedulePanel.Controls.Clear();
            this.schedulePanel.Controls.Add(this.scheduleControl);

            // For action type 2 only the first schedule option stays selectable.
            if (actionType == 2)
            {
                scheduleTypeList.Items[0].Enabled = true;
                scheduleTypeList.Items[1].Enabled = false;
                scheduleTypeList.Items[2].Enabled = false;
                scheduleTypeList.Items[3].Enabled = false;
                scheduleTypeList.Items[4].Enabled = false;
            }
           
        }
        /// <summary>
        /// This method sets query job ui based on timer job schedule.
        /// </summary>
        private void SetQueryJobUI()
        {
            // The list index equals the trigger value, so the list opens on the job's stored
            // schedule type.
            BindPerformTaskDropDown((int)jobTriggerType);

            // The time control shows the stored execution time in user time for every type; the
            // date control is filled only for once jobs.
            dtQsRunTimeOnly.SelectedDate = SPCommonFunctions.GetUserDateTimeFromUTC(DateTime.Parse(dtbJobDetails.Rows[0]["ExecutionTime"].ToString()));

            string cronString = dtbJobDetails.Rows[0]["CronString"].ToString();
            // Splitting on single spaces gives three parts for stored schedules; an empty once
            // string gives a single empty part, which the Once case never reads.
            string[] timerInfo = cronString.Trim().Split(' ');
            switch (jobTriggerType)
            {
                case TriggerType.Once:
                    dtQsRunDateOnly.SelectedDate = SPCommonFunctions.GetUserDateTimeFromUTC(DateTime.Parse(dtbJobDetails.Rows[0]["ExecutionTime"].ToString()));
                    pnlScheduleOnce.Visible = true;
                    break;
                case TriggerType.Weekly:
                    // For weekly jobs the third part is the day name, so 'WED' selects index 2.
                    ddlWeeklyWeekDays.SelectedIndex = ConvertToIntFromDaysOfWeek(timerInfo[2].ToString());
                    pnlWeekly.Visible = true;
                    break;
                case TriggerType.Monthly:
                    // A '?' in the third part means a day-of-month schedule, so '15 * ?' puts 15
                    // into the text box.
                    if (timerInfo[2] == "?")
                    {
                        rdoDayOfMonth.Checked = true;
                        txtDayofMonth.Text = timerInfo[0].ToString();
                    }
                    else if (timerInfo[0] == "?")
                    {
                        rdoFirstLast.Checked = true;
                        // The first character of the third part is read as the weekday number,
                        // shifted by 5 and wrapped at 7 to get the list index: '1#2' gives 6 and
                        // '3L' gives 8 - 7 = 1.
                        int selIndex = Convert.ToInt32(timerInfo[2].Substring(0, 1)) + 5;
                        if (selIndex >= 7)
                        {
                            selIndex = selIndex - 7;
                        }
                        ddlMonthlyDaysOfWeek.SelectedIndex = selIndex;
                        string weekOfMonth = timerInfo[2].ToString();
                        // An 'L' ending selects the last-week item at index 4; otherwise the digit
                        // after '#' minus one is used, so '#3' selects index 2.
                        if (weekOfMonth.EndsWith("L"))
                        {
                            ddlWeekOfMonth.SelectedIndex = 4;
                        }
                        else
                        {
                            weekOfMonth = weekOfMonth.Substring(weekOfMonth.Length - 1);
                            ddlWeekOfMonth.SelectedIndex = Convert.ToInt32(weekOfMonth) - 1;
                        }
                    }
                    pnlMonthly.Visible = true;
                    break;
            }
        }
        /// <summary>
        /// To bind the perform task drop down with the localized schedule types.
        /// </summary>
        /// <param name="intTriggerType"></param>
        private void BindPerformTaskDropDown(int intTriggerType)
        {
            // Insert positions fix the order Once, Daily, Weekly, Monthly, which must match the
            // TriggerType values because the index is cast to and from that enum.
            ddlPerformTask.Items.Insert(0, SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_Once));
            ddlPerformTask.Items.Insert(1, SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_Daily));
            ddlPerformTask.Items.Insert(2, SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_Weekly));
            ddlPerformTask.Items.Insert(3, SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_Monthly));
            ddlPerformTask.SelectedIndex = intTriggerType;
        }
        /// <summary>
        /// To bind drop down with corressponding weeks based on culture.
        /// </summary>
        /// <param name="intSelectedDay"></param>
        private void BindWeekOfMonthDropDown(int intSelectedDay)
        {
            // The list ends with five items, and index 4, the last week, is the one
            // CreateCronString and SetQueryJobUI treat as the 'L' suffix.
            ddlWeekOfMonth.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_First), "0"));
            ddlWeekOfMonth.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_Second), "1"));
            ddlWeekOfMonth.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_Third), "2"));
            ddlWeekOfMonth.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_Fourth), "3"));
            ddlWeekOfMonth.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.JobEdit_IDC_Last), "4"));
        }
        /// <summary>
        /// To bind drop down with corresponding days of week based on culture.
        /// </summary>
        /// <param name="intSelectedDay"></param>
        /// <param name="ddlDropDownToBind"></param>
        private void BindWeekDaysDropDown(int intSelectedDay, ref DropDownList ddlDropDownToBind)
        {
            // Days are added Monday through Sunday with the DaysOfTheWeek values as item values;
            // CreateCronString and SetQueryJobUI work with the index order rather than these
            // values.
            ddlDropDownToBind.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerPolicy_IDC_Monday), ((int)DaysOfTheWeek.Monday).ToString()));
            ddlDropDownToBind.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerPolicy_IDC_Tuesday), ((int)DaysOfTheWeek.Tuesday).ToString()));
            ddlDropDownToBind.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerPolicy_IDC_Wednesday), ((int)DaysOfTheWeek.Wednesday).ToString()));
            ddlDropDownToBind.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerPolicy_IDC_Thursday), ((int)DaysOfTheWeek.Thursday).ToString()));
            ddlDropDownToBind.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerPolicy_IDC_Friday), ((int)DaysOfTheWeek.Friday).ToString()));
            ddlDropDownToBind.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerPolicy_IDC_Saturday), ((int)DaysOfTheWeek.Saturday).ToString()));
            ddlDropDownToBind.Items.Add(new ListItem(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerPolicy_IDC_Sunday), ((int)DaysOfTheWeek.Sunday).ToString()));
            ddlDropDownToBind.SelectedIndex = intSelectedDay;
        }
        /// <summary>
        /// This method validates whether execution date is past.
        /// </summary>
        /// <returns></returns>
        private bool ValidateDate()
        {
            Logger.Debug("Entering...");
            bool blnIsValid = false;
            try
            {

                // Sets the shared jobTriggerType field from the current selection in the same way
                // SaveJobButton_OnClick does.
                jobTriggerType = intProductId == (int)ProductId.Query ? ((TriggerType)ddlPerformTask.SelectedIndex) : (TriggerType)scheduleTypeList.SelectedIndex;

                if (jobTriggerType == TriggerType.Once)
                {
                    DateTime selectedTime = SPCommonFunctions.GetCurrentDateTimeForUser();
                    switch (intProductId)
                    {
                        case (int)ProductId.Transaction:
                            selectedTime = dtTxRunDateTime.SelectedDate;
                            break;
                        case (int)ProductId.Query:
                            DateTime selectedDate = dtQsRunDateOnly.SelectedDate;
                            selectedTime = new DateTime(selectedDate.Year, dtQsRunDateOnly.SelectedDate.Month, dtQsRunDateOnly.SelectedDate.Day, dtQsRunTimeOnly.SelectedDate.Hour, dtQsRunTimeOnly.SelectedDate.Minute, dtQsRunTimeOnly.SelectedDate.Second);
                            break;
                        case (int)ProductId.CentralAdmin: //Central Admin service
                            selectedTime = scheduleControl.Schedule.NextOccurrence((SPCommonFunctions.GetCurrentDateTimeForUser()));
                            break;
                        case 1002:
                            break;
                    }

                    // The comparison is made in the user's local time, before any conversion to
                    // UTC.
                    if (selectedTime < SPCommonFunctions.GetCurrentDateTimeForUser())
                    {
                        this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_PastDateTime);
                        this.lblMessage.CssClass = "ms-error";
                        blnIsValid = false;
                    }
                    else
                    {
                        blnIsValid = true;
                    }
                }
                else
                {
                    blnIsValid = true;
                }

            }
            catch
            {
                // Any exception while reading the controls or the schedule is reported as an
                // invalid date rather than thrown to the caller.
                blnIsValid = false;
                this.lblMessage.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_InvalidDateTime);
                this.lblMessage.CssClass = "ms-error";
            }
            Logger.Debug("Entering...");
            return blnIsValid;
        }
        /// <summary>
        /// Update the status in listitem
        /// </summary>
        /// <param name="pstrFileUrl"></param>
        private void UpdateItemStatus(string pstrFileUrl)
        {
            // Sets the item's Status field to 'Job cancelled' through SPCommonFunctions.UpdateItem
            // in the current web.
            Hashtable htbCustomFileProperties = new Hashtable();
            htbCustomFileProperties.Add("Status", "Job cancelled");
            SPCommonFunctions.UpdateItem(Web.Url, pstrFileUrl, htbCustomFileProperties, true);
        }
        /// <summary>
        /// Send the email
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrFileName"></param>
        /// <param name="pstrRunner"></param>
        private void SendJobDeletedEmail(string pstrSiteUrl, string pstrFileName, string pstrRunner)
        {
            try
            {
                SPUser objUserInfo;
                // SPSite and SPWeb are opened for the job's own site URL and disposed by the using
                // blocks when the mail has been sent.
                using (SPSite objSPSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objSPWeb = objSPSite.OpenWeb())
                    {
                        string strEmailBody = string.Empty;
                        string strSubject = string.Empty;

                        // The runner is resolved as a user of that site, and the email goes to
                        // that user's address.
                        objUserInfo = SPCommonFunctions.EnsureUser(pstrRunner, pstrSiteUrl);
                        SPUser currentUser = objSPWeb.CurrentUser;

                        // JobDeleted fills the body and subject through the ref parameters, using
                        // the site's locale; the deletion time is the server's local time as text.
                        Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.WorkFlowEmailBody.JobDeleted(pstrSiteUrl, pstrFileName, currentUser.LoginName, DateTime.Now.ToString(),
                                                                                                              ref strEmailBody, ref strSubject, objSPWeb.Locale.LCID);

                        SPUtility.SendEmail(objSPWeb, true, false, objUserInfo.Email, strEmailBody, strSubject);
                       
                    }
                }
            }
            catch (Exception ex) {
                
                // A mail failure does not undo the deletion; the catch only writes the exception
                // message into lblMessage.
                lblMessage.Text = ex.Message;
            }
        }
        #endregion Private Functions
    }
}
