namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// This struct should be used for QueryDestinationType
    /// </summary>
    public struct QueryDestinationType
    {
        public const string Access = "Access";
        public const string Excel = "Excel";
        public const string SQL = "SQL";
        public const string Text = "Text";
        public const string XML = "XML";
    }
}
