/*
 * Event payload of progress values for a run. Every property is publicly settable, StopProcessing
 * included, and unset members are null, zero or false.
 */
using System;

namespace Talberen.Core.ClientData
{
    public class RunProgressResult : EventArgs
    {
        public string StatusMessage { get; set; }
        public string RecordStatus { get; set; }
        public string ErroredRecordStatus { get; set; }
        public int SuccessRecords { get; set; }
        public int ErroredRecords { get; set; }

        public bool StopProcessing { get; set; }
        public int RunStatusCode { get; set; }
        public string CurrentScript { get; set; }
    }
}
