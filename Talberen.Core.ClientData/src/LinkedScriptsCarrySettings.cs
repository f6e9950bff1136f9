/*
 * Mutable value type of paired flags and values. Being a struct, it is copied on assignment, so
 * changing a copy leaves the original alone; unset members are false, null or 0.
 */
namespace Talberen.Core.ClientData
{
    public struct LinkedScriptsCarrySettings
    {
        public bool IsDataFileCarried { get; set; }
        public bool IsSheetCarried { get; set; }
        public bool IsRowSettingCarried { get; set; }
        public string DataFileCarried { get; set; }
        public string SheetCarried { get; set; }
        public int StartRowCarried { get; set; }
        public int NoOfRecCarried { get; set; }
        public int EndRowCarried { get; set; }
        public string DataFileTypeCarried { get; set; }
    }
}
