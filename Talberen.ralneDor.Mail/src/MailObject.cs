/*
 * Holds the values of one mail notification as plain strings: an item and its file, author,
 * reviewers, approval and run details, and the row counts of a data run. It has no behaviour
 * beyond getters and setters. Its public property names act as placeholder keys when an instance
 * is given to MailTemplate as its entity, so ~?Status?~ in a template becomes the Status value.
 */
namespace Talberen.ralneDor.Mail
{
    public class MailObject
    {
        #region Member Variables
        /// <summary>
        /// Every field starts as null and only its own setter changes it, so any property left
        /// unset reaches a template as an empty string rather than as the placeholder text.
        /// </summary>
        private string _itemName = null;
        private string _fileName = null;
        private string _authorName = null;
        private string _supportingDocs = null;
        private string _webUrl = null;
        private string _reviewer = null;
        private string _runner = null;
        /// <summary>
        /// Dates and times are kept as text, so whatever string the caller sets is exactly what a
        /// template shows; nothing here parses or formats it.
        /// </summary>
        private string _approvalDate = null;
        private string _runTime = null;
        private string _workflowComments = null;
        private string _status = null;
        private string _taskStatus = null;
        private string _oldReviewer = null;
        private string _approvalError = null;
        private string _shuttleFileName = null;
        /// <summary>
        /// Row counts are strings too, and no check ties TotalRows to the sum of ErrorRows and
        /// SuccessRows.
        /// </summary>
        private string _totalRows = null;
        private string _errorRows = null;
        private string _successRows = null;
        private string _queryDataFile = null;
        private string _sapSystem = null;
        private string _timeToExecute = null;

        #endregion

        #region Properties

        /// <summary>
        /// Template lookup matches these names by exact, case-sensitive spelling, so renaming a
        /// property such as SapSystem leaves ~?SapSystem?~ unreplaced in any template that uses it.
        /// </summary>
        public string SapSystem
        {
            get { return _sapSystem; }
            set { _sapSystem = value; }
        }

        public string TimeToExecute
        {
            get { return _timeToExecute; }
            set { _timeToExecute = value; }
        }

        public string TotalRows
        {
            get { return _totalRows; }
            set { _totalRows = value; }
        }

        public string ErrorRows
        {
            get { return _errorRows; }
            set { _errorRows = value; }
        }

        public string SuccessRows
        {
            get { return _successRows; }
            set { _successRows = value; }
        }

        public string QueryDataFile
        {
            get { return _queryDataFile; }
            set { _queryDataFile = value; }
        }

        public string ShuttleFileName
        {
            get { return _shuttleFileName; }
            set { _shuttleFileName = value; }
        }

        public string Runner
        {
            get { return _runner; }
            set { _runner = value; }
        }

        public string ApprovalError
        {
            get { return _approvalError; }
            set { _approvalError = value; }
        }

        public string ItemName
        {
            get { return _itemName; }
            set { _itemName = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string AuthorName
        {
            get { return _authorName; }
            set { _authorName = value; }
        }

        public string SupportingDocs
        {
            get { return _supportingDocs; }
            set { _supportingDocs = value; }
        }

        public string WebUrl
        {
            get { return _webUrl; }
            set { _webUrl = value; }
        }

        public string Reviewer
        {
            get { return _reviewer; }
            set { _reviewer = value; }
        }

        public string ApprovalDate
        {
            get { return _approvalDate; }
            set { _approvalDate = value; }
        }

        public string RunTime
        {
            get { return _runTime; }
            set { _runTime = value; }
        }

        public string WorkflowComments
        {
            get { return _workflowComments; }
            set { _workflowComments = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string TaskStatus
        {
            get { return _taskStatus; }
            set { _taskStatus = value; }
        }

        public string OldReviewer
        {
            get { return _oldReviewer; }
            set { _oldReviewer = value; }
        }

        #endregion
    }
}
