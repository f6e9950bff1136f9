/*
 * Two modes, FileFolder 0 and Folder 1; FileFolder is the default.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum FolderBrowserMode
    {
        FileFolder = 0,
        Folder = 1
    }
}
