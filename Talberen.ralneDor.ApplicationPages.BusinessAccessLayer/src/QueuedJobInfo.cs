/*
 * Holds one queued timer job's settings in memory, loads them from a data row and writes them back
 * through TimerJobQueueing. Populate copies the row's columns into the properties and then works
 * out the email recipients from the site and file it has just read. Update passes the current
 * property values to TimerJobQueueing.AddUpdate. A typical sequence is to call Populate, change
 * properties such as StatusID, then call Update; until Populate runs, the fields keep their
 * initializer defaults.
 */
using System;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using System.Data;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    internal class QueuedJobInfo
    {
        private string _siteURL = string.Empty;
        private string _fileUrl = string.Empty;
        private string _runner = string.Empty;
        private string _createdBy = string.Empty;
        private string _reviewedBy = string.Empty;
        private int _timerJobQueueingID = 0;
        private int _productId = 0;
        private string _cronString = string.Empty;
        private string _sapServer = string.Empty;
        private string _clientId = string.Empty;
        /// <summary>
        /// new Guid() is Guid.Empty, all zeros, until a value is loaded.
        /// </summary>
        private Guid _serverRunnerGuid = new Guid();
        private TimerJobStatus _statusID = TimerJobStatus.InQueue;
        /// <summary>
        /// This is the only field without an initializer, so it stays null until Populate or the
        /// setter assigns it.
        /// </summary>
        private string _emailRecepientsIDS;
        private int _recurrence = 0;
        private int _triggerType = 0;
        private int _siteConfigId = 0;
        /// <summary>
        /// Defaults to the UTC time at which the object was constructed, not the time of any later
        /// call.
        /// </summary>
        private DateTime _executionTime = DateTime.UtcNow;
        private Guid _webApplicationID = new Guid();
        private string _jobType = string.Empty;
        private string _resultFile = string.Empty;
        private bool _outOfBoxWorkflow = false;
        private string _jobInfo = string.Empty;
        public string JobInfo
        {
            get { return _jobInfo; }
            set { _jobInfo = value; }
        }
        public bool OutOfBoxWorkflow
        {
            get { return _outOfBoxWorkflow; }
            set { _outOfBoxWorkflow = value; }
        }
        public TimerJobStatus StatusID
        {
            get { return _statusID; }
            set { _statusID = value; }
        }
        public Guid ServerRunnerGuid
        {
            get { return _serverRunnerGuid; }
            set { _serverRunnerGuid = value; }
        }
        public DateTime ExecutionTime
        {
            get { return _executionTime; }
            set { _executionTime = value; }
        }
        public Guid WebApplicationID
        {
            get { return _webApplicationID; }
            set { _webApplicationID = value; }
        }
        public int TimerJobQueueingID
        {
            get { return _timerJobQueueingID; }
            set { _timerJobQueueingID = value; }
        }
        public int Recurrence
        {
            get { return _recurrence; }
            set { _recurrence = value; }
        }
        public int SiteConfigId
        {
            get { return _siteConfigId; }
            set { _siteConfigId = value; }
        }
        public int ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }
        public string CronString
        {
            get { return _cronString; }
            set { _cronString = value; }
        }
        public string SapServer
        {
            get { return _sapServer; }
            set { _sapServer = value; }
        }
        public string ClientId
        {
            get { return _clientId; }
            set { _clientId = value; }
        }
        public int TriggerType
        {
            get { return _triggerType; }
            set { _triggerType = value; }
        }
        public string ResultFile
        {
            get { return _resultFile; }
            set { _resultFile = value; }
        }
        public string SiteURL
        {
            get { return _siteURL; }
            set { _siteURL = value; }
        }
        public string FileUrl
        {
            get { return _fileUrl; }
            set { _fileUrl = value; }
        }
        public string Runner
        {
            get { return _runner; }
            set { _runner = value; }
        }
        public string CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }
        public string ReviewedBy
        {
            get { return _reviewedBy; }
            set { _reviewedBy = value; }
        }
        public string JobType
        {
            get { return _jobType; }
            set { _jobType = value; }
        }
        public string EmailRecepientsIDS
        {
            get { return _emailRecepientsIDS; }
            set { _emailRecepientsIDS = value; }
        }
        /// <summary>
        /// A null row leaves every property unchanged. Column names do not all match the
        /// properties: SAPServer feeds SapServer, SAPClient feeds ClientId and ResultFileName feeds
        /// ResultFile.
        /// </summary>
        public void Populate(DataRow drow)
        {
            if (drow != null)
            {
                // A DBNull in any of the Convert.ToInt32 columns throws InvalidCastException,
                // which ends Populate partway with the earlier properties already assigned.
                SiteConfigId = Convert.ToInt32(drow["SiteConfigId"]);
                SiteURL = drow["SiteURL"].ToString();
                FileUrl = drow["FileURL"].ToString();
                Runner = drow["Runner"].ToString();
                CreatedBy = drow["CreatedBy"].ToString();
                ReviewedBy = drow["ReviewedBy"].ToString();
                TimerJobQueueingID = Convert.ToInt32(drow["TimerJobQueueingID"]);
                // This is an unboxing cast, so the column must hold a boxed int (the enum's
                // default underlying type); a long or decimal value throws InvalidCastException.
                StatusID = (TimerJobStatus)drow["StatusID"];
                Recurrence = Convert.ToInt32(drow["Recurrence"]);
                // A DBNull or empty value becomes "" through ToString, and the Guid constructor
                // throws FormatException on it.
                ServerRunnerGuid = new Guid(drow["ServerRunnerGuid"].ToString());
                WebApplicationID = new Guid(drow["WebApplicationID"].ToString());
                ExecutionTime = Convert.ToDateTime(drow["ExecutionTime"]);
                CronString = drow["CronString"].ToString();
                ProductId = Convert.ToInt32(drow["ProductId"].ToString());
                SapServer = drow["SAPServer"].ToString();
                ClientId = drow["SAPClient"].ToString();
                ResultFile = drow["ResultFileName"].ToString();
                TriggerType = Convert.ToInt32(drow["TriggerType"].ToString());
                JobInfo = drow["JobInfo"].ToString();
                // This runs after SiteURL, FileUrl and CreatedBy are set, because it reads them.
                // The creator and reviewer mail IDs for the file are preferred, and the CreatedBy
                // user's own email is used only when that result is null or empty.
                string strMailIDS = SPCommonFunctions.GetCreatorAndReviewerMailIDS(SiteURL, FileUrl);
                if (!string.IsNullOrEmpty(strMailIDS))
                {
                    EmailRecepientsIDS = strMailIDS;
                }
                else
                {
                    EmailRecepientsIDS = SPCommonFunctions.GetUserEmailIdByUserName(SiteURL, CreatedBy);
                }
                JobType = drow["JobType"].ToString();
                // Convert.ToBoolean on a string accepts only "True" or "False" (case-insensitive);
                // a stored "1" throws FormatException.
                OutOfBoxWorkflow = Convert.ToBoolean(drow["OutOfBoxWorkflow"].ToString());
            }
        }
        /// <summary>
        /// Creates a new TimerJobQueueing on each call and passes the Guids in their string form.
        /// The literal true, false and the current UTC time are sent in fixed positions regardless
        /// of the object's state. EmailRecepientsIDS and OutOfBoxWorkflow are not among the
        /// arguments, so changes to them are not written by this call.
        /// </summary>
        public void Update()
        {
            TimerJobQueueing timerJobQueueing = new TimerJobQueueing();

            // third param is for site config id
            timerJobQueueing.AddUpdate(TimerJobQueueingID, FileUrl, SiteConfigId, StatusID, Recurrence, ExecutionTime, Runner, CreatedBy, ReviewedBy, ServerRunnerGuid.ToString(), SiteURL, WebApplicationID.ToString(), true, JobType, false, DateTime.UtcNow, CronString, SapServer, ClientId, ProductId, TriggerType, ResultFile, JobInfo);
        }
    }
}
