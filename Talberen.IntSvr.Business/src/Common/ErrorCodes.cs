namespace Talberen.IntSvr.Business.Common
{
    /// <summary>
    /// String error codes passed to FinxException; each value matches its constant name except
    /// ErrorWhileExecution and ServerProcessorError, so callers comparing codes must use the value,
    /// not the name.
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// Worker not found error code.
        /// </summary>
        public const string WORKER_NOT_FOUND = "WORKER_NOT_FOUND";
        /// <summary>
        /// No job id found error code.
        /// </summary>
        public const string No_Job_ID = "No_Job_ID";
        /// <summary>
        /// No job error code.
        /// </summary>
        public const string No_Job_Found = "No_Job_Found";
        /// <summary>
        /// No runner ID error code.
        /// </summary>
        public const string No_Runner_ID = "No_Runner_ID";
        /// <summary>
        /// No connection name error code.
        /// </summary>
        public const string No_Connection_Name = "No_Connection_Name";
        /// <summary>
        /// No Script id error code.
        /// </summary>
        public const string NO_ScriptId = "NO_ScriptId";
        /// <summary>
        /// No DataFileLibrary id error code.
        /// </summary>
        public const string NO_DataFileLibraryId = "NO_DataFileLibraryId";
        /// <summary>
        /// No DataFileSolution id error code.
        /// </summary>
        public const string NO_DataFileSolutionId = "NO_DataFileSolutionId";
        /// <summary>
        /// No datafile id error code.
        /// </summary>
        public const string NO_DataFileId = "NO_DataFileId";
        /// <summary>
        /// No roles exist error code.
        /// </summary>
        public const string NO_Roles_Exists = "NO_Roles_Exists";
        /// <summary>
        /// SAP connection details does not exist error code.
        /// </summary>
        public const string SAP_ConnectionDetails_DoesNotExist = "SAP_ConnectionDetails_DoesNotExist";
        /// <summary>
        /// System usage level not defined error code.
        /// </summary>
        public const string System_Usage_Level_Not_Defined = "System_Usage_Level_Not_Defined";
        /// <summary>
        /// Authorization fields not defined error code.
        /// </summary>
        public const string Authrization_Fields_Not_Defined = "Authrization_Fields_Not_Defined";
        /// <summary>
        /// No policy roles error code.
        /// </summary>
        public const string NO_POLICY_ROLES = "NO_POLICY_ROLES";
        /// <summary>
        /// Error while adding job error code.
        /// </summary>
        public const string Error_While_Adding_Job = "Error_While_Adding_Job";
        /// <summary>
        /// Validate rules exception error code.
        /// </summary>
        public const string VALIDATE_ROLES_EX = "VALIDATE_ROLES_EX";
        /// <summary>
        /// Invalid license error code.
        /// </summary>
        public const string INVALID_LICENSE = "INVALID_LICENSE";
        /// <summary>
        /// Service not found error code.
        /// </summary>
        public const string SERVICE_NOT_FOUND = "SERVICE_NOT_FOUND";
        /// <summary>
        /// Processor not found error code.
        /// </summary>
        public const string PROCESSOR_NOT_FOUND = "PROCESSOR_NOT_FOUND";
        /// <summary>
        /// Product type cannot be empty error code.
        /// </summary>
        public const string Product_Type_Cannot_Be_Empty = "Product_Type_Cannot_Be_Empty";
        /// <summary>
        /// Error generating WSDL error code.
        /// </summary>
        public const string Error_Generating_WSDL = "Error_Generating_WSDL";
        /// <summary>
        /// Language data null error code.
        /// </summary>
        public const string Language_Data_Null = "Language_Data_Null";
        /// <summary>
        /// Run params null error code.
        /// </summary>
        public const string Run_Param_Null = "Run_Param_Null";
        /// <summary>
        /// Service name cannot be empty error code.
        /// </summary>
        public const string Service_Name_Empty = "Service_Name_Empty";
        /// <summary>
        /// Error while execution error code.
        /// </summary>
        public const string ErrorWhileExecution = "Error_While_Execution";
        /// <summary>
        /// Server processor error code.
        /// </summary>
        public const string ServerProcessorError = "Server_Processor_Error";
        /// <summary>
        /// Error code for a request that has no user id.
        /// </summary>
        public const string USER_ID_REQUIRED = "USER_ID_REQUIRED";

        /// <summary>
        /// Raised when SAP server details or their connection name are missing.
        /// </summary>
        public const string SAP_NotFound = "SAP_NotFound";

        /// <summary>
        /// Also used when no licence is found, not only for missing policies.
        /// </summary>
        public const string Policy_With_Id_Not_Present = "Policy_With_Id_Not_Present";

        public const string Error_In_Getting_BaseUrl = "Error_In_Getting_BaseUrl";

        /// <summary>
        /// Code value keeps the "Emtpy" spelling; changing it would break any caller that compares
        /// the string.
        /// </summary>
        public const string Scripts_Cannot_Be_Emtpy = "Scripts_Cannot_Be_Emtpy";
        public const string Scripts_Blob_Cannot_Be_Emtpy = "Scripts_Blob_Cannot_Be_Emtpy";
        public const string Invalid_Publish_Params = "Invalid_Publish_Params";
    }
}
