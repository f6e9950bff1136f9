using System;

namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    /// <summary>
    /// data template model used in revise
    /// </summary>
    public class ReviseDataTemplate
    {
        public Guid? FileId { get; set; }

        public Guid? StoreRefId { get; set; }

        public string ScriptType { get; set; }
    }
}
