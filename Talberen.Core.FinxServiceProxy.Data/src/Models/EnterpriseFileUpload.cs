/*
 * Collects the fields of a data file upload: local file, title, reviewer, comments, supporting
 * documents, script file location, posting options, status, destination, audit fields, and the
 * enterprise site and user. The constructor gives each instance a fresh Guid in FileID. FileID's
 * setter is private, so code outside the class cannot reassign it. All other members are plain
 * auto-properties that start null or false.
 */
using System;
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class EnterpriseFileUpload
    {
        public EnterpriseFileUpload()
        {
            // A new Guid is created for each object, so two separately built uploads never share a
            // FileID, even for the same file.
            FileID = System.Guid.NewGuid();
        }
        
        public Guid FileID { get; private set; }
        public string LocalDataFileName { get; set; }
        public string Title { get; set; }
        public string Reviewer { get; set; }
        public string Comments { get; set; }
        public string SupportingDoucmentList { get; set; }
        public string SupportingDocuments { get; set; }
        public string RunOnErrorTxrName { get; set; }
        public string ShuttleFilePath { get; set; }
        public string ShuttleFileVersion { get; set; }
        public string ContentTypeName { get; set; }
        public string RunReason { get; set; }
        public string Runner { get; set; }
        public bool AutoPost { get; set; }
        public string SAPSystemID { get; set; }
        public string SAPClient { get; set; }
        public string SheetName { get; set; }
        public bool SystemPost { get; set; }
        public string Status { get; set; }
        public string FileDestination { get; set; }
        public string DataReviewProcess { get; set; }
        public string ModifiedBy { get; set; }
        public string ModifiedOn { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedOn { get; set; }
        public string Size { get; set; }
        public string WorkflowProcess { get; set; }
        public string EnterpriseUserName { get; set; }
        public string EnterpriseSiteUrl { get; set; }
    }
}
