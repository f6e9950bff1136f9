/*
 * Runs a SharePoint layouts page that creates, edits and deletes a server access policy: name,
 * description, record limit, allowed and disallowed tables, system usage levels, target server or
 * server type, an access schedule and assigned users or groups. OnLoad checks site-admin rights,
 * reads PolicyId from the query string (0 means new), fills the lists on the first request and
 * loads an existing policy into the controls. The save and update handlers validate the form and
 * the people picker, then write the policy, server link, access rows and users before returning to
 * PolicyList.aspx. Monthly day masks persist between requests through ViewState.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization.Resources;

namespace  Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Every request passes through OnLoad, which sets mintPolicyId before any click handler runs,
    /// and through OnPreRender, which writes the month masks back to ViewState after the handlers
    /// have changed them.
    /// </summary>
    public class ServerPolicy_QS : CentralLayoutsPageBase
    {
        protected Label lblSelectDay;
        protected Label lblTimeFrom;
        protected Label lblTimeTo;
        protected Label lblError;
        protected Label lblName;
        protected Label lblDescription;
        protected Label lblTransactionPerJob;
        protected Label lblServerType;
        protected Label lblAllowTransactions;
        protected Label lblDisallowTransactions;
        protected Label lblIncorrectUserIDMessagebox;
        protected Label lblServerAccess;
        protected TextBox txtDescription;
        protected TextBox txtUserName;
        protected ImageButton imgButtonCheckNames;
        protected DropDownList ddlServerType;
        protected Panel pnlServerAccess;
        protected DropDownList ddlTimeZones;
        protected DropDownList ddlTimeZonesMonthly;
        protected CheckBox chkAllDays;
        protected DropDownList ddlAllDaysFromHour;
        protected DropDownList ddlAllDaysFromMinute;
        protected DropDownList ddlAllDaysToHour;
        protected DropDownList ddlAllDaysToMinute;
        protected CheckBox chkMonday;
        protected DropDownList ddlMondayFromHour;
        protected DropDownList ddlMondayFromMinute;
        protected DropDownList ddlMondayToHour;
        protected DropDownList ddlMondayToMinute;
        protected CheckBox chkTuesday;
        protected DropDownList ddlTuesdayFromHour;
        protected DropDownList ddlTuesdayFromMinute;
        protected DropDownList ddlTuesdayToHour;
        protected DropDownList ddlTuesdayToMinute;
        protected CheckBox chkWednesday;
        protected DropDownList ddlWednesdayFromHour;
        protected DropDownList ddlWednesdayFromMinute;
        protected DropDownList ddlWednesdayToHour;
        protected DropDownList ddlWednesdayToMinute;
        protected CheckBox chkThursday;
        protected DropDownList ddlThursdayFromHour;
        protected DropDownList ddlThursdayFromMinute;
        protected DropDownList ddlThursdayToHour;
        protected DropDownList ddlThursdayToMinute;
        protected CheckBox chkFriday;
        protected DropDownList ddlFridayFromHour;
        protected DropDownList ddlFridayFromMinute;
        protected DropDownList ddlFridayToHour;
        protected DropDownList ddlFridayToMinute;
        protected CheckBox chkSaturday;
        protected DropDownList ddlSaturdayFromHour;
        protected DropDownList ddlSaturdayFromMinute;
        protected DropDownList ddlSaturdayToHour;
        protected DropDownList ddlSaturdayToMinute;
        protected CheckBox chkSunday;
        protected DropDownList ddlSundayFromHour;
        protected DropDownList ddlSundayFromMinute;
        protected DropDownList ddlSundayToHour;
        protected DropDownList ddlSundayToMinute;
        protected RadioButton rdoWeeklyAccess;
        protected RadioButton rdostandardAccess;
        protected RadioButton rdoMonthlyAccess;
        protected ListBox lstMonth;
        protected CheckBoxList chklDays;
        protected Button btnDelete;
        protected Button btnCancel;
        protected Button btnUpdate;
        protected Button btnAddasShuttleUser;
        protected ValidationSummary vsServerPolicy;
        protected RegularExpressionValidator valRegExDescription;
        protected RegularExpressionValidator valRegExName;
        protected RequiredFieldValidator rfvName;
        protected Button btnSave;
        protected Label lblSystemUsageLevel;
        protected TextBox txtName;
        protected HtmlGenericControl divMonthlyAccess;
        protected HtmlGenericControl divWeeklyAccess;
        protected HtmlGenericControl divAddUserOrGroup;
        protected HtmlGenericControl divExistingUser;
        protected ListBox lstPolicyUsers;
        protected PeopleEditor pplEditor;
        protected Label lblMessage;
        /// <summary>
        /// ValidateUser resets this to false for each picker entry and sets it to true when the
        /// domain-group preference rejects a member domain group of a site group.
        /// </summary>
        protected bool blnIsGroup;
        protected LinkButton lbtnDeleteUser;
        protected Label lblUserRemoved;
        protected CheckBoxList chklstSystemUsageLevel;
        protected TextBox txtMaxRecordToExtract;
        protected TextBox txtAllowTables;
        protected TextBox txtDisallowTables;
        /// <summary>
        /// Policy being edited, read from the PolicyId query string in OnLoad on every request; 0
        /// selects create mode until BtnSave_Click replaces it with the id of the row it just
        /// added.
        /// </summary>
        private int mintPolicyId;
        /// <summary>
        /// Scratch day mask for the month shown in chklDays, filled by SaveDaysValue and
        /// ReadDaysValue; the lasting copy is that month's slot in malngDaysSelectedInMonths.
        /// </summary>
        private long mlngSelectedMonthDays;
 
        /// <summary>
        /// This localized text is the column name of the hour table and also the DataTextField and
        /// DataValueField of every hour list, so all three must be the same string; mcstrMinutes
        /// plays the same role for the minute lists.
        /// </summary>
        private string mcstrHours = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDS_Hours);
        private string mcstrMinutes = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDS_Minutes);
        /// <summary>
        /// Index into malngDaysSelectedInMonths of the month shown in chklDays; it follows
        /// lstMonth.SelectedIndex and travels between requests in ViewState["SelectedMonth"].
        /// </summary>
        private int mintSelectedMonth = 0;
        /// <summary>
        /// One day mask per lstMonth index, 13 slots numbered 0 through 12; bit n set means the
        /// chklDays item with value 2^n is allowed for that month. Example: slot 3 holding 6 marks
        /// the second and third day items.
        /// </summary>
        private long[] malngDaysSelectedInMonths = new long[13];

        protected override void OnPreRender(EventArgs e)
        {
            // This runs after the click and selection handlers, so the masks they changed are what
            // the next postback restores; without it the month selections would be lost between
            // requests.
            ViewState["DaysInMonths"] = malngDaysSelectedInMonths;
            ViewState["SelectedMonth"] = mintSelectedMonth;
            base.OnPreRender(e);
        }

        #region Page Load

        protected override void OnLoad(EventArgs e)
        {
            Logger.Debug("Page load started.");

            // The masks are restored before any event handler runs; on the first request ViewState
            // is empty and the freshly allocated zeroed array stays in place.
            if (IsPostBack && ViewState["DaysInMonths"] != null)
            {
                malngDaysSelectedInMonths = (long[])ViewState["DaysInMonths"];
                // OnPreRender writes both keys together, so whenever the masks are present the
                // month index is present too.
                mintSelectedMonth = (int)ViewState["SelectedMonth"];
            }

			Roles objRoles = null;

            using (SPSite oSPsite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oSPweb = oSPsite.OpenWeb())
                {
                    try
                    {
                        string siteID = oSPweb.ID.ToString().ToUpper();
                        objRoles = new Roles();

                        // A caller who is not a site admin is transferred to the error page with
                        // the localized unauthorised message, and the rest of the load does not
                        // run.
                        if (!(objRoles.CheckralneDorSiteAdmin(oSPweb)))
                        {
                            string strErrorMsg = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
                            String strUrl = CommonFunctions.GetExceptionURL(strErrorMsg);
                            Server.Transfer(strUrl);
                        }

                        // A missing PolicyId gives 0 through Convert.ToInt32(null) and puts the
                        // page in create mode; a non-numeric value throws and reaches the outer
                        // catch, which only logs it.
                        mintPolicyId = Convert.ToInt32(Request.QueryString["PolicyId"]);

                        // Add Java Script function to chklDays
                        chklDays.Attributes.Add("onclick", "javascript:return disableOtherMonths()");

                        // Add Java Script function to check chkAllDays
                        chkAllDays.Attributes.Add("onclick", "javascript:ShowHideDays()");

                        // Add Java Script function to enable related controls
                        rdostandardAccess.Attributes.Add("onclick", "javascript:EnableRelatedControl()");
                        rdoWeeklyAccess.Attributes.Add("onclick", "javascript:EnableRelatedControl()");
                        rdoMonthlyAccess.Attributes.Add("onclick", "javascript:EnableRelatedControl()");

                        // The handler returns the script's result, so a false result from
                        // CompareTime cancels the submit before the server sees it.
                        btnSave.Attributes.Add("onclick", "javascript:return CompareTime()");
                        btnUpdate.Attributes.Add("onclick", "javascript:return CompareTime()");
                        btnDelete.Attributes.Add("onclick", "javascript:return confirm('" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDS_ConfirmDeletion) + "')");
                        lbtnDeleteUser.Attributes.Add("onclick", "javascript:return ChkUserPresence();");

                        // Set Default hiding of controls
                        if (rdostandardAccess.Checked)
                        {
                            divMonthlyAccess.Attributes["Style"] = "display: none";
                            divWeeklyAccess.Attributes["Style"] = "display: none";
                        }
                        else if (rdoWeeklyAccess.Checked)
                        {
                            divMonthlyAccess.Attributes["Style"] = "display: none";
                            divWeeklyAccess.Attributes["Style"] = "display: block";
                        }
                        else if (rdoMonthlyAccess.Checked)
                        {
                            divMonthlyAccess.Attributes["Style"] = "display: block";
                            divWeeklyAccess.Attributes["Style"] = "display: none";
                        }

                        if (!IsPostBack)
                        {
                            try
                            {
                                // Clears the month masks before a fresh page fills them
                                // from the database.
                                ClearStaticVariables();
                                // Item values must become powers of two before
                                // PopulateDataByPolicy calls ReadDaysValue, because the stored
                                // masks are tested against these values.
                                InitLstDaysValues();
                                // The time lists are filled before PopulateDataByPolicy runs,
                                // because SetTime selects entries by value and needs the items to
                                // exist.
                                FillTimeList(ddlAllDaysFromHour, ddlAllDaysFromMinute, ddlAllDaysToHour, ddlAllDaysToMinute);
                                FillTimeList(ddlMondayFromHour, ddlMondayFromMinute, ddlMondayToHour, ddlMondayToMinute);
                                FillTimeList(ddlTuesdayFromHour, ddlTuesdayFromMinute, ddlTuesdayToHour, ddlTuesdayToMinute);
                                FillTimeList(ddlWednesdayFromHour, ddlWednesdayFromMinute, ddlWednesdayToHour, ddlWednesdayToMinute);
                                FillTimeList(ddlThursdayFromHour, ddlThursdayFromMinute, ddlThursdayToHour, ddlThursdayToMinute);
                                FillTimeList(ddlFridayFromHour, ddlFridayFromMinute, ddlFridayToHour, ddlFridayToMinute);
                                FillTimeList(ddlSaturdayFromHour, ddlSaturdayFromMinute, ddlSaturdayToHour, ddlSaturdayToMinute);
                                FillTimeList(ddlSundayFromHour, ddlSundayFromMinute, ddlSundayToHour, ddlSundayToMinute);

                                // The time zones, usage levels and server list are also bound
                                // before the stored policy selects its values in them.
                                FillTimeZones();

                                FillSystemUsageLevel();

                                ddlServerType.DataTextField = "SAPServer";
                                ddlServerType.DataValueField = "Id";
                                ddlServerType.DataSource = DdlBindServerType();
                                ddlServerType.DataBind();
                                // The placeholder is inserted with text only, so its value equals
                                // its text; Validate_input detects that nothing was chosen by
                                // comparing SelectedValue with this same localized string.
                                ddlServerType.Items.Insert(0, "-" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDC_Select) + "-");

                                // A new policy has no users to list and starts with standard
                                // access, so the existing-user block and both schedule sections
                                // are hidden.
                                if (mintPolicyId == 0)
                                {
                                    divExistingUser.Attributes["Style"] = "display: none";
                                    divMonthlyAccess.Attributes["Style"] = "display: none";
                                    divWeeklyAccess.Attributes["Style"] = "display: none";
                                    rdostandardAccess.Checked = true;
                                }
                                else
                                {
                                    divExistingUser.Attributes["Style"] = "display: block";
                                }
                            }
                            catch (Exception theEx)
                            {
                                Logger.Error("Error occured: ", theEx);
                                string strError = theEx.Message.ToString();
                                String strUrl = CommonFunctions.GetExceptionURL(strError);
                                Server.Transfer(strUrl);
                            }

                        }

                        // Create mode and edit mode differ in which buttons show and whether the
                        // name can be changed; this runs on postbacks too, so the mode holds
                        // across clicks.
                        if (mintPolicyId > 0)
                        {
                            Logger.Debug("Existing policy is being edited");
                            btnSave.Visible = false;
                            btnUpdate.Visible = true;
                            txtName.ReadOnly = true;
                            btnDelete.Visible = true;

                            if (!IsPostBack)
                            {
                                try
                                {
                                    // Stored data is loaded only on the first request; on
                                    // postbacks the controls keep the user's edits through
                                    // ViewState instead of being overwritten from the database.
                                    PopulateDataByPolicy();
                                    GetUserList();
                                }
                                catch (Exception theEx)
                                {
                                    Logger.Error("Error occured: ", theEx);
                                    string strError = theEx.Message.ToString();
                                    String strUrl = CommonFunctions.GetExceptionURL(strError);
                                    Server.Transfer(strUrl);
                                }
                            }

                        }
                        else
                        {
                            Logger.Debug("New policy is being created");
                            btnSave.Visible = true;
                            btnUpdate.Visible = false;
                            txtName.ReadOnly = false;
                            btnDelete.Visible = false;
                        }

                        Logger.Debug("Page load ended.");

                    }
                    catch (Exception theEx)
                    {
                        Logger.Error("Error occured: ", theEx);
                    }
                    finally
                    {
                        objRoles = null;
                    }
                }
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Saves changes to an existing policy. The form and the picker are validated first, and
        /// any message stops the save and shows both texts. The policy row and server link are then
        /// updated, and every allowed-access row is deleted and written again for the chosen
        /// schedule type. New picker users are added and the page navigates to the policy list.
        /// </summary>
        protected void BtnUpdate_Click(object sender, EventArgs e)
        {
            Logger.Debug("Button Click: ");
            bool blnSuccess = false;
            string errorMessage = Validate_input();
            string validUserMessage = ValidateUser();
            // Both checks run before anything is written, so an early return leaves the stored
            // policy unchanged.
            if (errorMessage.Trim().Length > 0 || validUserMessage.Trim().Length > 0)
            {
                lblError.Text = errorMessage;
                lblMessage.Text = validUserMessage;
                return;
            }

            Policy policyObj = null;
            AllowedAccess allowedAccessObj = null;
            PolicyServer policyServerObj = null;
            PolicyUser policyUserobj = null;

            try
            {
                policyObj = new Policy();
                allowedAccessObj = new AllowedAccess();
                policyServerObj = new PolicyServer();
                policyUserobj = new PolicyUser();

                // Standard access stores "-1" as its time zone; weekly and monthly access each
                // read their own zone list.
                string timeZonesIndex = "-1";

                if (rdoWeeklyAccess.Checked)
                {
                    timeZonesIndex = ddlTimeZones.SelectedValue;
                }
                if (rdoMonthlyAccess.Checked)
                {
                    timeZonesIndex = ddlTimeZonesMonthly.SelectedValue;
                }

                // A "*" on the form means no limit and is stored as 0; PopulateDataByPolicy turns
                // 0 back into "*" when it loads a policy.
                if (txtMaxRecordToExtract.Text == "*")
                    txtMaxRecordToExtract.Text = "0";

                // When both table fields are empty, the disallow field becomes "*" before it is
                // stored.
                if (txtAllowTables.Text.Trim().Length == 0 && txtDisallowTables.Text.Trim().Length == 0)
                    txtDisallowTables.Text = "*";

                // FillSystemUsageLevel gives each usage-level item a distinct power of two as its
                // value, so adding the selected values builds a bit mask. Example: selecting the
                // items worth 2 and 8 gives 10.
                int intSystemUsageLevels = 0;
                foreach (ListItem li in chklstSystemUsageLevel.Items)
                {
                    if (li.Selected)
                    {
                        intSystemUsageLevels += Convert.ToInt32(li.Value);
                    }
                }


                // The logged-in user's login name is passed with the policy-level fields.
                blnSuccess = policyObj.Update(mintPolicyId, Convert.ToInt32(txtMaxRecordToExtract.Text), txtDescription.Text, txtAllowTables.Text, txtDisallowTables.Text, timeZonesIndex, intSystemUsageLevels, base.Web.CurrentUser.LoginName);

                Logger.Debug("Policy Update succesfully executed.");

                // A false result only sets lblError; the remaining steps still run.
                if (blnSuccess == false)
                {
                    lblError.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorSaving);
                }

                bool isServerTypeSelected = false;
                string sapServerID = ddlServerType.SelectedValue;

                // DdlBindServerType marks server-type entries with a leading "~", which is
                // stripped here while the flag is set. Example: "~4" sends id 4 with
                // isServerTypeSelected true, while "12" sends server config 12 with the flag
                // false.
                if (sapServerID.StartsWith("~"))
                {
                    isServerTypeSelected = true;
                    sapServerID = sapServerID.Remove(0, 1);
                }

                blnSuccess = policyServerObj.Update(mintPolicyId, Convert.ToInt32(sapServerID), isServerTypeSelected, base.Web.CurrentUser.LoginName);

                Logger.Debug("Policy Server Update succesfully executed.");

                if (blnSuccess == false)
                {
                    lblError.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorAddingServer);
                }

                // The old schedule rows are removed first, so the save routine below writes the
                // whole schedule again rather than adding to it.
                blnSuccess = allowedAccessObj.Delete(mintPolicyId);

                // Save_MonthlyAccess depends on Validate_input having called SaveDaysValue, which
                // copied the month on screen into the mask array.
                if (rdostandardAccess.Checked)
                {
                    Save_StandardAccess(allowedAccessObj);
                }
                else if (rdoWeeklyAccess.Checked)
                {
                    Save_WeeklyAccess(allowedAccessObj);
                }
                else if (rdoMonthlyAccess.Checked)
                {
                    Save_MonthlyAccess(allowedAccessObj);
                }
                // The masks are zeroed once they are written, so the copy that OnPreRender stores
                // in ViewState is empty.
                for (int i = 0, loopTo = malngDaysSelectedInMonths.Length - 1; i <= loopTo; i++)
                    malngDaysSelectedInMonths[i] = 0L;

                lblMessage.Text = string.Empty;
                // Users are added only when the picker resolved at least one entity; ValidateUser
                // has already rejected duplicates and disallowed groups.
                int iNoOfEntities = Convert.ToInt32(pplEditor.ResolvedEntities.Count);
                if (iNoOfEntities != 0)
                {
                    AddUser();
                }

                CommonFunctions.NavigateToPage(Request.RawUrl, "PolicyList.aspx?PID=1003", Response, Server);               

            }
            catch (Exception theEx)
            {
                Logger.Error("Error occured: ", theEx);
                string strError = theEx.Message.ToString();
                String strUrl = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strUrl);

            }
            finally
            {
                policyObj = null;
                allowedAccessObj = null;
                policyServerObj = null;
                policyUserobj = null;
            }
        }

        /// <summary>
        /// Creates a new policy. The handler validates the form and the picker and rejects a name
        /// already used in the site configuration. It then adds the policy, reads the new id back
        /// by name, links the server, and writes the schedule and the users before navigating to
        /// the policy list. If the add, the server link or the schedule write fails, the policy row
        /// is deleted again.
        /// </summary>
        protected void BtnSave_Click(object sender, EventArgs e)
        {

            Logger.Debug("Button Click: ");

            bool blnSuccess = false;

            // The disallow default is applied here before validation, and again just before the
            // add.
            if (txtAllowTables.Text.Trim().Length == 0 && txtDisallowTables.Text.Trim().Length == 0)
                txtDisallowTables.Text = "*";

            string errorMessage = Validate_input();
            string validUserMessage = ValidateUser();

            if (errorMessage.Trim().Length > 0 || validUserMessage.Trim().Length > 0)
            {
                lblError.Text = errorMessage;
                lblMessage.Text = validUserMessage;
                return;
            }

            Policy policyObj = new Policy();
            string siteId = "";
            AllowedAccess allowedAccessObj;
            PolicyServer policyServerObj;

            using (SPSite oSPsite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oSPweb = oSPsite.OpenWeb())
                {
                    try
                    {
                        //Get the Central Admin SiteId
                        siteId = oSPweb.ID.ToString();

                        SiteConfiguration siteConfigIdObj = new SiteConfiguration();
                        allowedAccessObj = new AllowedAccess();
                        policyServerObj = new PolicyServer();
                        PolicyUser policyUserobj = new PolicyUser();
                        int intSiteconfigid;

                        blnSuccess = true;

                        string timeZonesIndex = string.Empty;

                        // This id scopes the duplicate-name check, the add, and the lookup of the
                        // new policy's id.
                        intSiteconfigid = siteConfigIdObj.GetSiteConfigIDBySiteID(siteId);

                        //add system usage

                        int intSystemUsageLevels = 0;
                        foreach (ListItem li in chklstSystemUsageLevel.Items)
                        {
                            if (li.Selected)
                            {
                                intSystemUsageLevels += Convert.ToInt32(li.Value);
                            }
                        }

                        //check if policy name already exists within site
                        if ((policyObj.IsPolicyExistInSite(txtName.Text, intSiteconfigid, Common.EnuProductType.queryShuttle)))
                        {
                            // A duplicate name stops the save here with a message; nothing has
                            // been written yet, so nothing needs to be removed.
                            lblError.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_AlreadyExists);
                            return;
                        }

                        timeZonesIndex = "-1";

                        if (rdoWeeklyAccess.Checked)
                        {
                            timeZonesIndex = ddlTimeZones.SelectedValue;
                        }
                        if (rdoMonthlyAccess.Checked)
                        {
                            timeZonesIndex = ddlTimeZonesMonthly.SelectedValue;
                        }

                        if (txtMaxRecordToExtract.Text == "*")
                            txtMaxRecordToExtract.Text = "0";

                        if (txtAllowTables.Text.Trim().Length == 0 && txtDisallowTables.Text.Trim().Length == 0)
                            txtDisallowTables.Text = "*";

                        //Add in Policy Table
                        blnSuccess = policyObj.Add(txtName.Text, Convert.ToInt32(txtMaxRecordToExtract.Text), intSiteconfigid, txtDescription.Text, txtAllowTables.Text, txtDisallowTables.Text, timeZonesIndex, intSystemUsageLevels, base.Web.CurrentUser.LoginName);


                        Logger.Debug("Policy add successfully executed.");

                        // From here on, failures are raised as exceptions that carry the localized
                        // message, so the outer catch both removes the policy and shows that
                        // message on the error page.
                        if (blnSuccess == false)
                        {
                            throw new Exception(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorCreating));
                        }

                        //Get the PolicyId of the policy just added by its name
                        mintPolicyId = policyObj.GetPolicyIDByPolicyNameforProductForSite(txtName.Text, (int)Common.EnuProductType.queryShuttle, intSiteconfigid);

                        //Add in PolicyServer
                        bool isServerTypeSelected = false;

                        string sapServerID = ddlServerType.SelectedValue;

                        if (sapServerID.StartsWith("~"))
                        {
                            isServerTypeSelected = true;
                            sapServerID = sapServerID.Remove(0, 1);
                        }


                        // The "~" convention is the same as in BtnUpdate_Click: a type entry is
                        // stored with the flag set, a single server without it.
                        blnSuccess = policyServerObj.Add(mintPolicyId, Convert.ToInt32(sapServerID), isServerTypeSelected, base.Web.CurrentUser.LoginName);

                        Logger.Debug("Add to Policy Server successfully executed");

                        if (blnSuccess == false)
                        {
                            throw new Exception(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorAddingServer));
                        }



                        // Save Allowed Access Values
                        if (rdostandardAccess.Checked)
                        {
                            // Any choice other than standard or weekly falls through to the
                            // monthly branch.
                            Save_StandardAccess(allowedAccessObj);
                        }
                        else if (rdoWeeklyAccess.Checked)
                        {
                            Save_WeeklyAccess(allowedAccessObj);

                        }
                        else
                        {
                            Save_MonthlyAccess(allowedAccessObj);

                        }

                        // Errors from the picker and from navigation are handled here by a
                        // transfer to the error page, so they do not reach the outer catch that
                        // deletes the policy.
                        try
                        {
                            // Add to Policy User Table
                            lblMessage.Text = string.Empty;
                            int iNoOfEntities = Convert.ToInt32(pplEditor.ResolvedEntities.Count);
                            if (iNoOfEntities != 0)
                            {
                                AddUser();
                            }

                            //**************Redirect to policy list page**************
                            CommonFunctions.NavigateToPage(Request.RawUrl, "PolicyList.aspx?PID=1003", Response, Server);
                        }
                        catch (Exception theEx)
                        {
                            Logger.Error("Error occured: ", theEx);
                            string strError = theEx.Message.ToString();
                            String strUrl = CommonFunctions.GetExceptionURL(strError);
                            Server.Transfer(strUrl);
                        }


                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        // A ThreadAbortException, such as the one Server.Transfer raises when it
                        // ends the request, is rethrown unchanged, so the catch below does not
                        // delete a policy that was already saved.
                        throw;
                    }
                    catch (Exception theEx)
                    {
                        // This is reached when the add, the server link or a schedule write fails;
                        // the policy is deleted by mintPolicyId before the error page is shown.
                        Logger.Error("Error occured: ", theEx);
                        //Now you delete this policy entry.
                        policyObj.DeletePolicyByPolicyId(mintPolicyId);
                        string strError = theEx.Message.ToString();
                        String strUrl = CommonFunctions.GetExceptionURL(strError);
                        Server.Transfer(strUrl);
                    }
                    finally
                    {
                        policyObj = null;
                        allowedAccessObj = null;
                        policyServerObj = null;
                    }

                }
            }
        }

        /// <summary>
        /// Leaves the page without saving, so nothing entered on the form is written.
        /// </summary>
        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: ");

                CommonFunctions.NavigateToPage(Request.RawUrl, "PolicyList.aspx?PID=1003", Response, Server);

            }
            catch (Exception theEx)
            {
                Logger.Error("Error occured: ", theEx);
                string strError = theEx.Message.ToString();
                String strUrl = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strUrl);
            }
        }

        /// <summary>
        /// Removes each selected user from the policy. A failed removal adds that user to
        /// lblMessage in the form "error 'u1'; 'u2'", while a success shows the removed notice and
        /// adds the name to deletedUsers. The list is then reloaded. The finally block writes one
        /// audit entry for all removed users, even when the loop stopped on an exception.
        /// </summary>
        protected void OnlbtnDeleteUser_click(object sender, EventArgs e)
        {
            Logger.Debug("Button Click: ");

            PolicyUser policyUserObj = null;

            string deletedUsers = string.Empty;
            try
            {
                policyUserObj = new PolicyUser();

                String policyUserID = string.Empty;

                if (lstPolicyUsers.SelectedIndex == -1)
                {
                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_SelectUser);
                }
                else
                {
                    for (int i = 0; i < lstPolicyUsers.Items.Count; i++)
                    {
                        if (lstPolicyUsers.Items[i].Selected == true)
                        {
                            // Items were added with text only, so the value is the user or group
                            // name itself.
                            policyUserID = lstPolicyUsers.Items[i].Value;

                            bool isSuccess = false;

                            isSuccess = policyUserObj.DeletralneDorUserNameByPolicyId(policyUserID, mintPolicyId);

                            if (isSuccess == false)
                            {
                                if (lblMessage.Text.Length == 0)
                                {
                                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorRemovingUser) + " '" + policyUserID + "'";
                                }
                                else
                                {
                                    lblMessage.Text += "; '" + policyUserID + "'";
                                }
                            }
                            else
                            {
                                lblUserRemoved.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_UserRemoved);
                                lblUserRemoved.CssClass = "ms-successcolor";
                                deletedUsers = deletedUsers + policyUserID + "; ";
                            }
                        }
                    }
                    // The list is reloaded from storage so that it shows what is actually still
                    // assigned after the removals.
                    GetUserList();
                }



            }
            catch (Exception theEx)
            {
                Logger.Error("Error occured: ", theEx);
                string strError = theEx.Message.ToString();
                String strUrl = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strUrl);
            }
            finally
            {
                policyUserObj = null;
                //***********Audit Log Message******
                try
                {
                    // No audit entry is written when nothing was removed.
                    if (!string.IsNullOrEmpty(deletedUsers))
                    {
                        SiteConfiguration siteconfigobj = new SiteConfiguration();
                        int siteConfigId = siteconfigobj.GetSiteConfigIDBySiteID(base.Web.ID.ToString());

                        AuditLogManager.DeletedPolicyUsersAuditLog(mintPolicyId, deletedUsers, base.Web.CurrentUser.LoginName, siteConfigId, Common.EnuProductType.queryShuttle);
                    }
                }
                catch (Exception theEx)
                {
                    Logger.Error("Error occured: ", theEx);
                    string strError = theEx.Message.ToString();
                    String strUrl = CommonFunctions.GetExceptionURL(strError);
                    Server.Transfer(strUrl);
                }
                //***********************************
            }

        }


        /// <summary>
        /// Deletes the whole policy under the current user's login, then navigates to the policy
        /// list; a false result only sets lblError before the navigation.
        /// </summary>
        protected void BtnDelete_Click(object sender, EventArgs e)
        {

            Policy policyObj = null;

            try
            {
                Logger.Debug("Button Click: ");

                policyObj = new Policy();
                bool isSuccess = true;

                isSuccess = policyObj.DeletePolicyByPolicyId_QS(mintPolicyId, base.Web.CurrentUser.LoginName);

                if (isSuccess == false)
                {
                    lblError.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_DeletionFailed);
                }

                CommonFunctions.NavigateToPage(Request.RawUrl, "PolicyList.aspx?PID=1003", Response, Server);

            }
            catch (Exception theEx)
            {
                Logger.Error("Error occured: ", theEx);
                // The exception text may hold resource ids; they are replaced with strings in the
                // current UI culture before the message goes to the error page.
                string strTempError = SPResources.ReplaceIdsWithLocalizedString(theEx.Message.ToString(), Resources.Talberen_Common.ResourceManager.BaseName, (uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                string strError = strTempError;
                String strUrl = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strUrl);
            }
            finally
            {
                policyObj = null;
            }

        }

        /// <summary>
        /// Switches the month shown in chklDays. The current checkboxes are saved into the old
        /// month's slot, the index moves, the new month's mask is loaded, and days 30 and 31 are
        /// enabled or disabled for that month.
        /// </summary>
        protected void LstMonth_OnSelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            // Save "days" values for previous selected month
            SaveDaysValue();
            // This must follow SaveDaysValue; moving the index first would write the old month's
            // checkboxes into the new month's slot.
            mintSelectedMonth = lstMonth.SelectedIndex;
            ReadDaysValue();
            DisableExtraDays();
        }

        #endregion // Event Handling

        /// <summary>
        /// This function returns a table containing Hours of a day
        /// </summary>
        /// <returns>System.Data.DataTable</returns>
        protected DataTable DdlBindHour()
        {
            // Produces 24 rows, "0" to "23", in one column named by the localized hours text.
            DataTable dt = new DataTable();
            dt.Columns.Add(mcstrHours);
            for (int i = 0; i <= 23; i++)
            {
                DataRow row;
                row = dt.NewRow();
                row[mcstrHours] = i.ToString();
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// This function returns a table containing minutes of an hour
        /// </summary>
        /// <returns>System.Data.DataTable</returns>
        protected DataTable DdlBindMinute()
        {
            // Steps by 5 and produces 12 rows, "0" to "55"; a time whose minute is not a multiple
            // of five has no matching entry in the minute lists.
            DataTable dt = new DataTable();
            dt.Columns.Add(mcstrMinutes);
            for (int i = 0; i < 60; i += 5)
            {
                DataRow row;
                row = dt.NewRow();
                row[mcstrMinutes] = i.ToString();
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// This function returns a table containing all the SAP server types and SAP Servers of the site.
        /// </summary>
        /// <returns>System.Data.DataTable</returns>
        protected DataTable DdlBindServerType()
        {
            // Builds one list of server types followed by configured servers. Type rows get the
            // value "~" plus the type id and text ending in "(Type)", while server rows keep their
            // own id and name. Errors are logged, and the method returns the table built so far,
            // or null if the table was never created.
            Logger.Debug("Entering...");
            SapServersConfiguration sapServerObj = null;

            DataTable newTable = null;

            using (SPSite oSPsite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oSPweb = oSPsite.OpenWeb())
                {

                    try
                    {
                        sapServerObj = new SapServersConfiguration();

                        ServerTypes typesObj = new ServerTypes();

                        newTable = new DataTable();

                        string siteId = oSPweb.ID.ToString();

                        // Define first newTable Column
                        newTable.Columns.Add("ID");
                        newTable.Columns.Add("SAPServer");

                        DataTable dttableSapServerConfig = sapServerObj.GetSapServerConfigurationListBySiteId(siteId);
                        DataTable dttableSapServerType = typesObj.GetServerTypeList();

                        DataRow rowType;
                        foreach (DataRow dtrType in dttableSapServerType.Rows)
                        {
                            rowType = newTable.NewRow();

                            // The "~" marker is how the save handlers and PopulateDataByPolicy
                            // tell a server type from a single server.
                            rowType["Id"] = "~" + dtrType["SERVERTYPEID"].ToString();
                            rowType["SAPServer"] = dtrType["DESCRIPTION"].ToString() + "(Type)";
                            newTable.Rows.Add(rowType);
                        }
                        DataRow row;
                        foreach (DataRow dtr in dttableSapServerConfig.Rows)
                        {
                            row = newTable.NewRow();
                            row["Id"] = dtr["Id"];
                            row["SAPServer"] = dtr["SAPServer"];

                            newTable.Rows.Add(row);
                        }


                        typesObj = null;
                        dttableSapServerType = null;
                        dttableSapServerConfig = null;


                        Logger.Debug("Exiting...");
                    }
                    catch (Exception theEx)
                    {
                        Logger.Error("Error occured: ", theEx);
                    }
                    finally
                    {
                        sapServerObj = null;
                    }
                }
            }
            return newTable;
        }

        /// <summary>
        /// This function populates data for a selected policy
        /// </summary>
        protected void PopulateDataByPolicy()
        {
            // Loads the policy's rows. Policy-level fields come from the first row, and each row
            // adds one schedule entry according to its ACCESSTYPE. Weekly rows tick their day and
            // set its times, monthly rows fill the mask array, and standard access hides both
            // schedule sections. The first month is then shown and the usage levels are ticked;
            // any error transfers to the error page.
            Policy policyObj = null;
            DataTable dttablePolicy = null;
            DataRow dr = null;

            try
            {
                Logger.Debug("Entering...");
                policyObj = new Policy();

                SapServersConfiguration sapserverobj = new SapServersConfiguration();

                dttablePolicy = policyObj.GetPolicyDetailsByPolicyId_QS(mintPolicyId);

                // The policy must have at least one row; an empty result throws here and goes to
                // the error page.
                dr = dttablePolicy.Rows[0];
                string saveLocationTimeZoneIndex = string.Empty;
                txtName.ReadOnly = false;

                txtName.Text = dr["NAME"].ToString();
                //Make the Name read only whenever the policy has been clicked from the list
                txtName.ReadOnly = true;
                txtDescription.Text = dr["DESCRIPTION"].ToString();


                string servertype = dr["SERVERTYPE"].ToString();
                string sapserverID = dr["SAPSERVERCONFIGID"].ToString();

                string systemUsageLevelsValue = dr["ALLOWEDSystemUsageLEVELS"].ToString();

                txtMaxRecordToExtract.Text = dr["RECORDSPERRUN"].ToString();
                txtAllowTables.Text = dr["ALLOWTABLE"].ToString();

                txtDisallowTables.Text = dr["DISALLOWTABLE"].ToString();

                // A stored "True" means the link points to a server type, so the "~" prefix is
                // added back to match the value used in ddlServerType.
                if (servertype.Equals("True"))
                {
                    sapserverID = "~" + sapserverID;
                }

                // A stored 0 is shown as "*", the reverse of what the save handlers do.
                if (txtMaxRecordToExtract.Text == "0")
                {
                    txtMaxRecordToExtract.Text = "*";
                }

                ddlServerType.SelectedValue = sapserverID;
                var loopTo = dttablePolicy.Rows.Count;

                for (int i = 0; i < loopTo; i++)
                {


                    Common.EnuSAPAccessType intEnuSapType = (EnuSAPAccessType)Convert.ToInt32(dttablePolicy.Rows[i]["ACCESSTYPE"]);

                    switch (intEnuSapType)
                    {
                        // It's Standard Acess
                        case EnuSAPAccessType.Standard:
                            {
                                rdostandardAccess.Checked = true;
                                saveLocationTimeZoneIndex = DataAccessLayer.TimeZoneInformation.CurrentTimeZone.StandardName;
                                divMonthlyAccess.Attributes["Style"] = "display: none";
                                divWeeklyAccess.Attributes["Style"] = "display: none";
                                break;
                            }
                        // It's Weekly Access
                        case EnuSAPAccessType.Weekly:
                            {
                                rdoWeeklyAccess.Checked = true;
                                // TIMEZONEID holds the zone's standard name, which is the value
                                // used by the time zone lists and by SetTime for conversion.
                                saveLocationTimeZoneIndex = Convert.ToString(dttablePolicy.Rows[i]["TIMEZONEID"]);
                                rdoWeeklyAccess.Checked = true;
                                // For weekly rows, DAY holds a DaysOfTheWeek value, either a
                                // single day or All, and the inner switch maps it to that day's
                                // controls.
                                DaysOfTheWeek enmDay = (DaysOfTheWeek)Convert.ToInt32(dttablePolicy.Rows[i]["DAY"]);

                                // Check the value of the day and enable/disable related controls
                                switch (enmDay)
                                {
                                    case DaysOfTheWeek.All:
                                        {
                                            // SetTime ticks the checkbox and converts the stored
                                            // universal times back into the policy's zone before
                                            // it selects the hour and minute.
                                            SetTime(chkAllDays, ddlAllDaysFromHour, ddlAllDaysFromMinute, ddlAllDaysToHour, ddlAllDaysToMinute, dttablePolicy.Rows[i], saveLocationTimeZoneIndex);
                                            break;
                                        }
                                    case DaysOfTheWeek.Monday:
                                        {
                                            SetTime(chkMonday, ddlMondayFromHour, ddlMondayFromMinute, ddlMondayToHour, ddlMondayToMinute, dttablePolicy.Rows[i], saveLocationTimeZoneIndex);
                                            break;
                                        }
                                    case DaysOfTheWeek.Tuesday:
                                        {
                                            SetTime(chkTuesday, ddlTuesdayFromHour, ddlTuesdayFromMinute, ddlTuesdayToHour, ddlTuesdayToMinute, dttablePolicy.Rows[i], saveLocationTimeZoneIndex);
                                            break;
                                        }
                                    case DaysOfTheWeek.Wednesday:
                                        {
                                            SetTime(chkWednesday, ddlWednesdayFromHour, ddlWednesdayFromMinute, ddlWednesdayToHour, ddlWednesdayToMinute, dttablePolicy.Rows[i], saveLocationTimeZoneIndex);
                                            break;
                                        }
                                    case DaysOfTheWeek.Thursday:
                                        {
                                            SetTime(chkThursday, ddlThursdayFromHour, ddlThursdayFromMinute, ddlThursdayToHour, ddlThursdayToMinute, dttablePolicy.Rows[i], saveLocationTimeZoneIndex);
                                            break;
                                        }
                                    case DaysOfTheWeek.Friday:
                                        {
                                            SetTime(chkFriday, ddlFridayFromHour, ddlFridayFromMinute, ddlFridayToHour, ddlFridayToMinute, dttablePolicy.Rows[i], saveLocationTimeZoneIndex);
                                            break;
                                        }
                                    case DaysOfTheWeek.Saturday:
                                        {
                                            SetTime(chkSaturday, ddlSaturdayFromHour, ddlSaturdayFromMinute, ddlSaturdayToHour, ddlSaturdayToMinute, dttablePolicy.Rows[i], saveLocationTimeZoneIndex);
                                            break;
                                        }
                                    case DaysOfTheWeek.Sunday:
                                        {
                                            SetTime(chkSunday, ddlSundayFromHour, ddlSundayFromMinute, ddlSundayToHour, ddlSundayToMinute, dttablePolicy.Rows[i], saveLocationTimeZoneIndex);
                                            break;
                                        }
                                }
                                // Save the policy's time zone
                                ddlTimeZones.SelectedValue = saveLocationTimeZoneIndex;
                                divMonthlyAccess.Attributes["Style"] = "display: none";
                                divWeeklyAccess.Attributes["Style"] = "display: block";
                                break;
                            }

                        // It's monthly access
                        case EnuSAPAccessType.Monthly:
                            {
                                rdoMonthlyAccess.Checked = true;
                                saveLocationTimeZoneIndex = Convert.ToString(dttablePolicy.Rows[i]["TIMEZONEID"]);
                                // MONTH is the lstMonth index and DAY is the day mask for that
                                // month, so each monthly row fills one slot.
                                int intMonth = Convert.ToInt32(dttablePolicy.Rows[i]["MONTH"]);
                                long lngDays = Convert.ToInt32(dttablePolicy.Rows[i]["DAY"]);
                                malngDaysSelectedInMonths[intMonth] = lngDays;
                                ddlTimeZonesMonthly.SelectedValue = saveLocationTimeZoneIndex;
                                divMonthlyAccess.Attributes["Style"] = "display: block";
                                divWeeklyAccess.Attributes["Style"] = "display: none";
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }

                // Slot 0 is shown after loading; ReadDaysValue depends on InitLstDaysValues having
                // already set the item values.
                lstMonth.SelectedIndex = 0;
                mintSelectedMonth = lstMonth.SelectedIndex;
                ReadDaysValue();

                CheckSystemUsageLevels(systemUsageLevelsValue);


                Logger.Debug("Exiting...");
            }
            catch (Exception theEx)
            {
                Logger.Error("Error occured: ", theEx);
                string strError = theEx.Message.ToString();
                String strUrl = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strUrl);
            }
            finally
            {
                policyObj = null;
                dttablePolicy = null;
                dr = null;
            }

        }

        /// <summary>
        /// This function fills the list of users and groups assigned to this policy
        /// and returns the first column of the first record.
        /// </summary>
        /// <returns></returns>
        protected string GetUserList()
        {
            // Returns column 0 of the first row, or null when the policy has no users. Only rows
            // whose column 1 is not blank are listed, and the table is disposed before returning.
            Logger.Debug("Entering...");
            string policyID = null;
            PolicyUser policyUserObj = null;
            DataTable dtTableUserGroup = null;
            try
            {
                policyUserObj = new PolicyUser();

                dtTableUserGroup = policyUserObj.GetUserGroupListByPolicyId(mintPolicyId);


                lstPolicyUsers.Items.Clear();

                foreach (DataRow dr in dtTableUserGroup.Rows)
                {
                    if (dr[1].ToString().Trim().Length != 0)
                    {
                        lstPolicyUsers.Items.Add(new ListItem(dr[1].ToString()));

                    }

                }
                if (dtTableUserGroup.Rows.Count > 0)
                {
                    //Saving PolicyId of the first record of the PolicyUser table
                    policyID = dtTableUserGroup.Rows[0][0].ToString();
                }

                dtTableUserGroup.Dispose();
                Logger.Debug("Exiting...");
                return policyID;

            }
            catch (Exception theEx)
            {
                Logger.Error("Error occured: ", theEx);
                string strError = theEx.Message.ToString();
                String strUrl = CommonFunctions.GetExceptionURL(strError);
                Server.Transfer(strUrl);
                return policyID;

            }
            finally
            {
                policyUserObj = null;
            }

        }

        /// <summary>
        /// Adds each resolved picker entry to the policy. The entry's key is stored, except when
        /// the CentralSPVersion setting starts with "15" and the entry resolves to a domain group;
        /// then its Description is stored instead. A failed lookup is logged at debug level and the
        /// key is kept. The finally block audits the names added so far, even if an add throws
        /// partway through.
        /// </summary>
        protected void AddUser()
        {
            //Saving the Person object in the PolicyUser table
            int iNoOfEntities = Convert.ToInt32(pplEditor.ResolvedEntities.Count);
            string sUserName = string.Empty;
            PolicyUser policyUserObj = new PolicyUser();

            // **** Log Policy users Added to Policy
            string sAddedUsers = string.Empty;

            try
            {
                for (int iCtr = 0; iCtr < iNoOfEntities; iCtr++)
                {
                    PickerEntity user1 = (PickerEntity)pplEditor.ResolvedEntities[iCtr];
                    sUserName = user1.Key;

                    string spVersion = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                    if (spVersion.StartsWith("15"))
                    {
                        using (SPSite oSPsite = new SPSite(SPContext.Current.Web.Url))
                        {
                            using (SPWeb oSPweb = oSPsite.OpenWeb())
                            {
                                try
                                {
                                    SPUser user12 = SPCommonFunctions.GetSPUserFromName(oSPweb, sUserName);
                                    if (user12.IsDomainGroup)
                                    {
                                        sUserName = user1.Description;
                                    }

                                }
                                catch (Exception e)
                                {
                                    Logger.Debug("Error occured: ", e);
                                }
                            }
                        }
                    }

                    // The name is added to the audit list only after its add returns, so the audit
                    // names only users that reached storage.
                    policyUserObj.Add(mintPolicyId, sUserName);

                    sAddedUsers = sAddedUsers + sUserName + "; ";
                }
            }
            finally
            {
                //Log Policy users Added to Policy
                if (!string.IsNullOrEmpty(sAddedUsers))
                {
                    SiteConfiguration siteconfigobj = new SiteConfiguration();
                    int siteConfigId = siteconfigobj.GetSiteConfigIDBySiteID(base.Web.ID.ToString());
                    AuditLogManager.AddPolicyUsersAuditLog(mintPolicyId, sAddedUsers, base.Web.CurrentUser.LoginName, siteConfigId, Common.EnuProductType.queryShuttle);
                }
            }
        }



        #region Validation Functions

        /// <summary>
        /// Checks each resolved picker entry and returns an HTML message, empty when all entries
        /// pass. Names go into four lists: already assigned to this policy, domain groups refused
        /// by the site's domain-group preference, site groups whose membership is hidden from
        /// non-members (the success list), and names that fail SharePointUserExists. Each list that
        /// is not empty adds its localized heading and its names to the result.
        /// </summary>
        protected string ValidateUser()
        {
            Logger.Debug("Entering...");
            string error = string.Empty;

            using (SPSite oSPsite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb oSPweb = oSPsite.OpenWeb())
                {
                    //** Added to Check if any user provided does not exist in the SharePoint****
                    int iNoOfEntities = Convert.ToInt32(pplEditor.ResolvedEntities.Count);
                    String erroruser = string.Empty;
                    string erroruserBadPermissions = string.Empty;
                    string success = string.Empty;
                    string erroruserBadPermissionsAll = string.Empty;
                    string errorinvaliduser = string.Empty;
                    string sUserName = string.Empty;

                    SiteConfiguration siteconfigobj = new SiteConfiguration();

                    CommonFunctions mobjCmnFunctions = new CommonFunctions();
                    string sSiteID = oSPweb.ID.ToString().ToUpper();
                    int siteconfigid = siteconfigobj.GetSiteConfigIDBySiteID(sSiteID);

                    PolicyUser policyUserobj = new PolicyUser();
                    //****************************************************************************


                    for (int iCtr = 0; iCtr < iNoOfEntities; iCtr++)
                    {
                        blnIsGroup = false;
                        PickerEntity user1 = (PickerEntity)pplEditor.ResolvedEntities[iCtr];
                        sUserName = user1.Key;

                        // SharePointUserExists also clears lblMessage on each call.
                        if (SharePointUserExists(sUserName))
                        {

                            Logger.Debug("SharePoint User Exists - " + sUserName);
                            try
                            {
                                SPUser user12;
                                user12 = SPCommonFunctions.GetSPUserFromName(oSPweb, sUserName);
                                // When the helper returns null, the site's AllUsers collection is
                                // tried with the same name.
                                if (user12 == null)
                                {
                                    user12 = oSPweb.AllUsers[sUserName];
                                }

                                if (user12.IsDomainGroup == false)
                                {
                                    Logger.Debug("Not a Domain Group");
                                    if (policyUserobj.UserExistsByPid(sUserName, mintPolicyId))
                                    {
                                        erroruser = erroruser + sUserName + "; ";

                                    }


                                }
                                else
                                {
                                    // Groups local to this machine skip the preference check and
                                    // are only tested for duplicates.
                                    if (!IsComputerManagementGroup(user12.LoginName))
                                    {
                                        Logger.Debug("User a Domain Group.");
                                        SitePrefrences sitepreobj = new SitePrefrences();
                                        string spVersion = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                                        if (spVersion.StartsWith("15"))
                                        {
                                            sUserName = user1.Description;
                                        }
                                        // The preference decides whether domain groups may be
                                        // assigned: if it allows them, only the duplicate check
                                        // applies; if not, the group is listed as refused.
                                        if (sitepreobj.GetDomainGroupPreference(siteconfigid))
                                        {
                                            if (policyUserobj.UserExistsByPid(sUserName, mintPolicyId))
                                            {

                                                erroruser = erroruser + sUserName + "; ";

                                            }
                                        }
                                        else
                                        {
                                            erroruserBadPermissions = erroruserBadPermissions + sUserName + "; ";

                                        }



                                    }
                                    else
                                    {
                                        Logger.Debug("User a computer management group");
                                        if (policyUserobj.UserExistsByPid(sUserName, mintPolicyId))
                                        {
                                            erroruser = erroruser + sUserName + "; ";
                                        }

                                    }
                                }
                            }
                            catch
                            {

                                // Any failure in the user path is taken to mean the name is a site
                                // group; a name missing from SiteGroups throws here, outside the
                                // inner try, and leaves this method.
                                SPGroup group = oSPweb.SiteGroups[sUserName];
                                Logger.Debug(sUserName + " is an SPGroup");
                                try
                                {
                                    // A group whose membership only its members may view cannot be
                                    // expanded, so it goes to the success list, which feeds the
                                    // CannotAddGroupsWithoutPermissions message.
                                    if (group.OnlyAllowMembersViewMembership == false)
                                    {
                                        if (policyUserobj.UserExistsByPid(sUserName, mintPolicyId))
                                        {
                                            erroruser = erroruser + group.Name + "; ";
                                        }
                                        else
                                        {
                                            SitePrefrences sitepreobj = new SitePrefrences();

                                            // For a group not yet assigned, each member that is a
                                            // domain group not local to this machine is refused
                                            // when the site preference disallows domain groups;
                                            // the first entry names the group, and later entries
                                            // name only the member.
                                            foreach (SPUser user in group.Users)
                                            {
                                                if (user.IsDomainGroup && !IsComputerManagementGroup(user.LoginName))
                                                {
                                                    string spVersion = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                                                    if (spVersion.StartsWith("15"))
                                                    {
                                                        sUserName = user1.Description;
                                                    }

                                                    if (sitepreobj.GetDomainGroupPreference(siteconfigid) == false)
                                                    {
                                                        blnIsGroup = true;
                                                        if (erroruserBadPermissions.Length == 0)
                                                        {
                                                            erroruserBadPermissions = "<b>" + sUserName + "</b> DomainGroup-: <b>" + user.ToString() + "</b>; ";
                                                        }
                                                        else
                                                        {
                                                            erroruserBadPermissions = erroruserBadPermissions + "<b>" + user.ToString() + "</b>; ";
                                                        }

                                                        erroruserBadPermissions = erroruserBadPermissions + "<br>";
                                                    }
                                                }

                                            }

                                        }
                                    }
                                    else
                                    {
                                        if (success.Length == 0)
                                        {
                                            success = group.Name + "; ";
                                        }
                                        else
                                        {
                                            success = success + group.Name + "; ";
                                        }
                                    }
                                }
                                catch
                                {


                                }
                            }

                        }
                        else
                        {
                            errorinvaliduser = errorinvaliduser + sUserName + "; ";
                        }

                        // This entry's refusals are moved into the overall list and the per-entry
                        // list is reset, so the first-entry format above starts again for each
                        // group.
                        erroruserBadPermissionsAll += erroruserBadPermissions;
                        erroruserBadPermissions = string.Empty;
                    }

                    // Nothing is built when all four lists are empty, so the caller gets an empty
                    // string and the save goes ahead.
                    if (erroruser != string.Empty || erroruserBadPermissionsAll != string.Empty || success != string.Empty || errorinvaliduser != string.Empty)
                    {
                        if (erroruser != string.Empty)
                        {
                            // Drops the trailing "; ". Example: "u1; u2; " becomes "u1; u2".
                            erroruser = erroruser.Substring(0, erroruser.Length - 2);
                            error = "<br>" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_AlreadyAssigned) + " <br><b>" + erroruser + "</b>.<br>";
                        }
                        if (erroruserBadPermissionsAll != string.Empty)
                        {
                            erroruserBadPermissionsAll = erroruserBadPermissionsAll.Substring(0, erroruserBadPermissionsAll.Length - 2);
                            error = error + "<br>" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_CannotAddDomainGroups) + " <br>" + erroruserBadPermissionsAll +
                            ".<br>" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_CannotAddDomainGroupsPart2) + "<br>";
                        }
                        if (success != string.Empty)
                        {
                            success = success.Substring(0, success.Length - 2);
                            error = error + "<br><br>" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_CannotAddGroupsWithoutPermissions) + " <br><b>" + success + "</b>.<br>";
                        }

                        if (errorinvaliduser != string.Empty)
                        {
                            errorinvaliduser = errorinvaliduser.Substring(0, errorinvaliduser.Length - 2);
                            error = error + "<br>" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_InvalidSharepointUsers) + " <br><b>" + errorinvaliduser + "</b>.<br>";
                        }

                    }
                    Logger.Debug("Exiting...");
                    return error;
                }
            }
        }

        /// <summary>
        /// Ticks each usage-level item whose power-of-two value shares a bit with the stored mask.
        /// Example: a stored "10" ticks the items worth 2 and 8, because 10 &amp; 2 and 10 &amp; 8
        /// are non-zero, and leaves the item worth 4 unticked.
        /// </summary>
        private void CheckSystemUsageLevels(string strSystemUsageLevels)
        {
            bool blnFlag = false;
            int intSystemUsageLevels = Convert.ToInt32(strSystemUsageLevels);
            foreach (ListItem li in chklstSystemUsageLevel.Items)
            {
                blnFlag = ((Convert.ToInt32(li.Value) & intSystemUsageLevels) > 0);
                li.Selected = blnFlag;
            }
        }

        /// <summary>
        /// This function reads the corresponding "Days" value for the selected month
        /// </summary>
        private void ReadDaysValue()
        {
            bool blnFlag = false;

            // Example: a mask of 5 ticks the items valued 1 and 4, which are the first and third
            // days, and clears all others.
            mlngSelectedMonthDays = malngDaysSelectedInMonths[mintSelectedMonth];
            foreach (ListItem li in chklDays.Items)
            {
                blnFlag = ((Convert.ToInt64(li.Value) & mlngSelectedMonthDays) > 0);
                li.Selected = blnFlag;
            }
        }

        /// <summary>
        /// Based on the selected month, this function disables or enables 
        /// 30th and 31st in chklDays
        /// </summary>
        private void DisableExtraDays()
        {
            // Index 2 disables both 30 and 31. Indexes 0, 1, 3, 5, 7, 8, 10 and 12 enable both,
            // and every other index enables 30 and disables 31. Example: index 4 leaves 30 enabled
            // and 31 disabled. The list must contain items whose text is "30" and "31".
            if (mintSelectedMonth != 2)
            {
                bool blnThirtyDays = false;
                int[] intDaysOfMonth = { 0, 1, 3, 5, 7, 8, 10, 12 };
                foreach (int i in intDaysOfMonth)
                {
                    if (mintSelectedMonth == i)
                    {
                        blnThirtyDays = true;
                        break;
                    }
                }
                if (!(blnThirtyDays))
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
            else
            {
                chklDays.Items.FindByText("30").Enabled = false;
                chklDays.Items.FindByText("31").Enabled = false;
            }
        }

        /// <summary>
        /// This function saves the current state of chklDays to mlngSelectedMonthDays
        /// </summary>
        private void SaveDaysValue()
        {
            // The mask is built by OR-ing only the ticked items, so unticked days are cleared from
            // the month's slot. Example: ticking the first and fourth items gives 1 | 8 = 9.
            mlngSelectedMonthDays = 0;
            foreach (ListItem li in chklDays.Items)
            {
                if ((li.Selected))
                {
                    mlngSelectedMonthDays |= Convert.ToInt64(li.Value);
                }
            }
            malngDaysSelectedInMonths[mintSelectedMonth] = mlngSelectedMonthDays;
        }

        /// <summary>
        /// This function clears previously set values of days for all months
        /// </summary>
        private void ClearStaticVariables()
        {
            // Zeros the scratch mask and all 13 slots, so a fresh page does not carry over earlier
            // selections.
            mlngSelectedMonthDays = 0;
            int i = malngDaysSelectedInMonths.Length;
            for (int j = 0; j < i; j++)
                malngDaysSelectedInMonths[j] = 0;
        }

        /// <summary>
        /// Gives the items values 1, 2, 4, 8 and so on by position; if the list holds 31 items, the
        /// last one gets 2^30, which still fits in the long masks.
        /// </summary>
        private void InitLstDaysValues()
        {
            int intCtr = 0;
            foreach (ListItem li in chklDays.Items)
            {
                li.Value = Convert.ToString(System.Math.Pow(2.0D, intCtr));
                intCtr++;
            }
        }


        /// <summary>
        /// An empty name sets lblMessage and returns false. Otherwise
        /// SPCommonFunctions.GetValidUserGroupName normalises the name, and a non-empty result
        /// counts as existing.
        /// </summary>
        private bool SharePointUserExists(string pstrSharePointUser)
        {
            Logger.Debug("Parameters: pstrSharePointUser: " + pstrSharePointUser);

            string strSharePointUser = pstrSharePointUser;
            lblMessage.Text = string.Empty;

            if (strSharePointUser.Length == 0)
            {
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_AddUserCannotBeBlank);
                return false;
            }

            strSharePointUser = SPCommonFunctions.GetValidUserGroupName(strSharePointUser);

            if (strSharePointUser.Length > 0)
            {
                lblMessage.Text = string.Empty;
                return true;
            }

            return false;
            
        }

        /// <summary>
        /// Writes one row with standard type, month 0, day All, and today's midnight as both times.
        /// ToShortDateString and DateTime.Parse both use the current culture, so the string built
        /// here parses back to that midnight.
        /// </summary>
        private void Save_StandardAccess(AllowedAccess objAllowedAccess)
        {
            Logger.Debug("Entering...");

            String strDate = DateTime.Now.Date.ToShortDateString();
            String strDateTime = strDate + " 00:00:00 ";
            DateTime time = DateTime.Parse(strDateTime);

            objAllowedAccess.Add(mintPolicyId, EnuSAPAccessType.Standard, 0, Convert.ToInt64(DaysOfTheWeek.All), time, time);
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// When All days is ticked, a single All row is written and the individual days are
        /// ignored. Otherwise each day is passed with its checkbox state, and AllowAccessForDay
        /// skips the unticked ones.
        /// </summary>
        private void Save_WeeklyAccess(AllowedAccess objAllowedAccess)
        {
            Logger.Debug("Entering...");
            if (chkAllDays.Checked)
            {
                AllowAccessForDay(DaysOfTheWeek.All, chkAllDays.Checked, ddlAllDaysFromHour, ddlAllDaysFromMinute, ddlAllDaysToHour, ddlAllDaysToMinute, mintPolicyId, objAllowedAccess);
            }
            else
            {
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
        /// Writes one row for each month slot whose mask is non-zero, carrying the month index, the
        /// mask and today's midnight as both times. If slot 0 is set, only that row is written and
        /// the loop stops. When no slot has any days, a single row with month -1 and day -1 is
        /// written instead.
        /// </summary>
        private void Save_MonthlyAccess(AllowedAccess objAllowedAccess)
        {
            Logger.Debug("Entering...");

            String strDate = DateTime.Now.Date.ToShortDateString();
            String strDateTime = strDate + " 00:00:00 ";
            DateTime time = DateTime.Parse(strDateTime);

            bool blnMonthDaysAdded = false;
            for (int intI = 0, loopTo = malngDaysSelectedInMonths.Length - 1; intI <= loopTo; intI++)
            {
                if (malngDaysSelectedInMonths[intI] > 0)
                {

                    objAllowedAccess.Add(mintPolicyId, EnuSAPAccessType.Monthly, intI, malngDaysSelectedInMonths[intI], time, time);
                    blnMonthDaysAdded = true;

                    if (intI == 0)
                        break;
                }
            }
            if ((blnMonthDaysAdded == false))
            {
                objAllowedAccess.Add(mintPolicyId, EnuSAPAccessType.Monthly, -1, -1, time, time);

            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Ticks the day's checkbox and selects its times after converting the stored universal
        /// values into the named zone; the converted hour and minute must match list values,
        /// meaning an hour from 0 to 23 and a minute that is a multiple of five.
        /// </summary>
        private void SetTime(CheckBox chkBox, DropDownList ddlFromHour, DropDownList ddlFromMin, DropDownList ddlToHour, DropDownList ddlToMin, DataRow pdrow, string tzi_Index)
        {

            chkBox.Checked = true;

            DateTime tf = DataAccessLayer.TimeZoneInformation.FromUniversalTime(tzi_Index, Convert.ToDateTime(pdrow["TimeFrom"]));
            DateTime tt = DataAccessLayer.TimeZoneInformation.FromUniversalTime(tzi_Index, Convert.ToDateTime(pdrow["TimeTo"]));
            ddlFromHour.SelectedValue = Convert.ToDateTime(tf.ToString()).Hour.ToString().Trim();
            ddlFromMin.SelectedValue = Convert.ToDateTime(tf.ToString()).Minute.ToString().Trim();
            ddlToHour.SelectedValue = Convert.ToDateTime(tt.ToString()).Hour.ToString().Trim();
            ddlToMin.SelectedValue = Convert.ToDateTime(tt.ToString()).Minute.ToString().Trim();

        }

        /// <summary>
        /// Skips unticked days. Otherwise it builds today's date with the chosen hour and minute,
        /// converts both times to universal time using the zone in ddlTimeZones (SetTime reverses
        /// this), and adds a weekly row. Example: hour "9" and minute "5" build "date 9:5:00 ",
        /// which parses to 09:05. A failed add sets lblError and names the day.
        /// </summary>
        private void AllowAccessForDay(DaysOfTheWeek pDay, bool pblnChecked, DropDownList ddlFromHour, DropDownList ddlFromMinute, DropDownList ddlToHour, DropDownList ddlToMinute, int pintPolicyId, AllowedAccess pobjAllowedAccess)
        {

            if ((pblnChecked == true))
            {
                string strDateTimeFrom;
                string strDateTimeTo;
                String strDate = DateTime.Now.Date.ToShortDateString();
                strDateTimeFrom = strDate + " " + ddlFromHour.SelectedValue + ":" + ddlFromMinute.SelectedValue + ":00 ";
                DateTime timeFrom = DateTime.Parse(strDateTimeFrom);

                strDateTimeTo = strDate + " " + ddlToHour.SelectedValue + ":" + ddlToMinute.SelectedValue + ":00 ";
                DateTime timeTo = DateTime.Parse(strDateTimeTo);

                DateTime tf = DataAccessLayer.TimeZoneInformation.ToUniversalTime(ddlTimeZones.SelectedValue, timeFrom);
                DateTime tt = DataAccessLayer.TimeZoneInformation.ToUniversalTime(ddlTimeZones.SelectedValue, timeTo);


                bool blnSuccess = pobjAllowedAccess.Add(pintPolicyId, EnuSAPAccessType.Weekly, 0, Convert.ToInt64(pDay), tf, tt);

                if ((blnSuccess == false))
                {
                    lblError.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_ErrorAllowingAccess) + "'" + pDay.ToString() + "'";
                }
            }

        }

        /// <summary>
        /// Collects one numbered message for each failed rule; intIteration is the format argument,
        /// so each message can carry its running number. An empty result means the form passed.
        /// </summary>
        private string Validate_input()
        {
            Logger.Debug("Entering...");
            string strErrorMessage = string.Empty;
            int intIteration = 0;
            bool blnValidTransactions = false;

            blnValidTransactions = CommonFunctions.ValidateTransactionsPerJob(txtMaxRecordToExtract.Text);
            if (!blnValidTransactions)
            {
                intIteration++;
                strErrorMessage += String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_QS_IDM_SpecifyNumericOrAsterix) + System.Environment.NewLine, intIteration);
            }

            if (ddlServerType.SelectedValue.Equals("-" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDC_Select) + "-"))
            {
                intIteration++;
                strErrorMessage += String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDC_SelectServer) + System.Environment.NewLine, intIteration);
            }

            // A zone is required only for weekly access, and it is checked against the same
            // placeholder text used for the server list.
            if ((ddlTimeZones.SelectedValue.Equals("-" + SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDC_Select) + "-") & (rdoWeeklyAccess.Checked == true)))
            {
                intIteration++;
                strErrorMessage += String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDC_SelectZone) + System.Environment.NewLine, intIteration);
            }

            if ((chklstSystemUsageLevel.SelectedIndex == -1))
            {
                intIteration++;
                strErrorMessage += String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_QS_IDS_SelectSystemUsageLevel) + System.Environment.NewLine, intIteration);
            }

            if ((txtName.Text.Trim().Length == 0))
            {
                intIteration++;
                strErrorMessage += String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_CannotBeBlank) + System.Environment.NewLine, intIteration);
            }

            // SaveDaysValue first copies the month on screen into its slot, so days ticked in a
            // month the user never switched away from still count; the later monthly save relies
            // on this copy.
            if ((rdoMonthlyAccess.Checked == true))
            {
                SaveDaysValue();
                long lngAllowDays = 0;
                // The sum over all 13 slots is zero when no month has any day ticked, which
                // triggers the message.
                for (int intI = 0; intI <= 12; intI++)
                {
                    lngAllowDays += malngDaysSelectedInMonths[intI];
                }
                if ((lngAllowDays == 0))
                {
                    intIteration++;
                    strErrorMessage += String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_SelectAtLeastOneDayOfMonth) + System.Environment.NewLine, intIteration);
                }
            }

            // Weekly access needs All days or at least one single day to be ticked.
            if ((rdoWeeklyAccess.Checked == true) && (chkAllDays.Checked == false && chkMonday.Checked == false && chkTuesday.Checked == false && chkWednesday.Checked == false && chkThursday.Checked == false && chkFriday.Checked == false && chkSaturday.Checked == false && chkSunday.Checked == false))
            {
                intIteration++;
                strErrorMessage += String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ServerPolicy_IDM_SelectAtLeastOneDayOfWeek) + System.Environment.NewLine, intIteration);
            }

            Logger.Debug("Exiting...");
            return strErrorMessage;
        }

        /// <summary>
        /// Binds names and ids, then replaces each value with 2 raised to its id, so selections can
        /// be added together into a mask. Example: id 3 becomes "8". Errors are logged, and the
        /// list is left as it stands.
        /// </summary>
        private void FillSystemUsageLevel()
        {
            Logger.Debug("Entering...");
            QsSystemUsage sysObj = null;

            try
            {
                sysObj = new QsSystemUsage();
                DataTable dt = sysObj.GetSystemUsageLevels();

                chklstSystemUsageLevel.DataSource = dt;
                chklstSystemUsageLevel.DataTextField = "NAME";
                chklstSystemUsageLevel.DataValueField = "SystemUsageMSTRID";
                chklstSystemUsageLevel.DataBind();

                foreach (ListItem li in chklstSystemUsageLevel.Items)
                {
                    li.Value = System.Math.Pow(2, Convert.ToInt32(li.Value)).ToString();
                }
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
        }

        /// <summary>
        /// Adds each zone, sorted by TimeZoneComparer, to both the weekly and the monthly list,
        /// with ToString as the display text and the standard name as the value. The server's
        /// current zone is then preselected in both lists.
        /// </summary>
        private void FillTimeZones()
        {
            Logger.Debug("Entering...");

            DataAccessLayer.TimeZoneInformation[] tzis = DataAccessLayer.TimeZoneInformation.EnumZones();
            Array.Sort(tzis, new DataAccessLayer.TimeZoneComparer());

            for (int i = 0; i < tzis.Length; i++)
            {
                ListItem item = new ListItem(tzis[i].ToString(), tzis[i].StandardName);
                ddlTimeZones.Items.Add(item);

                // add the time zone description to linked drop down list
                ddlTimeZonesMonthly.Items.Add(item);
            }

            // Initialize the drop down list with the current time zone
            ddlTimeZones.SelectedValue = DataAccessLayer.TimeZoneInformation.CurrentTimeZone.StandardName;
            ddlTimeZonesMonthly.SelectedValue = DataAccessLayer.TimeZoneInformation.CurrentTimeZone.StandardName;

            Logger.Debug("Exiting...");
        }


        /// <summary>
        /// Binds hours and minutes to the four lists of one day; text and value are the same number
        /// string, so SelectedValue can be set directly from an hour or minute converted with
        /// ToString.
        /// </summary>
        private void FillTimeList(DropDownList ddlFromHour, DropDownList ddlFromMin, DropDownList ddlToHour, DropDownList ddlToMin)
        {
            //Fill "From" Hours
            ddlFromHour.DataTextField = mcstrHours;
            ddlFromHour.DataValueField = mcstrHours;
            ddlFromHour.DataSource = DdlBindHour();
            ddlFromHour.DataBind();

            //Fill "From" Minutes
            ddlFromMin.DataTextField = mcstrMinutes;
            ddlFromMin.DataValueField = mcstrMinutes;
            ddlFromMin.DataSource = DdlBindMinute();
            ddlFromMin.DataBind();

            //Fill "To" Hours
            ddlToHour.DataTextField = mcstrHours;
            ddlToHour.DataValueField = mcstrHours;
            ddlToHour.DataSource = DdlBindHour();
            ddlToHour.DataBind();

            //Fill "To" Minutes;
            ddlToMin.DataTextField = mcstrMinutes;
            ddlToMin.DataValueField = mcstrMinutes;
            ddlToMin.DataSource = DdlBindMinute();
            ddlToMin.DataBind();
        }


        /// <summary>
        /// Returns true when the part of the name before the first backslash equals this machine's
        /// name, ignoring case. Example: "HOST1\Admins" on a machine named HOST1 gives true, while
        /// "DOMAIN1\Admins" gives false.
        /// </summary>
        private bool IsComputerManagementGroup(string pstrUserName)
        {
            bool blnComputerManagementGroup = false;

            //Checks whether input user name "pstrUserName" belongs to Computer 
            //Management group of the Active Directory
            //username in the form of MACHINEName\ComputerManamementGroupName
            int intBackSlashPos = pstrUserName.IndexOf("\\");
            string strUserDomainName = string.Empty;
            if ((intBackSlashPos >= 0))
            {
                strUserDomainName = pstrUserName.Substring(0, intBackSlashPos);
            }

            string strMachineName = System.Environment.MachineName.ToString();
            if ((strMachineName.Equals(strUserDomainName, System.StringComparison.InvariantCultureIgnoreCase)))
            {
                blnComputerManagementGroup = true;
            }

            return blnComputerManagementGroup;
        }


        #endregion
    }
}
