/*
 * Constant message texts for workflow errors. Those containing {0} or {1} are composite format
 * strings that need matching arguments from string.Format, and the rest are used as written.
 * Because they are const, their values are copied into calling assemblies at build time, so a
 * changed text reaches those assemblies only after they are rebuilt.
 */
namespace MelriTro.Workflow.Shared
{
    public static class ErrorMessages
    {
        #region FinX OnPremis Runtime Error messages
        /// <summary>
        /// Takes one argument, placed inside the quotes: formatting with "Amount" yields Invalid
        /// column: 'Amount'.
        /// </summary>
        public const string InvalidCol = "Invalid column: '{0}'";
        #endregion

        #region Workflow related Error messages

        /// <summary>
        /// POC Purpose Only
        /// </summary>
        public const string ERROR_ID_1 = "Error Messgae for ERROR_CODE_ID_1";
        /// <summary>
        /// POC Purpose Only
        /// </summary>
        public const string ERROR_ID_2 = "Error Message for ERROR_CODE_ID_2";

        #endregion

        #region Load workflow document.

        /// <summary>
        /// Missing Preferences in Workflow Settings.
        /// </summary>
        public const string PREFERENCES_NOT_FOUND = "Preferences not found";

        /// <summary>
        /// the script files not found in tenant folder.
        /// </summary>
        public const string SCRIPTFILE_NOT_FOUND = "Script Files not found";

        /// <summary>
        /// FileStream error.
        /// </summary>
        public const string FILE_NOT_FOUND = "Files not found";


        #endregion

        #region Workflow assignment & Process complete

        public const string AssignmentNotReviewed = "The process document has not been reviewed, hence assignment can not be completed.";
        /// <summary>
        /// Takes one argument, the assignment id, which appears inside the quotes.
        /// </summary>
        public const string MissingAssignmentError = "The assignment id '{0}' could not be found.";
        public const string UnknownProcessDisposition = "The disposition '{0}' is unknown.";

        public const string Directory_Missing = "Missing directory parameter in copy document plugin";
        public const string Command_Missing = "Missing command parameter in ExecutorPowerShell plugin";

        public const string File_Already_Exist = "File already exist.";

        public const string Inavlid_Command = "Invalid Command.";

        /// <summary>
        /// The single argument follows the text after a space, so "42" gives Plugin
        /// SetColumnWithProcessInheritance NoRunningProcess 42.
        /// </summary>
        public const string Plugin_SetColumnWithProcessInheritance_NoRunningProcess = "Plugin SetColumnWithProcessInheritance NoRunningProcess {0}";

        public const string Binding_Missing = "Missing binding parameter in copy attachment plugin";

        public const string Invalid_Parameters = "Invalid Parameters in copy attachment plugin";

        public const string Invalid_TargetProcessId = "Invalid Process Id in copy attachment plugin";

        public const string MissingProcessDefinition = "Could not find a process definition named '{0}'.";
        /// <summary>
        /// Argument order matters: {0} is the swimlane and {1} the definition.
        /// string.Format(MissingSwimLane, "Review", "Invoice") names swimlane 'Review' in
        /// definition 'Invoice', and swapping the arguments swaps the names.
        /// </summary>
        public const string MissingSwimLane = "The swimlane named '{0}' could not be found in the process definition named '{1}'.";

        #endregion
    }
}
