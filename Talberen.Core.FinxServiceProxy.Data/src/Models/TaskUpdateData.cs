/*
 * Carries one task update: the target assignment, a note, a decision, an actor id and optional
 * file metadata as a property dictionary with contents.
 */
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class TaskUpdateData
    {
        public string AssignmentId { get; set; }

        public string Note { get; set; }

        public DecisionValue Decision { get; set; }

        public FileMetaData FileMetaData { get; set; }

        public string ActorId { get; set; }
    }

    public class FileMetaData
    {
        public Dictionary<string, object> Properties { get; set; }

        /// <summary>
        /// Left out of the JSON when null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FileContents { get; set; }
    }
}
