/*
 * Displays one Query Shuttle log record in detail. OnLoad reads the id query value and hands it to
 * ShowDetails. ShowDetails parses the id as a number, asks QS_Log.ViewLog for rows of the QUERY
 * program type with that REPORTID, and copies columns from the first row into the page's labels.
 * The unattended-details panel and the shuttle IP labels are shown or hidden according to the
 * row's values. Any exception along the way is only logged, and the page renders with whatever was
 * set before it.
 */
using Microsoft.SharePoint;
using System;
using System.Data;
using System.Web.UI.WebControls;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages
{

    /// <summary>
    /// This class holds the full details of QS Log
    /// </summary>
    public class LogDetails_QS : CentralLayoutsPageBase
    {
        protected Label lblShuttleUserName;
        protected Label lblSapSystemName;
        protected Label lblSapUserName;
        protected Label lblSapClient;
        protected Label lblSystemUsageLevel;
        protected Label lblQueryFileName;
        protected Label lblResultFile;
        protected Label lblReason;
        protected Label lblDownloadDate;
        protected Label lblDownloadTime;
        protected Label lblRecDownloaded;
        protected Label lblRunErrors;
        protected Label lblSQLShuttleIP;
        protected Literal ltrlErrorMessage;
        protected Label lblDateOfOccurance;
        protected Label lblTimeOfOccurance;
        protected Label lblTimeToExecute;
        protected Label lblRecordingModeValue;
        protected Label lblSQLShuttleIPValue;
        protected Label lblTablesUsed;
        protected Label lblSelectionFieldsValue;
        protected Label lblOutputFieldsValue;
        protected Panel pnlUnAttendedDetails;

        protected int intUnattendedLogId;

        /// <summary>
        /// This function is used to load the page
        /// </summary>
        /// <param name="e">Event</param>
        protected override void OnLoad(EventArgs e)
        {
            // Errors are only logged here, so a failure leaves the remaining labels at their
            // markup defaults rather than redirecting.
            try
            {
                //STEP-1 GET THE QUERY STRING AND ASSIGN IT TO STRING VARIALBLE               
                string strReportID = Request.QueryString["id"];
                //STEP-2 INVOKE ShowDetails FUNCTION                
                ShowDetails(strReportID);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
        }
        /// <summary>
        /// This function is to view details of Query Shuttle
        /// </summary>
        /// <param name="pstrReportID">This is the LOG ID</param>
        protected void ShowDetails(string pstrReportID)
        {
            Logger.Debug("Entering...");

            //STEP-1  CREATE OBJECT FOR QSLOG CLASS
            QS_Log objViewQSLog = new QS_Log();

            //STEP-2  DEFINE REQUIRED VARIABLES AND FETCH DATA FROM DATABASE
            string strWhere = string.Empty;            
            // Program type passed to ViewLog alongside the WHERE clause.
            string progType = "QUERY";
            DataTable dtbQsLog = new DataTable();
            //STEP-3  ASSIGN QUERY STRING FOR WHERE CLAUSE
            long lngReportID;
            // A missing or non-numeric id ends the method quietly, since TryParse also fails on
            // null. No database call is made and the labels stay empty.
            if (!long.TryParse(pstrReportID, out lngReportID))
            {
                Logger.Debug("Invalid report id.");
                Logger.Debug("Exiting...");
                return;
            }
            // The clause is built from the parsed long, not the raw string, so only a numeric
            // literal such as WHERE REPORTID=42 reaches ViewLog.
            strWhere = "WHERE REPORTID=" + lngReportID;
            //STEP-4  GET THE QSDATA BY CALLING THE RESPECTIVE CLASS
            dtbQsLog = objViewQSLog.ViewLog(strWhere,progType);

            // Only the first row is used. If ViewLog returns no rows, Rows[0] throws and OnLoad's
            // catch logs it.
            string DatalogID= dtbQsLog.Rows[0]["UnAttendedLogID"].ToString();
            // The unattended-details panel appears only when UnAttendedLogID, compared as text, is
            // something other than 0 or -1.
            if (DatalogID.Equals("0") || DatalogID.Equals("-1"))
            {
                pnlUnAttendedDetails.Visible = false;
            }
            else
            {
                pnlUnAttendedDetails.Visible= true;
            }

            //STEP-5 DISPLAY CORRESPONDING RECORD DETAIL BASED ON LOG ID
           
            if (dtbQsLog.Rows[0]["SQLShuttleIP"].ToString() == string.Empty)
            {
                // An empty SQLShuttleIP hides both the caption and the value label instead of
                // showing a blank entry.
                lblSQLShuttleIP.Visible = false;
                lblSQLShuttleIPValue.Visible = false;
            }
            else
            {
                lblSQLShuttleIPValue.Visible = true;
                lblSQLShuttleIP.Visible = true;
                lblSQLShuttleIPValue.Text= dtbQsLog.Rows[0]["SQLShuttleIP"].ToString();
            }
            lblShuttleUserName.Text = dtbQsLog.Rows[0]["SHUTTLEUserName"].ToString();
            lblSapSystemName.Text = dtbQsLog.Rows[0]["SAPSystem"].ToString();
            lblSapUserName.Text = dtbQsLog.Rows[0]["SAPUser"].ToString();
            lblSapClient.Text = dtbQsLog.Rows[0]["SAPClient"].ToString();
            lblSystemUsageLevel.Text = dtbQsLog.Rows[0]["SystemUsageLevel"].ToString();
            lblQueryFileName.Text = dtbQsLog.Rows[0]["QueryFileName"].ToString();
            lblResultFile.Text = dtbQsLog.Rows[0]["ResultFileName"].ToString();
            lblReason.Text = dtbQsLog.Rows[0]["ReasonForRun"].ToString();
            // DownloadDate supplies both the date label and the time label, each formatted by the
            // current thread culture.
            lblDownloadDate.Text = Convert.ToDateTime(dtbQsLog.Rows[0]["DownloadDate"]).ToShortDateString();
            lblDownloadTime.Text = Convert.ToDateTime(dtbQsLog.Rows[0]["DownloadDate"]).ToLongTimeString();
            lblRecDownloaded.Text = dtbQsLog.Rows[0]["NumberOfRecords"].ToString();            
            lblTimeToExecute.Text = dtbQsLog.Rows[0]["TimeToExecute"].ToString();        
           

            // LOG PROPERTIES
            lblDateOfOccurance.Text = Convert.ToDateTime(dtbQsLog.Rows[0]["DownloadDate"]).ToShortDateString();
            // The occurrence date and time in the log-properties section repeat DownloadDate.
            lblTimeOfOccurance.Text = Convert.ToDateTime(dtbQsLog.Rows[0]["DownloadDate"]).ToLongTimeString();


            // A Literal writes its Text unencoded, so the stored error message is HTML-encoded
            // before display.
            ltrlErrorMessage.Text = System.Web.HttpUtility.HtmlEncode(dtbQsLog.Rows[0]["ErrorMessage"].ToString());

            lblTablesUsed.Text = dtbQsLog.Rows[0]["TablesUsed"].ToString();
            lblOutputFieldsValue.Text = dtbQsLog.Rows[0]["OutputFields"].ToString();
            lblSelectionFieldsValue.Text = dtbQsLog.Rows[0]["SelectionFields"].ToString();



            Logger.Debug("Exiting...");
        }
        
    }
}
