/*
 * Groups string constants for mapping-pattern names, a multi-sheet marker, a backup-table key
 * column name and a module title; the private constructor stops instances, so members are reached
 * through the class name.
 */
#region Using Directives
#endregion


namespace Talberen.Core.ClientData
{
    public sealed class AdapterConstants
    {
        #region Constructors

        private AdapterConstants()
        {
        }

        #endregion

        #region Public Variables

        public const string CellBasedMapping = "CellBased";
        public const string ColumnBasedMapping = "ColumnBased";

        public const string MultiSheet = "Multiple";
        #endregion

        public const string PrimKey_BackupTable = "N_PrimKey";

        #region public variables

        public const string JournalEntryManagement = "Journal Entry Management";
        #endregion
    }
}
