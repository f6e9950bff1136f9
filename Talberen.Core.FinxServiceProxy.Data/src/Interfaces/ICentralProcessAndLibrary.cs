/*
 * Links a process name and definition id to a data file library URL, flagging whether that library
 * is the default.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralProcessAndLibrary
    {
        string DataFileLibraryURL { get; set; }
        bool DefaultDataFileLibrary { get; set; }
        string ProcessName { get; set; }
        string WFProcDefID { get; set; }
    }
}
