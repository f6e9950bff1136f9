/*
 * Drives a SharePoint admin page that creates, edits and deletes a server access policy, along
 * with its server or server type, its access schedule and its users. OnLoad rejects callers who
 * fail the site role check and reads PolicyId from the query string, where 0 means create mode. On
 * first load it fills the lists and, when editing, loads the stored policy and its users.
 * BtnSave_Click and BtnUpdate_Click validate the form and the picked people, write the policy, its
 * server link and its schedule rows, add users, and return to PolicyList.aspx. The selected month
 * index and the 13-slot array of day bitmasks are shared by the month methods and kept across
 * postbacks through ViewState, restored in OnLoad and written back in OnPreRender.
 */
#region NameSpace Found
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using System.Globalization;
using Roles = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.Roles;
#endregion

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Server Policy
    /// </summary>
    public class ServerPolicy : CentralLayoutsPageBase
    {
        #region Declare Constants

        /// <summary>
        /// The localized hours text does two jobs: it names the single column of the table built by
        /// DdlBindHour, and FillTimeList uses it as DataTextField and DataValueField. All three
        /// uses read this one field, so the column name and the bound field name always match.
        /// </summary>
        private string mcstrHours = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDS_Hours);
        /// <summary>
        /// Same role as the hours text, but for the minute column built by DdlBindMinute and bound
        /// by FillTimeList. The lookup runs once per page instance, when the field initializers
        /// run.
        /// </summary>
        private string mcstrMinutes = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDS_Minutes);

        #endregion Declare Constants

        #region Page Controls
        //Page Control Start

        /// <summary>
        /// Page Control for selected day.
        /// </summary>
        protected Label lblSelectDay;
        /// <summary>
        /// Page control for time
        /// </summary>
        protected Label lblTimeFrom;
        /// <summary>
        /// Page control for time To
        /// </summary>
        protected Label lblTimeTo;
        /// <summary>
        /// Page control for Error
        /// </summary>
        protected Label lblError;
        /// <summary>
        /// Page control for Name
        /// </summary>
        protected Label lblName;
        /// <summary>
        /// Page control for Description
        /// </summary>
        protected Label lblDescription;
        /// <summary>
        /// Page control for Transactions per job
        /// </summary>
        protected Label lblTransactionPerJob;
        /// <summary>
        /// Page control for Server Type
        /// </summary>
        protected Label lblServerType;
        /// <summary>
        /// Page control for Allowed Transactions
        /// </summary>
        protected Label lblAllowTransactions;
        /// <summary>
        /// Page control for Disallowed Transactions
        /// </summary>
        protected Label lblDisallowTransactions;
        /// <summary>
        /// Page control for incorrect user message
        /// </summary>
        protected Label lblIncorrectUserIDMessagebox;
        /// <summary>
        /// Page control for Server Access
        /// </summary>
        protected Label lblServerAccess;
        /// <summary>
        /// Page control for Transactions per job.
        /// </summary>
        protected TextBox txtTransactionPerJob;
        /// <summary>
        /// Page control for Server Policy Description.
        /// </summary>
        protected TextBox txtDescription;
        /// <summary>
        /// Page control for User Name.
        /// </summary>
        protected TextBox txtUserName;
        /// <summary>
        /// Transactions Controls.
        /// </summary>
        protected TextBox txtAllowTransactions;
        /// <summary>
        /// Transactions Controls.
        /// </summary>
        protected TextBox txtDisallowTransactions;
        /// <summary>
        /// Image button to check Names.
        /// </summary>
        protected ImageButton imgButtonCheckNames;
        /// <summary>
        /// Dropdown control for server type.
        /// </summary>
        protected DropDownList ddlServerType;
        /// <summary>
        /// Panel control to allow SAP server access.
        /// </summary>
        protected Panel pnlServerAccess;
        /// <summary>
        /// Page controls to show the Time zones in dropdown.
        /// </summary>
        protected DropDownList ddlTimeZones;
        /// <summary>
        /// Page controls to show the time zones monthly in dropdown.
        /// </summary>
        protected DropDownList ddlTimeZonesMonthly;
        /// <summary>
        /// Page controls to enable Alldays checkbox control.
        /// </summary>
        protected CheckBox chkAllDays;
        /// <summary>
        /// time check controls available hour.
        /// </summary>
        protected DropDownList ddlAllDaysFromHour;
        /// <summary>
        /// time check controls available hour from minute.
        /// </summary>
        protected DropDownList ddlAllDaysFromMinute;
        /// <summary>
        /// time check controls available hour To.
        /// </summary>
        protected DropDownList ddlAllDaysToHour;
        /// <summary>
        /// time check controls available hour To minute.
        /// </summary>
        protected DropDownList ddlAllDaysToMinute;
        /// <summary>
        /// Allow access by days 
        /// </summary>
        protected CheckBox chkMonday;
        /// <summary>
        /// Monday Available from hour
        /// </summary>
        protected DropDownList ddlMondayFromHour;
        /// <summary>
        /// Monday Available from hour minute
        /// </summary>
        protected DropDownList ddlMondayFromMinute;
        /// <summary>
        /// Monday Available to hour
        /// </summary>
        protected DropDownList ddlMondayToHour;
        /// <summary>
        /// Monday Available to hour to minute
        /// </summary>
        protected DropDownList ddlMondayToMinute;
        /// <summary>
        /// Allow access by days
        /// </summary>
        protected CheckBox chkTuesday;
        /// <summary>
        /// Tuesday Available from hour
        /// </summary>
        protected DropDownList ddlTuesdayFromHour;
        /// <summary>
        /// Tuesday Available from hour minute
        /// </summary>
        protected DropDownList ddlTuesdayFromMinute;
        /// <summary>
        /// Tuesday Available to hour
        /// </summary>
        protected DropDownList ddlTuesdayToHour;
        /// <summary>
        /// Tuesday Available to hour to minute
        /// </summary>
        protected DropDownList ddlTuesdayToMinute;
        /// <summary>
        /// Allow access by days 
        /// </summary>
        protected CheckBox chkWednesday;
        /// <summary>
        /// Wednesday Available from hour
        /// </summary>
        protected DropDownList ddlWednesdayFromHour;
        /// <summary>
        /// Wednesday Available from hour minute
        /// </summary>
        protected DropDownList ddlWednesdayFromMinute;
        /// <summary>
        /// Wednesday Available to hour
        /// </summary>
        protected DropDownList ddlWednesdayToHour;
        /// <summary>
        /// Wednesday Available to hour to minute
        /// </summary>
        protected DropDownList ddlWednesdayToMinute;
        /// <summary>
        /// Allow access by days 
        /// </summary>
        protected CheckBox chkThursday;
        /// <summary>
        /// Thursday Available from hour
        /// </summary>
        protected DropDownList ddlThursdayFromHour;
        /// <summary>
        /// Thursday Available from hour minute
        /// </summary>
        protected DropDownList ddlThursdayFromMinute;
        /// <summary>
        /// Thursday Available to hour
        /// </summary>
        protected DropDownList ddlThursdayToHour;
        /// <summary>
        /// Thursday Available to hour to minute
        /// </summary>
        protected DropDownList ddlThursdayToMinute;
        /// <summary>
        /// Allow access by days 
        /// </summary>
        protected CheckBox chkFriday;
        /// <summary>
        /// Friday Available from hour
        /// </summary>
        protected DropDownList ddlFridayFromHour;
        /// <summary>
        /// Friday Available from hour minute
        /// </summary>
        protected DropDownList ddlFridayFromMinute;
        /// <summary>
        /// Friday Available to hour
        /// </summary>
        protected DropDownList ddlFridayToHour;
        /// <summary>
        /// Friday Available to hour to minute
        /// </summary>
        protected DropDownList ddlFridayToMinute;
        /// <summary>
        /// Allow access by days 
        /// </summary>
        protected CheckBox chkSaturday;
        /// <summary>
        /// Saturday Available from hour
        /// </summary>
        protected DropDownList ddlSaturdayFromHour;
        /// <summary>
        /// Saturday Available from hour minute
        /// </summary>
        protected DropDownList ddlSaturdayFromMinute;
        /// <summary>
        /// Saturday Available to hour
        /// </summary>
        protected DropDownList ddlSaturdayToHour;
        /// <summary>
        /// Saturday Available to hour to minute
        /// </summary>
        protected DropDownList ddlSaturdayToMinute;
        /// <summary>
        /// Allow access by days 
        /// </summary>
        protected CheckBox chkSunday;
        /// <summary>
        /// Sunday Available from hour
        /// </summary>
        protected DropDownList ddlSundayFromHour;
        /// <summary>
        /// Sunday Available from hour minute
        /// </summary>
        protected DropDownList ddlSundayFromMinute;
        /// <summary>
        /// Sunday Available to hour
        /// </summary>
        protected DropDownList ddlSundayToHour;
        /// <summary>
        /// Sunday Available to hour to minute
        /// </summary>
        protected DropDownList ddlSundayToMinute;
        /// <summary>
        /// Weekly Access
        /// </summary>
        protected RadioButton rdoWeeklyAccess;
        /// <summary>
        /// Standard Access
        /// </summary>
        protected RadioButton rdostandardAccess;
        /// <summary>
        /// Monthly Acess
        /// </summary>
        protected RadioButton rdoMonthlyAccess;
        /// <summary>
        /// Monthly listbox
        /// </summary>
        protected ListBox lstMonth;
        /// <summary>
        /// Days Checkboxlist
        /// </summary>
        protected CheckBoxList chklDays;
        /// <summary>
        /// Delete button
        /// </summary>
        protected Button btnDelete;
        /// <summary>
        /// Cancel Button
        /// </summary>
        protected Button btnCancel;
        /// <summary>
        /// Update Button
        /// </summary>
        protected Button btnUpdate;
        /// <summary>
        /// Adding as shuttle user
        /// </summary>
        protected Button btnAddasShuttleUser;
        /// <summary>
        /// Compare Transaction
        /// </summary>
        protected CompareValidator cmpvTransactionPerJob;
        /// <summary>
        /// Validation
        /// </summary>
        protected ValidationSummary vsServerPolicy;
        /// <summary>
        /// Regularexpression
        /// </summary>
        protected RegularExpressionValidator valRegExDescription;
        /// <summary>
        /// Valid regular express
        /// </summary>
        protected RegularExpressionValidator valRegExName;
        /// <summary>
        /// Whether name is entered or not.
        /// </summary>
        protected RequiredFieldValidator rfvName;
        /// <summary>
        /// Save Button
        /// </summary>
        protected Button btnSave;
        /// <summary>
        /// Lable for offline Transaction
        /// </summary>
        protected Label lblTransactionAccess;
        /// <summary>
        /// Text box for Name
        /// </summary>
        protected TextBox txtName;
        /// <summary>
        /// Monthly Access divs
        /// </summary>
        protected HtmlGenericControl divMonthlyAccess;
        /// <summary>
        /// Weekly Access divs
        /// </summary>
        protected HtmlGenericControl divWeeklyAccess;
        /// <summary>
        /// User and Group div
        /// </summary>
        protected HtmlGenericControl divAddUserOrGroup;
        /// <summary>
        /// Existing Users div
        /// </summary>
        protected HtmlGenericControl divExistingUser;
        /// <summary>
        /// Policy Users list
        /// </summary>
        protected ListBox lstPolicyUsers;
        /// <summary>
        /// People editor control
        /// </summary>
        protected PeopleEditor pplEditor;
        /// <summary>
        /// Label control for Warning message
        /// </summary>
        protected Label lblMessage;
        /// <summary>
        /// Variable to check if the picked user is a group
        /// </summary>
        protected bool blnIsGroup = false;
        /// <summary>
        /// Link button to delete the selected users
        /// </summary>
        protected LinkButton lbtnDeleteUser;
        /// <summary>
        /// Label for displaying removed user
        /// </summary>
        protected Label lblUserRemoved;
        //Page control end

        #endregion

        #region Private Member Variable

        //Variable to store ID of Selected Policy
        private int mintPolicyId;
        /// <summary>
        /// Variable to store month
        /// </summary>
        private int mintSelectedMonth = 0;
        /// <summary>
        /// Days Selected Months array
        /// </summary>
        private long[] malngDaysSelectedInMonths = new long[13];
        /// <summary>
        /// Variable to store days in each month
        /// </summary>
        private long mlngSelectedMonthDays;

        #endregion Private Member Variable

        #region Protected Methods

        //Page Load Event Handler
        /// <summary>
        /// Page load event of the page
        /// </summary>
        /// <param name="e">Event argument</param>
        protected override void OnLoad(EventArgs e)
        {
            // Load runs the role check first, then wires client script, then sets which schedule
            // section is visible, then binds and fills controls on first load only. Every step
            // runs inside a freshly opened SPSite and SPWeb pair.
            Logger.Debug("Page load started.");
            // On a postback, the month state saved by OnPreRender is restored before any event
            // handler runs. LstMonth_OnSelectedIndexChanged and Validate_input then work on the
            // user's earlier month selections, not on a zeroed array.
            if (IsPostBack)
            {
                // The key is absent on the first request and whenever the previous render did not
                // reach OnPreRender. In that case the field keeps its initial value of 0.
                if (ViewState["SelectedMonth"] != null)
                {
                    // The stored value is the boxed int written by OnPreRender, so a direct
                    // unboxing cast is enough here.
                    mintSelectedMonth = (int)ViewState["SelectedMonth"];
                }
                // When the array is restored, it replaces the empty 13-slot array that the field
                // initializer created.
                if (ViewState["DaysSelectedInMonths"] != null)
                {
                    malngDaysSelectedInMonths = (long[])ViewState["DaysSelectedInMonths"];
                }
            }
            // Declared outside the try block so that the finally block can clear it whether or not
            // the check succeeds.
            Roles objRalnedorRole = null;
            // A new SPSite and SPWeb are opened from the current web's URL rather than borrowed
            // from SPContext. The using blocks dispose both at the end of the load.
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oSPWebsite = site.OpenWeb())
                {
                    // Any exception in the rest of load is logged and swallowed by the matching
                    // catch. The page then renders with whatever state had been set before the
                    // failure.
                    try
                    {
                        string sSPSiteId = oSPWebsite.ID.ToString().ToUpper();

                        objRalnedorRole = new Roles();
                        // The Roles check decides whether this web's current user may use the
                        // page. If the check fails, Server.Transfer moves the request to the
                        // exception page, carrying the localized unauthorised message.
                        if (!objRalnedorRole.CheckralneDorSiteAdmin(oSPWebsite))
                        {
                            //Redirect to exception page
                            string sUnProtectedExcepMsg = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
                            // GetExceptionURL turns the message text into the address of the
                            // shared exception page that Server.Transfer moves to.
                            string sUnProtectedExcepMsgURL = CommonFunctions.GetExceptionURL(sUnProtectedExcepMsg);
                            Server.Transfer(sUnProtectedExcepMsgURL);
                        }

                        // A missing PolicyId converts to 0, which is treated as create mode. A
                        // value that is not numeric throws a FormatException, which the outer
                        // catch logs. This runs on every request, so handlers on postback see the
                        // same id.
                        mintPolicyId = Convert.ToInt32(Request.QueryString["PolicyId"]);

                        //Set Client Side Events
                        txtAllowTransactions.Attributes.Add("onkeyup", "javascript:Transactionvalid('" + txtAllowTransactions.ClientID + "')");
                        // The script receives the rendered ClientID, which can differ from the
                        // server-side control ID inside naming containers. That lets
                        // Transactionvalid find the right textbox on each key press.
                        txtDisallowTransactions.Attributes.Add("onkeyup", "javascript:Transactionvalid('" + txtDisallowTransactions.ClientID + "')");

                        //Disable pasting into Transactions
                        txtAllowTransactions.Attributes.Add("onBeforePaste", "javascript:DisablePaste()");
                        // The onBeforePaste handler calls DisablePaste on both transaction boxes,
                        // so their text is expected to arrive by typing that Transactionvalid can
                        // check.
                        txtDisallowTransactions.Attributes.Add("onBeforePaste", "javascript:DisablePaste()");

                        //Days selection list
                        chklDays.Attributes.Add("onclick", "javascript:return disableOtherMonths()");

                        //For show/hide days for AllDays
                        chkAllDays.Attributes.Add("onclick", "javascript:ShowHideDays()");

                        //For Enable/Disable actual date controls
                        rdostandardAccess.Attributes.Add("onclick", "javascript:EnableRelatedControl()");
                        // All three access radio buttons call the same EnableRelatedControl
                        // script, so the client can show the weekly or monthly section without a
                        // postback.
                        rdoWeeklyAccess.Attributes.Add("onclick", "javascript:EnableRelatedControl()");
                        rdoMonthlyAccess.Attributes.Add("onclick", "javascript:EnableRelatedControl()");

                        //To compare whether From date is later than To date
                        btnSave.Attributes.Add("onclick", "javascript:return CompareTime()");
                        // Save and Update both return the result of CompareTime. A false return
                        // cancels the postback, so the server handlers run only after the
                        // client-side time check passes.
                        btnUpdate.Attributes.Add("onclick", "javascript:return CompareTime()");

                        // The confirm text is a localized resource placed inside single quotes in
                        // the script. Pressing Cancel in the dialog returns false and stops the
                        // delete postback.
                        btnDelete.Attributes.Add("onclick", "javascript:return confirm('" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDS_ConfirmDeletion) + "')");
                        //Check whether user has selected an user to delete or not
                        lbtnDeleteUser.Attributes.Add("onclick", "javascript:return ChkUserPresence();");

                        #region Set Radio button state

                        //Set radio buttons
                        if (rdostandardAccess.Checked)
                        {
                            // This runs on every request because the style attribute is set on the
                            // server. On a postback, Checked holds the posted radio state, so the
                            // visible section follows the user's choice. If no radio is checked,
                            // neither div style is touched here.
                            divMonthlyAccess.Attributes["Style"] = "display: none";
                            divWeeklyAccess.Attributes["Style"] = "display: none";

                        }
                        else if (rdoWeeklyAccess.Checked)
                        {
                            // Weekly access shows only the day-of-week schedule block.
                            divMonthlyAccess.Attributes["Style"] = "display: none";
                            divWeeklyAccess.Attributes["Style"] = "display: block";
                        }
                        else if (rdoMonthlyAccess.Checked)
                        {
                            // Monthly access shows only the month and day block.
                            divMonthlyAccess.Attributes["Style"] = "display: block";
                            divWeeklyAccess.Attributes["Style"] = "display: none";
                        }

                        #endregion Set Radio button state

                        #region Bind Controls

                        //Load controls if this is not a callback
                        if (!IsPostBack)
                        {
                            // A failure while filling controls on first load is logged and sent to
                            // the exception page with the exception message, rather than falling
                            // through to the outer catch.
                            try
                            {
                                //Clear month selection variables
                                ClearStaticVariables();

                                //Initialize Days
                                InitLstDaysValues();

                                //Fill All controls
                                FillTimeList(ddlAllDaysFromHour, ddlAllDaysFromMinute, ddlAllDaysToHour, ddlAllDaysToMinute);
                                // Each day row, like the all-days row before it, gets its own hour
                                // lists (0 to 23) and minute lists (0 to 55 in steps of 5).
                                // SetTime and AllowAccessForDay rely on these exact values.
                                FillTimeList(ddlMondayFromHour, ddlMondayFromMinute, ddlMondayToHour, ddlMondayToMinute);
                                FillTimeList(ddlTuesdayFromHour, ddlTuesdayFromMinute, ddlTuesdayToHour, ddlTuesdayToMinute);
                                FillTimeList(ddlWednesdayFromHour, ddlWednesdayFromMinute, ddlWednesdayToHour, ddlWednesdayToMinute);
                                FillTimeList(ddlThursdayFromHour, ddlThursdayFromMinute, ddlThursdayToHour, ddlThursdayToMinute);
                                FillTimeList(ddlFridayFromHour, ddlFridayFromMinute, ddlFridayToHour, ddlFridayToMinute);
                                FillTimeList(ddlSaturdayFromHour, ddlSaturdayFromMinute, ddlSaturdayToHour, ddlSaturdayToMinute);
                                FillTimeList(ddlSundayFromHour, ddlSundayFromMinute, ddlSundayToHour, ddlSundayToMinute);

                                //Fill Time Zone
                                FillTimeZones();

                                // to populate server type 
                                ddlServerType.DataTextField = "SAPServer";
                                // Values come from the Id column of DdlBindServerType. Server-type
                                // rows carry a leading "~" and configured servers do not, and Save
                                // and Update decode this prefix.
                                ddlServerType.DataValueField = "Id";
                                ddlServerType.DataSource = DdlBindServerType();
                                ddlServerType.DataBind();
                                // The placeholder inserted at index 0 has the same text and value,
                                // "-" plus the localized Select text plus "-". Validate_input
                                // compares SelectedValue against that same string to detect that
                                // no server was chosen.
                                ddlServerType.Items.Insert(0, "-" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDC_Select) + "-");

                                //Check the policy id if its zero we are in create new or else its edit page
                                if (mintPolicyId == 0)
                                {
                                    // A new policy has no users yet, so the existing-user list is
                                    // hidden.
                                    divExistingUser.Attributes["Style"] = "display: none";

                                    //Hide access schedule controls
                                    divMonthlyAccess.Attributes["Style"] = "display: none";
                                    // Both schedule sections start hidden because create mode
                                    // defaults to standard access, set just below.
                                    divWeeklyAccess.Attributes["Style"] = "display: none";

                                    //Deafult Value to Standard Access
                                    rdostandardAccess.Checked = true;
                                }
                                else
                                {
                                    //Show existing users
                                    divExistingUser.Attributes["Style"] = "display: block";
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error occured: ", ex);
                                string lstrErrorMsg = ex.Message.ToString();
                                String errorMsg = CommonFunctions.GetExceptionURL(lstrErrorMsg);
                                Server.Transfer(errorMsg);
                            }
                        }

                        //If Policy Mode Id not equal to Zero means Update the policy else save the policy
                        if (mintPolicyId > 0)
                        {
                            // In edit mode the name box is read-only and Update and Delete replace
                            // Save. This runs on every request, so button visibility is never
                            // taken from view state alone.
                            Logger.Debug("Existing policy is being edited");
                            //Editing Policy Mode..
                            btnSave.Visible = false;
                            btnUpdate.Visible = true;
                            txtName.ReadOnly = true;
                            btnDelete.Visible = true;

                            // The stored policy is loaded only on the first request. On postbacks
                            // the controls keep the user's edits through view state, and reloading
                            // them would overwrite those edits.
                            if (!IsPostBack)
                            {
                                try
                                {
                                    //Show Server Policy Details
                                    PopulateDataByPolicy();
                                    // GetUserList needs mintPolicyId, which was set above, and
                                    // refills the existing-user list box.
                                    GetUserList();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error occured: ", ex);
                                    string lstrErrorMsg = ex.Message.ToString();
                                    String errorMsg = CommonFunctions.GetExceptionURL(lstrErrorMsg);
                                    Server.Transfer(errorMsg);
                                }
                            }
                        }
                        else
                        {
                            // In create mode the name can be typed, and only Save is offered.
                            Logger.Debug("New policy is being created");
                            //New Policy Mode..
                            btnSave.Visible = true;
                            btnUpdate.Visible = false;
                            txtName.ReadOnly = false;
                            btnDelete.Visible = false;
                        }

                        #endregion Bind Controls

                        // This debug line runs only when every earlier step succeeded without
                        // throwing.
                        Logger.Debug("Page load ended.");
                    }
                    catch (Exception ex)
                    {
                        //Log the exception
                        Logger.Error("Error occured: ", ex);
                    }
                    finally
                    {
                        // Clearing the Roles reference in finally happens on both the success path
                        // and the error path.
                        objRalnedorRole = null;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the month selections of this page between postbacks
        /// </summary>
        /// <param name="e">Event argument</param>
        protected override void OnPreRender(EventArgs e)
        {
            // The month state is written to ViewState after all event handlers have run. The next
            // postback's OnLoad then sees the latest selections, including changes made by
            // LstMonth_OnSelectedIndexChanged.
            ViewState["SelectedMonth"] = mintSelectedMonth;
            // A long array can be stored in ViewState and comes back as long[], which is the type
            // OnLoad casts to.
            ViewState["DaysSelectedInMonths"] = malngDaysSelectedInMonths;
            base.OnPreRender(e);
        }

        /// <summary>
        /// Function to fill hour list in datatable
        /// </summary>
        /// <returns>Returns Datatable</returns>
        protected DataTable DdlBindHour()
        {
            // The table has one column named by the localized hours text and 24 rows, "0" to "23".
            // There is no leading zero, so the values match the Hour.ToString() that SetTime
            // selects, for example "9".
            DataTable dt = new DataTable();
            dt.Columns.Add(mcstrHours);
            for (int i = 0; i <= 23; i++)
            {
                DataRow dr;
                dr = dt.NewRow();
                dr[mcstrHours] = i.ToString();
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// Function to fill minute list in datatable
        /// </summary>
        /// <returns>Returns Datatable</returns>
        protected DataTable DdlBindMinute()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(mcstrMinutes);
            // The loop steps by 5 and builds 12 rows, "0" to "55". SetTime can select a stored
            // minute only when it is one of these values, for example "35".
            for (int i = 0; i < 60; i = i + 5)
            {
                DataRow dr1;
                dr1 = dt.NewRow();
                dr1[mcstrMinutes] = i.ToString();
                dt.Rows.Add(dr1);
            }
            return dt;
        }

        /// <summary>
        /// Function to fill the server type.
        /// </summary>
        /// <returns>returns the data table</returns>
        protected DataTable DdlBindServerType()
        {
            // The result has columns ID and SAPServer. Server-type rows come first and are tagged
            // with "~"; the site's configured servers follow.
            Logger.Debug("Entering...");
            SapServersConfiguration sapServerConfig = null;
            DataTable dt = null;
            // A separate SPSite and SPWeb pair is opened here, and the using blocks dispose it
            // when the table is built.
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb spWeb = site.OpenWeb())
                {
                    try
                    {
                        sapServerConfig = new SapServersConfiguration();
                        ServerTypes DataEntryServerTypes = new ServerTypes();
                        dt = new DataTable();

                        // The web's ID is used as the site key for the configured-server lookup,
                        // in its default lowercase form.
                        string strSiteId = spWeb.ID.ToString();

                        // Later rows write dr1["Id"]. DataTable looks up column names without
                        // regard to case when there is no exact match, so "Id" resolves to this
                        // "ID" column, and DataValueField "Id" binds to it too.
                        dt.Columns.Add("ID");
                        dt.Columns.Add("SAPServer");

                        DataTable dtsapServers = sapServerConfig.GetSapServerConfigurationListBySiteId(strSiteId);
                        DataTable dtServerType = DataEntryServerTypes.GetServerTypeList();
                        // Each server type becomes a row whose value is "~" plus its SERVERTYPEID
                        // and whose text is its description plus "(Type)". For example, type 3
                        // becomes value "~3".
                        foreach (DataRow dr in dtServerType.Rows)
                        {
                            DataRow dr1;
                            dr1 = dt.NewRow();
                            dr1["Id"] = "~" + dr["SERVERTYPEID"];
                            dr1["SAPServer"] = dr["DESCRIPTION"] + "(Type)";
                            dt.Rows.Add(dr1);
                        }
                        // Configured servers keep their own Id and name unchanged. No prefix
                        // separates them from the "~"-tagged type rows.
                        foreach (DataRow dr in dtsapServers.Rows)
                        {
                            DataRow dr1;
                            dr1 = dt.NewRow();
                            dr1["Id"] = dr["Id"];
                            dr1["SAPServer"] = dr["SAPServer"];
                            dt.Rows.Add(dr1);
                        }
                        DataEntryServerTypes = null;
                        dtServerType = null;
                        dtsapServers = null;

                        Logger.Debug("Exiting...");
                    }
                    catch (Exception ex)
                    {
                        // On failure the error is only logged. The caller gets whatever rows were
                        // added so far, or null if the failure came before the table was created.
                        Logger.Error("Error occured: ", ex);
                    }
                    finally
                    {
                        sapServerConfig = null;
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Function to populate the page with the policy details.
        /// </summary>
        protected void PopulateDataByPolicy()
        {
            // The stored policy is read back into the form: text fields first, then the server
            // selection, then one pass over every access row to rebuild the schedule controls,
            // then the first month's day boxes.
            Policy objPolicy;
            DataTable dtPolicyDetails;
            DataRow drPolicyDetails;

            try
            {
                string strTimeZoneId;
                EnuSAPAccessType intAccessType;
                DaysOfTheWeek DayOfWeek;
                int intDayOfMonth;

                Logger.Debug("Entering...");
                objPolicy = new Policy();
                SapServersConfiguration objSapServerConfig = new SapServersConfiguration();

                // The query returns one row per stored access entry. The policy-level columns are
                // read from the first row only.
                dtPolicyDetails = objPolicy.GetPolicyDetailsByPolicyId(mintPolicyId);

                //Allow the name to be set
                txtName.ReadOnly = false;

                // If the policy id matches no row, Rows[0] throws. The catch below then sends the
                // user to the exception page.
                drPolicyDetails = dtPolicyDetails.Rows[0];
                strTimeZoneId = "";

                //Policy
                txtName.Text = drPolicyDetails["NAME"].ToString();

                //to make textbox readonly
                txtName.ReadOnly = true;

                txtTransactionPerJob.Text = drPolicyDetails["TRANSACTIONPERJOB"].ToString();
                txtAllowTransactions.Text = drPolicyDetails["ALLOWTRANSACTION"].ToString();
                txtDisallowTransactions.Text = drPolicyDetails["DISALLOWTRANSACTION"].ToString();
                txtDescription.Text = drPolicyDetails["DESCRIPTION"].ToString();
                // SERVERTYPE tells whether SAPSERVERCONFIGID holds a server-type id or a
                // configured server id.
                string strIsSapServer = drPolicyDetails["SERVERTYPE"].ToString();

                //Server Type
                string strSapConfigServerId = drPolicyDetails["SAPSERVERCONFIGID"].ToString(); ;
                // A value of "True" restores the "~" prefix used by DdlBindServerType, so the
                // stored id 5 becomes "~5" and can be selected in the dropdown.
                if (strIsSapServer.Equals("True"))
                {
                    strSapConfigServerId = "~" + strSapConfigServerId;
                }
                // A stored limit of 0 is shown as "*". This reverses the save path, which turns
                // "*" into 0.
                if (txtTransactionPerJob.Text == "0")
                {
                    txtTransactionPerJob.Text = "*";
                }
                // Setting a value that is not in the list throws. The catch then sends the user to
                // the exception page.
                ddlServerType.SelectedValue = strSapConfigServerId;

                //Access Policy
                foreach (DataRow drowPolicyDetails in dtPolicyDetails.Rows)
                {
                    // ACCESSTYPE is cast to EnuSAPAccessType, and each row updates the radio
                    // buttons and sections for its own type.
                    intAccessType = (EnuSAPAccessType)Convert.ToInt32(drowPolicyDetails["ACCESSTYPE"]);
                    switch (intAccessType)
                    {
                        case EnuSAPAccessType.Standard:
                            rdostandardAccess.Checked = true;

                            //For UI Display
                            strTimeZoneId = TimeZoneInformation.CurrentTimeZone.StandardName;
                            divMonthlyAccess.Attributes["Style"] = "display: none";
                            divWeeklyAccess.Attributes["Style"] = "display: none";

                            break;
                        case EnuSAPAccessType.Weekly:
                            rdoWeeklyAccess.Checked = true;
                            strTimeZoneId = Convert.ToString(drowPolicyDetails["TIMEZONEID"]);

                            //For UI Display
                            rdoWeeklyAccess.Checked = true;
                            // For weekly rows the DAY column holds one DaysOfTheWeek value. Each
                            // row ticks a single day, or the all-days box, and fills its four time
                            // lists.
                            DayOfWeek = (DaysOfTheWeek)Convert.ToInt32(drowPolicyDetails["DAY"]);
                            switch (DayOfWeek)
                            {
                                case DaysOfTheWeek.All:
                                    SetTime(chkAllDays, ddlAllDaysFromHour, ddlAllDaysFromMinute, ddlAllDaysToHour, ddlAllDaysToMinute, drowPolicyDetails, strTimeZoneId);
                                    break;
                                case DaysOfTheWeek.Monday:
                                    SetTime(chkMonday, ddlMondayFromHour, ddlMondayFromMinute, ddlMondayToHour, ddlMondayToMinute, drowPolicyDetails, strTimeZoneId);
                                    break;
                                case DaysOfTheWeek.Tuesday:
                                    SetTime(chkTuesday, ddlTuesdayFromHour, ddlTuesdayFromMinute, ddlTuesdayToHour, ddlTuesdayToMinute, drowPolicyDetails, strTimeZoneId);
                                    break;
                                case DaysOfTheWeek.Wednesday:
                                    SetTime(chkWednesday, ddlWednesdayFromHour, ddlWednesdayFromMinute, ddlWednesdayToHour, ddlWednesdayToMinute, drowPolicyDetails, strTimeZoneId);
                                    break;
                                case DaysOfTheWeek.Thursday:
                                    SetTime(chkThursday, ddlThursdayFromHour, ddlThursdayFromMinute, ddlThursdayToHour, ddlThursdayToMinute, drowPolicyDetails, strTimeZoneId);
                                    break;
                                case DaysOfTheWeek.Friday:
                                    SetTime(chkFriday, ddlFridayFromHour, ddlFridayFromMinute, ddlFridayToHour, ddlFridayToMinute, drowPolicyDetails, strTimeZoneId);
                                    break;
                                case DaysOfTheWeek.Saturday:
                                    SetTime(chkSaturday, ddlSaturdayFromHour, ddlSaturdayFromMinute, ddlSaturdayToHour, ddlSaturdayToMinute, drowPolicyDetails, strTimeZoneId);
                                    break;
                                case DaysOfTheWeek.Sunday:
                                    SetTime(chkSunday, ddlSundayFromHour, ddlSundayFromMinute, ddlSundayToHour, ddlSundayToMinute, drowPolicyDetails, strTimeZoneId);
                                    break;
                            }

                            //Fill Timezone
                            ddlTimeZones.SelectedValue = strTimeZoneId;

                            divMonthlyAccess.Attributes["Style"] = "display: none";
                            divWeeklyAccess.Attributes["Style"] = "display: block";

                            break;
                        case EnuSAPAccessType.Monthly:
                            rdoMonthlyAccess.Checked = true;
                            strTimeZoneId = Convert.ToString(drowPolicyDetails["TIMEZONEID"]);
                            // MONTH is an index into the 13-slot array and DAY holds that month's
                            // day bitmask. For example, MONTH 3 with DAY 5 ticks the items valued
                            // 1 and 4 when month 3 is shown.
                            int month = Convert.ToInt32(drowPolicyDetails["MONTH"]);
                            intDayOfMonth = Convert.ToInt32(drowPolicyDetails["DAY"]);
                            // An index outside 0 to 12 throws here and ends the load through the
                            // catch below.
                            malngDaysSelectedInMonths[month] = intDayOfMonth;

                            //fills Timezone
                            ddlTimeZonesMonthly.SelectedValue = strTimeZoneId;

                            //For UI Display
                            divMonthlyAccess.Attributes["Style"] = "display: block";
                            divWeeklyAccess.Attributes["Style"] = "display: none";
                            break;
                    }
                }
                //Read values for selected month
                lstMonth.SelectedIndex = 0;
                mintSelectedMonth = lstMonth.SelectedIndex;
                ReadDaysValue();
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string lstrErrorMsg = ex.Message.ToString();
                String errorMsg = CommonFunctions.GetExceptionURL(lstrErrorMsg);
                Server.Transfer(errorMsg);
            }
            finally
            {
                // These references are cleared whether loading succeeded or failed.
                objPolicy = null;
                dtPolicyDetails = null;
                drPolicyDetails = null;
            }
        }

        /// <summary>
        /// Event handler for Update Button.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event argument</param>
        protected void BtnUpdate_Click(object sender, EventArgs e)
        {
            // Both checks run before anything is written. Then the policy fields, the server link
            // and the schedule are written in that order, followed by any newly picked users.
            Logger.Debug("Button Click: ");
            Boolean blnReturn = false;

            // Validate_input also saves the current month's ticks into the month array when
            // monthly access is chosen, so the later Save_MonthlyAccess call sees them.
            string strValidationMsg = Validate_input();
            string strUserValidation = ValidateUser();
            // Either message alone is enough to stop. Both labels are set so the user sees form
            // errors and people errors together.
            if (strValidationMsg.Trim().Length > 0 || strUserValidation.Trim().Length > 0)
            {
                lblError.Text = strValidationMsg;
                lblMessage.Text = strUserValidation;
                return;
            }

            Policy objPolicy = new Policy();
            AllowedAccess objAllowedAccess = new AllowedAccess();
            PolicyServer objPolicyServer = new PolicyServer();
            PolicyUser policyUser = new PolicyUser();
            try
            {
                // The transaction lists are normalized to "a; b" form before they are stored.
                txtAllowTransactions.Text = GetTCodeList(txtAllowTransactions.Text);
                txtDisallowTransactions.Text = GetTCodeList(txtDisallowTransactions.Text);

                // Modify Policy
                string strOfflineTimeZoneId = "-1";
                // Standard access keeps the "-1" zone. Weekly and monthly use their own zone
                // dropdown, and the monthly check runs second.
                if (rdoWeeklyAccess.Checked == true)
                {
                    strOfflineTimeZoneId = ddlTimeZones.SelectedValue;
                }
                if (rdoMonthlyAccess.Checked == true)
                {
                    strOfflineTimeZoneId = ddlTimeZonesMonthly.SelectedValue;
                }

                // "*" means no per-job limit and is stored as 0. PopulateDataByPolicy shows 0 as
                // "*" again.
                if (txtTransactionPerJob.Text == "*")
                {
                    txtTransactionPerJob.Text = "0";
                }

                // When both lists are empty, "*" is stored as the disallow list, so a policy is
                // never saved with two blank lists.
                if (txtAllowTransactions.Text.Trim().Length == 0 && txtDisallowTransactions.Text.Trim().Length == 0)
                {
                    txtDisallowTransactions.Text = "*";
                }


                // Validate_input has already checked the per-job value through
                // ValidateTransactionsPerJob. "*" was swapped for "0" just above, so ToInt32
                // receives a number.
                blnReturn = objPolicy.Update(mintPolicyId, Convert.ToInt32(txtTransactionPerJob.Text), txtDescription.Text, txtAllowTransactions.Text,
                    txtDisallowTransactions.Text, strOfflineTimeZoneId, this.Web.CurrentUser.LoginName);
                Logger.Debug("Policy Update succesfully executed.");
                // A false result only sets the error label, and the method goes on to the server
                // link and the schedule.
                if (blnReturn == false)
                {
                    lblError.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorSaving);
                }

                //ADD policy server
                Boolean blnServerId = false;
                string sApMsServerID = ddlServerType.SelectedValue;

                // A leading "~" marks a server type. For example, "~3" becomes id 3 with the flag
                // true, and "12" stays id 12 with the flag false.
                if (sApMsServerID.StartsWith("~"))
                {
                    blnServerId = true;
                    sApMsServerID = sApMsServerID.Remove(0, 1);
                }
                // ToInt32 throws if the placeholder is still selected, but Validate_input rejects
                // that case before this point.
                blnReturn = objPolicyServer.Update(mintPolicyId, Convert.ToInt32(sApMsServerID), blnServerId, this.Web.CurrentUser.LoginName);
                Logger.Debug("Policy Server Update succesfully executed.");
                if (blnReturn == false)
                {
                    lblError.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorAddingServer);
                }

                //Add the Access Policy
                blnReturn = objAllowedAccess.Delete(mintPolicyId);

                // All access rows for the policy were deleted just before this, so the chosen
                // schedule replaces the old one instead of adding to it.
                if (rdostandardAccess.Checked)
                {
                    Save_StandardAccess(objAllowedAccess);
                }
                else if (rdoWeeklyAccess.Checked)
                {
                    Save_WeeklyAccess(objAllowedAccess);
                }
                else if (rdoMonthlyAccess.Checked)
                {
                    Save_MonthlyAccess(objAllowedAccess);
                }

                //Reset days value
                int lintMonths = malngDaysSelectedInMonths.Length;
                // The month array is zeroed after saving, and OnPreRender then stores the empty
                // array.
                for (int lintCount = 0; lintCount < lintMonths; lintCount++)
                {
                    malngDaysSelectedInMonths[lintCount] = 0;
                }

                // Adding users and navigating have their own try block, so an error there goes to
                // the exception page with its own message.
                try
                {
                    // add the users
                    lblMessage.Text = string.Empty;
                    int sum;

                    // AddUser runs only when the people picker resolved at least one entry.
                    sum = Convert.ToInt32(pplEditor.ResolvedEntities.Count);
                    if (sum != 0)
                    {
                        AddUser();
                    }
                    // The list page is opened with PID set to the product type number used
                    // throughout this page.
                    CommonFunctions.NavigateToPage(Request.RawUrl, "PolicyList.aspx?PID=" + ((int)EnuProductType.TransactionShuttle).ToString(), Response, Server);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occured: ", ex);
                    string lstrErrorMsg = ex.Message.ToString();
                    String errorMsg = CommonFunctions.GetExceptionURL(lstrErrorMsg);
                    Server.Transfer(errorMsg);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string lstrErrorMsg = ex.Message.ToString();
                String errorMsg = CommonFunctions.GetExceptionURL(lstrErrorMsg);
                Server.Transfer(errorMsg);
            }
            finally
            {
                objPolicy = null;
                objAllowedAccess = null;
                objPolicyServer = null;
            }
        }
        /// <summary>
        /// Save method 
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event argument</param>
        protected void BtnSave_Click(object sender, EventArgs e)
        {
            // Unlike Update, the transaction lists are normalized and the empty-lists default is
            // applied before validation. Duplicate names and write failures are checked inside the
            // try.
            Logger.Debug("Button Click: ");
            Boolean blnReturn = false;

            // After normalization, text made only of separators such as ";;" becomes empty and so
            // counts as blank below.
            txtAllowTransactions.Text = GetTCodeList(txtAllowTransactions.Text);
            txtDisallowTransactions.Text = GetTCodeList(txtDisallowTransactions.Text);

            if (txtAllowTransactions.Text.Trim().Length == 0 && txtDisallowTransactions.Text.Trim().Length == 0)
            {
                txtDisallowTransactions.Text = "*";
            }

            string strValidationMsg = Validate_input();
            string strUserValidation = ValidateUser();
            if (strValidationMsg.Trim().Length > 0 || strUserValidation.Trim().Length > 0)
            {
                lblError.Text = strValidationMsg;
                lblMessage.Text = strUserValidation;
                return;
            }

            //Add new Server Policy
            Policy objPolicy = new Policy();
            // The site configuration id is looked up from a freshly opened SPSite and SPWeb pair,
            // which the using blocks dispose.
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oSPWebsite = site.OpenWeb())
                {
                    SiteConfiguration objSiteConfig;
                    AllowedAccess objAllowedAccess = new AllowedAccess();
                    PolicyServer objPolicyServer = new PolicyServer();

                    string strSPSiteId = oSPWebsite.ID.ToString();
                    PolicyUser policyUser = new PolicyUser();
                    objSiteConfig = new SiteConfiguration();
                    int mintSiteConfigId;

                    try
                    {
                        string strOfflineTimeZoneId = string.Empty;

                        blnReturn = true;

                        // The web's ID selects the site configuration. The new policy is attached
                        // to it, and the duplicate name check is scoped by it.
                        mintSiteConfigId = objSiteConfig.GetSiteConfigIDBySiteID(strSPSiteId);

                        //Error when policy name exists in the list
                        if (objPolicy.IsPolicyExistInSite(txtName.Text, mintSiteConfigId, EnuProductType.TransactionShuttle) == true)
                        {
                            // A name already used in this site for this product stops the save
                            // before anything is written.
                            lblError.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_AlreadyExists);
                            return;
                        }

                        // Standard access stores "-1" as its zone. Weekly and monthly replace it
                        // with their dropdown value.
                        strOfflineTimeZoneId = "-1";

                        if (rdoWeeklyAccess.Checked == true)
                        {
                            strOfflineTimeZoneId = ddlTimeZones.SelectedValue;
                        }
                        if (rdoMonthlyAccess.Checked == true)
                        {
                            strOfflineTimeZoneId = ddlTimeZonesMonthly.SelectedValue;
                        }

                        // "*" is stored as 0, the same encoding BtnUpdate_Click uses.
                        if (txtTransactionPerJob.Text == "*")
                        {
                            txtTransactionPerJob.Text = "0";
                        }

                        //Add the policy and get the PolicyId
                        blnReturn = objPolicy.Add(txtName.Text, Convert.ToInt32(txtTransactionPerJob.Text), mintSiteConfigId,
                            txtDescription.Text, txtAllowTransactions.Text, txtDisallowTransactions.Text, strOfflineTimeZoneId, this.Web.CurrentUser.LoginName);
                        // This message is logged before blnReturn is checked.
                        Logger.Debug("Policy add successfully executed.");
                        // A failed add throws, so the outer catch handles it like any other error.
                        if (blnReturn == false)
                        {
                            throw new Exception(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorCreating));
                        }
                        // Add returns only success or failure, so the new id is found by name,
                        // product and site. mintPolicyId then holds it for the server link, the
                        // schedule and the users.
                        mintPolicyId = objPolicy.GetPolicyIDByPolicyNameforProductForSite(txtName.Text, (int)EnuProductType.TransactionShuttle, mintSiteConfigId);

                        //ADD A POLICY SERVER
                        Boolean blnServerId = false;
                        string sApSMServerID = ddlServerType.SelectedValue;
                        // The "~" prefix is decoded as in BtnUpdate_Click. For example, "~4" is
                        // saved as server type 4 with the flag true.
                        if (sApSMServerID.StartsWith("~"))
                        {
                            blnServerId = true;
                            sApSMServerID = sApSMServerID.Remove(0, 1);
                        }

                        // Any failure from here on reaches the catch, which deletes the policy
                        // with the id that was just looked up.
                        blnReturn = objPolicyServer.Add(mintPolicyId, Convert.ToInt32(sApSMServerID), blnServerId, this.Web.CurrentUser.LoginName);
                        Logger.Debug("Add to Policy Server successfully executed");
                        if (blnReturn == false)
                        {
                            throw new Exception(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorAddingServer));
                        }

                        // The final else saves monthly access whenever neither standard nor weekly
                        // is checked.
                        if (rdostandardAccess.Checked)
                        {
                            Save_StandardAccess(objAllowedAccess);
                        }
                        else if (rdoWeeklyAccess.Checked)
                        {
                            Save_WeeklyAccess(objAllowedAccess);
                        }
                        else
                        {
                            Save_MonthlyAccess(objAllowedAccess);
                        }

                        try
                        {
                            // add the users
                            lblMessage.Text = string.Empty;
                            int sum;

                            // Picked users are added only when the people editor resolved at least
                            // one entry.
                            sum = Convert.ToInt32(pplEditor.ResolvedEntities.Count);
                            if (sum != 0)
                            {
                                AddUser();
                            }
                            // After a successful save the user goes back to the policy list for
                            // this product.
                            CommonFunctions.NavigateToPage(Request.RawUrl, "PolicyList.aspx?PID=" + ((int)EnuProductType.TransactionShuttle).ToString(), Response, Server);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error occured: ", ex);
                            string lstrErrorMsg = ex.Message.ToString();
                            String errorMsg = CommonFunctions.GetExceptionURL(lstrErrorMsg);
                            Server.Transfer(errorMsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The catch deletes the policy held in mintPolicyId. If the failure came
                        // before the id lookup, that is the query-string value, which is 0 in
                        // create mode.
                        Logger.Error("Error occured: ", ex);

                        //To Delete the Policy created
                        objPolicy.DeletePolicyByPolicyId(mintPolicyId);

                        // Resource ids inside the exception text, such as the ErrorCreating
                        // message thrown above, are replaced with their localized strings for the
                        // current UI culture before the transfer.
                        string lstrErrorMsg = SPResources.ReplaceIdsWithLocalizedString(ex.Message.ToString(), Resources.Talberen_Common.ResourceManager.BaseName, (uint)CultureInfo.CurrentUICulture.LCID);
                        String errorMsg = CommonFunctions.GetExceptionURL(lstrErrorMsg);
                        Server.Transfer(errorMsg);
                    }
                    finally
                    {
                        // These references are cleared on both the success path and the error
                        // path.
                        objPolicy = null;
                        objSiteConfig = null;
                        objAllowedAccess = null;
                        objPolicyServer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Function to get user list.
        /// </summary>
        /// <returns>Returns the selected list of users</returns>
        protected string GetUserList()
        {
            // The list box is refilled from column 1 of each user row, skipping blank names. The
            // method returns column 0 of the first row, or null when the policy has no users.
            string strReturn = null;
            PolicyUser objPolicyUser;
            DataTable dtUserList;

            try
            {
                Logger.Debug("Entering...");
                objPolicyUser = new PolicyUser();
                dtUserList = objPolicyUser.GetUserGroupListByPolicyId(mintPolicyId);
                // The list is cleared first, so calling this again after a delete shows the
                // current users without duplicates.
                lstPolicyUsers.Items.Clear();
                foreach (DataRow dr in dtUserList.Rows)
                {
                    // Names are added as both text and value. OnlbtnDeleteUser_click passes that
                    // value back to the delete call.
                    if (dr[1].ToString().Trim().Length != 0)
                        lstPolicyUsers.Items.Add(new ListItem(dr[1].ToString()));
                }

                // With no rows, strReturn stays null.
                if (dtUserList.Rows.Count > 0)
                {
                    strReturn = dtUserList.Rows[0][0].ToString();
                }
                // The table is disposed only on the success path. If an earlier step throws, this
                // call is skipped.
                dtUserList.Dispose();
                Logger.Debug("Exiting...");
                return strReturn;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string lstrErrorMsg = ex.Message.ToString();
                String errorMsg = CommonFunctions.GetExceptionURL(lstrErrorMsg);
                Server.Transfer(errorMsg);
                // After Server.Transfer the method still returns the value it had, which may be
                // null.
                return strReturn;
            }
            finally
            {
                objPolicyUser = null;
            }
        }

        /// <summary>
        /// Function to add user.
        /// </summary>
        protected void AddUser()
        {
            // Each resolved entity is added under its key. Where the configured version starts
            // with "15" and the key resolves to a domain group, its description is used instead.
            // The names added are collected for the audit log.
            int sum = Convert.ToInt32(pplEditor.ResolvedEntities.Count);
            string strUserName = string.Empty;
            string strAddedUsers = string.Empty;

            try
            {
                PolicyUser policyUser = new PolicyUser();
                int i;
                for (i = 0; i < sum; i++)
                {
                    PickerEntity pkrEntity;
                    pkrEntity = (PickerEntity)pplEditor.ResolvedEntities[i];
                    strUserName = pkrEntity.Key;
                    // The version setting is read again for each entity. Only its leading "15" is
                    // tested.
                    string strSPMajorVersion = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                    if (strSPMajorVersion.StartsWith("15"))
                    {
                        using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                        {
                            using (SPWeb oSPWebsite = site.OpenWeb())
                            {
                                try
                                {
                                    // GetSPUserFromName looks up the key in this web. For a domain
                                    // group the description replaces the key, matching the name
                                    // that ValidateUser checks for that version.
                                    SPUser AddedPolicyUser = SPCommonFunctions.GetSPUserFromName(oSPWebsite, strUserName);
                                    if (AddedPolicyUser.IsDomainGroup)
                                    {
                                        strUserName = pkrEntity.Description;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed lookup is only logged at debug level, and the key
                                    // is kept as the name.
                                    Logger.Debug("Error occured: ", ex);
                                }
                            }
                        }
                    }
                    // Names are joined with "; ". For example, two adds give "a; b; ", which the
                    // audit log receives as is.
                    policyUser.Add(mintPolicyId, strUserName);
                    strAddedUsers = strAddedUsers + strUserName + "; ";
                }
            }
            catch
            {
                // The rethrow keeps the original stack, so the caller's catch handles the failure.
                // The finally block still audits the users that were already added.
                throw;
            }
            finally
            {
                // The audit entry is written only if at least one user was added before the loop
                // ended or threw.
                if (!string.IsNullOrEmpty(strAddedUsers))
                {
                    SiteConfiguration objsite = new SiteConfiguration();
                    int siteConfigId = objsite.GetSiteConfigIDBySiteID(this.Web.ID.ToString());

                    AuditLogManager.AddPolicyUsersAuditLog(mintPolicyId, strAddedUsers, this.Web.CurrentUser.LoginName,
                        siteConfigId, EnuProductType.TransactionShuttle);
                }
            }
        }

        /// <summary>
        /// Event handler for cancel button.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event argument</param>
        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            // Cancel saves nothing and returns to the policy list for this product.
            Logger.Debug("Button Click: ");
            CommonFunctions.NavigateToPage(Request.RawUrl, "PolicyList.aspx?PID=" + ((int)EnuProductType.TransactionShuttle).ToString(), Response, Server);
        }

        /// <summary>
        /// Event handler to delete the selected users from the policy.
        /// </summary>
        protected void OnlbtnDeleteUser_click(object sender, EventArgs e)
        {
            // Each selected user is removed separately. Failures are collected in the message
            // label, successes are collected for the audit log, and the list is reloaded
            // afterwards.
            Logger.Debug("Button Click: ");
            PolicyUser objPolicyUser;
            string strDeletedUsers = string.Empty;
            try
            {
                objPolicyUser = new PolicyUser();
                string strSelectedValue = string.Empty;
                // With nothing selected, only the select-user message is shown and nothing is
                // deleted.
                if (lstPolicyUsers.SelectedIndex == -1)
                {
                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_SelectUser);
                }
                else
                {
                    // All items are scanned, not just SelectedIndex, so several selected users are
                    // handled in one click.
                    for (int i = 0; i < lstPolicyUsers.Items.Count; i++)
                    {
                        if (lstPolicyUsers.Items[i].Selected)
                        {
                            strSelectedValue = lstPolicyUsers.Items[i].Value;

                            bool bReturn = false;
                            // The list item's value is the name that GetUserList loaded, and it is
                            // passed back with the current policy id.
                            bReturn = objPolicyUser.DeletralneDorUserNameByPolicyId(strSelectedValue, mintPolicyId);

                            if (bReturn == false)
                            {
                                // The first failure writes the localized text followed by the
                                // quoted name. Later failures append "; 'name'", so two failures
                                // give text 'a'; 'b'.
                                if (lblMessage.Text.Length == 0)
                                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorRemovingUser) + " '" + strSelectedValue + "'";
                                else
                                    lblMessage.Text += "; '" + strSelectedValue + "'";
                            }
                            else
                            {
                                // Each success sets the same removed message and success style,
                                // and adds the name to the audit list.
                                lblUserRemoved.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_UserRemoved);
                                lblUserRemoved.CssClass = "ms-successcolor";
                                strDeletedUsers = strDeletedUsers + strSelectedValue + "; ";
                            }
                        }
                    }
                    //Fill the user list
                    GetUserList();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string lstrErrorMsg = ex.Message.ToString();
                String errorMsg = CommonFunctions.GetExceptionURL(lstrErrorMsg);
                Server.Transfer(errorMsg);
            }
            finally
            {
                // Auditing runs in finally, so users removed before an exception are still
                // recorded.
                objPolicyUser = null;


                // The audit call has its own try block, so a failure while logging leads to the
                // exception page instead of escaping from the finally block.
                try
                {
                    // No audit entry is written when nothing was removed.
                    if (!string.IsNullOrEmpty(strDeletedUsers))
                    {
                        SiteConfiguration objsite = new SiteConfiguration();
                        int siteConfigId = objsite.GetSiteConfigIDBySiteID(this.Web.ID.ToString());

                        AuditLogManager.DeletedPolicyUsersAuditLog(mintPolicyId, strDeletedUsers, this.Web.CurrentUser.LoginName,
                            siteConfigId, EnuProductType.TransactionShuttle);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occured: ", ex);
                    string lstrErrorMsg = ex.Message.ToString();
                    String errorMsg = CommonFunctions.GetExceptionURL(lstrErrorMsg);
                    Server.Transfer(errorMsg);
                }
            }
        }

        //Event handler for Delete Button.
        /// <summary>
        /// Event handler for Delete Button.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">Event argument</param>
        protected void BtnDelete_Click(object sender, EventArgs e)
        {
            // The policy is deleted together with the current login name. The page then returns to
            // the policy list whether or not the delete reported success.
            Logger.Debug("Button Click: ");
            Policy objPolicy;
            try
            {
                objPolicy = new Policy();

                bool bolSuccess = true;
                //Deleting Policies
                bolSuccess = objPolicy.DeletePolicyByPolicyId(mintPolicyId, this.Web.CurrentUser.LoginName);
                if (bolSuccess == false)
                {
                    // The failure label is set just before the navigation below.
                    lblError.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_DeletionFailed);
                }

                CommonFunctions.NavigateToPage(Request.RawUrl, "PolicyList.aspx?PID=" + ((int)EnuProductType.TransactionShuttle).ToString(), Response, Server);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // Resource ids in the exception text are swapped for their localized strings
                // before the transfer to the exception page.
                string errorMsg = SPResources.ReplaceIdsWithLocalizedString(ex.Message.ToString(), Resources.Talberen_Common.ResourceManager.BaseName, (uint)CultureInfo.CurrentUICulture.LCID);
                String errorMsgURL = CommonFunctions.GetExceptionURL(errorMsg);
                Server.Transfer(errorMsgURL);
            }
            finally
            {
                objPolicy = null;
            }
        }

        #endregion

        #region Month Indexchanged event

        /// <summary>
        /// Event Handler for month listbox
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event arg</param>
        protected void LstMonth_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            //Save Days value for Selected Month
            SaveDaysValue();

            //Set the Cuurent Month
            mintSelectedMonth = lstMonth.SelectedIndex;

            //Read Days values for Selected Month
            ReadDaysValue();

            //Disable unwanted days for month
            DisableExtraDays();
        }

        #endregion Month Indexchanged event

        #region Private Methods

        /// <summary>
        /// Function to Validate User.
        /// </summary>
        /// <returns>Returns the validation message</returns>   
        protected string ValidateUser()
        {
            // Each picked person is sorted into one of four lists: already on the policy, domain
            // groups not allowed, groups whose membership is hidden, or names that cannot be
            // resolved. The lists are joined into one HTML message, and an empty string means
            // every pick is acceptable.
            Logger.Debug("Entering...");
            string validationMsg = "";
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oSPWebsite = site.OpenWeb())
                {
                    CommonFunctions comFunctions = new CommonFunctions();
                    // The loop covers every resolved entity in the people editor. With none
                    // resolved, the result is empty.
                    int sum = Convert.ToInt32(pplEditor.ResolvedEntities.Count);
                    string strexistingPolicyUsers = "";
                    string strexistingGroupsUsers = "";
                    string strexistingComputerMngmntUsers = "";
                    string strinvalidUsers = "";
                    string strInvalidUsers = "";
                    // The web ID is upper-cased here before looking up the site configuration.
                    string strsiteId = oSPWebsite.ID.ToString().ToUpper();
                    SiteConfiguration objSiteConfig = new SiteConfiguration();
                    int mintSiteConfigId = objSiteConfig.GetSiteConfigIDBySiteID(strsiteId);
                    PolicyUser objPolicyUser = new PolicyUser();
                    for (int i = 0; i < sum; i++)
                    {
                        // The flag is reset for each entity. It becomes true only when a member of
                        // a site group is rejected as a domain group.
                        blnIsGroup = false;
                        PickerEntity pkrEntity = (PickerEntity)pplEditor.ResolvedEntities[i];
                        string strUser = pkrEntity.Key;
                        // Names that SharePointUserExists cannot resolve go straight to the
                        // invalid-user list.
                        if (SharePointUserExists(strUser) == true)
                        {
                            Logger.Debug("SharePoint User Exists - " + strUser);
                            try
                            {
                                SPUser objSPUser = null;
                                // If the helper returns null, the AllUsers indexer is tried. If
                                // that throws, the catch below treats the name as a site group.
                                objSPUser = Common.SPCommonFunctions.GetSPUserFromName(oSPWebsite, strUser);
                                if (objSPUser == null)
                                {
                                    objSPUser = oSPWebsite.AllUsers[strUser];
                                }
                                // An ordinary user is reported only if already assigned to this
                                // policy.
                                if (objSPUser.IsDomainGroup == false)
                                {
                                    Logger.Debug("Not a Domain Group");

                                    if (objPolicyUser.UserExistsByPid(strUser, mintPolicyId) == true)
                                    {
                                        strexistingPolicyUsers = strexistingPolicyUsers + strUser + "; ";
                                    }
                                }
                                else if (!IsComputerManagementGroup(objSPUser.LoginName))
                                {
                                    // A domain group that is not a local machine group is allowed
                                    // only when the site's domain group preference is on.
                                    // Otherwise it goes to this entity's invalid list.
                                    Logger.Debug("User a Domain Group.");

                                    SitePrefrences objSitePrefrences = new SitePrefrences();
                                    string strSPMajorVersion = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                                    if (strSPMajorVersion.StartsWith("15"))
                                    {
                                        // For the version whose setting starts with "15", the
                                        // picker description replaces the key, matching what
                                        // AddUser stores.
                                        strUser = pkrEntity.Description;
                                    }
                                    if (objSitePrefrences.GetDomainGroupPreference(mintSiteConfigId) == true)
                                    {
                                        if (objPolicyUser.UserExistsByPid(strUser, mintPolicyId) == true)
                                        {
                                            strexistingPolicyUsers = strexistingPolicyUsers + strUser + "; ";
                                        }
                                    }
                                    else
                                    {
                                        strInvalidUsers = strInvalidUsers + strUser + "; ";
                                    }
                                }
                                else
                                {
                                    // A local machine group skips the preference check and is only
                                    // tested for duplicates.
                                    Logger.Debug("User a computer management group");

                                    if (objPolicyUser.UserExistsByPid(strUser, mintPolicyId) == true)
                                    {
                                        strexistingPolicyUsers = strexistingPolicyUsers + strUser + "; ";
                                    }
                                }
                            }
                            catch
                            {
                                //Check For Groups
                                SPGroup spGroup = oSPWebsite.SiteGroups[strUser];
                                // This catch branch handles names that did not resolve to an
                                // SPUser and looks them up in SiteGroups. The empty inner catch
                                // ignores any failure of that lookup or of the member scan.
                                Logger.Debug(strUser + " is an SPGroup");
                                try
                                {
                                    // When membership is visible, the group is checked for
                                    // duplicates. If it is new, its members are scanned for domain
                                    // groups that the site preference forbids.
                                    if (spGroup.OnlyAllowMembersViewMembership == false)
                                    {
                                        if (objPolicyUser.UserExistsByPid(strUser, mintPolicyId) == true)
                                        {
                                            strexistingPolicyUsers = strexistingPolicyUsers + spGroup.Name + "; ";
                                        }
                                        else
                                        {
                                            //There might be domain Groups in the user, hence check
                                            SitePrefrences objSitePrefrences = new SitePrefrences();
                                            foreach (SPUser spUser in spGroup.Users)
                                            {
                                                // Only domain group members that are not local
                                                // machine groups are tested against the site
                                                // preference.
                                                if (spUser.IsDomainGroup && !IsComputerManagementGroup(spUser.LoginName))
                                                {
                                                    if (objSitePrefrences.GetDomainGroupPreference(mintSiteConfigId) == false)
                                                    {
                                                        string strSPMajorVersion = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                                                        if (strSPMajorVersion.StartsWith("15"))
                                                        {
                                                            strUser = pkrEntity.Description;
                                                        }
                                                        blnIsGroup = true;
                                                        if (strInvalidUsers.Length == 0)
                                                        {
                                                            // The first rejected member writes the group name,
                                                            // the "DomainGroup-:" label and the member in bold.
                                                            // Later members of the same group only append their
                                                            // bold name, and each entry ends with "<br>".
                                                            strInvalidUsers = "<b>" + strUser + "</b>" + " DomainGroup-: " + "<b>" + spUser.ToString() + "</b>; ";
                                                        }
                                                        else
                                                        {
                                                            strInvalidUsers = strInvalidUsers + "<b>" + spUser.ToString() + "</b>" + "; ";
                                                        }
                                                        strInvalidUsers = strInvalidUsers + "<br>";
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A group whose membership is visible only to members
                                        // cannot be scanned, so its name goes to a separate list.
                                        if (strexistingComputerMngmntUsers.Length == 0)
                                        {
                                            strexistingComputerMngmntUsers = spGroup.Name + "; ";
                                        }
                                        else
                                        {
                                            strexistingComputerMngmntUsers = strexistingComputerMngmntUsers + spGroup.Name + "; ";
                                        }
                                    }
                                }
                                catch
                                { }
                            }
                        }
                        else
                        {
                            strinvalidUsers = strinvalidUsers + strUser + "; ";
                        }
                        // This entity's invalid text joins the overall group list and is then
                        // cleared, so the next entity starts a fresh header.
                        strexistingGroupsUsers += strInvalidUsers;
                        strInvalidUsers = string.Empty;
                    }

                    // A message is built only if at least one list is non-empty. Each section adds
                    // its localized heading and its names, separated by "<br>" tags.
                    if (strexistingPolicyUsers != string.Empty || strexistingGroupsUsers != string.Empty || strexistingComputerMngmntUsers != string.Empty || strinvalidUsers != string.Empty)
                    {
                        // Names in this list end with "; ". Cutting the last two characters turns
                        // "a; b; " into "a; b".
                        if (strexistingPolicyUsers != string.Empty)
                        {
                            //Chop of the last 2 chars
                            strexistingPolicyUsers = strexistingPolicyUsers.Substring(0, strexistingPolicyUsers.Length - 2);
                            validationMsg = "<br>" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_AlreadyAssigned) + " <br><b>" + strexistingPolicyUsers + "</b>.<br>";
                        }

                        if (strexistingGroupsUsers != string.Empty)
                        {
                            //Chop of the last 2 chars
                            strexistingGroupsUsers = strexistingGroupsUsers.Substring(0, strexistingGroupsUsers.Length - 2);
                            validationMsg = validationMsg + "<br>" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_CannotAddDomainGroups) + " <br>" + strexistingGroupsUsers + ".<br>" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_CannotAddDomainGroupsPart2) + "<br>";
                        }

                        if (strexistingComputerMngmntUsers != string.Empty)
                        {
                            //Chop of the last 2 chars
                            strexistingComputerMngmntUsers = strexistingComputerMngmntUsers.Substring(0, strexistingComputerMngmntUsers.Length - 2);
                            validationMsg = validationMsg + "<br><br>" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_CannotAddGroupsWithoutPermissions) + " <br><b>" + strexistingComputerMngmntUsers + "</b>.<br>";
                        }

                        // Unresolvable names are listed last, in bold, after the same trailing ";
                        // " is cut.
                        if (strinvalidUsers != string.Empty)
                        {
                            //Chop of the last 2 chars
                            strinvalidUsers = strinvalidUsers.Substring(0, strinvalidUsers.Length - 2);
                            validationMsg = validationMsg + "<br>" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_InvalidSharepointUsers) + " <br><b>" + strinvalidUsers + "</b>.<br>";
                        }
                    }

                    Logger.Debug("Exiting...");
                    // The caller treats any text that is not blank after trimming as a failed
                    // check.
                    return validationMsg;
                }
            }
        }

        /// <summary>
        /// Function to ckeck whether SP user exists.
        /// </summary>
        /// <param name="pstrSharePointUser">sharepoint users</param>
        /// <returns>Returns the boolean value</returns>   
        private bool SharePointUserExists(string pstrSharePointUser)
        {
            // A name counts as existing when GetValidUserGroupName returns a non-empty string. The
            // message label is cleared as a side effect on each call.
            Logger.Debug("Parameters: pstrSharePointUser: " + pstrSharePointUser);

            string strsiteuser = pstrSharePointUser;
            lblMessage.Text = string.Empty;
            // A blank name sets the localized cannot-be-blank message and returns false without
            // calling the helper.
            if (strsiteuser.Length == 0)
            {
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_AddUserCannotBeBlank);
                return false;
            }

            strsiteuser = SPCommonFunctions.GetValidUserGroupName(strsiteuser);

            if (strsiteuser.Length > 0)
            {
                lblMessage.Text = string.Empty;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Save Standard Access
        /// </summary>
        /// <param name="objAllowedAccess">AllowedAccess object</param>       
        private void Save_StandardAccess(AllowedAccess objAllowedAccess)
        {
            // Standard access is saved as one row with month 0, day value All, and both times set
            // to midnight today.
            Logger.Debug("Entering...");
            DateTime dt = DateTime.Now;
            String currDateString = dt.Date.ToShortDateString();
            String completeString = currDateString + " 00:00:00 ";
            DateTime dtTimeFrom = DateTime.Parse(completeString);
            // The start and end times are the same value, since standard access has no time
            // window.
            objAllowedAccess.Add(mintPolicyId, EnuSAPAccessType.Standard, 0, Convert.ToInt64(DaysOfTheWeek.All), dtTimeFrom, dtTimeFrom);
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Save Weekly Access
        /// </summary>
        /// <param name="objAllowedAccess">AllowedAccess</param>
        private void Save_WeeklyAccess(AllowedAccess objAllowedAccess)
        {
            Logger.Debug("Entering...");
            // When the all-days box is checked, one All row is saved and the individual day boxes
            // are ignored.
            if (chkAllDays.Checked)
            {
                AllowAccessForDay(DaysOfTheWeek.All, chkAllDays.Checked, ddlAllDaysFromHour, ddlAllDaysFromMinute, ddlAllDaysToHour, ddlAllDaysToMinute, mintPolicyId, objAllowedAccess);
            }
            else
            {
                // Otherwise each day is passed with its checkbox state. AllowAccessForDay saves a
                // row only for days that are checked.
                AllowAccessForDay(DaysOfTheWeek.Monday, chkMonday.Checked, ddlMondayFromHour, ddlMondayFromMinute, ddlMondayToHour, ddlMondayToMinute, mintPolicyId, objAllowedAccess);
                AllowAccessForDay(DaysOfTheWeek.Tuesday, chkTuesday.Checked, ddlTuesdayFromHour, ddlTuesdayFromMinute, ddlTuesdayToHour, ddlTuesdayToMinute, mintPolicyId, objAllowedAccess);
                AllowAccessForDay(DaysOfTheWeek.Wednesday, chkWednesday.Checked, ddlWednesdayFromHour, ddlWednesdayFromMinute, ddlWednesdayToHour, ddlWednesdayToMinute, mintPolicyId, objAllowedAccess);
                AllowAccessForDay(DaysOfTheWeek.Thursday, chkThursday.Checked, ddlThursdayFromHour, ddlThursdayFromMinute, ddlThursdayToHour, ddlThursdayToMinute, mintPolicyId, objAllowedAccess);
                AllowAccessForDay(DaysOfTheWeek.Friday, chkFriday.Checked, ddlFridayFromHour, ddlFridayFromMinute, ddlFridayToHour, ddlFridayToMinute, mintPolicyId, objAllowedAccess);
                AllowAccessForDay(DaysOfTheWeek.Saturday, chkSaturday.Checked, ddlSaturdayFromHour, ddlSaturdayFromMinute, ddlSaturdayToHour, ddlSaturdayToMinute, mintPolicyId, objAllowedAccess);
                AllowAccessForDay(DaysOfTheWeek.Sunday, chkSunday.Checked, ddlSundayFromHour, ddlSundayFromMinute, ddlSundayToHour, ddlSundayToMinute, mintPolicyId, objAllowedAccess);
            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Function to save data to the database.
        /// </summary>
        /// <param name="objAllowedAccess"></param>
        private void Save_MonthlyAccess(AllowedAccess objAllowedAccess)
        {
            Logger.Debug("Entering...");
            // Each month slot with a non-zero day bitmask becomes one Monthly row, with the slot
            // index as the month and the bitmask as the day value. Both times are midnight today.
            DateTime dt = DateTime.Now;
            String currDateString = dt.Date.ToShortDateString();
            String completeString = currDateString + " 00:00:00 ";
            DateTime dtTimeFrom = DateTime.Parse(completeString);
            bool blnAdded = false;

            // The loop covers all 13 slots, from index 0 to the array's length.
            for (int i = 0, lintCnt = malngDaysSelectedInMonths.Length; i < lintCnt; i++)
            {
                if (malngDaysSelectedInMonths[i] > 0)
                {
                    objAllowedAccess.Add(mintPolicyId, EnuSAPAccessType.Monthly, i, malngDaysSelectedInMonths[i], dtTimeFrom, dtTimeFrom);
                    blnAdded = true;

                    // If slot 0 has days, it is saved first and the loop stops. For example, slot
                    // 0 = 3 and slot 5 = 8 store only the month-0 row.
                    if (i == 0)//To add it in 0th month
                    {
                        break;
                    }
                }
            }
            // If no month had days, a single marker row with month -1 and day -1 is stored.
            if (blnAdded == false)
            {
                objAllowedAccess.Add(mintPolicyId, EnuSAPAccessType.Monthly, -1, -1, dtTimeFrom, dtTimeFrom);
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Function to set the time checkboxes etc... 
        /// </summary>
        /// <param name="chkBox">Check box</param>
        /// <param name="ddlFromHour">From hour dropdown</param>
        /// <param name="ddlFromMin">From minute dropdown</param>
        /// <param name="ddlToHour">To hour dropdown</param>
        /// <param name="ddlToMin">To minute  dropdown</param>
        /// <param name="pdrow">Data row</param>
        /// <param name="tzi_Index">Time zone index</param>
        private void SetTime(CheckBox chkBox, DropDownList ddlFromHour, DropDownList ddlFromMin, DropDownList ddlToHour, DropDownList ddlToMin, DataRow pdrow, string tzi_Index)
        {
            // The day's box is ticked. The stored From and To times are converted to the given
            // zone, and their hour and minute select the matching list entries.
            chkBox.Checked = true;

            // FromUniversalTime treats the stored value as UTC, the form AllowAccessForDay writes,
            // and converts it to the zone named by tzi_Index.
            DateTime timefrmTZ = TimeZoneInformation.FromUniversalTime(tzi_Index, Convert.ToDateTime(pdrow["TimeFrom"]));
            DateTime timetoTZ = TimeZoneInformation.FromUniversalTime(tzi_Index, Convert.ToDateTime(pdrow["TimeTo"]));

            // Hour and minute are written without leading zeros, for example 9 and 5. This matches
            // the list values "9" and "5" built by DdlBindHour and DdlBindMinute.
            ddlFromHour.SelectedValue = Convert.ToDateTime(timefrmTZ.ToString()).Hour.ToString().Trim();
            ddlFromMin.SelectedValue = Convert.ToDateTime(timefrmTZ.ToString()).Minute.ToString().Trim();
            ddlToHour.SelectedValue = Convert.ToDateTime(timetoTZ.ToString()).Hour.ToString().Trim();
            ddlToMin.SelectedValue = Convert.ToDateTime(timetoTZ.ToString()).Minute.ToString().Trim();
        }

        /// <summary>
        /// Function to allow access for certain days.
        /// </summary>
        /// <param name="pDay">Day of the week</param>
        /// <param name="pblnChecked">Checked value</param>
        /// <param name="ddlFromHour">Dropdown of available hours.</param>
        /// <param name="ddlFromMinute">Dropdown of available hours from minutes</param>
        /// <param name="ddlToHour">Dropdown of available hours to hour.</param>
        /// <param name="ddlToMinute">Dropdown of available hours to minutes</param>
        /// <param name="pintPolicyId">policyID</param>
        /// <param name="pobjAllowedAccess">Allowed access object</param>       
        private void AllowAccessForDay(DaysOfTheWeek pDay, bool pblnChecked, DropDownList ddlFromHour, DropDownList ddlFromMinute, DropDownList ddlToHour, DropDownList ddlToMinute, int pintPolicyId, AllowedAccess pobjAllowedAccess)
        {
            // Nothing is saved for an unchecked day. A checked day is saved as one Weekly row with
            // its start and end times converted to UTC.
            if (pblnChecked == true)
            {
                DateTime dt = DateTime.Now;
                String currDateString = dt.Date.ToShortDateString();
                // Today's short date is joined with the chosen hour and minute and parsed. For
                // example, hour "14" and minute "30" give today at 14:30:00 local.
                String completeString = currDateString + " " + ddlFromHour.SelectedValue + ":" + ddlFromMinute.SelectedValue + ":00 ";
                DateTime dtTimeFrom = DateTime.Parse(completeString);

                completeString = currDateString + " " + ddlToHour.SelectedValue + ":" + ddlToMinute.SelectedValue + ":00 ";
                DateTime dtTimeTo = DateTime.Parse(completeString);

                // The weekly zone dropdown is used for both ends. The offset applied is the one in
                // force on today's date.
                DateTime dtUniTimeFrom = TimeZoneInformation.ToUniversalTime(this.ddlTimeZones.SelectedValue, dtTimeFrom);
                DateTime dtUniTimeTo = TimeZoneInformation.ToUniversalTime(this.ddlTimeZones.SelectedValue, dtTimeTo);

                // Weekly rows use month 0 and carry the DaysOfTheWeek value as a long.
                bool bReturn = pobjAllowedAccess.Add(pintPolicyId, EnuSAPAccessType.Weekly, 0, Convert.ToInt64(pDay), dtUniTimeFrom, dtUniTimeTo);
                if (bReturn == false)
                {
                    // A failed add appends the day's name to the localized error. Later failures
                    // overwrite earlier ones in the label.
                    lblError.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorAllowingAccess) + "'" + pDay.ToString() + "'";
                }
            }
        }

        /// <summary>
        /// Function to Read Days Value.
        /// </summary>
        private void ReadDaysValue()
        {
            // The day boxes are ticked from the bitmask of the selected month. This relies on
            // InitLstDaysValues having given each item a power-of-two value.
            bool blnSelected = false;

            // mintSelectedMonth must lie between 0 and 12, the bounds of the 13-slot array.
            mlngSelectedMonthDays = malngDaysSelectedInMonths[mintSelectedMonth];

            foreach (ListItem lstDay in chklDays.Items)
            {
                // An item is ticked when its bit is set. For example, a mask of 6 ticks the items
                // valued 2 and 4, the second and third days.
                blnSelected = (Convert.ToInt64(lstDay.Value) & mlngSelectedMonthDays) > 0;
                lstDay.Selected = blnSelected;
            }
        }

        /// <summary>
        /// Function to disable extra days.
        /// </summary>
        private void DisableExtraDays()
        {
            // Index 2 disables days 30 and 31. Indexes 0, 1, 3, 5, 7, 8, 10 and 12 enable both,
            // and the remaining indexes (4, 6, 9, 11) enable 30 and disable 31. Day 29 is never
            // disabled, and disabling an item does not clear its selection.
            if (mintSelectedMonth == 2) //February
            {
                //Disable them
                chklDays.Items.FindByText("30").Enabled = false;
                chklDays.Items.FindByText("31").Enabled = false;
            }
            else
            {
                bool blnIsDayExist = false;
                // Every index not in this list and not 2, for example 9, gets day 31 disabled.
                int[] lintDaysExistingAlso30thDay = new int[] { 0, 1, 3, 5, 7, 8, 10, 12 };

                foreach (int lintMonth in lintDaysExistingAlso30thDay)
                {
                    if (mintSelectedMonth == lintMonth)
                    {
                        blnIsDayExist = true;
                        break;
                    }
                }

                if (blnIsDayExist == false)
                {
                    chklDays.Items.FindByText("30").Enabled = true;
                    chklDays.Items.FindByText("31").Enabled = false;
                }
                else
                {
                    chklDays.Items.FindByText("30").Enabled = true;
                    chklDays.Items.FindByText("31").Enabled = true;
                }
            }
        }

        /// <summary>
        /// Function to save the days value.
        /// </summary>
        private void SaveDaysValue()
        {
            // The ticked items' values are combined with OR into one bitmask, which is stored in
            // the current month's slot. For example, ticking the items valued 1 and 4 stores 5.
            mlngSelectedMonthDays = 0;

            foreach (ListItem lstDay in chklDays.Items)
            {
                if (lstDay.Selected)
                {
                    mlngSelectedMonthDays = mlngSelectedMonthDays | Convert.ToInt64(lstDay.Value);
                }
            }

            // Slot mintSelectedMonth is overwritten even when nothing is ticked, which stores 0
            // and clears that month.
            malngDaysSelectedInMonths[mintSelectedMonth] = mlngSelectedMonthDays;
        }

        /// <summary>
        /// Function to fill the time zones
        /// </summary>
        private void FillTimeZones()
        {
            Logger.Debug("Entering...");

            // Every enumerated zone is added to both zone lists, sorted with TimeZoneComparer. The
            // text is the zone's ToString and the value is its StandardName.
            TimeZoneInformation[] tzInfoArr = TimeZoneInformation.EnumZones();

            // Sort by Index
            Array.Sort(tzInfoArr, new TimeZoneComparer());
            for (int i = 0; i < tzInfoArr.Length; i++)
            {
                // The StandardName value is what gets stored as the zone id, and what
                // PopulateDataByPolicy and SetTime use to find a zone again.
                ListItem li = new ListItem(tzInfoArr[i].ToString(), tzInfoArr[i].StandardName);
                ddlTimeZones.Items.Add(li);
                ddlTimeZonesMonthly.Items.Add(li);
            }
            // Both lists default to the server's current zone, which is why a new weekly or
            // monthly policy starts in that zone.
            ddlTimeZones.SelectedValue = TimeZoneInformation.CurrentTimeZone.StandardName;
            ddlTimeZonesMonthly.SelectedValue = TimeZoneInformation.CurrentTimeZone.StandardName;
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Function to validate the input.
        /// </summary>
        /// <returns>Returns the validation message if exists</returns>
        private string Validate_input()
        {
            // Each failed check adds one to the counter and appends its localized message,
            // formatted with that counter and followed by a newline. For example, a missing server
            // and a blank name produce messages numbered 1 and 2.
            Logger.Debug("Entering...");
            string retValue = string.Empty;
            int i = 0;
            bool blnValidInput;

            //Validate Server
            if (ddlServerType.SelectedValue.Equals("-" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDC_Select) + "-"))
            {
                // The server check compares the selection against the same placeholder text
                // inserted at index 0 on first load.
                i = i + 1;
                retValue = retValue + string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDC_SelectServer) + Environment.NewLine, i);
            }

            //Validate Time zone
            if (ddlTimeZones.SelectedValue.Equals("-" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDC_Select) + "-") && this.rdoWeeklyAccess.Checked == true)
            {
                // The zone check applies only to weekly access.
                i = i + 1;
                retValue = retValue + string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDC_SelectZone) + Environment.NewLine, i);
            }

            //Validate Name
            if (txtName.Text.Trim().Length == 0)
            {
                // A name made only of spaces counts as blank.
                i = i + 1;
                retValue = retValue + string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_CannotBeBlank) + Environment.NewLine, i);
            }

            //Validate Transaction per job
            blnValidInput = CommonFunctions.ValidateTransactionsPerJob(txtTransactionPerJob.Text);

            // The per-job text, which may be "*", must pass ValidateTransactionsPerJob before the
            // save paths convert it to an integer.
            if (blnValidInput == false)
            {
                i = i + 1;
                retValue = retValue + string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_SpecifyNumericOrAsterix) + Environment.NewLine, i);
            }

            //Monthly Access
            if (rdoMonthlyAccess.Checked == true)
            {
                // The current month's ticks are saved into the array first, so they are counted.
                // All 13 slots are summed, and a total of 0 means no day was chosen in any month.
                SaveDaysValue();
                long sum = 0;
                for (int j = 0; j <= 12; j++)
                {
                    sum = sum + malngDaysSelectedInMonths[j];
                }

                if (sum == 0)
                {
                    i = i + 1;
                    retValue = retValue + string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_SelectAtLeastOneDayOfMonth) + Environment.NewLine, i);
                }
            }

            //Weekly Access
            if (rdoWeeklyAccess.Checked == true)
            {
                // Weekly access needs at least one of the eight boxes, either all days or a single
                // day.
                if (chkAllDays.Checked == false && chkMonday.Checked == false && chkTuesday.Checked == false && chkWednesday.Checked == false && chkThursday.Checked == false && chkFriday.Checked == false && chkSaturday.Checked == false && chkSunday.Checked == false)
                {
                    i = i + 1;
                    retValue = retValue + string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_SelectAtLeastOneDayOfWeek) + Environment.NewLine, i);
                }

            }

            // An empty return string means every check passed.
            Logger.Debug("Exiting...");
            return retValue;
        }

        /// <summary>
        /// Function to fill the time list
        /// </summary>
        /// <param name="ddlFromHour">From hour list control</param>
        /// <param name="ddlFromMin">From minute list control</param>
        /// <param name="ddlToHour">To hour list control</param>
        /// <param name="ddlToMin">To minute list control</param>
        private void FillTimeList(DropDownList ddlFromHour, DropDownList ddlFromMin, DropDownList ddlToHour, DropDownList ddlToMin)
        {
            // Text and value use the same column, so the shown and posted values are both plain
            // numbers such as "7" or "45".
            ddlFromHour.DataTextField = mcstrHours;
            ddlFromHour.DataValueField = mcstrHours;
            ddlFromHour.DataSource = DdlBindHour();
            ddlFromHour.DataBind();

            ddlFromMin.DataTextField = mcstrMinutes;
            ddlFromMin.DataValueField = mcstrMinutes;
            ddlFromMin.DataSource = DdlBindMinute();
            ddlFromMin.DataBind();

            ddlToHour.DataTextField = mcstrHours;
            ddlToHour.DataValueField = mcstrHours;
            ddlToHour.DataSource = DdlBindHour();
            ddlToHour.DataBind();

            ddlToMin.DataTextField = mcstrMinutes;
            ddlToMin.DataValueField = mcstrMinutes;
            ddlToMin.DataSource = DdlBindMinute();
            ddlToMin.DataBind();
        }

        /// <summary>
        /// Function to get TCodes List from Input
        /// </summary> 
        /// <param name="pstrTCodes">Input string</param>
        /// <returns>Returns the TCode list</returns>
        private string GetTCodeList(string pstrTCodes)
        {
            // The input is split on ";", each entry is trimmed, empty entries are dropped, and the
            // rest are joined with "; ". For example, " A;;B ; " becomes "A; B". Blank input
            // returns "".
            String strTCode = pstrTCodes.Trim();
            if (strTCode.Length > 0)
            {
                string[] lstrArrTCode = strTCode.Split(';');
                strTCode = string.Empty;
                if (lstrArrTCode.Length > 0)
                {
                    foreach (String lstrTCode in lstrArrTCode)
                    {
                        if (lstrTCode.Trim().Length > 0)
                        {
                            strTCode = strTCode + lstrTCode.Trim() + "; ";
                        }
                    }
                    // The trailing "; " is cut. If every entry was empty, the string stays "".
                    if (strTCode.Length > 2)
                    {
                        strTCode = strTCode.Substring(0, strTCode.Length - 2);
                    }
                }
            }

            return strTCode;
        }

        /// <summary>
        /// Function to clear month selection variables
        /// </summary>
        private void ClearStaticVariables()
        {
            // The selected-month mask and all 13 month slots are set to 0, so a first load never
            // shows stale day choices.
            mlngSelectedMonthDays = 0;
            int lintIntCount = malngDaysSelectedInMonths.Length;
            for (int lintCount = 0; lintCount < lintIntCount; lintCount++)
            {
                malngDaysSelectedInMonths[lintCount] = 0;
            }
        }

        /// <summary>
        /// Function to Initialize Days
        /// </summary>
        private void InitLstDaysValues()
        {
            // Each day item gets the value 2 to the power of its position: the first is "1", the
            // second "2" and the tenth "512". This gives every day its own bit for SaveDaysValue
            // and ReadDaysValue.
            int lintCount = 0;
            foreach (ListItem lstDay in chklDays.Items)
            {
                //  2 = 2 ^ lintCount
                lstDay.Value = Convert.ToString(Math.Pow(2, lintCount));
                lintCount++;
            }
        }

        /// <summary>
        /// Function to check whether the user is part is computer management group.
        /// </summary>
        /// <param name="pstrUserName">Name of the user</param>
        /// <returns>Returns the boolean value</returns>
        private bool IsComputerManagementGroup(string pstrUserName)
        {
            // A name counts as a local machine group when the text before its first backslash
            // matches this machine's name, ignoring case. For example, "HOST1\Admins" on machine
            // host1 matches.
            bool blnReturn = false;
            string sSPMSVersion = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
            int intUsernameindex = pstrUserName.IndexOf("\\");
            string strGroupcode = string.Empty;
            // A name without a backslash leaves the prefix empty, which cannot equal the machine
            // name, so the result is false.
            if (intUsernameindex >= 0)
            {
                strGroupcode = pstrUserName.Substring(0, intUsernameindex);
            }

            string strCompname = Environment.MachineName.ToString();
            if (strCompname.Equals(strGroupcode, StringComparison.InvariantCultureIgnoreCase))
            {
                blnReturn = true;
            }
            return blnReturn;
        }

        #endregion Private Methods
    }
}
