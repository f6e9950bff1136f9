/*
 * Defines the shared string constants and byte-backed enums that the workflow code uses as content
 * type names, outcome codes and error identifiers. Every member is a const or an enum value, so it
 * is fixed at compile time and copied into each assembly that reads it; after changing one, those
 * callers must be rebuilt to see the new value. Several enums give two names the same number, so
 * code that compares the numbers treats those names as equal. The error codes are plain strings,
 * some used as keys and some as message text or format templates.
 */
namespace  MelriTro.Workflow.Shared
{
    /// <summary>
    /// The values produced by nameof equal the identifiers, so renaming a member changes the stored
    /// value. The TalbeRen constants are display names that contain spaces.
    /// </summary>
    public struct DocumentLibararyContentType
    {
        public const string ShuttleFileDoc = nameof(ShuttleFileDoc);
        public const string DataFileDoc = nameof(DataFileDoc);
        /// <summary>
        /// The value keeps the underscore and suffix exactly as written, "DataFileDoc_stp".
        /// </summary>
        public const string DataFileDoc_stp = nameof(DataFileDoc_stp);
        public const string MetaInfoShuttleFileDoc = nameof(MetaInfoShuttleFileDoc);
        public const string DataTemplateDoc= nameof(DataTemplateDoc);
        public const string QueryFileDoc = nameof(QueryFileDoc);
        public const string MetaInfoQueryFileDoc = nameof(MetaInfoQueryFileDoc);
        public const string QueryTemplateDoc = nameof(QueryTemplateDoc);
        public const string DataDictionaryDoc = nameof(DataDictionaryDoc);
        public const string QueryInputDoc = nameof(QueryInputDoc);
        /// <summary>
        /// The value is the identifier spelled exactly as it stands here, so any comparison against
        /// it must use that same spelling.
        /// </summary>
        public const string MultiplralneDorDoc = nameof(MultiplralneDorDoc);
        public const string MultipleQueryDoc = nameof(MultipleQueryDoc);
        public const string CompletedDataFileDoc = nameof(CompletedDataFileDoc);
        public const string QueryDataFileDoc = nameof(QueryDataFileDoc);
        public const string Document = nameof(Document);
        public const string WorkflowFileDoc = nameof(WorkflowFileDoc);
        public const string SupportingFileDoc = nameof(SupportingFileDoc);
        /// <summary>
        /// Inside this struct the simple name Task resolves to this constant, whose value is
        /// "Task", and not to the threading type.
        /// </summary>
        public const string Task = nameof(Task);

        /// <summary>
        /// These are literals rather than nameof values, so renaming the constant keeps the text.
        /// The spaces are part of each value and must match exactly.
        /// </summary>
        public const string TalbeRenWorkflowTask = "TalbeRen Workflow Task";
        public const string TalbeRenWorkflowTaskDataFile = "TalbeRen Workflow Task Data File";
        public const string TalbeRenQueryFileWorkflowTask = "TalbeRen Query File Workflow Task";
        public const string TalbeRenQueryFileWorkflowReviewTask = "TalbeRen Query File Workflow Review Task";
        public const string TalbeRenShuttleandDataFileWorkflowReviewTask = "TalbeRen Shuttle and Data File Workflow Review Task";
        public const string TalbeRenDataFileWorkflowReviewTask = "TalbeRen Data File Workflow Review Task";
        public const string TalbeRenDataFileWorkflowRunTask = "TalbeRen Data File Workflow Run Task";
    }

    /// <summary>
    /// Stored as byte, with Completed = 0 and the rest numbered in order. Reordering the members
    /// changes their numeric values.
    /// </summary>
    public enum DispositionType: byte
    {
        /// <summary>
        /// Because Completed is 0, default(DispositionType) and any unset field of this type read
        /// as Completed.
        /// </summary>
        Completed = 0,
        Approved,
        Rejected,
        ReSubmit,
        Cancelled,
        /// <summary>
        /// PauseError is 5, after Approved 1, Rejected 2, ReSubmit 3 and Cancelled 4.
        /// </summary>
        PauseError,
        /// <summary>
        /// Canceled is another name for 4. Calling ToString on 4 may give either name, so code
        /// should compare values rather than names.
        /// </summary>
        Canceled = Cancelled,
        /// <summary>
        /// The explicit 6 is needed. The alias above does not advance the numbering, so without it
        /// this member would get 5 and share PauseError's value.
        /// </summary>
        LibraryDenyReadWriteUpdate = 6
    }

    /// <summary>
    /// Starts at 1, so 0 is not a valid approval kind.
    /// </summary>
    public enum ApprovalType: byte
    {
        /// <summary>
        /// The implicit values run Unanimous 1, SingleApproval 2, SingleRejection 3, ApprovedVote
        /// 4, RejectedVote 5 and SingleDecision 6. default(ApprovalType) is 0, which has no name.
        /// </summary>
        Unanimous = 1,
        SingleApproval,
        SingleRejection,
        ApprovedVote,
        RejectedVote,
        SingleDecision,

        // Names the process designs and callers also use for the types above.
        UNANIMOUS = Unanimous,
        /// <summary>
        /// Each alias has the same number as its target, so Enum.Parse of "Plurality" or
        /// "APPROVERS_CONSENSUS" gives 4, equal to ApprovedVote, and switch cases on two names for
        /// one value do not compile.
        /// </summary>
        APPROVED_SINGLE = SingleApproval,
        FirstVote = SingleApproval,
        SINGLE = SingleRejection,
        FirstRejection = SingleRejection,
        APPROVERS_CONSENSUS = ApprovedVote,
        Plurality = ApprovedVote,
        REJECTERS_CONSENSUS = RejectedVote,
        NegativePlurality = RejectedVote,
        APPROVED_COMMENTSONLY = SingleDecision,
        FirstVoteOrRejection = SingleDecision
    }

    /// <summary>
    /// Starts at 1. BothLinkAndAttachment = 4.
    /// </summary>
    public enum EmailDataFile : byte
    {
        None = 1,
        /// <summary>
        /// LinkToDataFile is 2 and DataFileAsAttachment is 3. These are not bit flags: 2 | 3 gives
        /// 3, so "both" must be stored as its own value 4.
        /// </summary>
        LinkToDataFile,
        DataFileAsAttachment,
        BothLinkAndAttachment,
    }

    /// <summary>
    /// The codes come in three forms: nameof identifiers, dotted "Area.Name" keys, and literal
    /// message text. Entries with {0} are String.Format templates.
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// Like every nameof entry below, the code is the identifier text itself, for example
        /// "INVALID_COLUMN".
        /// </summary>
        public const string INVALID_COLUMN = nameof(INVALID_COLUMN);
        public const string NO_Active_DP = nameof(NO_Active_DP);
        public const string DP_Name_NotFound = nameof(DP_Name_NotFound);
        public const string DP_NotFound = nameof(DP_NotFound);
        public const string No_WS_TS_Found = nameof(No_WS_TS_Found);
        public const string Invalid_WFXML_Node = nameof(Invalid_WFXML_Node);
        public const string Invalid_SolutionModel = nameof(Invalid_SolutionModel);
        public const string ProcessStartError = nameof(ProcessStartError);

        /// <summary>
        /// This value is the message text itself, not a key.
        /// </summary>
        public const string MissingStartNode = "The process definition is missing a 'Start' node.";
        public const string WFAssignmentBlocked = nameof(WFAssignmentBlocked);
        /// <summary>
        /// A full sentence used as the code, in the same way as MissingStartNode.
        /// </summary>
        public const string InconsistentRepeatingSections = "A Workflow Participant Control must point to the same repeating group.";
        public const string ProcessSubStatusCancelling = nameof(ProcessSubStatusCancelling);
        /// <summary>
        /// Format with the swimlane name, for example String.Format(UnknownSwimLane, "Review").
        /// </summary>
        public const string UnknownSwimLane = "The swimlane '{0}' referenced from a Workflow Participant Control could not be found.";
        // WFAssignment

        public const string Reviewer_NotProvided = nameof(Reviewer_NotProvided);
        public const string File_NotSaved = nameof(File_NotSaved);
        public const string FileMetadata_NotSaved = nameof(FileMetadata_NotSaved);
        public const string InvalidAssignment_ID = nameof(InvalidAssignment_ID);
        public const string Assignment_InProgress = nameof(Assignment_InProgress);
        /// <summary>
        /// The value is literal text and includes the final period.
        /// </summary>
        public const string TaskLocked = "Task is locked.";
        public const string File_NotFound = nameof(File_NotFound);
        /// <summary>
        /// A dotted key under the WFAssignment prefix, unlike its neighbours, which are nameof
        /// values.
        /// </summary>
        public const string MissingParticipant = "WFAssignment.MissingParticipant";
        public const string NoOutgoingTransitions = nameof(NoOutgoingTransitions);

        // WFProcess
        public const string InvalidAssignment = nameof(InvalidAssignment);
        /// <summary>
        /// Dotted "WFProcess." key. AssignmentFrozen below sits in this group but carries the
        /// "WFAssignment." prefix.
        /// </summary>
        public const string MissingAssignmentError = "WFProcess.MissingAssignmentError";
        public const string AssignmentNotReviewed = nameof(AssignmentNotReviewed);
        public const string AssignmentFrozen = "WFAssignment.Frozen";
        public const string AssignmentUserInvalid = nameof(AssignmentUserInvalid);
        public const string UnknownProcessDisposition = nameof(UnknownProcessDisposition);

        // WFEval
        public const string LogicalExpressionError = "WFEvaluator.LogicalExpressionError";
        /// <summary>
        /// All of the evaluator codes share the "WFEvaluator." prefix, so the part after the dot
        /// tells the failures apart.
        /// </summary>
        public const string FieldNotFound = "WFEvaluator.FieldNotFound";
        public const string ExpressionTypeError = "WFEvaluator.ExpressionTypeError";
        public const string LHSAssignmentError = "WFEvaluator.LHSAssignmentError";
        public const string UnaryOperatorError = "WFEvaluator.UnaryOperatorError";
        public const string DataTypeError = "WFEvaluator.DataTypeError";
        public const string BinaryOperatorError = "WFEvaluator.BinaryOperatorError";
        public const string OptionError = "WFEvaluator.OptionError";
        public const string NullProcess = "WFEvaluator.NullProcess";
        public const string NumberConversionError = " WFEvaluator.NumberConversionError";
        public const string DateTimeConversionError = "WFEvaluator.DateTimeConversionError";
        public const string DateFunctionParameterError = "WFEvaluator.DateFunctionParameterError";
        public const string DaysFunctionParameterError = "WFEvaluator.DaysFunctionParameterError";
        public const string UndefinedFunctionError = "WFEvaluator.UndefinedFunctionError";
        public const string ParameterCountError = "WFEvaluator.ParameterCountError";
        public const string NullVariableError = "WFEvaluator.NullVariableError";

        // WFParser
        public const string UnexpectedTokenError = "WFParser.UnexpectedTokenError";
        /// <summary>
        /// A distinct key from UnexpectedTokenError, which has no suffix, so the two can carry
        /// different messages.
        /// </summary>
        public const string UnexpectedTokenError2 = "WFParser.UnexpectedTokenError2";
        public const string AssignmentError = "WFParser.AssignmentError";

        // WFWorkflowRecord
        public const string InvalidActivityName = nameof(InvalidActivityName);
        public const string InvalidAssignmentStatus = nameof(InvalidAssignmentStatus);
        public const string InvalidAssignmentUser = nameof(InvalidAssignmentUser);
        public const string InvalidProcessStatus = nameof(InvalidProcessStatus);

        // W & R
        public const string Version_Mismatch = "InvalidVersion";
        public const string PublishingServiceError = "ErrorInPublishingWebServices";
        /// <summary>
        /// A format template. String.Format(MissingSAPServer, "Load") gives "SAP Server missing for
        /// script Load".
        /// </summary>
        public const string MissingSAPServer = "SAP Server missing for script {0}";
        public const string InvalidData = "Invalid_Data";
        public const string ErrorWhileExecution = "Error_While_Execution";

        /// <summary>
        /// The value "Invalid_Draft_Version" does not match the identifier.
        /// </summary>
        public const string InvalidProcDefVersionForDraft = "Invalid_Draft_Version";
        public const string Required_FormXml = nameof(Required_FormXml);
        public const string Draft_NotFound = nameof(Draft_NotFound);
        public const string Required_Description = nameof(Required_Description);

        public const string DataConnection_NotFound = nameof(DataConnection_NotFound);
        /// <summary>
        /// The value is "Invalid_Login_Creds", exactly the identifier.
        /// </summary>
        public const string Invalid_Login_Creds = nameof(Invalid_Login_Creds);  
        public const string Invalid_User = nameof(Invalid_User);
        public const string Invalid_Group = nameof(Invalid_Group);
        public const string Missing_User = nameof(Missing_User);
        public const string ReassignTask_Failure = nameof(ReassignTask_Failure);
        public const string UNAUTHORIZED_ACCESS = nameof(UNAUTHORIZED_ACCESS);
        public const string ScriptFile_NOT_FOUND = nameof(ScriptFile_NOT_FOUND);
        public const string CopyDocument_Directory_Parameter_Missing = nameof(CopyDocument_Directory_Parameter_Missing);
        public const string CopyAttachment_Binding_Parameter_Missing = nameof(CopyAttachment_Binding_Parameter_Missing);
        public const string CopyAttachment_Invalid_ProcessId = nameof(CopyAttachment_Invalid_ProcessId);
        public const string CopyAttachment_Invalid_Parameter = nameof(CopyAttachment_Invalid_Parameter);
        public const string File_Already_Exist = nameof(File_Already_Exist);

        public const string ExecutePowershellPlugin_Command_Parameter_Missing = nameof(ExecutePowershellPlugin_Command_Parameter_Missing);
        /// <summary>
        /// The value "Duplicate_Item_Name" uses underscores where the identifier uses none.
        /// </summary>
        public const string DuplicateItemName = "Duplicate_Item_Name";
        public const string MissingProcessDefinition = nameof(MissingProcessDefinition);
        public const string MissingSwimLane = nameof(MissingSwimLane); 

        public const string AddAttachment_Binding_Parameter_Missing = nameof(AddAttachment_Binding_Parameter_Missing);
        public const string AddAttachment_Invalid_ProcessId = nameof(AddAttachment_Invalid_ProcessId);
        public const string AddAttachment_Invalid_Parameter = nameof(AddAttachment_Invalid_Parameter);

        /// <summary>
        /// The plugin codes keep the plugin name in their text, so the code alone shows which
        /// plugin failed.
        /// </summary>
        public const string Plugin_XslTransformationPlugin_InvalidXSLFileName = nameof(Plugin_XslTransformationPlugin_InvalidXSLFileName);
        public const string Plugin_XslTransformationPlugin_InvalidXMLColumnName = nameof(Plugin_XslTransformationPlugin_InvalidXMLColumnName);
        public const string Plugin_XslTransformationPlugin_XSLNotTransformed = nameof(Plugin_XslTransformationPlugin_XSLNotTransformed);
        public const string Plugin_XslTransformationPlugin_XSLFileEmpty = nameof(Plugin_XslTransformationPlugin_XSLFileEmpty);
        public const string Plugin_SetColumnWithProcessInheritance_NoRunningProcess = nameof(Plugin_SetColumnWithProcessInheritance_NoRunningProcess);
        public const string Running_DataPosting = nameof(Running_DataPosting);
        /// <summary>
        /// The value is the identifier as spelled here, "Inavlid_Command".
        /// </summary>
        public const string Inavlid_Command = nameof(Inavlid_Command);


    }
}
