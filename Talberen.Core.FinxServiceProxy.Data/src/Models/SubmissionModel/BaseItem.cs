/*
 * Fields shared by the submission items: title, description, file name, and two Guid ids that may
 * be null.
 */
using System;

namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    /// <summary>
    /// commom submission model object
    /// </summary>
    public class BaseItem
    {
        public string Title { get; set; }

        public Guid? FileId { get; set; }

        public Guid? StoreRefId { get; set; }

        public string Description { get; set; }

        public string FileName { get; set; }
    }
}
