/*
 * Shows the current site's policies in an SPGridView: either all of them, or only those for one
 * product when the PID query-string value is non-zero. OnLoad first requires the current user to
 * pass the ralneDor site-admin check and otherwise transfers to an unauthorized error page. It
 * binds the grid only on the first request. BindGridToAppSettings reads policy rows that carry one
 * user per row and folds consecutive rows of the same policy into one grid row with a comma-joined
 * user list. It also resolves a server name and maps the product type to an edit page and a label.
 * Paging rebinds the grid, and row binding shortens long user lists.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Data;
using System.Web.UI.WebControls;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Resources_Common = Talberen.ralneDor.Localization.Resources.Talberen_Common;
using SPResources = Talberen.ralneDor.Localization.SPResources;

namespace Talberen.ralneDor.ApplicationPages
{

    public class PolicyList : CentralLayoutsPageBase
    {
        #region Private Fields
        /// <summary>
        /// Product filter read from the PID query-string value in OnLoad, where 0 means every
        /// product. It is set on every request before event handlers run, so the paging handler
        /// sees the same value.
        /// </summary>
        int pintProductID = 0;
        protected SPGridView grdAppSettings;


        #endregion Private Fields

        #region protected methods
        protected override void OnLoad(EventArgs e)
        {
            // Convert.ToInt32 returns 0 for a missing (null) value, which selects all policies.
            pintProductID = Convert.ToInt32(Request.QueryString["PID"]);

            // A separate SPSite and SPWeb are opened from the current web's URL and disposed when
            // the using blocks end.
            using (var osite = new SPSite(SPContext.Current.Web.Url))
            {
                using (var spWeb = osite.OpenWeb())
                {
                    Roles objRoles;
                    bool isSiteCollectionAdmin;

                    try
                    {

                        objRoles = new BusinessAccessLayer.Roles();

                        //Checking whether the current user is a SiteCollection Admin
                        isSiteCollectionAdmin = objRoles.CheckralneDorSiteAdmin(spWeb);

                        //If not SiteCollection Administrator, will be redirected to Unauthorized page
                        if (!isSiteCollectionAdmin)
                        {
                            string url = SPResources.GetLocalizedString<String>(
                                 Resources_Common.ResourceManager.BaseName,
                                 () => Resources_Common.Messages_IDM_Unauthorised);

                            string objExceptionURLObj = CommonFunctions.GetExceptionURL(url);

                            // Users who fail the check leave the page here. The transfer ends the
                            // request, so the binding below is not reached for them.
                            Server.Transfer(objExceptionURLObj);
                        }


                        string webId = spWeb.ID.ToString().ToUpper();

                        if (!IsPostBack)
                        {
                            Talberen.ralneDor.Logging.Logger.Debug("Page load started.");
                            var objConfiguration = new DataAccessLayer.SiteConfiguration();
                            BindGridToAppSettings(pintProductID);
                            Talberen.ralneDor.Logging.Logger.Debug("Page load ended.");
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        // Rethrown so that the abort raised by Server.Transfer ends the request,
                        // instead of reaching the general handler below, which would log it and
                        // transfer a second time.
                        throw;
                    }
                    catch (Exception exp)
                    {
                        // Other errors are logged, and the request is transferred to an error page
                        // built from the message.
                        Talberen.ralneDor.Logging.Logger.Error("Error in Page Load.", exp);
                        string strLogs = exp.Message.ToString();
                        string logurl = CommonFunctions.GetExceptionURL(strLogs);
                        Server.Transfer(logurl);
                    }
                }
            }
        }
        #endregion protected methods

        #region private methods
        /// <summary>
        /// BindGridToAppSettings(): This function will be used to populate items into Grid
        /// </summary>
        protected void BindGridToAppSettings(int pintProductID)
        {
            SiteConfiguration objSiteConfiguration = null;

            // Opens its own site and web, separate from those opened in OnLoad.
            using (var osite = new SPSite(SPContext.Current.Web.Url))
            {
                using (var spWeb = osite.OpenWeb())
                {
                    try
                    {
                        Logging.Logger.Debug("Entering...");

                        String WebId = spWeb.ID.ToString().ToUpper();
                        DataTable dtblPolicies = new DataTable();
                        DataTable dtblPolicy = new DataTable();

                        // Add required columns.
                        dtblPolicy.Columns.Add("PolicyId");
                        dtblPolicy.Columns.Add("PolicyName");
                        dtblPolicy.Columns.Add("ServerType");
                        dtblPolicy.Columns.Add("GroupsorUsers");
                        dtblPolicy.Columns.Add("Description");
                        dtblPolicy.Columns.Add("URL");
                        // The grid table gets one row per policy. URL and ProductName are filled
                        // only for the two known product types.
                        dtblPolicy.Columns.Add("ProductName");

                        var objSapServersConfiguration = new SapServersConfiguration();
                        var objPolicy = new Policy();
                        var objPolicyUser = new PolicyUser();
                        string strRole = string.Empty;
                        objSiteConfiguration = new SiteConfiguration();

                        // The site configuration id is looked up from the web's ID, given as an
                        // upper-case GUID string.
                        int SiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteID(WebId);
                        // 0 loads policies for every product; any other value loads only those for
                        // that product.
                        if (pintProductID == 0)
                        {
                            dtblPolicies = objPolicy.GetAllPoliciesListWithUsersBySiteConfigId(SiteConfigId);
                        }
                        else
                        {
                            dtblPolicies = objPolicy.GetPolicyListWithUsersBySiteConfigId(SiteConfigId, pintProductID);
                        }


                        // The result has one row per policy and user, and the loop below expects
                        // rows of the same policy to be adjacent.
                        int intRowCount = dtblPolicies.Rows.Count;
                        string strUsergroups = string.Empty;
                        string strPID = string.Empty;
                        int innerCount = 0;

                        int count = 0;

                        // count points at the first row of the current policy, and innerCount
                        // counts the rows from there that share its PolicyId. count then jumps
                        // past the whole group.
                        while (count < intRowCount)
                        {
                            DataRow dr = default(DataRow);
                            dr = dtblPolicies.Rows[count];


                            strPID = dr["PolicyId"].ToString();
                            strUsergroups = string.Empty;

                            // The do-while reads at least one row, so each outer pass moves count
                            // forward. Worked example: rows (5, A), (5, B), (7, empty) give "A, B,
                            // " for policy 5 with innerCount 2, then an empty list for policy 7
                            // with innerCount 1.
                            do
                            {
                                // Rows with an empty ShuttleUserName add nothing to the list.
                                if (!dtblPolicies.Rows[count + innerCount]["ShuttleUserName"].ToString().Equals(string.Empty))
                                {
                                    strUsergroups = strUsergroups + dtblPolicies.Rows[count + innerCount]["ShuttleUserName"] + ", ";
                                }
                                innerCount += 1;
                            }

                            while (!(count + innerCount == intRowCount || !dtblPolicies.Rows[count + innerCount]["PolicyId"].ToString().Equals(strPID)));


                            if (strUsergroups != string.Empty)
                            {
                                // Cuts from the last comma onward, turning "A, B, " into "A, B".
                                strUsergroups = strUsergroups.Remove(strUsergroups.LastIndexOf(","));
                            }

                            string ServerName = string.Empty;
                            // SERVERTYPE is compared as the text "True". In that case
                            // SAPSERVERCONFIGID is treated as a server type id and "(Type)" is
                            // appended to the name; otherwise it is looked up as a server
                            // configuration id.
                            if (dr["SERVERTYPE"].ToString().Equals("True"))
                            {
                                ServerTypes objServerTypes = new ServerTypes();
                                ServerName = objServerTypes.GetServerTypeByServerTypeId(Convert.ToInt32(dr["SAPSERVERCONFIGID"]));
                                ServerName += "(Type)";
                                objServerTypes = null;
                            }
                            else
                            {
                                ServerName = objSapServersConfiguration.GetSapServerConfigurationBySapServerConfigIdId(Convert.ToInt32(dr["SAPSERVERCONFIGID"]));
                            }

                            DataRow objDataRow = dtblPolicy.NewRow();
                            objDataRow["PolicyId"] = dr["PolicyId"].ToString();
                            objDataRow["PolicyName"] = dr["Name"].ToString();
                            objDataRow["ServerType"] = ServerName;
                            objDataRow["GroupsorUsers"] = strUsergroups;
                            objDataRow["Description"] = dr["Description"].ToString();
                            // The product type id is compared as text with the integer value of
                            // each EnuProductType member. Query products link to
                            // ServerPolicy_QS.aspx and transaction products to ServerPolicy.aspx,
                            // and any other type leaves both columns empty.
                            if (dr["ProductTypeID"].ToString() == Convert.ToInt32(EnuProductType.queryShuttle).ToString())
                            {
                                objDataRow["URL"] = "ServerPolicy_QS.aspx";
                                objDataRow["ProductName"] = "QUERY";
                            }
                            else if (dr["ProductTypeID"].ToString() == Convert.ToInt32(EnuProductType.TransactionShuttle).ToString())
                            {
                                objDataRow["URL"] = "ServerPolicy.aspx";
                                objDataRow["ProductName"] = "TRANSACTION";
                            }


                            dtblPolicy.Rows.Add(objDataRow);
                            count += innerCount;
                            innerCount = 0;
                        }

                        // With no policies, one blank row is bound, so the grid shows a single
                        // empty row rather than none.
                        if (dtblPolicy.Rows.Count == 0)
                        {
                            DataRow objDataRow = dtblPolicy.NewRow();
                            dtblPolicy.Rows.Add(objDataRow);
                        }

                        grdAppSettings.PagerTemplate = null;
                        grdAppSettings.DataSource = dtblPolicy;
                        grdAppSettings.DataBind();

                        Logging.Logger.Debug("Entering...");

                    }
                    catch (Exception exp)
                    {
                        // Errors are logged and swallowed, so the page still renders and the grid
                        // keeps whatever it held before.
                        Logging.Logger.Error("Error occured: ", exp);
                    }
                    finally
                    {
                        objSiteConfiguration = null;
                    }
                }
            }
        }

        protected void GrdAppSettings_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            Logging.Logger.Debug("Entering...");

            // The data is loaded again from the database for the new page, since it is not kept
            // between requests.
            grdAppSettings.PageIndex = e.NewPageIndex;
            BindGridToAppSettings(pintProductID);

            Logging.Logger.Debug("Exiting...");
        }
        protected void GrdAppSettings_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                Label lblGroupsOrUsers = (Label)e.Row.Cells[0].FindControl("lblGroupsOrUsers");
                // The full text is put in the tooltip before any shortening.
                lblGroupsOrUsers.ToolTip = lblGroupsOrUsers.Text;
                // Text over 100 characters is cut to its first 99 plus "...". A 150-character list
                // therefore shows 102 characters, while the tooltip keeps all 150.
                if (lblGroupsOrUsers.Text.Length > 100)
                {
                    lblGroupsOrUsers.Text = lblGroupsOrUsers.Text.Substring(0, 99) + "...";
                }
            }
        }
        #endregion private methods
    }
}
