using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    /// <summary>
    /// Row model for one workflow task. Most string members default to empty, but Description,
    /// DataReviewProcessId, ContentType, FileInfo, Version and LibraryId default to null.
    /// </summary>
    public class CentralTaskData : ICentralTaskData
    {
        private string _comments = string.Empty;
        /// <summary>
        /// Comments
        /// </summary>
        public string Comments
        {
            get { return _comments; }
            set { _comments = value; }
        }

        /// <summary>
        /// File Information
        /// </summary>
        public string FileInfo { get; set; }

        private string _createdBy = string.Empty;
        /// <summary>
        /// Created by
        /// </summary>
        public string CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }

        private string _createdDate = string.Empty;
        /// <summary>
        /// Created date
        /// </summary>
        public string CreatedDate
        {
            get { return _createdDate; }
            set { _createdDate = value; }
        }

        private string _fileId = string.Empty;
        /// <summary>
        /// File id
        /// </summary>
        public string FileId
        {
            get { return _fileId; }
            set { _fileId = value; }
        }

        private string _fileName = string.Empty;
        /// <summary>
        /// File Name
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        private string _id = string.Empty;
        /// <summary>
        /// Id
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Document Properties
        /// </summary>
        public Dictionary<string, object> DocumentProperties { get; set; }

        private string _listId = string.Empty;
        /// <summary>
        /// List id
        /// </summary>
        public string ListId
        {
            get { return _listId; }
            set { _listId = value; }
        }

        private string _modifiedBy = string.Empty;
        /// <summary>
        /// Modified by
        /// </summary>
        public string ModifiedBy
        {
            get { return _modifiedBy; }
            set { _modifiedBy = value; }
        }

        private string _modifiedOn = string.Empty;
        /// <summary>
        /// Modified on
        /// </summary>
        public string ModifiedOn
        {
            get { return _modifiedOn; }
            set { _modifiedOn = value; }
        }

        private string _percentComplete = string.Empty;
        /// <summary>
        /// Percent complete
        /// </summary>
        public string PercentComplete
        {
            get { return _percentComplete; }
            set { _percentComplete = value; }
        }

        private string _priority = string.Empty;
        /// <summary>
        /// Priority
        /// </summary>
        public string Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        private string reviewer = string.Empty;
        /// <summary>
        /// Reviewer
        /// </summary>
        public string Reviewer
        {
            get { return reviewer; }
            set { reviewer = value; }
        }

        /// <summary>
        /// Content Type
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// New tasks start as InProgress until the loader overrides the value.
        /// </summary>
        TaskStatusType _status = TaskStatusType.InProgress;
        /// <summary>
        /// Status
        /// </summary>
        public TaskStatusType Status
        {
            get { return _status; }
            set { _status = value; }
        }
        
        /// <summary>
        /// Workflow in progress
        /// </summary>
        public bool WorkflowInProgress { get; set; }

        private string _systemUsageLevel = string.Empty;
        /// <summary>
        /// System usage level
        /// </summary>
        public string SystemUsageLevel
        {
            get { return _systemUsageLevel; }
            set { _systemUsageLevel = value; }
        }
        /// <summary>
        /// Environment connection name
        /// </summary>
        public string ConnectionName { get; set; }
        /// <summary>
        /// The defaults are Assigned and DataRequired, so a task built without them set reads as
        /// newly assigned and waiting for data.
        /// </summary>
        private TAction _taskAction = TAction.Assigned;
        /// <summary>
        /// Task Action
        /// </summary>
        public TAction TaskAction
        {
            get { return _taskAction; }
            set { _taskAction = value; }
        }

        private TStatus _taskStatus = TStatus.DataRequired;
        /// <summary>
        /// Task Status
        /// </summary>
        public TStatus TaskStatus
        {
            get { return _taskStatus; }
            set { _taskStatus = value; }
        }

        private string _title = string.Empty;
        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        private string _uniqueId = string.Empty;
        /// <summary>
        /// Unique id
        /// </summary>
        public string UniqueId
        {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        private string _workflowLink = string.Empty;
        /// <summary>
        /// Workflow link
        /// </summary>
        public string WorkflowLink
        {
            get { return _workflowLink; }
            set { _workflowLink = value; }
        }

        /// <summary>
        /// ReviewerId
        /// </summary>
        public System.Guid ReviewerId { get; set; }

        /// <summary>
        /// contentType of task
        /// </summary>
        private string taskContentType = string.Empty;
        public string TaskContentType
        {
            get { return taskContentType; }
            set { taskContentType = value; }
        }

        /// <summary>
        /// Library Type where task belongs to
        /// </summary>
        public int LibraryType { get; set; }

        /// <summary>
        /// Binary file content
        /// </summary>
        public byte[] FileBlob { get; set; }

        /// <summary>
        /// DataReviewProcess starts empty while its id below starts null, so check each one with
        /// the test that matches its default.
        /// </summary>
        private string dataReviewProcess = string.Empty;

        /// <summary>
        /// Exposed through DataReviewProcessId further down.
        /// </summary>
        private string dataReviewProcessId;

        private string _filePath = string.Empty;
        
        /// <summary>
        /// File Path
        /// </summary>
        public string filePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <summary>
        /// Version
        /// </summary>
        public string Version { get; set; }

        private string systemID = string.Empty;
        /// <summary>
        /// System ID
        /// </summary>
        public string SystemID
        {
            get { return systemID; }
            set { systemID = value; }
        }

        private bool autoRunReviewCreator = false;
        /// <summary>
        /// Indicates whether the Data Owner has requested to Auto Run during approval.
        /// </summary>
        public bool AutoRunReviewCreator
        {
            get { return autoRunReviewCreator; }
            set { autoRunReviewCreator = value; }
        }

        /// <summary>
        /// Backing field for Client; the field name differs from the property name.
        /// </summary>
        private string clientID = string.Empty;
        /// <summary>
        /// Client ID
        /// </summary>
        public string Client
        {
            get { return clientID; }
            set { clientID = value; }
        }

        private bool autoRunSystemPost = false;
        /// <summary>
        /// Indicates whether the Data Owner has requested to System Post during approval
        /// </summary>
        public bool AutoRunSystemPost
        {
            get { return autoRunSystemPost; }
            set { autoRunSystemPost = value; }
        }

        private bool fileAsAttachment = false;
        /// <summary>
        /// Indicates whether Data Owner has requested to attach the data file as an attachment in Item Tasklist
        /// </summary>
        public bool FileAsAttachment
        {
            get { return fileAsAttachment; }
            set { fileAsAttachment = value; }
        }

        private string scriptname = string.Empty;

        /// <summary>
        /// Exposes scriptname, which starts empty.
        /// </summary>
        public string ScriptName
        {
            get { return scriptname; }
            set { scriptname = value; }
        }

        public string LibraryId { get; set; }

        private bool isDelegationBreach = false;
        /// <summary>
        /// Indicates whether the task has breached the delegation date
        /// </summary>
        public bool IsDelegationbreach
        {
            get { return isDelegationBreach; }
            set { isDelegationBreach = value; }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public string DataReviewProcess
        {
            get { return dataReviewProcess; }
            set { dataReviewProcess = value; }
        }
        public string DataReviewProcessId
        {
            get { return dataReviewProcessId; }
            set { dataReviewProcessId = value; }
        }

        /// <summary>
        /// Indicates date/time to run review process task
        /// </summary>
        private System.DateTime scheduleDateTime;
        /// <summary>
        /// Unset schedules read as DateTime.MinValue.
        /// </summary>
        public System.DateTime ScheduleDateTime
        {
            get { return scheduleDateTime; }
            set { scheduleDateTime = value; }
        }

        /// <summary>
        /// Left at the enum's zero value unless it is assigned.
        /// </summary>
        private WorkflowTaskType taskType;
        /// <summary>
        /// Indicates task is of workflow type
        /// </summary>
        public WorkflowTaskType TaskType
        {
            get { return taskType; }
            set { taskType = value; }
        }

        /// <summary>
        /// Indicates whether the task is published as a web service
        /// </summary>
        private bool publishAsWebService;
        public bool PublishAsWebService
        {
            get { return publishAsWebService; }
            set { publishAsWebService = value; }
        }

        /// <summary>
        /// custom columns of a data filetask
        /// </summary>
        public List<CustomColumnProperties> CustomColumnProperties { get; set; }
    }
}
