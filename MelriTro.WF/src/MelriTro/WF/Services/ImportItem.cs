/*
 * Plain data holder with four settable lowercase string properties: name, type, url and content.
 */
namespace MelriTro.WF.Services
{
    public class ImportItem
    {
        public string name {get; set;}
        public string type {get; set;}
        public string url {get; set;}
        public string content {get; set;}
    }
}
