/*
 * Serves a site-administrator page that charts return on investment from the transaction log.
 * OnLoad checks the role and fills the chart option dropdowns, and callers then request the
 * figures from GetChartData. GetChartData is a static web method, so OnLoad does not run for it
 * and it repeats the admin check itself. It packs the first two columns of each result row into
 * one JSON string. The dropdown values are what gets sent back, for example 'Savings' for the
 * hours axis and '-1' for all records.
 */
namespace Talberen.ralneDor.ApplicationPages
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Data.Sql;
    using System.Data.SqlClient;
    using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
    using Talberen.ralneDor.ApplicationPages.Common;
    using Microsoft.SharePoint;
    using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
    using Talberen.ralneDor.Logging;
    using System.Web.Services;
    using Newtonsoft.Json;
    using Talberen.ralneDor.Localization;
    using Talberen.ralneDor.Localization.Resources;

    /// <summary>
    /// Code behind of TxROIChart.ascx.cs.
    /// </summary>
    public class TxROIChart : CentralLayoutsPageBase
    {
        protected Label lblMessage;
        protected LinkButton lbtnBack;
        protected DropDownList ddlChartType;
        protected DropDownList ddlXAxis;
        protected DropDownList ddlYAxis;
        protected DropDownList ddlDays;
        protected DropDownList ddlSAPServer;
        protected DropDownList ddlTopNo;

        #region Web Method
        /// <summary>
        /// To Get Chart Data from Technical Specification Page 
        /// </summary>
        /// <param name="lastDays"></param>
        /// <param name="xAxisValue"></param>
        /// <param name="yAxisValue"></param>
        /// <param name="sapServer"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        [WebMethod]
        public static string GetChartData(string lastDays, string xAxisValue, string yAxisValue, string sapServer, string topNumber)
        {
            string jsonRoi = string.Empty;
            try
            {
                // Both numeric arguments arrive as strings. A non-numeric value throws and ends in
                // the empty-string result below.
                int daysReducedFromCurrentDateTime = Convert.ToInt32(lastDays);
                int topNoOfRecords = Convert.ToInt32(topNumber);

                BusinessAccessLayer.Roles objRoles = new BusinessAccessLayer.Roles();
                // Unauthorized callers get an empty string, the same result a failure produces.
                if (!objRoles.CheckralneDorSiteAdmin(SPContext.Current.Web))
                {
                    return string.Empty;
                }

                TX_Log objTx = new TX_Log();
                // The raw dropdown strings for the axes and SAP server are passed through to
                // GetROITable unchanged.
                var dtRoiData = objTx.GetROITable(daysReducedFromCurrentDateTime, xAxisValue, yAxisValue, sapServer, topNoOfRecords);

                // Each row appends 'first^second~'. For example, rows (A, 12) and (B, 5) give
                // 'A^12~B^5~' before the trim.
                foreach (DataRow dr in dtRoiData.Rows)
                {
                    jsonRoi += dr[0];
                    jsonRoi = jsonRoi + "^";
                    jsonRoi += dr[1];
                    jsonRoi = jsonRoi + "~";
                }

                // Only the trailing '~' is removed. With no rows, the string stays empty.
                jsonRoi = jsonRoi.TrimEnd('~');

                // Serializing wraps the packed text as a single JSON string literal such as
                // "A^12~B^5", not as an array, so the receiver has to split it on '~' and '^'.
                jsonRoi = JsonConvert.SerializeObject(jsonRoi);
            }
            catch
            {
                // Any exception, including a failed conversion or data access error, yields a
                // plain empty string.
                jsonRoi = string.Empty;
            }
            return jsonRoi;
        }
        #endregion

        /// <summary>
        /// Bind Sap system to drop down for displaying to user 
        /// </summary>
        protected void BindSAPSystem()
        {
            // The list is cleared first, so if no SAP systems are returned, the dropdown ends up
            // empty.
            ddlSAPServer.Items.Clear();
            DataTable dt = new DataTable();

            TX_Log objTx = new TX_Log();
            dt = objTx.GetSAPSystemsList();
            objTx = null;
            if (dt.Rows.Count > 0)
            {
                ddlSAPServer.DataSource = dt;
                // Only the text field is set, so each item's value is also its SAPSystem name.
                ddlSAPServer.DataTextField = "SAPSystem";
                ddlSAPServer.DataBind();
            }
            dt.Dispose();
        }

        /// <summary>
        /// Handles the Load event of the Page object.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            Logger.Debug("Page load started.");

            BusinessAccessLayer.Roles objRoles = null;
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        string strWebId = web.ID.ToString().ToUpper();
                        objRoles = new BusinessAccessLayer.Roles();

                        //// To check whether the role is ralneDor Site Administrator or not
                        bool isSiteAdmin = objRoles.CheckralneDorSiteAdmin(web);

                        if (!isSiteAdmin)
                        {
                            string securityErrorMsg = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_Unauthorised);
                            // The ThreadAbortException from this transfer is rethrown by the first
                            // catch, so the dropdowns are not filled for a denied user.
                            Server.Transfer(CommonFunctions.GetExceptionURL(securityErrorMsg));
                        }
                        // These fill calls run on every request, postbacks included. Each Fill
                        // method clears its list before adding, so items are never duplicated.
                        FillChartTypeDropDown();
                        FillXAxisDropDown();
                        FillYAxisDropDown();
                        FillLastDaysDropDown();
                        FillTopNumberDropDown();
                        BindSAPSystem();

                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in Page Load.", ex);
                        string strerrorname = ex.Message.ToString();
                        string strerrorURL = CommonFunctions.GetExceptionURL(strerrorname);
                        Server.Transfer(strerrorURL);
                    }
                }
            }
        }

        /// <summary>
        /// To Fill the Chart Dropdown
        /// </summary>
        private void FillChartTypeDropDown()
        {
            ddlChartType.Items.Clear();
            ListItem li = null;
            //// To display chart in the Bar Chart
            li = new ListItem("Bar");
            ddlChartType.Items.Add(li);
            //// To display chart in Pie Chart
            li = new ListItem("Pie");
            ddlChartType.Items.Add(li);
        }

        /// <summary>
        /// To Fill X Axis Dropdown
        /// </summary>
        private void FillXAxisDropDown()
        {
            ddlXAxis.Items.Clear();
            ListItem li = null;
            //// To display dropdown with TCode Value
            li = new ListItem("TCodes");
            ddlXAxis.Items.Add(li);
            //// To display dropdown with Users Value
            li = new ListItem("Users");
            ddlXAxis.Items.Add(li);
        }


        /// <summary>
        /// To Fill the Y Axis Dropdown.
        /// </summary>
        private void FillYAxisDropDown()
        {
            ddlYAxis.Items.Clear();
            ListItem li = null;
            //To  display dropdown with the hours
            li = new ListItem("Cost Saving(Hours)");
            // The label differs from the value: GetChartData receives 'Savings' as the y-axis
            // value.
            li.Value = "Savings";
            ddlYAxis.Items.Add(li);

            //// To display dropdown with Transactions Values
            li = new ListItem("Transactions");
            li.Value = "Transactions";
            ddlYAxis.Items.Add(li);
        }


        /// <summary>
        /// To Fill the Last Days Dropdown
        /// </summary>
        private void FillLastDaysDropDown()
        {
            ddlDays.Items.Clear();
            ListItem li = null;

            // Day counts are sent as lastDays, which GetChartData converts to an int.
            li = new ListItem("30");
            ddlDays.Items.Add(li);

            li = new ListItem("60");
            ddlDays.Items.Add(li);

            li = new ListItem("90");
            ddlDays.Items.Add(li);
        }

        /// <summary>
        /// To Fill Top Number Dropdown
        /// </summary>
        private void FillTopNumberDropDown()
        {
            ddlTopNo.Items.Clear();
            ListItem li = null;

            li = new ListItem("5");
            li.Value = "5";
            ddlTopNo.Items.Add(li);

            li = new ListItem("10");
            li.Value = "10";
            ddlTopNo.Items.Add(li);

            li = new ListItem("20");
            li.Value = "20";
            ddlTopNo.Items.Add(li);

            li = new ListItem("All");
            // 'All' is sent as -1 for topNumber; the other items send the number they show.
            li.Value = "-1";
            ddlTopNo.Items.Add(li);
        }
    }
}
