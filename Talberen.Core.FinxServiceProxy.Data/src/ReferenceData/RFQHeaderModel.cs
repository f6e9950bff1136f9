/*
 * Plain container for a script's header values: creation time, creator, title, description and the
 * reason for creating it.
 */
using System;

namespace Talberen.Core.FinxServiceProxy.Data.ReferenceData
{
    public class RFQHeaderModel
    {
        public DateTime DateTimeOfCreation { get; set; }
        public string ScriptCreator { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ReasonToCreate { get; set; }        
    }
}
