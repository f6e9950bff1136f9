/*
 * Shows the details of one upload log record on a page. OnLoad reads the "id" query-string value
 * and passes it to ShowDetails. ShowDetails parses the value as a long, asks TX_Log.ViewLog for
 * matching rows from the transactionSHUTTLE table, and copies columns of the first row into the
 * page's labels. Any exception raised while loading is logged and not rethrown, so the page still
 * renders.
 */
namespace Talberen.ralneDor.ApplicationPages
{
    using Logger = Logging.Logger;
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class LogDetails : CentralLayoutsPageBase
    {
        /// <summary>
        /// Each label shows one column of the log row and keeps its markup text unless ShowDetails
        /// reaches the line that fills it.
        /// </summary>
        protected Label lblShuttleUserName;
        protected Label lblSapSystemName;
        protected Label lblSapUserName;
        protected Label lblSapClient;
        protected Label lblTCode;
        protected Label lblShuttleFileTitle;
        protected Label lblDataFile;
        protected Label lblReason;
        protected Label lblUploadDate;
        protected Label lblUploadTime;
        protected Label lblRecUploaded;
        protected Label lblRunErrors;
        protected Label lblmanualUpload;
        protected Label lblShuttleUpload;
        protected Label lblTimeSaved;
        protected Label lblTotalTime;
        protected Label lblRecordingModeValue;
        protected Label lblRunFail;
        protected Label lblRunTime;
        protected override void OnLoad(EventArgs e)
        {
            // This catch also covers a lookup that finds no row or a column value that cannot be
            // converted.
            try
            {
                Logger.Debug("Page load started.");
                string strLogId = Request.QueryString["id"];

                ShowDetails(strLogId);
                Logger.Debug("Page load ended.");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
        }

        protected void ShowDetails(string pstrReportID)
        {
            Logger.Debug("Entering...");
            ralneDor.ApplicationPages.DataAccessLayer.TX_Log objTXLog = new ralneDor.ApplicationPages.DataAccessLayer.TX_Log();
            string strConditio = string.Empty;
            string strTableName = "transactionSHUTTLE";

            long lngReportID;
            // A missing id (null) or a non-numeric one fails TryParse, so the method returns early
            // and no label is filled.
            if (!long.TryParse(pstrReportID, out lngReportID))
            {
                Logger.Debug("Exiting...");
                return;
            }

            DataTable dtblLog = new DataTable();
            // The condition is built from the parsed number, so an id of "42" gives "WHERE
            // REPORTID=42".
            strConditio = "WHERE REPORTID=" + lngReportID;
            dtblLog = objTXLog.ViewLog(strConditio, strTableName);
            // Only the first returned row is read. An empty table throws here, and OnLoad logs the
            // error.
            lblShuttleUserName.Text = dtblLog.Rows[0]["SHUTTLEUserName"].ToString();
            lblSapSystemName.Text = dtblLog.Rows[0]["SAPSystem"].ToString();
            lblSapUserName.Text = dtblLog.Rows[0]["SAPUser"].ToString();
            lblSapClient.Text = dtblLog.Rows[0]["SAPClient"].ToString();
            lblTCode.Text = dtblLog.Rows[0]["SAPTCode"].ToString();
            lblShuttleFileTitle.Text = dtblLog.Rows[0]["TxrTitle"].ToString();
            lblDataFile.Text = dtblLog.Rows[0]["DATAFILE"].ToString();
            lblReason.Text = dtblLog.Rows[0]["ReasonForRun"].ToString();
            // The same UploadDate value is converted twice, once for its date part and once for
            // its time part.
            lblUploadDate.Text = Convert.ToDateTime(dtblLog.Rows[0]["UploadDate"]).ToShortDateString();
            lblUploadTime.Text = Convert.ToDateTime(dtblLog.Rows[0]["UploadDate"]).ToLongTimeString();
            lblRecUploaded.Text = dtblLog.Rows[0]["RecordsUploaded"].ToString();
            lblRunErrors.Text = dtblLog.Rows[0]["RunErrors"].ToString();
            lblmanualUpload.Text = dtblLog.Rows[0]["ManualUploadTime"].ToString();
            lblShuttleUpload.Text = dtblLog.Rows[0]["ShuttleUploadTime"].ToString();
            lblTimeSaved.Text = dtblLog.Rows[0]["TimeSaved"].ToString();
            // TotalTimeSaved is parsed from its text form, so "01:30:00" becomes 1 hour 30 minutes
            // before FormatDisplayTime formats it.
            lblTotalTime.Text = ralneDor.ApplicationPages.Common.CommonFunctions.FormatDisplayTime(TimeSpan.Parse(dtblLog.Rows[0]["TotalTimeSaved"].ToString()));
            lblRecordingModeValue.Text = dtblLog.Rows[0]["RecordingMode"].ToString();
            lblRunFail.Text = dtblLog.Rows[0]["RunFailReason"].ToString();
            lblRunTime.Text = dtblLog.Rows[0]["RunTime"].ToString();
            Logger.Debug("Exiting...");
        }
    }
}
