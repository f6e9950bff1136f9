namespace MelriTro.FR
{
    /// <summary>
    /// Column names of the solution id table returned by GetReferenceDataScriptInfoBySolutionName.
    /// </summary>
    internal static class SolutionColumns
    {
        public const string ScriptId = "ScriptId";
        public const string StoreId = "StoreId";
    }

    /// <summary>
    /// Column names of the reference schema table returned by GetReferenceDataScriptInfoBySolutionName.
    /// </summary>
    internal static class DataSourceColumns
    {
        public const string FieldName = "FieldName";
        public const string FieldType = "FieldType";
        public const string FieldLength = "FieldLength";
    }

    /// <summary>
    /// Data source of a script meta info row written by the reference data module (outside the
    /// DataSource range); same number as LibraryType.ReferenceData.
    /// </summary>
    internal enum ModuleType : byte
    {
        ReferenceData = 12
    }

    /// <summary>
    /// Status of a reference data solution row: Active is the published one, InReview the draft.
    /// </summary>
    internal enum EntityCommonState
    {
        Active = 0,
        InReview = 1
    }

    /// <summary>
    /// Status of a script file row. A new reference data solution starts idle, which counts as
    /// Active above; a draft counts as InReview.
    /// </summary>
    internal enum FileStatus : byte
    {
        IdleState = EntityCommonState.Active,
        Draft = EntityCommonState.InReview,
        Template = 2
    }

    /// <summary>
    /// Script file state: rows written by a sync submit are the current (state 0) rows.
    /// </summary>
    internal static class FileOrFolderState
    {
        public const short PendingForSync = 0;
    }
}
