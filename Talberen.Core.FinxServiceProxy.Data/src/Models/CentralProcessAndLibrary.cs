/*
 * Pairs a review process name and its WFProcDefID with a data file library URL and a flag for
 * whether that library is the default.
 */
using Talberen.Core.FinxServiceProxy.Data.Interfaces;


namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class CentralProcessAndLibrary:ICentralProcessAndLibrary
    {
        public string DataFileLibraryURL { get; set; }
        public bool DefaultDataFileLibrary { get; set; }
        public string ProcessName { get; set; }
        public string WFProcDefID { get; set; }
    }
}
