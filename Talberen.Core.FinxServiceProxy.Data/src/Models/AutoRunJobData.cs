/*
 * Holds the settings of one scheduled automatic run, implementing IAutoRunJob as a mutable
 * property bag. Each property reads or writes its own field, with no validation and no logic
 * linking one property to another. Backed strings start empty, backed flags start false and the
 * schedule id starts at 0. JobType, ProductMaster, ExecutionTime and SiteIdentifier start at their
 * type defaults: null, DateTime.MinValue and Guid.Empty.
 */
using System;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class AutoRunJobData : Interfaces.IAutoRunJob
    {
        private int _autoRunScheduleId = 0;
        private string _cronString = string.Empty;
        private bool _enabled = false;
        /// <summary>
        /// No initializer, so ExecutionTime reads DateTime.MinValue until a caller sets it.
        /// </summary>
        private DateTime _executionTime;
        private string _fileServerGuid = string.Empty;
        private string _fileUrl = string.Empty;
        /// <summary>
        /// _jobType and _productMaster start null, so code that reads members through JobType or
        /// ProductMaster must check for null first.
        /// </summary>
        private Interfaces.IJobType _jobType;
        private string _jobXml = string.Empty;
        private bool _oOBWorkFlow;
        private Interfaces.IProductMaster _productMaster;
        private bool _rowLockForRead = false;
        private string _runInfoXml = string.Empty;
        private string _runner = string.Empty;
        private string _siteUrl = string.Empty;
        private bool _validate = false;
        private Guid _siteIdentifier;

        public int AutoRunScheduleId { get { return _autoRunScheduleId; } set { _autoRunScheduleId = value; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public DateTime ExecutionTime { get { return _executionTime; } set { _executionTime = value; } }
        public string FileServerGuid { get { return _fileServerGuid; } set { _fileServerGuid = value; } }
        public string FileUrl { get { return _fileUrl; } set { _fileUrl = value; } }
        public Interfaces.IJobType JobType { get { return _jobType; } set { _jobType = value; } }
        public string JobXml { get { return _jobXml; } set { _jobXml = value; } }
        public Interfaces.IProductMaster ProductMaster { get { return _productMaster; } set { _productMaster = value; } }
        public string RunInfoXml { get { return _runInfoXml; } set { _runInfoXml = value; } }
        public string Runner { get { return _runner; } set { _runner = value; } }
        public bool Validate { get { return _validate; } set { _validate = value; } }
        public string SiteUrl { get { return _siteUrl; } set { _siteUrl = value; } }
        public Guid SiteIdentifier { get { return _siteIdentifier; } set { _siteIdentifier = value; } }
        public string CronString { get { return _cronString; } set { _cronString = value; } }
        public bool OOBWorkflow { get { return _oOBWorkFlow; } set { _oOBWorkFlow = value; } }
        public bool RowlockForRead { get { return _rowLockForRead; } set { _rowLockForRead = value; } }

        /// <summary>
        /// These auto-properties have no backing field and start as null, not empty like the backed
        /// strings above.
        /// </summary>
        public string ScriptId { get; set; }
        public string ScriptStoreId { get; set; }
        public string DataSourceFileId { get; set; }
        public string dataSourceStorerefid { get; set; }
        public string ScriptVersion { get; set; }
        public string DataFileName { get; set; }
        public string ScriptFileName { get; set; }
        public string AssignmentId { get; set; }
    }
} //end of namespace
