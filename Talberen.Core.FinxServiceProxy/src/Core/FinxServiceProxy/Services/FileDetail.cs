/*
 * Holds a file's properties and blob as two plain strings.
 */
namespace Talberen.Core.FinxServiceProxy.Services
{
    public class FileDetail
    {
        public FileDetail() { }
        public string Fileprop { get; set; }
        public string Fileblob { get; set; }
    }    
}
