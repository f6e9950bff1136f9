/*
 * Holds upper-case key strings as const fields. C# copies const values into each assembly that
 * compiles against them, so changing one needs those assemblies rebuilt.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// This struct should be used for ConstantVariables
    /// </summary>
    public struct ConstantVariables
    {
        public const string Settings = "SETTINGS";
        public const string SapSystem = "SAPSYSTEM";
        public const string SapClient = "SAPCLIENT";
        public const string SapConnectionName = "SAPCONNECTIONNAME";
        /// <summary>
        /// This value is spelled differently from UserDefaultsConstants.DataTemplatePath, which
        /// holds dataTemplatesPath, so the two keys do not match.
        /// </summary>
        public const string DataTemplatePath = "DATATEMPLATEPATH";
        public const string CurrentDataFilePath = "CURRENTDATAFILEPATH";
        public const string DataTemplateName = "DATATEMPLATENAME";
        public const string IsProductionServer = "ISPRODUCTIONSERVER";
        public const string ServerDefined = "SERVERDEFINED";
        public const string UploadFile = "UPLOAD";
        public const string DataFileVersion = "DATAFILEVERSION";
    }
}
