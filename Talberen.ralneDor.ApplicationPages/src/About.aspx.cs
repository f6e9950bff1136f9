/*
 * Fills the about page on every request, postbacks included. The three version values come from
 * data and business helpers, the caption labels come from the common resource file in the current
 * UI culture, and the license label is built as a link around localized text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
#region Namespace

#endregion Namespace

#region Talberen.ralneDor.ApplicationPages

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Has no event handlers; all of its work happens in OnLoad, which writes directly into the
    /// label fields declared below.
    /// </summary>
    public class About : CentralLayoutsPageBase
    {
        #region Variables Declaration

        protected System.Web.UI.WebControls.Label lblProduct;
        protected System.Web.UI.WebControls.Label lblProductname;
        protected System.Web.UI.WebControls.Label lblLicenseAgreement;
        protected System.Web.UI.WebControls.Label lblAboutData;
        protected System.Web.UI.WebControls.Label lblDBVersionId;
        protected System.Web.UI.WebControls.Label lblBuildVersionId;
        protected System.Web.UI.WebControls.Label lblSiteVersionId;
        protected System.Web.UI.WebControls.Label lblDBVersion;
        protected System.Web.UI.WebControls.Label lblBuildVersion;
        protected System.Web.UI.WebControls.Label lblSiteVersion;
        /// <summary>
        /// The two title strings are protected fields rather than labels, so the page markup, which
        /// derives from this class, can emit them. They stay null until OnLoad runs.
        /// </summary>
        protected string strPageTitle;
        protected string strPageTitleInArea;
        /// <summary>
        /// Holds the localized link text only between its lookup and its use when the license label
        /// is built.
        /// </summary>
        private string strViewLicenseAgreement = string.Empty;

        #endregion Variables Declaration

        #region Control Events

        #region  Page_Load
        /// <summary>
        /// Handles the Load event of the Page
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {

            string dbVersion = string.Empty;
            string buildVersion = string.Empty;
            string siteVersion = string.Empty;

            // The version values are shown exactly as returned. The database version comes from
            // the upgrade utility and the build version from the common helpers.
            dbVersion = SiteUpgradeUtility.GetRalnedorversion();
            lblDBVersion.Text = dbVersion;
            buildVersion = CommonFunctions.GetBuildVersion();
            lblBuildVersion.Text = buildVersion;
            var siteCreation = new SiteCreation();
            // The site version is looked up by the current web's URL, so each web can show its own
            // value.
            siteVersion = siteCreation.GetSiteVersion(Web.Url);
            lblSiteVersion.Text = siteVersion;
            strPageTitle = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.About_IDPT);
            strPageTitleInArea = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.About_IDPT_InArea);
            lblProduct.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDC_Product);
            lblProductname.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.About_IDC_ProductName);
            lblDBVersionId.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.About_IDC_DBVersionLabel);
            lblBuildVersionId.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.About_IDC_BuildVersionLabel);
            lblSiteVersionId.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.About_IDC_SiteVersionLabel);
            strViewLicenseAgreement = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.About_IDC_LicenseAgreement);
            lblAboutData.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.About_IDC_AboutData);
            // A Label writes its Text out as HTML, so this string renders as a link that opens in
            // a new window, with the localized agreement text as its caption.
            lblLicenseAgreement.Text = "<a href=\"http://www.vendor.example/EULA\" target=\"_blank\">" + strViewLicenseAgreement + "</a>";
        }

        #endregion  Page_Load

        #endregion
    }
}
#endregion Talberen.ralneDor.ApplicationPages
