/*
 * Lets a site administrator view, create, update and delete a per-site server runner URL record,
 * test the connection to that URL, set auto-post preferences, and run queued pending jobs on
 * demand. The query string value PID picks the data class: product ID 1001 uses
 * ServerRunnerConfiguration and shows the auto-post preferences, while 1003 uses
 * Qs_ServerRunnerConfiguration and hides them. OnLoad fills the controls on the first request and
 * sets the Save button caption to either the localized Save or Update string. The save handler
 * later compares that caption to choose between Add and Update, so the caption carries the page's
 * mode across postbacks. Records are keyed by a site configuration ID looked up from the current
 * web's ID in upper-case form.
 */
namespace Talberen.ralneDor.ApplicationPages
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Globalization;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Common;
    using DataAccessLayer;
    using BusinessAccessLayer;
    using Configuration;
    using Logging;    
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using Localization;
    using Localization.Resources;

    /// <summary>
    /// Application page whose protected control fields are bound by ASP.NET to the controls with
    /// matching IDs. The click handlers below all report their outcome through lblMsg.
    /// </summary>
    public class ServerRunnerConfig : CentralLayoutsPageBase
    {
        /// <summary>
        /// Holds the server runner URL. Every handler trims it before testing or storing it.
        /// </summary>
        protected TextBox txtServerRunnerURL;
        protected Label lblServerRunnerURL;
        protected Button btnTestConn;
        /// <summary>
        /// Its Text is both the caption and the mode flag: the localized Save string means no
        /// record exists yet and Update means one does.
        /// </summary>
        protected Button btnSave;
        /// <summary>
        /// Shown only once a record exists. OnLoad attaches a client-side confirm to it.
        /// </summary>
        protected Button btnDelete;
        /// <summary>
        /// Shared status label, styled with "ms-error" on failure and "ms-successcolor" on success.
        /// ActivateTimerJob appends to it rather than replacing its text.
        /// </summary>
        protected Label lblMsg;
        protected Label lblErrorMsg;
        protected Label lblAutoPostSetting;
        protected Label lblEnableAutoPostSetting;
        protected RequiredFieldValidator requiredFieldValidator1;

        /// <summary>
        /// When unchecked at save time, the reviewer/creator and system post options are stored as
        /// false whatever their own boxes show.
        /// </summary>
        protected CheckBox chkAutoPost;
        protected CheckBox chkReviewerCreator;
        /// <summary>
        /// When checked, exactly one resolved user must be entered in pplEditor before the
        /// preferences can be saved.
        /// </summary>
        protected CheckBox chkSystemPost;
        /// <summary>
        /// Enabled only while a record exists for product ID 1001, so preferences cannot be edited
        /// before the URL is saved.
        /// </summary>
        protected Panel pnlPreferences;

        protected Panel pnlAutoPost;
        /// <summary>
        /// Holds the single system post user. OnLoad fills it from the stored user name, and the
        /// preferences handler reads the first resolved entity.
        /// </summary>
        protected PeopleEditor pplEditor;
        /// <summary>
        /// Shown through an inline display style when system post is stored as on.
        /// </summary>
        protected HtmlGenericControl divPplEditor;
        protected HtmlGenericControl divAutoPost;
        /// <summary>
        /// Visible only to site collection administrators, as set in OnLoad.
        /// </summary>
        protected LinkButton lbtnGetPendingJobs;

        /// <summary>
        /// Opens its own SPSite and SPWeb from the current web URL and disposes both through the
        /// using blocks. All setup runs only on the first request. On postbacks, control values and
        /// the Save caption come back from view state. Any exception is logged, and the user is
        /// transferred to the error page built from its message.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            SiteConfiguration siteConfiguration = null;
            ServerRunnerConfiguration serverRunnerConfiguration = null;
            Qs_ServerRunnerConfiguration qs_serverRunnerConfiguration;
            Roles roles;

            // A new SPSite is created rather than reusing the context site, so disposing it here
            // does not touch the context objects.
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        siteConfiguration = new SiteConfiguration();
                        ArrayList users = new ArrayList();

                        // Skipping this block on postbacks keeps the caption that a handler may
                        // have changed, such as Save becoming Update after a successful add.
                        if (!IsPostBack)
                        {
                            Logger.Debug("Page load started.");

                            //Get site config id.
                            string siteId = web.ID.ToString().ToUpper();

                            //Checking that logged on user have admin rights or not.
                            roles = new Roles();
                            // Checks for the product's own site admin role. This is separate from
                            // the SharePoint site collection admin check used for the pending jobs
                            // link.
                            bool is_siteAdmin = roles.CheckralneDorSiteAdmin(web);

                            // Users without that role are transferred to the error page with the
                            // localized unauthorised message, and the page is not filled.
                            if (!is_siteAdmin)
                            {
                                string message = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_Unauthorised);
                                string redirectPath = CommonFunctions.GetExceptionURL(message);
                                Server.Transfer(redirectPath);
                            }

                            // The site ID is the web GUID in upper case. Every handler builds it
                            // the same way so the lookup finds the same configuration row.
                            int siteConfigId = siteConfiguration.GetSiteConfigIDBySiteID(siteId);

                            // Only SharePoint site collection administrators get the link that
                            // runs pending jobs.
                            if (web.CurrentUser.IsSiteAdmin)
                            {
                                lbtnGetPendingJobs.Visible = true;
                            }
                            else
                            {
                                lbtnGetPendingJobs.Visible = false;
                            }

                            //GetProduct ID from Querystring
                            int i_productID = Convert.ToInt32(Request.QueryString["PID"]);

                            // Convert.ToInt32 turns a missing PID into 0, and a non-numeric PID
                            // throws FormatException into the catch below. For 0 or any value
                            // other than 1001 and 1003, neither case runs: no record is loaded and
                            // the Save caption is not set here.
                            bool exists = false;

                            //depending on Product ID call different methods
                            switch (i_productID)
                            {
                                // Product 1001 loads the URL plus the three auto-post flags and
                                // the system post user name.
                                case 1001:
                                    {
                                        serverRunnerConfiguration = new ServerRunnerConfiguration();
                                        exists = serverRunnerConfiguration.Exists(siteConfigId);

                                        if (exists)
                                        {
                                            // The preferences panel is enabled only in this
                                            // branch, because the preferences update needs an
                                            // existing record.
                                            pnlPreferences.Enabled = true;
                                            // Only the first row of the returned table is read.
                                            DataTable dt = serverRunnerConfiguration.GetConfiguration(siteConfigId);
                                            txtServerRunnerURL.Text = dt.Rows[0][ConfigurationColumns.ServerRunnerURL].ToString();
                                            // Convert.ToBoolean throws InvalidCastException on a
                                            // DBNull column value, which ends in the catch below
                                            // and the error page.
                                            chkAutoPost.Checked = Convert.ToBoolean(dt.Rows[0][ConfigurationColumns.IsAutoPost]);
                                            chkReviewerCreator.Checked = Convert.ToBoolean(dt.Rows[0][ConfigurationColumns.IsReviewerCreator]);
                                            chkSystemPost.Checked = Convert.ToBoolean(dt.Rows[0][ConfigurationColumns.IsSystemPost]);

                                            // The stored user name is always read, but it is used
                                            // only when system post is on.
                                            string spPostUserName = dt.Rows[0][ConfigurationColumns.SystemPostUserName].ToString();

                                            // The people editor is revealed and filled only when
                                            // system post is stored as on. Otherwise it keeps
                                            // whatever display state its markup gives it.
                                            if (chkSystemPost.Checked)
                                            {
                                                divPplEditor.Attributes["Style"] = "display: block";

                                                // Checks that the stored name still exists on the
                                                // site collection before resolving it. A missing
                                                // user produces an error message with the name
                                                // formatted in, and the editor is left empty.
                                                if (SPCommonFunctions.CheckUserExistsOnSiteColl(base.Web.Url, spPostUserName))    //check if the user exists
                                                {
                                                    SPUser spPostUser = SPCommonFunctions.GetSPUserFromName(web, spPostUserName);

                                                    PickerEntity userPeople = new PickerEntity();

                                                    // The entity is keyed by the SPUser's login name and
                                                    // passed through ValidateEntity, so the editor shows
                                                    // a resolved entry rather than raw text.
                                                    userPeople.Key = spPostUser.LoginName;
                                                    userPeople = pplEditor.ValidateEntity(userPeople);

                                                    users.Add(userPeople);
                                                    // UpdateEntities receives a list holding exactly
                                                    // this one entity.
                                                    pplEditor.UpdateEntities(users);
                                                }
                                                else
                                                {
                                                    lblMsg.Text = string.Format(CultureInfo.CurrentCulture, SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_SystemPostUserNotExist), spPostUserName);
                                                    lblMsg.CssClass = "ms-error";
                                                }
                                            }

                                            // Setting the Update caption tells OnbtnSave_click to
                                            // call Update instead of Add on the next click.
                                            btnSave.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.SystemUsageLevelSettings_IDS_Update);
                                            btnDelete.Visible = true;
                                        }
                                        else
                                        {
                                            btnSave.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.sqlSHUTTLEConfig_IDS_Save);
                                            // With no record, preferences stay disabled until a
                                            // save succeeds and re-enables them.
                                            pnlPreferences.Enabled = false;
                                        }

                                        //Add dynamic attributes for Javascript events
                                        chkAutoPost.Attributes.Add("onclick", "javascript:ShowHidePreferences('" + chkAutoPost.ClientID + "', '" + pnlAutoPost.ClientID + "', '" + pplEditor.ClientID + "')");
                                        // Client IDs are passed into the script functions so they
                                        // can show or hide the auto-post panel and people editor
                                        // without a postback.
                                        chkSystemPost.Attributes.Add("onclick", "javascript:ShowHideSystemPost('" + chkSystemPost.ClientID + "', '" + pplEditor.ClientID + "')");

                                        break;
                                    }

                                // Product 1003 has no auto-post preferences. Its section is
                                // hidden, and the heading label gets a query configuration caption
                                // instead.
                                case 1003:
                                    {
                                        divAutoPost.Visible = false;
                                        lblAutoPostSetting.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDC_QueryConfig);

                                        qs_serverRunnerConfiguration = new Qs_ServerRunnerConfiguration();
                                        exists = qs_serverRunnerConfiguration.Exists(siteConfigId);

                                        if (exists)
                                        {
                                            // Only the URL column is read for this product.
                                            DataTable dt = qs_serverRunnerConfiguration.GetConfiguration(siteConfigId);
                                            txtServerRunnerURL.Text = dt.Rows[0][ConfigurationColumns.ServerRunnerURL].ToString();

                                            // Same caption rule as for 1001: Update when a record
                                            // exists, Save when it does not.
                                            btnSave.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.SystemUsageLevelSettings_IDS_Update);
                                            btnDelete.Visible = true;
                                        }
                                        else
                                        {
                                            btnSave.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.sqlSHUTTLEConfig_IDS_Save);
                                        }
                                        break;
                                    }
                            }

                            //Javascript Events
                            btnTestConn.Attributes.Add("onclick", "javascript:return EmptyCheck()");
                            // The localized confirmation text is placed inside a single-quoted
                            // JavaScript string. If confirm returns false, the delete postback is
                            // cancelled.
                            string javascript = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_ConfirmDeleteConfig);
                            btnDelete.Attributes.Add("onclick", "javascript:return confirm('" + javascript + "')");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures during first load, including a bad PID or null column values,
                        // end on the error page rather than a half-filled form.
                        Logger.Error("Error occured: ", ex);
                        string message = ex.Message.ToString();
                        string redirectPath = CommonFunctions.GetExceptionURL(message);
                        Server.Transfer(redirectPath);
                    }
                    finally
                    {
                        siteConfiguration = null;
                        serverRunnerConfiguration = null;
                    }
                }
            }
        }

        /// <summary>
        /// Tests the connection to the entered URL first and writes nothing if the test fails. The
        /// Save caption then picks between Add and Update for the product given by PID. After a
        /// successful write, the timer job is validated and any problem is appended to the status
        /// message. Exceptions are shown in lblMsg with a localized prefix instead of leaving the
        /// page.
        /// </summary>
        protected void OnbtnSave_click(object sender, EventArgs e)
        {
            ServerRunnerConfiguration serverRunnerConfiguration = null;
            Qs_ServerRunnerConfiguration qs_serverRunnerConfiguration = null;
            SiteConfiguration siteConfiguration = null;

            try
            {
                Logger.Debug("Button Click: ");

                siteConfiguration = new SiteConfiguration();

                //GetProduct ID from Querystring
                int i_productID = Convert.ToInt32(Request.QueryString["PID"]);

                CentralServerRunnerCofig centralServerRunnerCofig = new CentralServerRunnerCofig();

                // TestConnection returns a list whose element 0 converts to the success flag; the
                // test handler also reads element 1 as the failure text. An empty list throws on
                // indexing, which reaches the catch below.
                ArrayList users = centralServerRunnerCofig.TestConnection(txtServerRunnerURL.Text.Trim());

                bool connection = Convert.ToBoolean(users[0]);

                if (connection)
                {
                    // Looks up the site configuration ID the same way as OnLoad, from the
                    // upper-case web GUID.
                    int siteConfigId = siteConfiguration.GetSiteConfigIDBySiteID(base.Web.ID.ToString().ToUpper());
                    string ModifiedBy = base.Web.CurrentUser.LoginName;
                    // The modification time is taken in UTC and stored as an ISO 8601 string
                    // produced by the helper.
                    string ModifiedOn = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

                    bool addSuccess = false;
                    bool updateSuccess = false;

                    // Both data objects are created, but the product switch uses only one of them.
                    serverRunnerConfiguration = new ServerRunnerConfiguration();
                    qs_serverRunnerConfiguration = new Qs_ServerRunnerConfiguration();

                    // The caption is compared with the localized Save string, ignoring case. For
                    // example, a caption of "Save" takes the Add path and "Update" takes the
                    // Update path. A caption matching neither string writes nothing and sets no
                    // message.
                    if (btnSave.Text.Equals(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.sqlSHUTTLEConfig_IDS_Save), StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Debug("Button text is Save i.e. Server Runner Configuration is not present");

                        // For any PID other than 1001 or 1003, addSuccess stays false and the "not
                        // added" message is shown.
                        switch (i_productID)
                        {
                            case 1001:
                                {
                                    addSuccess = serverRunnerConfiguration.Add(siteConfigId, txtServerRunnerURL.Text.Trim(), ModifiedBy, ModifiedOn);
                                    break;
                                }
                            case 1003:
                                {
                                    addSuccess = qs_serverRunnerConfiguration.Add(siteConfigId, txtServerRunnerURL.Text.Trim(), ModifiedBy, ModifiedOn);
                                    break;
                                }
                        }

                        // On success the page switches into update mode by changing the caption,
                        // shows Delete and enables the preferences. View state carries these
                        // changes to the next postback.
                        if (addSuccess)
                        {
                            btnDelete.Visible = true;
                            btnSave.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.SystemUsageLevelSettings_IDS_Update);
                            lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_ConfigAdded);
                            lblMsg.CssClass = "ms-successcolor";
                            pnlPreferences.Enabled = true;
                            // Must run after lblMsg is set, because it appends its failure text to
                            // the label instead of replacing it.
                            ActivateTimerJob();
                        }
                        else
                        {
                            lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_ConfigNotAdded);
                            lblMsg.CssClass = "ms-error";
                        }
                    }
                    else if (btnSave.Text.Equals(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.SystemUsageLevelSettings_IDS_Update), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Update path, reached only when the caption matches the localized Update
                        // string.
                        Logger.Debug("Button text is Edit i.e. Server Runner Configuration is already present");

                        switch (i_productID)
                        {
                            case 1001:
                                {
                                    updateSuccess = serverRunnerConfiguration.Update(siteConfigId, txtServerRunnerURL.Text.Trim(), ModifiedBy, ModifiedOn);
                                    break;
                                }
                            case 1003:
                                {
                                    updateSuccess = qs_serverRunnerConfiguration.Update(siteConfigId, txtServerRunnerURL.Text.Trim(), ModifiedBy, ModifiedOn);
                                    break;
                                }
                        }

                        // A false result from Update shows the "not updated" message, as does an
                        // unrecognised PID.
                        if (updateSuccess)
                        {
                            lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_ConfigUpdated);
                            lblMsg.CssClass = "ms-successcolor";
                            // Runs after the success message for the same reason as in the add
                            // path: it appends to lblMsg.
                            ActivateTimerJob();
                        }
                        else
                        {
                            lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_ConfigNotUpdated);
                            lblMsg.CssClass = "ms-error";
                        }
                    }
                }
                else
                {
                    // A failed connection test means neither Add nor Update is attempted.
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_ConfigNotAdded_testFail);
                    lblMsg.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message.ToString();
                // The localized prefix is placed before the raw exception message, and the user
                // stays on the page.
                message = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_ConfigNotAddedAs) + message;
                lblMsg.Text = message;
                lblMsg.CssClass = "ms-error";
            }
            finally
            {
                serverRunnerConfiguration = null;
                siteConfiguration = null;
            }
        }

        /// <summary>
        /// Deletes the record for the current site and product, passing the current user's login.
        /// On success, resets the page to Save mode and navigates back to this page with the same
        /// PID. An unexpected exception has resource IDs in its message replaced with localized
        /// text, then goes to the error page.
        /// </summary>
        protected void OnbtnDelete_click(object sender, EventArgs e)
        {
            ServerRunnerConfiguration serverRunnerConfiguration = null;
            Qs_ServerRunnerConfiguration qs_serverRunnerConfiguration = null;
            SiteConfiguration siteConfiguration = null;

            try
            {
                Logger.Debug("Button Click: ");

                siteConfiguration = new SiteConfiguration();

                //GetProduct ID from Querystring
                int i_productID = Convert.ToInt32(Request.QueryString["PID"]);

                // The site configuration ID is looked up the same way as in the other handlers.
                int siteConfigId = siteConfiguration.GetSiteConfigIDBySiteID(base.Web.ID.ToString().ToUpper());

                bool deletedSuccess = false;
                // For a PID other than 1001 or 1003, nothing is deleted and deletedSuccess stays
                // false, which shows the "not deleted" message.
                switch (i_productID)
                {
                    case 1001:
                        {
                            serverRunnerConfiguration = new ServerRunnerConfiguration();
                            deletedSuccess = serverRunnerConfiguration.Delete(siteConfigId, base.Web.CurrentUser.LoginName);
                            break;
                        }
                    case 1003:
                        {
                            qs_serverRunnerConfiguration = new Qs_ServerRunnerConfiguration();
                            deletedSuccess = qs_serverRunnerConfiguration.Delete(siteConfigId, base.Web.CurrentUser.LoginName);
                            break;
                        }
                }

                // Caption and Delete visibility are reset before navigating, so the page falls
                // back to add mode.
                if (deletedSuccess)
                {
                    btnSave.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.sqlSHUTTLEConfig_IDS_Save);
                    btnDelete.Visible = false;

                    // Navigation uses a fixed relative URL carrying the same PID that was just
                    // deleted.
                    switch (i_productID)
                    {
                        case 1001:
                            {
                                CommonFunctions.NavigateToPage(Request.RawUrl, "ServerRunnerConfig.aspx?PID=1001", Response, Server);
                                break;
                            }
                        case 1003:
                            {
                                CommonFunctions.NavigateToPage(Request.RawUrl, "ServerRunnerConfig.aspx?PID=1003", Response, Server);
                                break;
                            }
                    }

                    lblMsg.Visible = true;
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_ConfigDeleted);
                    lblMsg.CssClass = "ms-successcolor";
                }
                else
                {
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_ConfigNotDeleted);
                    lblMsg.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // The LCID of the current UI culture is cast to uint to select the language of the
                // replacement strings.
                string message = SPResources.ReplaceIdsWithLocalizedString(ex.Message.ToString(), Talberen_Common.ResourceManager.BaseName, (uint)CultureInfo.CurrentUICulture.LCID);
                string redirectPath = CommonFunctions.GetExceptionURL(message);
                Server.Transfer(redirectPath);
            }
            finally
            {
                serverRunnerConfiguration = null;
                siteConfiguration = null;
            }
        }

        /// <summary>
        /// Runs the queued pending jobs for this web application immediately, inside an
        /// SPLongOperation so the user sees a wait page. The work runs with elevated privileges.
        /// Afterwards End redirects back to this page, or to error.aspx with the exception message
        /// when something fails.
        /// </summary>
        protected void OnlbtnGetPendingJobs_click(object sender, EventArgs e)
        {
            using (SPLongOperation lo = new SPLongOperation(Page))
            {
                // Default redirect target. It is kept when PID is neither 1001 nor 1003, in which
                // case no jobs run.
                string strProposedRedirect = "ServerRunnerConfig.aspx?PID=1001";

                // Begin must come before the long work; End below finishes the wait page with a
                // redirect.
                lo.Begin();

                try
                {
                    Logger.Debug("Entering...");
                    int intProductID = Convert.ToInt32(Request.QueryString["PID"]);

                    // RunWithElevatedPrivileges runs the delegate under the application pool
                    // identity, so job queries and execution do not depend on the current user's
                    // rights.
                    SPSecurity.RunWithElevatedPrivileges(delegate ()
                    {
                        TimerJobQueueing timerJobQueueing = new TimerJobQueueing();
                        Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.AutoPost autopost = new Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.AutoPost();

                        switch (intProductID)
                        {
                            case 1001:
                                {
                                    // The queue length for product 1001 comes from the
                                    // "AutoPostQueueMaxLength" setting. A non-numeric value throws
                                    // and ends on the error redirect.
                                    int queueLength = Convert.ToInt32(Configuration.ConfigurationSettings.AppSettings["AutoPostQueueMaxLength"].ToString());
                                    Logger.Debug("Queue length " + queueLength);

                                    // Fetches at most queueLength pending jobs, filtered by this
                                    // web application's ID and the product ID.
                                    DataTable dt = timerJobQueueing.GetAllPendingJobs(queueLength, base.Web.Site.WebApplication.Id.ToString(), intProductID);
                                    // A null or empty table is skipped, so nothing is executed.
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        autopost.ExecuteJobs(dt);
                                    }

                                    strProposedRedirect = "ServerRunnerConfig.aspx?PID=1001";

                                    break;
                                }

                            case 1003:
                                {
                                    // Product 1003 reads its limit from "QueryQueueMaxLength" and
                                    // runs its jobs through ExecuteJobsQs instead of ExecuteJobs.
                                    int queueLength = Convert.ToInt32(Configuration.ConfigurationSettings.AppSettings["QueryQueueMaxLength"].ToString());
                                    Logger.Debug("Queue length " + queueLength);

                                    DataTable dt = timerJobQueueing.GetAllPendingJobs(queueLength, base.Web.Site.WebApplication.Id.ToString(), intProductID);

                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        autopost.ExecuteJobsQs(dt);
                                    }

                                    strProposedRedirect = "ServerRunnerConfig.aspx?PID=1003";
                                    break;
                                }
                        }
                    });

                    // End redirects to the proposed page, which ends the request.
                    lo.End(strProposedRedirect, SPRedirectFlags.Default, Context, string.Empty);
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // The redirect that ends the request can raise ThreadAbortException.
                    // Rethrowing it keeps it out of the general catch, so it does not turn into a
                    // second, error redirect.
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occured: ", ex);
                    string message = ex.Message;
                    // The exception message is URL-encoded and passed to error.aspx as the msgEn
                    // query value.
                    lo.End("error.aspx",
                        SPRedirectFlags.Default,
                        Context,
                        "msgEn=" + Server.UrlEncode(message));
                }
            }
        }

        /// <summary>
        /// Tests the trimmed URL without saving anything. On success it asks the server for its
        /// version and shows it in the localized success message. On failure it shows the text
        /// returned by TestConnection, and exceptions are shown with a localized prefix.
        /// </summary>
        protected void OnbtnTestConn_click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: ");

                SiteConfiguration siteConfiguration = new SiteConfiguration();

                //Get site config id.
                int siteConfigId = siteConfiguration.GetSiteConfigIDBySiteID(base.Web.ID.ToString().ToUpper());
                string URL = txtServerRunnerURL.Text.Trim();

                CentralServerRunnerCofig centralServerRunnerCofig = new CentralServerRunnerCofig();

                ArrayList users = centralServerRunnerCofig.TestConnection(URL);

                bool connection = Convert.ToBoolean(users[0]);

                if (connection)
                {
                    // The version is requested only after the connection test has passed.
                    string serverVersion = centralServerRunnerCofig.GetServerRunnerVersion(URL);

                    lblMsg.Text = string.Format(CultureInfo.CurrentCulture, SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.sqlSHUTTLEConfig_IDM_ConnectionTestSuccessful), serverVersion);

                    lblMsg.CssClass = "ms-successcolor";
                }
                else
                {
                    // The failure text at element 1 is HTML-encoded before going into the label,
                    // because Label.Text renders without encoding.
                    users[1] = Server.HtmlEncode(users[1].ToString());
                    lblMsg.Text = users[1].ToString();
                    lblMsg.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // The exception message is appended in single quotes after the localized prefix.
                lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_ConnnectionTestFailAs) + " '" + ex.Message + "'";
                lblMsg.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Saves the auto-post preferences for the current site by building one UPDATE statement
        /// and passing it to UpdatePrefrencesBySiteID. Validation runs first and returns early with
        /// a message on the first failure: the record must exist, at least one sub-option must be
        /// chosen, and with system post on, exactly one user must be resolved and present on the
        /// site collection. Only ServerRunnerConfiguration is used, whatever PID is.
        /// </summary>
        protected void OnbtnSetAutoPostSetting_click(object sender, EventArgs e)
        {
            ServerRunnerConfiguration serverRunnerConfiguration = null;
            SiteConfiguration siteConfiguration = null;
            ShuttleUsers shuttleUsers = null;
            try
            {
                Logger.Debug("Button Click: ");

                bool autoPost = false;
                bool reviewerCreator = false;
                bool systemPost = false;

                string siteId = base.Web.ID.ToString().ToUpper();

                serverRunnerConfiguration = new ServerRunnerConfiguration();
                // With auto post off, both sub-options are forced to false, so a stale checked
                // sub-box is never stored.
                if (chkAutoPost.Checked)
                {
                    autoPost = true;
                    reviewerCreator = chkReviewerCreator.Checked;
                    systemPost = chkSystemPost.Checked;
                }
                else
                {
                    autoPost = false;
                    reviewerCreator = false;
                    systemPost = false;
                }

                // Existence and sub-option checks apply only when enabling auto post. Turning it
                // off skips them.
                if (autoPost)
                {

                    Logger.Debug("Enable domain group.");

                    siteConfiguration = new SiteConfiguration();

                    int siteConfigId = siteConfiguration.GetSiteConfigIDBySiteID(siteId);

                    bool exists = serverRunnerConfiguration.Exists(siteConfigId);

                    if (!exists)
                    {
                        lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_ConfigNotExistSaveFirst);
                        lblMsg.CssClass = "ms-error";
                        return;
                    }

                    // Auto post with neither reviewer/creator nor system post selected is
                    // rejected.
                    if ((!reviewerCreator) && (!systemPost))
                    {
                        lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_selectRevCreatorOrSystemPost);
                        lblMsg.CssClass = "ms-error";
                        return;
                    }

                }

                // Zero resolved entities and more than one get separate messages. Only exactly one
                // passes.
                if (systemPost)
                {
                    if (pplEditor.ResolvedEntities.Count > 0)
                    {
                        if (pplEditor.ResolvedEntities.Count != 1)
                        {
                            lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_EnterOneUserForSystemAccount);
                            lblMsg.CssClass = "ms-error";
                            return;
                        }
                    }
                    else
                    {
                        lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_EnterUserForSystemAccount);
                        lblMsg.CssClass = "ms-error";
                        return;
                    }


                }

                string ModifiedBy = base.Web.CurrentUser.LoginName;
                string ModifiedOn = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());
                // Booleans are written as 0 or 1 through Convert.ToInt32, and single quotes in the
                // login name are doubled. For example, autoPost true, reviewerCreator false and
                // systemPost true give "AUTOPOST = 1, REVIEWERORCREATOR = 0, SYSTEMPOST = 1".
                string query = "UPDATE SERVERRUNNERCONFIGURATION SET MODIFIEDBY = '" + ModifiedBy.Replace("'", "''") + "', MODIFIEDON = '" + ModifiedOn + "', AUTOPOST = ";
                query += Convert.ToInt32(autoPost);
                query += ", REVIEWERORCREATOR = ";
                query += Convert.ToInt32(reviewerCreator);
                query += ", SYSTEMPOST = ";
                query += Convert.ToInt32(systemPost);

                string userId = string.Empty;
                if (systemPost)
                {
                    shuttleUsers = new ShuttleUsers();

                    // The earlier check guarantees exactly one resolved entity here, so index 0 is
                    // the chosen user.
                    PickerEntity user = (PickerEntity)pplEditor.ResolvedEntities[0];

                    bool userExists = SPCommonFunctions.CheckUserExistsOnSiteColl(base.Web.Url, user.Key);

                    if (userExists)
                    {
                        // The user's key is mapped to its numeric ID in ShuttleUsers, and that
                        // number is inserted directly into the statement.
                        userId = shuttleUsers.GetUserIdByUsername(user.Key).ToString();
                    }
                    else
                    {
                        lblMsg.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_UserNotFoundOnSiteColl);
                        lblMsg.CssClass = "ms-error";
                        return;
                    }
                }
                else
                {
                    // The literal text null becomes "UID = null" in the statement, clearing the
                    // system post user when system post is off.
                    userId = "null";
                }
                query += ", UID = ";
                query += userId;
                // The subquery limits the update to the rows of this site's configuration, matched
                // on the upper-case site identifier.
                query += " WHERE SITECONFIGID IN " +
                "(SELECT SITECONFIGURATION.SITECONFIGID FROM SITECONFIGURATION " +
                "WHERE SITECONFIGURATION.SITEIDENTIFIER= '" + siteId + "' )";


                // A false result is reported as "no changes made" with success styling, not as an
                // error.
                bool updateSuccess = serverRunnerConfiguration.UpdatePrefrencesBySiteID(query);

                if (updateSuccess)
                {
                    Logger.Debug("Changes done.");
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.IDM_ChangeUpdated);
                    lblMsg.CssClass = "ms-successcolor";
                }
                else
                {
                    Logger.Debug("No changes to make.");
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerConfig_IDM_NoChangesMade);
                    lblMsg.CssClass = "ms-successcolor";
                }

            }
            catch (Exception ex)
            {
                // Unexpected failures are logged, and the user is transferred to the error page
                // with the exception message.
                Logger.Error("Error occured: ", ex);
                string message = ex.Message.ToString();
                string redirectPath = CommonFunctions.GetExceptionURL(message);
                Server.Transfer(redirectPath);
            }
            finally
            {
                siteConfiguration = null;
                serverRunnerConfiguration = null;
            }
        }

        /// <summary>
        /// Takes the first resolved user from pplEditor, which throws if none is resolved. It adds
        /// that user to ShuttleUsers when missing, then returns whether SAP credentials exist for
        /// the user's ID in this site's configuration. Unlike the handlers, it finds the
        /// configuration by site URL rather than by site ID.
        /// </summary>
        private bool CheckSystemPostUser()
        {

            SAPCredentials sapCredentials = new SAPCredentials();
            ShuttleUsers shuttleUsers = new ShuttleUsers();
            SiteConfiguration siteConfiguration = new SiteConfiguration();

            PickerEntity sysPostUser = (PickerEntity)pplEditor.ResolvedEntities[0];

            String sysPostUserName = sysPostUser.Key;

            int siteConfigId = siteConfiguration.GetSiteConfigIDBySiteUrl(base.Web.Url);

            bool exists = shuttleUsers.UserExists(sysPostUserName);

            if (!exists)
            {
                // Adding the user first ensures GetUserIdByUsername below finds a row.
                shuttleUsers.AddUser(sysPostUserName);
            }

            //At this point, user exists in ShuttleUsers. Get user id from this username
            int userId = shuttleUsers.GetUserIdByUsername(sysPostUserName);

            bool status = sapCredentials.ExistsForUser(siteConfigId, userId);

            return status;
        }

        /// <summary>
        /// Calls ValidateTimerJob for the current web URL. Element 0 of the result converts to a
        /// success flag. On failure, element 1 is appended to lblMsg, so callers set their own
        /// message first. On success the label is left unchanged.
        /// </summary>
        private void ActivateTimerJob()
        {
            TimerJob timerJob = new TimerJob();

            ArrayList actionResult = timerJob.ValidateTimerJob(base.Web.Url);
            bool isSuccess = Convert.ToBoolean(actionResult[0]);
            if (!isSuccess)
            {
                lblMsg.Text += Convert.ToString(actionResult[1]);
            }
        }

        /// <summary>
        /// Column names used to read the configuration DataTable in OnLoad. The preferences UPDATE
        /// spells the same names as literals, so a rename must change both places.
        /// </summary>
        private struct ConfigurationColumns
        {
            internal const string ServerRunnerURL = "SERVERRUNNERURL";
            internal const string IsAutoPost = "AUTOPOST";
            internal const string IsReviewerCreator = "REVIEWERORCREATOR";
            internal const string IsSystemPost = "SYSTEMPOST";
            internal const string SystemPostUID = "UID";
            internal const string SystemPostUserName = "SYSTEMPOSTUSER";
        }

    }
}
