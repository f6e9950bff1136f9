/*
 * String keys for the fields of a job result, such as data file identity and version, ROI, row
 * counts, auto-run status and error details. Each constant's value equals its own name, so a key's
 * text matches its identifier.
 */
namespace Talberen.Core.ServerHelper
{
    public static class JobResultConstants
    {
        public const string DataFileId = "DataFileId";
        public const string StoreRefId = "StoreRefId";
        public const string ROI = "ROI";
        public const string ErrorRows = "ErrorRows";
        public const string TotalRows = "TotalRows";
        public const string AutoRunStatus = "AutoRunStatus";
        public const string AutoRunMessage = "AutoRunMessage";
        public const string ErrorCode = "ErrorCode";
        public const string ErrorMessage = "ErrorMessage";
        public const string DataFileName = "DataFileName";
        public const string DataFileVersion = "DataFileVersion";
    }
}
