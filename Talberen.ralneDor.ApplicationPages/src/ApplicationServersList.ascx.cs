/*
 * Shows the SAP server configurations that belong to the current SharePoint site in a paged grid,
 * for ralneDor site administrators. OnLoad checks the role first and sends other users to the
 * error page. It then loads the localized titles and, on the first request only, binds the grid.
 * BindGridToAppServer maps the current web's ID to a site configuration ID and fetches that
 * configuration's server rows. The page-index handler calls it again, because the grid keeps no
 * data source across postbacks.
 */
namespace Talberen.ralneDor.ApplicationPages
{
    using System;
    using System.Data;
    using System.Web.UI.WebControls;
    using Talberen.ralneDor.Logging;
    using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
    using Microsoft.SharePoint;
    using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
    using Talberen.ralneDor.ApplicationPages.Common;
    using Talberen.ralneDor.Localization;
    using Talberen.ralneDor.Localization.Resources;

    /// <summary>
    /// Code behind of ApplicationServersList.ascx.cs.
    /// </summary>
    public class ApplicationServersList : CentralLayoutsPageBase
    {
        protected GridView dgvApplicationServers;
        /// <summary>
        /// Localized titles, reloaded on every request, postbacks included, after the role check
        /// has passed.
        /// </summary>
        protected string strPageTitle;
        protected string strPageTitleInArea;

        /// <summary>
        /// Handles the Load event of the Page object.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        //// To check whether the role is ralneDor Site Administrator or not
                        Roles objRoles = new Roles();
                        bool isSiteAdmin = objRoles.CheckralneDorSiteAdmin(web);
                        if (!isSiteAdmin)
                        {
                            string securityErrorMsg = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_Unauthorised);
                            // Server.Transfer ends the request by throwing ThreadAbortException.
                            // The first catch below rethrows it, so a denied user is not logged as
                            // a page-load error, and the rest of the try block never runs.
                            Server.Transfer(CommonFunctions.GetExceptionURL(securityErrorMsg));
                        }

                        string strWebId = web.ID.ToString().ToUpper();

                        strPageTitle = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ApplicationServersList_IDPT);
                        strPageTitleInArea = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ApplicationServersList_IDPT_InArea);
                        if (!IsPostBack)
                        {
                            Logger.Debug("Page load started.");
                            BindGridToAppServer();

                            Logger.Debug("Page load ended.");
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure in the role check, the title lookup or the first
                        // binding sends the user to the error page, carrying the exception
                        // message.
                        Logger.Error("Error in Page Load.", ex);
                        string strerrorname = ex.Message.ToString();
                        string strerrorURL = CommonFunctions.GetExceptionURL(strerrorname);
                        Server.Transfer(strerrorURL);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Load event of the Grid object
        /// </summary>
        protected void BindGridToAppServer()
        {
            SiteConfiguration objSite = null;
            SapServersConfiguration objSapServersConfiguration = null;
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        Logger.Debug("Entering...");
                        // The web's GUID is upper-cased before the lookup, so
                        // GetSiteConfigIDBySiteID always receives it in that form.
                        string strSiteID = web.ID.ToString().ToUpper();
                        objSite = new SiteConfiguration();
                        int intSiteConfigID = objSite.GetSiteConfigIDBySiteID(strSiteID);

                        objSapServersConfiguration = new SapServersConfiguration();
                        DataTable dtServerConfigList = objSapServersConfiguration.GetSapServerConfigurationsBySiteConfigID(intSiteConfigID);

                        //To show header Row for empty grid
                        if (dtServerConfigList.Rows.Count == 0)
                        {
                            // One blank row makes the grid render its header. The grid then shows
                            // a single empty row and one page.
                            DataRow dr = dtServerConfigList.NewRow();
                            dtServerConfigList.Rows.Add(dr);
                        }

                        dgvApplicationServers.DataSource = dtServerConfigList;
                        dgvApplicationServers.DataBind();

                        Logger.Debug("Exiting...");
                    }
                    catch (Exception ex)
                    {
                        // Failures here are only logged, with no transfer. The grid stays unbound
                        // and the page still renders.
                        Logger.Error("Error occured: ", ex);
                    }
                    finally
                    {
                        objSite = null;
                        objSapServersConfiguration = null;
                    }
                }
            }
        }

        protected void DgvApplicationServers_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The new index must be set before rebinding so that DataBind renders that page of the
            // freshly fetched table.
            dgvApplicationServers.PageIndex = e.NewPageIndex;
            BindGridToAppServer();
        }
    }
}
