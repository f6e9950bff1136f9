/*
 * Each member is a distinct power of two, so file kinds can be combined with bitwise OR and tested
 * with AND. For example, ShuttleFile | Template gives 9, and 9 & Template is nonzero. No member is
 * 0 and there is no Flags attribute, so a combined value prints as its number.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum CentralFileType
    {
        ShuttleFile = 1,            // 00000001
        DataFile = 2,               // 00000010
        SupportingFile = 4,         // 00000100
        Template = 8,               // 00001000
        ArchiveFile = 16,           // 00010000 
        MultipleFile = 32,          // 00100000
        QueryFile = 64,             // 01000000
        QueryTemplate = 128,        // 10000000 
        QueryDataFile = 256,        // 000000100000000
        ZipFile = 512,              // 000001000000000
        QueryInputFiles = 1024,     // 000010000000000
        MultipleQueryFile = 2048, // 000100000000000
        WorkflowPackages = 4096,     // 001000000000000
        ReferenceData    = 8192      // 010000000000000
    }
}
