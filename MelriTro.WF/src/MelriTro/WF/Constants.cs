/*
 * Gathers named string and integer values in one static class, so callers compare against
 * constants instead of literals. These cover log markers, the attribute that holds a plug-in's
 * name, MSXML version numbers, and the NAME values that select param elements of form view lookup
 * and web service controls. Because each member is const, its value is copied into calling
 * assemblies at build time, so changing one means rebuilding those callers too.
 */
namespace MelriTro.WF.Common
{
    /// <summary>
    /// Constants of the plug-in configuration service and the form packager.
    /// </summary>
    public static class Constants
    {
        public const string Entering = "Entering";
        public const string Exiting = "Exiting";

        /// <summary>Attribute of the plug-in metadata root element that holds its name.</summary>
        public const string Name = "Name";

        /// <summary>MSXML versions of the stored view renderings (see Utils.GetViewFilename).</summary>
        public const int eXMLDOCUMENT_MSXML3 = 3;
        /// <summary>
        /// Equals Consts.VersionNumbers.SIX, so either constant names the same version 6 rendering.
        /// </summary>
        public const int eXMLDOCUMENT_MSXML6 = 6;

        /// <summary>
        /// NAME values of the param elements of the lookup and web service controls in a form
        /// view (param[@NAME='...']).
        /// </summary>
        public const string XdocLookupParamAllowMultiple = "AllowMultiple";
        /// <summary>
        /// Each value is matched as the whole NAME text inside an XPath predicate, and XPath string
        /// comparison is case-sensitive, so renaming or recasing a value stops it from selecting
        /// existing param elements.
        /// </summary>
        public const string XdocLookupParamAppend = "Append";
        public const string XdocLookupParamAutoRunAtEnd = "AutoRunAtEnd";
        public const string XdocLookupParamAutoRunAtStart = "AutoRunAtStart";
        public const string XdocLookupParamAutoWildcardEnd = "AutoWildcardEnd";
        public const string XdocLookupParamAutoWildcardStart = "AutoWildcardStart";
        public const string XdocLookupParamAutorunLockouts = "AutorunLockouts";
        public const string XdocLookupParamClearWhenEmpty = "ClearWhenEmpty";
        public const string XdocLookupParamDataSourceName = "DataSourceName";
        public const string XdocLookupParamDisplayColumns = "DisplayColumns";
        public const string XdocLookupParamDropDownList = "DropDownList";
        public const string XdocLookupParamFieldChange = "FieldChange";
        public const string XdocLookupParamFieldChangeField = "FieldChangeField";
        public const string XdocLookupParamImageUrl = "ImageUrl";
        public const string XdocLookupParamInteractive = "Interactive";
        public const string XdocLookupParamInteractiveType = "InteractiveType";
        public const string XdocLookupParamMinimumSearchKeySize = "MinimumSearchKeySize";
        public const string XdocLookupParamOrderBy = "OrderBy";
        /// <summary>
        /// Holds the same text as XdocWsParamOrdinal, so a param named Ordinal is selected by
        /// either constant.
        /// </summary>
        public const string XdocLookupParamOrdinal = "Ordinal";
        public const string XdocLookupParamRawWhere = "RawWhere";
        public const string XdocLookupParamRunQueryOnly = "RunQueryOnly";
        public const string XdocLookupParamSearchColumn = "SearchColumn";
        public const string XdocLookupParamSearchKeyField = "SearchKeyField";
        public const string XdocLookupParamSearchOperator = "SearchOperator";
        public const string XdocLookupParamSetFields = "SetFields";
        public const string XdocLookupParamTable = "Table";
        public const string XdocLookupParamTableTitle = "TableTitle";
        public const string XdocLookupParamWindowHeight = "WindowHeight";
        public const string XdocLookupParamWindowTitle = "WindowTitle";
        public const string XdocLookupParamWindowWidth = "WindowWidth";
        /// <summary>
        /// The Ws constants from here down name the web service control's param elements, while the
        /// lookup names above serve the lookup control.
        /// </summary>
        public const string XdocWsParamAutoRunField = "AutoRunField";
        public const string XdocWsParamButtonLabel = "ButtonLabel";
        public const string XdocWsParamOrdinal = "Ordinal";
        public const string XdocWsParamRunWhenButtonPressed = "RunWhenButtonPressed";
        public const string XdocWsParamRunWhenFieldChanges = "RunWhenFieldChanges";
        public const string XdocWsParamRunWhenFormLoads = "RunWhenFormLoads";
        public const string XdocWsParamWebServiceName = "WebServiceName";
        /// <summary>
        /// XPath equality does no prefix matching, so WebServiceName and this value select
        /// different param elements even though one name begins the other.
        /// </summary>
        public const string XdocWsParamWebServiceNameArray = "WebServiceNameArray";
    }
}
