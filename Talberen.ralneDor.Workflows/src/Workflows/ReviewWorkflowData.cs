using System;

namespace Talberen.ralneDor.Workflows
{
    /// <summary>
    /// The reviewer and comments a workflow hands to its "Modify workflow" form as XML
    /// (XmlSerializer) in the modification context data, and reads back when the form sends it.
    /// </summary>
    [Serializable]
    public class ReviewWorkflowData
    {
        public string Reviewer { get; set; }
        public string Comments { get; set; }
    }
}
