/*
 * Serves an administration page for editing the subject and body of stored email templates. OnLoad
 * checks the product site-admin role or the SharePoint site-admin flag and sets the localized page
 * titles. On the first request it also fills the template list, and on every load it wires the
 * Save button to a client-side check. Choosing a template loads its subject and body for the web's
 * locale through ManageEmailTemplates, and Save writes them back under the same key. Every
 * exception transfers the request to an error page built from the exception message.
 */
using System;
using System.Data;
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
using Talberen.ralneDor.Logging;
namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// manage email templates
    /// </summary>
    public class EmailTemplates : CentralLayoutsPageBase
    {
        protected string pageTitle;
        protected string pageTitleInArea;
        protected string pageDescription;
        protected DropDownList ddlEmailTemplates;
        protected TextBox txtSubject;
        protected Label lblMsg;
        /// <summary>
        /// Rich text editor for the template body; both its server ID and client ID are passed to
        /// the client-side check on Save.
        /// </summary>
        protected InputFormTextBox txtMyRichTextBox;
        protected Button btnSave;

        #region overridden functions

        /// <summary>
        /// On page load.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            Roles objRoles = null;
            // Opens a separate SPSite and SPWeb from the current web URL, disposed by the using
            // blocks. The role check uses this web, while the site-admin flag is read from the
            // page's Web.
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            using (SPWeb web = site.OpenWeb())
            {
                try
                {
                    Logger.Debug("Page load started.");

                    // is user authorised?
                    objRoles = new Roles();
                    bool blnIsAuthorised = objRoles.CheckralneDorSiteAdmin(web);
                    Logger.Debug("IsAuthorised : " + blnIsAuthorised);
                    if ((blnIsAuthorised == false) && (Web.CurrentUser.IsSiteAdmin == false))       // not authorised, go away
                    {
                        Logger.Debug("blnIsAuthorised false and site admin false ");

                        string exMessage = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_Unauthorised);
                        string redirectionurl = CommonFunctions.GetExceptionURL(exMessage);

                        Server.Transfer(redirectionurl);
                    }

                    pageTitle = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageEmailTemplates_IDPT);
                    pageTitleInArea = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageEmailTemplates_IDPT_InArea);
                    pageDescription = SPResources.GetLocalizedString<string>(
                        Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageEmailTemplates_IDPD);

                    // Templates are bound only on the first request, so the selection and the
                    // loaded text survive postbacks.
                    if (!IsPostBack)
                    {
                        FillEmailTemplatesDropDown();
                    }

                    // Attached on every load; if the client function returns false, the click does
                    // not post back and BtnSave_Click does not run.
                    btnSave.Attributes.Add("OnClick", "return TextBoxMessageCheck('" + txtMyRichTextBox.ID +
                        "','" + txtMyRichTextBox.ClientID + "','" + ddlEmailTemplates.ClientID + "','" +
                        txtSubject.ClientID + "');");


                    Logger.Debug("Page load ended.");
                }
                catch (Exception ex)
                {
                    // Errors are not shown on this page; the request is transferred to the error
                    // page with the exception message.
                    Logger.Error("Error in Page Load.", ex);
                    string errorMessage = ex.Message.ToString();
                    string redirectionurl = CommonFunctions.GetExceptionURL(errorMessage);
                    Server.Transfer(redirectionurl);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Click event for Save button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {

                Logger.Debug("Entering...");

                // Index 0 is the localized placeholder inserted by FillEmailTemplatesDropDown, so
                // when it is selected nothing is saved and no message is shown.
                if (ddlEmailTemplates.SelectedIndex > 0)
                {
                    //update email templates.
                    ManageEmailTemplates emailTemmplates = new ManageEmailTemplates();

                    // The template is stored under its name and the web's locale LCID, so each
                    // language keeps its own subject and body.
                    emailTemmplates.UpdateEmailTemplate(Web.Locale.LCID, ddlEmailTemplates.SelectedValue, txtSubject.Text, txtMyRichTextBox.Text);

                    lblMsg.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_SuccessfullyUpdated);
                    lblMsg.CssClass = "ms-successcolor";

                }

                Logger.Debug("Exiting...");

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string errorMessage = ex.Message.ToString();
                string redirectionurl = CommonFunctions.GetExceptionURL(errorMessage);
                Server.Transfer(redirectionurl);
            }
        }

        /// <summary>
        /// fetch body for each email template.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DdlEmailTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                using (SPWeb web = site.OpenWeb())
                {
                    if (ddlEmailTemplates.SelectedIndex > 0)
                    {
                        string emailBody = string.Empty;
                        string emailSubject = string.Empty;

                        ManageEmailTemplates emailTemmplates = new ManageEmailTemplates();

                        // GetEmailBody returns the subject and body through ref parameters; both
                        // start empty, so the boxes are cleared if it leaves them unassigned.
                        emailTemmplates.GetEmailBody(web.Locale.LCID, ddlEmailTemplates.SelectedValue, ref emailBody, ref emailSubject);

                        txtSubject.Text = emailSubject;
                        txtMyRichTextBox.Text = emailBody;
                    }
                    else
                    {
                        // Choosing the placeholder clears both boxes.
                        txtSubject.Text = string.Empty;
                        txtMyRichTextBox.Text = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string errorMessage = ex.Message.ToString();
                string redirectionurl = CommonFunctions.GetExceptionURL(errorMessage);
                Server.Transfer(redirectionurl);
            }
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Fill drop down with existing email templates from db.
        /// </summary>
        private void FillEmailTemplatesDropDown()
        {
            ManageEmailTemplates emailTemmplates = new ManageEmailTemplates();

            DataTable dt = emailTemmplates.GetEmailTemplates();
            ddlEmailTemplates.DataSource = dt;
            // The first column of the returned table is used as both text and value, so the
            // displayed text is also the key passed to GetEmailBody and UpdateEmailTemplate.
            ddlEmailTemplates.DataTextField = dt.Columns[0].ToString();
            ddlEmailTemplates.DataValueField = dt.Columns[0].ToString();
            ddlEmailTemplates.DataBind();
            // Inserted after DataBind so it stays at index 0, which both handlers treat as no
            // selection; its value is the same as its text.
            ddlEmailTemplates.Items.Insert(0, SPResources.GetLocalizedString<string>(
                Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.ManageEmailTemplates_IDC_SelectATemplate));
        }
        #endregion
    }
}
