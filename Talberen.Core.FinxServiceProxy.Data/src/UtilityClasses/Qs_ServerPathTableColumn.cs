namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// This struct should be used for server path table columns
    /// </summary>
    public struct Qs_ServerPathTableColumn
    {
        public const string LocalPath = "LocalPath";
        public const string QueryFileName = "QueryFileName";
        public const string ServerPath = "ServerPath";
    }
}
