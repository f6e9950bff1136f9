/*
 * Sets up a site when this page loads. It activates a role-definition feature for the current web,
 * then adds three web parts: a tasks view and two file views with localized titles. After that it
 * redirects back to the web's URL. Any exception from these steps is logged, and the user is sent
 * to error.aspx with a localized error prefix plus the exception message in the query string.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;
using Logger = Talberen.ralneDor.Logging.Logger;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;

namespace Talberen.ralneDor.ApplicationPages
{
    #region [ Class - ActivateFeatures ]

    public class ActivateFeatures : CentralLayoutsPageBase
    {
        protected string strPageTitle;
        protected string strPageTitleInArea;

        protected override void OnLoad(EventArgs e)
        {
            // Both titles are resolved before the try block, so they are set even when a later
            // step fails.
            strPageTitle = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.ActivateFeatures_IDPT);
            strPageTitleInArea = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.ActivateFeatures_IDPT_InArea);

            try
            {
                Logger.Debug("Page load started.");
                // The steps run in sequence. If one throws, the later web parts are not added and
                // the error page replaces the redirect, but work already done by earlier steps
                // stays in place.
                SPCommonFunctions.ActivateCentralRoleDefinitionFeature(Web.Url);

                SPCommonFunctions.AddWebPart(Web.Url, "Tasks", SPResources.GetLocalizedString(Web, "Core", "Tasks_MyTasks"),
                                          SPResources.GetLocalizedString(Web, "Core", "Tasks_MyTasks"));

                SPCommonFunctions.AddWebPart(Web.Url, "TRANSACTION Scripts", SPResources.GetLocalizedString(Web, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Views_MyFiles),
                                          SPResources.GetLocalizedString(Web, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.ActivateFeatures_IDS_MyTxScripts));

                SPCommonFunctions.AddWebPart(Web.Url, "Data Files", SPResources.GetLocalizedString(Web, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Views_MyFiles),
                                          SPResources.GetLocalizedString(Web, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.ActivateFeatures_IDS_MyDataFiles));

                // Passing false lets the request finish instead of ending the response with a
                // thread abort, so this redirect inside the try block is not itself caught as an
                // error.
                Response.Redirect(Web.Url, false);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string msgEn = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.ActivateFeatures_IDM_Error) + ex.Message;
                // The message is URL-encoded because it carries the raw exception text, which may
                // contain spaces or characters such as & that would break the query string.
                Response.Redirect("error.aspx?msgEn=" + Server.UrlEncode(msgEn), false);
            }
        }
    }

    #endregion
}
