/*
 * Key names for per-user default paths as const strings. Values are mostly camelCase, while
 * ParentLibId, ParentLibTitle, QuerysupportingDocsPath and Type start upper-case.
 */
using System;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// This struct should be used for UserDefaultsConstants
    /// </summary>
    public struct UserDefaultsConstants
    {
        public const string DataFilesPath = "dataFilesPath";
        public const string DataTemplatePath = "dataTemplatesPath";
        /// <summary>
        /// Named DefaultPath but holds the plural short form defPaths.
        /// </summary>
        public const string DefaultPath = "defPaths";
        public const string ParentLibId = "ParentLibId";
        public const string ParentLibTitle = "ParentLibTitle";
        public const string QueryFilesPath = "queryFilesPath";
        public const string QuerytemplatesPath = "queryTemplatesPath";
        public const string ShuttleFilesPath = "shuttleFilesPath";
        public const string SupportingDocsPath = "supportingDocsPath";
        public const string QuerySupportingDocsPath = "QuerysupportingDocsPath";
        public const string Type = "Type";
        /// <summary>
        /// Named WorkflowPkg; the value adds Path, as the other path keys do.
        /// </summary>
        public const string WorkflowPkg = "workflowPkgPath";
    }
}
