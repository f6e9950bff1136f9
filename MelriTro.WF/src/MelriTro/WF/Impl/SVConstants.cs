/*
 * Holds shared names and numbers for the workflow code: library and field names, list type and
 * template ids, cache and store key names, and log markers. It also defines two short-backed enums
 * for content types and phase gate link display. The static readonly fields are read at run time,
 * while the two const strings are copied into each caller when it compiles.
 */
using System;

namespace MelriTro.WF.Impl
{
    public class SVConstants
    {
        public static readonly string FORMSLIBRARY_NAME = "Forms";
        public static readonly int SPLISTTYPE_FORMS = 32111;
        public static readonly int SPLISTTYPE_DOCEX = 32109;
        public static readonly string SPFIELD_FILENAME = "ows_LinkFilename";
        public static readonly string SPFIELD_DOCLIBFILENAME = "LinkFilename";
        public static readonly string SPFIELD_DOCLIBSERVERURL = "ServerUrl";
        public static readonly string SPFIELD_DOCLIBCHECKEDOUTTITLE = "LinkCheckedOutTitle";
        public static readonly string ComposerSolutionLibrary = "Composer Solutions";
        public static readonly int CENTRALDATAFILES_TEMPLATEID = 88103;
        /// <summary>
        /// The timeout is stored as a string, so a caller has to parse it before using it as a
        /// number.
        /// </summary>
        public static readonly string SQLCommandTimeout = "30";
        public static readonly string DATAFILEDOCCONTENTTYPENAME = "DataFileDoc";
        public static readonly String WFFormCacheLibrary = "WFFormCache";
        public static readonly String Key_FormPublicFilesStore = "FormPublicFilesStore";
        public static readonly String KeyValue_Library = "Library";

        public const string ENTERING = "Entering";
        public const string EXITING = "Exiting";

        /// <summary>
        /// The short backing type keeps each value within the range of a 16-bit integer when it is
        /// stored or cast.
        /// </summary>
        public enum ContentType : short
        {
            WorkflowProcessStatusList = 1,
            WorkflowAssignmentStatusList = 2
        }

        public enum PhaseGateLinkDisplayType : short
        {
            AfterProcess = 1,
            DuringProcess = 2,
            /// <summary>
            /// The value 3 equals AfterProcess OR DuringProcess bit by bit, but the enum has no
            /// Flags attribute, so any combining or testing is left to callers.
            /// </summary>
            AfterAndDuringProcess = 3
        }
    }
}
