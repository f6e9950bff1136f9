/*
 * Carries the details of one finx file: names, ids, description, creator, creation date, title,
 * status and script type, all plain auto-properties.
 */
using System;
using Newtonsoft.Json;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    /// <summary>
    /// Represents the details of a finx file.
    /// </summary>
    public class FinxFile
    {
        public string FileName { get; set; }
        public string DataTemplateName { get; set; }
        public string Description { get; set; }
        public string DataFileID { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// A DateTime, so an unset value reads DateTime.MinValue rather than null.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public string Title { get; set; }
        public string FileId { get; set; }
        public string Status { get; set; }
        public string CreatedByDisplayName { get; set; }
        public string ScriptType { get; set; }
    }
}
