/*
 * Defines string constants that name error and status conditions, grouped by region per feature
 * area, with no behavior, state or call order of its own. Many values are machine-style keys that
 * match the constant's name, so a receiver can match on a stable key. Others are full English
 * sentences, or composite format strings with a {0} placeholder that a caller fills through
 * string.Format. Because these are const fields, each value is copied into every assembly that
 * compiles against it, so a changed value reaches a consumer only after that consumer is rebuilt.
 * String equality in C# is ordinal by default, so keys that differ only in letter case count as
 * different codes.
 */
namespace MelriTro.SharedInfra.Constant
{
    /// <summary>
    /// Commonly used keys
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// Library Name Duplicate
        /// </summary>
        public const string Library_Name_Duplicate = "Library_Name_Duplicate";

        /// <summary>
        /// ID Not Found
        /// </summary>
        public const string ID_NOT_FOUND = "ID_NOT_FOUND";

        /// <summary>
        /// Library Not Found
        /// </summary>
        public const string Library_NOT_FOUND = "Library_NOT_FOUND";

        /// <summary>
        /// Invalid Library Type Error
        /// </summary>
        public const string Invalid_library_type = "Invalid_Library_Type";

        /// <summary>
        /// Schema Name Duplicate
        /// </summary>
        public const string Schema_Name_Duplicate = "Schema_Name_Duplicate";

        /// <summary>
        /// Schema NOT Updateable
        /// </summary>
        public const string Schema_NOT_Updateable = "Schema_NOT_Updateable";

        /// <summary>
        /// Solution Name Duplicate
        /// </summary>
        public const string Solution_Name_Duplicate = "Solution_Name_Duplicate";

        /// <summary>
        /// Solution Not found
        /// </summary>
        public const string Solution_NOT_FOUND = "Solution_NOT_FOUND";

        /// <summary>
        /// Solution Not Updateable
        /// </summary>
        public const string Solution_NOT_Updateable = "Solution_NOT_Updateable";

        /// <summary>
        /// Permission Cannot be Reset Error
        /// </summary>
        public const string Permission_CANNOT_BE_RESET = "Permission_CANNOT_BE_RESET";
        /// <summary>
        /// The name and value are identical. The same holds for most keys in this block, so
        /// matching on either the constant or its literal gives the same result.
        /// </summary>
        public const string FieldViewtype_IS_INVALID = "FieldViewtype_IS_INVALID";
        /// <summary>
        /// The value ends in "NOT_Found" while the name ends in "NOT_FOUND". Any code that compares
        /// against the literal must use the value's casing.
        /// </summary>
        public const string DataTemplate_NOT_FOUND = "DataTemplate_NOT_Found";
        /// <summary>
        /// The key names a duplicate within the pair of language and teamspace. It is a separate
        /// value from the plain name-duplicate keys elsewhere in this class.
        /// </summary>
        public const string EmailTemplate_Name_Duplicate_For_Language_And_Teamspace = "EmailTemplate_Name_Duplicate_For_Language_And_Teamspace";
        /// <summary>
        /// DataFile_NOT_FOUND and the lock failure on the next line are separate values. A receiver
        /// can therefore tell a missing data file from one that exists but could not be locked.
        /// </summary>
        public const string DataFile_NOT_FOUND = "DataFile_NOT_FOUND";
        public const string Unable_to_Lock_DataFile = "Unable_to_Lock_DataFile";
        public const string Reviewer_NotFound = "Reviewer_NotFound";
        /// <summary>
        /// Required_FormXml and Required_Description each name a single missing input. They are
        /// distinct from the NOT_FOUND keys, which report failed lookups.
        /// </summary>
        public const string Required_FormXml = "Required_FormXml";
        public const string Required_Description = "Required_Description";
        public const string SupportingDocument_NOT_FOUND = "SupportingDocument_NOT_FOUND";
        public const string ScriptFile_NOT_FOUND = "ScriptFile_NOT_FOUND";
        public const string DataReviewProcess_NotFound = "DataReviewProcess_NotFound";

        /// <summary>
        /// State a ID is already present 
        /// </summary>
        public const string ID_Duplicate_File_Submission = "ID_Duplicate_File_Submission";

        /// <summary>
        /// State id does not belong to the FileId
        /// </summary>
        public const string FileId_DoesNotExists = "FileId_DoesNotExists";

        /// <summary>
        /// State version already exists
        /// </summary>
        public const string Version_AlreadyExists = "Version_AlreadyExists";

        /// <summary>
        /// State greater version already exists
        /// </summary>
        public const string GreaterVersion_AlreadyExists = "GreaterVersion_AlreadyExists";

        /// <summary>
        /// State current version and previous version of meta-info being posted do not match
        /// </summary>
        public const string Version_Mismatch = "Version_Mismatch";

        /// <summary>
        /// State duplicate metainfo 
        /// </summary>
        public const string MetaInfoName_Duplicate = "MetaInfoName_Duplicate";
        /// <summary>
        /// Preferences_NOT_FOUND and No_Preference_Found further down are different strings. A
        /// receiver that handles missing preferences has to accept both.
        /// </summary>
        public const string Preferences_NOT_FOUND = "Preferences_NOT_FOUND";
        /// <summary>
        /// DataTemplate_AlreadyExists, DataTemplate_DoesNotExists and DataTemplate_NOT_FOUND above
        /// are three distinct values, so matching one does not cover the others.
        /// </summary>
        public const string DataTemplate_AlreadyExists = "DataTemplate_AlreadyExists";
        public const string DataTemplate_DoesNotExists = "DataTemplate_DoesNotExists";
        public const string No_Preference_Found = "No_Preference_Found";
        /// <summary>
        /// Process_Not_Found is a separate value from DataReviewProcess_NotFound above. They do not
        /// compare equal.
        /// </summary>
        public const string Process_Not_Found = "Process_Not_Found";
        public const string Assignment_Not_Found = "Assignment_Not_Found";
        public const string No_Client_Feature_Found = "No_Client_Feature_Found";
        /// <summary>
        /// This key and the one on the next line differ only in "Self" versus "Script". Each is its
        /// own code.
        /// </summary>
        public const string Transaction_Query_Self_Approval_Should_Be_Same = "Transaction_Query_Self_Approval_Should_Be_Same";
        public const string Transaction_Query_Script_Approval_Should_Be_Same = "Transaction_Query_Script_Approval_Should_Be_Same";

        public const string No_CustomWorkflow_Associated = "No_CustomWorkflow_Associated";

        /// <summary>
        /// The constant is spelled "InValid" but its value is "Invalid_Version". Comparisons
        /// against the literal must use the value.
        /// </summary>
        public const string InValid_Version = "Invalid_Version";
        /// <summary>
        /// DATA_NOT_FOUND is all upper case. Under ordinal comparison it does not equal
        /// Data_Not_Found in the solution region, which uses mixed case.
        /// </summary>
        public const string DATA_NOT_FOUND = "DATA_NOT_FOUND";
        public const string Data_Tempalte_Revision_not_Allowed = "Data_Tempalte_Revision_not_Allowed";
        /// <summary>
        /// One value covers two conditions, a library that does not exist or one of the wrong type.
        /// The key alone does not say which of the two occurred.
        /// </summary>
        public const string Lib_NOT_Exist_OR_TYPE_MISMATCH = "Lib_NOT_Exist_OR_TYPE_MISMATCH";
        public const string SupportingFile_NotFound = "SupportingFile_NotFound";
        public const string SupportingFile_AlreadyExists = "SupportingFile_AlreadyExists";
        /// <summary>
        /// InputFile_NotFound and InputFile_NOT_FOUND further down differ only in the case of "NOT"
        /// and "FOUND". Ordinal comparison treats them as two codes.
        /// </summary>
        public const string InputFile_NotFound = "InputFile_NotFound";
        /// <summary>
        /// InputFile_Duplicate and InputFile_AlreadyExists on the next line are distinct values,
        /// and neither matches the other in a string comparison.
        /// </summary>
        public const string InputFile_Duplicate = "InputFile_Duplicate";
        public const string InputFile_AlreadyExists = "InputFile_AlreadyExists";
        public const string ZipBlob_NotFound = "ZipBlob_NotFound";
        /// <summary>
        /// NO_Active_DP, DP_Name_NotFound and DP_NotFound are kept as they stand. They are three
        /// separate values.
        /// </summary>
        public const string NO_Active_DP = "NO_Active_DP";
        public const string DP_Name_NotFound = "DP_Name_NotFound";
        public const string DP_NotFound = "DP_NotFound";
        public const string No_WS_TS_Found = "No_WS_TS_Found";
        public const string Invalid_WFXML_Node = "Invalid_WFXML_Node";
        public const string Invalid_SolutionModel = "Invalid_SolutionModel";

        /// <summary>
        /// This is a composite format string with one placeholder, which sits inside single quotes
        /// so the inserted value appears quoted. For example, string.Format with the argument
        /// "Running" yields a message ending in "in the state 'Running'". Calling string.Format
        /// with no argument throws FormatException.
        /// </summary>
        public const string ProcessStartError = "Cannot Cannot start a process in the state '{0}'";
        /// <summary>
        /// This is a finished sentence with no placeholder and no braces, so it can be used
        /// directly or passed through string.Format without arguments.
        /// </summary>
        public const string MissingStartNode = "The process definition is missing a 'Start' node.";
        /// <summary>
        /// This is a composite format string whose single placeholder is filled with the task text.
        /// String.Format with the argument "Review" gives "The task 'Review' could not move
        /// forward." followed by the second sentence.
        /// </summary>
        public const string WFAssignmentBlocked = "The task '{0}' could not move forward.  Please review outgoing transitions.";
        /// <summary>
        /// After the three message strings above, this returns to the key form, where the value
        /// equals the name.
        /// </summary>
        public const string Reviewer_NotProvided = "Reviewer_NotProvided";

        /// <summary>
        /// These plugin keys are plain values with no placeholders. Only the SetColumn plugin
        /// region further down uses format strings.
        /// </summary>
        public const string PluginName_Cannot_Change = "PluginName_Cannot_Change";
        public const string Invalid_XML_Format = "Invalid_XML_Format";
        public const string XSD_ValidationFailed = "XSD_ValidationFailed";
        public const string Plugin_Name_NotFound = "Plugin_Name_NotFound ";
        public const string Duplicate_Plugin_Name = "Duplicate_Plugin_Name";
        /// <summary>
        /// The value uses a space where the name uses an underscore, so code matching on the text
        /// has to use the value.
        /// </summary>
        public const string Inavlid_Command = "Inavlid Command";
        /// <summary>
        /// This value differs from InputFile_NotFound above only in letter case, so ordinal
        /// comparison treats the two as different codes.
        /// </summary>
        public const string InputFile_NOT_FOUND = "InputFile_NOT_FOUND";
        /// <summary>
        /// DataDictionary_NOT_FOUND and DataDictionary_AlreadyExists cover the two ends of a
        /// lookup: an entry that is absent and one that is already present.
        /// </summary>
        public const string DataDictionary_NOT_FOUND = "DataDictionary_NOT_FOUND";
        public const string DataDictionary_AlreadyExists = "DataDictionary_AlreadyExists";

        #region Access Level
        /// <summary>
        /// Teamspace_Not_Present is a different string from TeamSpace_NotFound in the security
        /// preferences region, so a receiver has to handle both.
        /// </summary>
        public const string Teamspace_Not_Present = "Teamspace_Not_Present";
        public const string Teamspace_Not_Associated = "Teamspace_Not_Associated";
        public const string Request_Not_Valid = "Request_Not_Valid";
        public const string No_Defaults_Found = "No_Defaults_Found";
        public const string Teamspace_Library_Not_Present = "Teamspace_Library_Not_Present";
        /// <summary>
        /// These three INVALID_ keys differ only in the word for resource, category or scope. Each
        /// is a separate code.
        /// </summary>
        public const string INVALID_RESOURCE_TYPE = "INVALID_RESOURCE_TYPE";
        public const string INVALID_CATEGORY_TYPE = "INVALID_CATEGORY_TYPE";
        public const string INVALID_SCOPE_TYPE = "INVALID_SCOPE_TYPE";
        #endregion

        #region  Security Policy
        /// <summary>
        /// These policy keys separate lookup by name from lookup by id, so a receiver can tell
        /// which identifier failed to match.
        /// </summary>
        public const string AccountId_Not_Present = "AccountId_Not_Present";
        public const string Policy_With_Given_Name_Not_Present = "Policy_With_Given_Name_Not_Present";
        public const string Policy_With_Id_Not_Present = "Policy_With_Id_Not_Present";
        public const string INVALID_POLICY_RULE = "INVALID_POLICY_RULE";
        /// <summary>
        /// This value reports an existing policy with the same name, while
        /// Policy_With_Given_Name_Not_Present above reports the opposite case.
        /// </summary>
        public const string POLICY_WITH_GIVEN_NAME_ALREADY_PRESENT = "POLICY_WITH_GIVEN_NAME_ALREADY_PRESENT";
        public const string INVALID_SAP_SERVER_CONGIGURATION = "INVALID_SAP_SERVER_CONGIGURATION";
        public const string ATLEAST_ONE_USER_OR_GROUP_REQUIRED = "ATLEAST_ONE_USER_OR_GROUP_REQUIRED";
        /// <summary>
        /// POLICY_SCHEDULE_METADATA_REQUIRED and POLICY_SCHEDULE_REQUIRED are separate values.
        /// INVALID_POLICY_SCHEDULE below covers a schedule that was supplied but rejected.
        /// </summary>
        public const string POLICY_SCHEDULE_METADATA_REQUIRED = "POLICY_SCHEDULE_METADATA_REQUIRED";
        public const string POLICY_SCHEDULE_REQUIRED = "POLICY_SCHEDULE_REQUIRED";
        public const string TIME_ZONE_REQUIRED = "TIME_ZONE_REQUIRED";
        public const string Time_Format_Not_Correct = "Time_Format_Not_Correct";
        public const string INVALID_POLICY_SCHEDULE = "INVALID_POLICY_SCHEDULE";
        #endregion

        #region Security Preferences
        public const string INVALID_CONNECTION_NAME = "INVALID_CONNECTION_NAME";
        /// <summary>
        /// The WorkSpace and TeamSpace keys come in parallel pairs, one for a duplicate name and
        /// one for a missing item.
        /// </summary>
        public const string WorkSpace_Name_Duplicate = "WorkSpace_Name_Duplicate";
        public const string WorkSpace_NotFound = "WorkSpace_NotFound";
        public const string TeamSpace_Name_Duplicate = "TeamSpace_Name_Duplicate";
        /// <summary>
        /// This value is TeamSpace_NotFound and does not equal Teamspace_Not_Present in the access
        /// level region.
        /// </summary>
        public const string TeamSpace_NotFound = "TeamSpace_NotFound";

        #endregion

        #region User Management
        public const string Admin_User_Not_Selected = "Admin_User_Not_Selected";
        public const string Not_Authroized_To_Delete_Admin_App = "Not_Authroized_To_Delete_Admin_App";
        #endregion

        #region Connection Manager
        public const string Enter_TeamspaceID = "Enter_TeamspaceID";
        public const string AD_Settings_NotPresent = "AD_Settings_NotPresent";
        /// <summary>
        /// The three SAP_NotFound keys and SAP_NotFound_At_TeamSpace and SAP_NotFound_At_Global
        /// each carry their own value, so the level of a failed lookup stays visible to the
        /// receiver.
        /// </summary>
        public const string SAP_Cannot_Update_TeamSpaceLevel = "SAP_Cannot_Update_TeamSpaceLevel";
        public const string SAP_NotFound_At_TeamSpace = "SAP_NotFound_At_TeamSpace";
        public const string SAP_NotFound_At_Global = "SAP_NotFound_At_Global";
        /// <summary>
        /// The value includes "_Under_Account", which the constant name does not. Any match on the
        /// literal must use the full value.
        /// </summary>
        public const string SAP_ConnectionName_Duplicate = "SAP_ConnectionName_Under_Account_Duplicate";
        public const string SAP_ConnectionDetails_Mismatch = "SAP_ConnectionDetails_Mismatch";
        public const string SAP_NotFound = "SAP_NotFound";
        /// <summary>
        /// The value "Test_Connection_Failed" is identical to TestConnection_Failed in the
        /// DBTransformation region, so a receiver matching on the string cannot tell which of the
        /// two constants produced it.
        /// </summary>
        public const string TEST_CONNECTION_FAILURE = "Test_Connection_Failed";

        /// <summary>
        /// Each Is_Required or Are_Required key in this group names exactly one missing connection
        /// setting, so a caller can report the specific field.
        /// </summary>
        public const string Logon_Options_Are_Required = "Logon_Options_Are_Required";
        public const string ApplicationServerHost_Is_Required = "ApplicationServerHost_Is_Required";
        public const string InstanceNo_Is_Required = "InstanceNo_Is_Required";
        public const string LogonGroup_Is_required = "LogonGroup_Is_required";
        public const string MessageServerHost_Is_Required = "MessageServerHost_Is_Required";
        public const string MessageServerPort_Is_Required = "MessageServerPort_Is_Required";
        public const string AuthOptions_Are_Required = "AuthOptions_Are_Required";
        public const string SNCName_Is_Required = "SNCName_Is_Required";
        public const string Enterprise_Portal_URL_Is_Required = "Enterprise_Portal_URL_Is_Required";
        public const string SiteMinder_URL_Is_Required = "SiteMinder_URL_Is_Required";
        public const string X509_Partner_Is_Required = "X509_Partner_Is_Required";
        public const string SAP_SSO_Partner_Is_Required = "SAP_SSO_Partner_Is_Required";
        public const string CyberSafe_SSO_Partner_Is_Required = "CyberSafe_SSO_Partner_Is_Required";


        /// <summary>
        /// SAP_Already_Unlinked and SAP_Already_Linked are opposite states with separate values.
        /// </summary>
        public const string SAP_Already_Unlinked = "SAP_Already_Unlinked";
        public const string SAP_Already_Linked= "SAP_Already_Linked";
        /// <summary>
        /// These three keys name requests made from a user app that change scope or source. Each is
        /// its own value.
        /// </summary>
        public const string User_App_Trying_To_Make_Global_Scope_SAP = "User_App_Trying_To_Make_Global_Scope_SAP";        
        public const string User_App_Trying_To_Make_SAP_With_Different_ScopeRefId = "User_App_Trying_To_Make_SAP_With_Different_ScopeRefId";
        public const string To_Update_SAPServer_From_UserApp_try_Another_Source = "To_Update_SAPServer_From_UserApp_try_Another_Source";
        #endregion

        #region EventBus
        /// <summary>
        /// Host_Not_Open, Service_Not_Registerd and Error_In_Opening_Host are distinct values from
        /// the endpoint and messaging keys below.
        /// </summary>
        public const string Host_Not_Open = "Host_Not_Open";
        public const string Service_Not_Registerd = "Service_Not_Registerd";
        public const string Error_In_Opening_Host = "Error_In_Opening_Host";
        public const string Error_In_Getting_Endpoint = "Error_In_Getting_Endpoint";
        public const string Unable_To_Subscribe_CallbackHandler = "Unable_To_Subscribe_CallbackHandler";
        public const string Error_In_Sending_Message = "Error_In_Sending_Message";
        public const string Error_In_Getting_EndPoint = "Error_In_Getting_EndPoint";
        #endregion

        #region User Store
        /// <summary>
        /// User_Name_Duplicate and User_NotFound follow the same name-duplicate and not-found
        /// pattern as the group and workspace regions.
        /// </summary>
        public const string User_Name_Duplicate = "User_Name_Duplicate";
        public const string User_NotFound = "User_NotFound";
        /// <summary>
        /// Old_New_ManagerSame reports a request whose new manager equals the current one, and
        /// Manager_NotFound reports a manager that could not be found. They are separate keys.
        /// </summary>
        public const string Old_New_ManagerSame = "Old_New_ManagerSame";
        public const string Manager_NotFound = "Manager_NotFound";
        public const string User_Not_Assigned_Teamspace_And_Groups = "User_Not_Assigned_Teamspace_And_Groups";
        public const string INVALID_GROUP_AND_TEAMSPACE = "INVALID_GROUP_AND_TEAMSPACE";
        /// <summary>
        /// Cannot_Delete_Admin_User and Cannot_Remove_Self are separate values, so the receiver can
        /// distinguish the two refused removals.
        /// </summary>
        public const string Cannot_Delete_Admin_User = "Cannot_Delete_Admin_User";
        public const string Cannot_Remove_Self = "Cannot_Remove_Self";
        public const string Image_NotFound = "Image_NotFound";
        public const string User_NotAuthorized = "User_NotAuthorized";
        public const string Invalid_User_Details = "Invalid_User_Details";


        #endregion

        #region Group Management
        /// <summary>
        /// The group keys include Groups_To_Delete_Is_Empty, which reports an empty delete list
        /// rather than a missing group.
        /// </summary>
        public const string Group_Name_Duplicate = "Group_Name_Duplicate";
        public const string Group_NotFound = "Group_NotFound";
        public const string Group_No_User = "Group_No_User";
        public const string User_Not_Present_In_Group = "User_Not_Present_In_Group";
        public const string Groups_To_Delete_Is_Empty = "Groups_To_Delete_Is_Empty";
        #endregion

        #region Role Management
        /// <summary>
        /// The value "No_Roles_assigned" differs from the name, and its last word is lower case.
        /// </summary>
        public const string No_Role = "No_Roles_assigned";
        public const string ERROR_FETCHING_ROLES = "ERROR_FETCHING_ROLES";
        public const string Invalid_Role_ID = "Invalid_Role_ID";
        #endregion

        #region Template Repository
        /// <summary>
        /// Template_Cannot_Be_Deleted, Template_NotFound and Irrelevant_templateID are three
        /// distinct values.
        /// </summary>
        public const string Template_Cannot_Be_Deleted = "Template_Cannot_Be_Deleted";
        public const string Template_NotFound = "Template_NotFound";
        public const string Irrelevant_templateID = "Irrelevant_templateID";
        #endregion

        #region Order Processing Service

        /// <summary>
        /// These activation code keys separate failures at the queue, at the database and in the
        /// online validity check.
        /// </summary>
        public const string UNAUTHORIZED_ACCESS = "UNAUTHORIZED_ACCESS";
        public const string ACTIVATION_CODE_ALREADY_IN_USE_OR_USED = "ACTIVATION_CODE_ALREADY_IN_USE_OR_USED";
        public const string ERROR_ADDING_ACTIVATION_CODE_IN_QUEUE = "ERROR_ADDING_ACTIVATION_CODE_IN_QUEUE";
        public const string ERROR_ADDING_ACTIVATION_CODE_IN_DB = "ERROR_ADDING_ACTIVATION_CODE_IN_DB";
        public const string ERROR_CHECKING_ACTIVATION_CODE_VALIDITY_ONLINE = "ERROR_CHECKING_ACTIVATION_CODE_VALIDITY_ONLINE";

        /// <summary>
        /// The value is "ServiceError", which has no textual link to the constant's name, so match
        /// on the value.
        /// </summary>
        public const string FaultCodeForUIErrors = "ServiceError";
        public const string CRMIDNotUnique = "CRMIDNotUnique";
        public const string WrongCRMAccountId = "WrongCRMAccountId";
        public const string InvalidDomainNameOfFC = "InvalidDomainNameOfFC";
        /// <summary>
        /// The value is "DuplicateCRMAccountId". It does not equal DUPLICATE_ACCOUNTID in the
        /// second order processing region.
        /// </summary>
        public const string DuplicateAccountId = "DuplicateCRMAccountId";
        public const string AccountCreationError = "AccountCreationError";
        public const string FCCreationError = "FCCreationError";
        public const string OrderSaveError = "OrderSaveError";
        public const string UserExistsForOtherAccount = "UserExistsForOtherAccount";
        /// <summary>
        /// The value is "DefaultFaultCode", not "Default".
        /// </summary>
        public const string Default = "DefaultFaultCode";
        #endregion

        #region Admin Service
        public const string FileLengthLessThanOrEqaulToZero = "FileLengthLessThanOrEqaulToZero";
        public const string FinxFarmIdDoesnotMatch = "FinxFarmIdDoesnotMatch";
        /// <summary>
        /// Unlike the keys around it, this value is a complete English sentence, ready to display
        /// as it stands.
        /// </summary>
        public const string JobTitleAndDepartmentCreationError = "Customer department and job title could not be created.";


        public const string UserCreationFailed = "UserCreationFailed";
        public const string AuthProviderNotDefinedOrIncorrect = "AuthProviderNotDefinedOrIncorrect";
        public const string ServiceNotForAuthProvider = "ServiceNotForAuthProvider";
        /// <summary>
        /// The name is spelled "InValid" and the value "Invalid", so the two differ in case.
        /// </summary>
        public const string InValidArguement = "InvalidArguement";
        public const string NullValue = "NullValue";
        public const string ActivationFileTempered = "ActivationFileTempered";
        public const string NoValidOrderItem = "NoValidOrderItem";
        public const string InvalidFulfillmentContact = "InvalidFulfillmentContact";
        public const string LicenseDuplication = "LicenseDuplication";
        /// <summary>
        /// FailureSendingMail is distinct from the mail configuration keys in the email service
        /// region.
        /// </summary>
        public const string FailureSendingMail = "FailureSendingMail";
        /// <summary>
        /// DuplicateFulfillmentContact, DuplicateCustomerName and DuplicateLicenseIds each name one
        /// duplicated field.
        /// </summary>
        public const string DuplicateFulfillmentContact = "DuplicateFulfillmentContact";
        public const string DuplicateCustomerName = "DuplicateCustomerName";
        public const string DuplicateLicenseIds = "DuplicateLicenseIds";
        #endregion

        #region Order Processing Service

        public const string CouldNotDetermineMaskMode = "CouldNotDetermineMaskMode";
        public const string NoFoundationFoundInOrderXml = "NoFoundationFoundInOrderXml";
        public const string SpecifiedProductNotFoundation = "SpecifiedProductNotFoundation";
        public const string InvalidCapabilityName = "InvalidCapabilityName";
        public const string CouldNotDetermineTargetEnvironment = "CouldNotDetermineTargetEnvironment";
        public const string OrderXmlEmpty = "OrderXmlEmpty";
        public const string SchemaFileMissing = "SchemaFileMissing";
        public const string OrderXmlSchemaError = "OrderXmlSchemaError";
        public const string CantDetermineMaskMode = "CantDetermineMaskMode";
        public const string LicenseNotFoundInDB = "LicenseNotFoundInDB";
        public const string ProductNotFound = "ProductNotFound";
        public const string ProductFamilyNotFound = "ProductFamilyNotFound";
        public const string LicenseTypeNotFound = "LicenseTypeNotFound";
        /// <summary>
        /// The value is upper snake case, "POINT_PRODUCT_NOT_ASSIGNED", while the name is Pascal
        /// case.
        /// </summary>
        public const string PointProductNotAssigned = "POINT_PRODUCT_NOT_ASSIGNED";
        /// <summary>
        /// The three migration keys cover a count mismatch, a failure while validating that count,
        /// and a failure saving the job.
        /// </summary>
        public const string MigrationLicensesCountMismatch = "MigrationLicensesCountMismatch";
        public const string ErrorValidateLicensesCountForMigration = "ErrorValidateLicensesCountForMigration";
        public const string ErrorSavingMigrationJob = "ErrorSavingMigrationJob";
        public const string UnexpectedErrorInCreateMigrationJobStep = "UnexpectedErrorInCreateMigrationJobStep";
        /// <summary>
        /// The value is the single word "Exception", and it matches the constant name only when
        /// compared case-insensitively.
        /// </summary>
        public const string EXCEPTION = "Exception";
        public const string CRM_ORDERID_NOT_UNIQUE = "CRM_ORDERID_NOT_UNIQUE";
        public const string ORDER_CREATION_FAILED = "ORDER_CREATION_FAILED";
        /// <summary>
        /// ACCOUNT_NOT_FOUND through LICENSE_FILE_TEMPERED use upper snake case values equal to
        /// their names. This sets them apart from the Pascal case keys earlier in this region.
        /// </summary>
        public const string ACCOUNT_NOT_FOUND = "ACCOUNT_NOT_FOUND";
        public const string USER_ALREADY_EXIST = "USER_ALREADY_EXIST";
        public const string USER_CREATION_FAILED = "USER_CREATION_FAILED";
        public const string DUPLICATE_ACCOUNTID = "DUPLICATE_ACCOUNTID";
        public const string DEPARTMENT_JOBTITLE_ALREADY_USED = "DEPARTMENT_JOBTITLE_ALREADY_USED";
        public const string MISMATCH_CRMID = "MISMATCH_CRMID";
        public const string FULLFILLMENT_CONTACT_NOTALLOWED = "FULLFILLMENT_CONTACT_NOTALLOWED";
        public const string FILE_LENGTH_INVALID = "FILE_LENGTH_INVALID";
        public const string DIFF_CRMID_ACCOUNT_NAME = "DIFF_CRMID_ACCOUNT_NAME";
        public const string ACCOUNT_CONFIG_MISSING = "ACCOUNT_CONFIG_MISSING";
        public const string ACTIVATION_CODE_FOR_DIFF_CONNECT = "ACTIVATION_CODE_FOR_DIFF_CONNECT";
        public const string LICENSE_FILE_TEMPERED = "LICENSE_FILE_TEMPERED";
        #endregion

        #region License Service
        /// <summary>
        /// INVALID_PARAMETER is a separate value from InValidArguement in the admin service region.
        /// </summary>
        public const string INVALID_PARAMETER = "INVALID_PARAMETER";
        public const string NO_Roles_Exists = "NO_Roles_Exists";
        public const string SAP_ConnectionDetails_DoesNotExist = "SAP_ConnectionDetails_DoesNotExist";
        public const string INVALID_LICENSE_ASSIGNEE = "INVALID_LICENSE_ASSIGNEE";
        public const string INVALID_LICENSE_ADMIN = "INVALID_LICENSE_ADMIN";
        public const string LICENSE_ADMIN_DOES_NOT_HAVE_REQUIRED_PERMISSION = "LICENSE_ADMIN_DOES_NOT_HAVE_REQUIRED_PERMISSION";
        public const string INVALID_LICENSE = "INVALID_LICENSE";
        public const string INVALID_LICENSE_ID = "INVALID_LICENSE_ID";
        public const string INVALID_USER = "INVALID_USER";
        public const string INVALID_TENANT_MISSING_TENANT_CONFIGURATION = "INVALID_TENANT_MISSING_TENANT_CONFIGURATION";
        /// <summary>
        /// LICENSE_ALREADY_ASSIGNED_TO_USER and LICENSE_ASSIGNED_TO_OTHER_USER separate an
        /// assignment to the same user from one held by another user.
        /// </summary>
        public const string LICENSE_ALREADY_ASSIGNED_TO_USER = "LICENSE_ALREADY_ASSIGNED_TO_USER";
        public const string LICENSE_ASSIGNED_TO_OTHER_USER = "LICENSE_ASSIGNED_TO_OTHER_USER";
        /// <summary>
        /// The three REQUIRED keys each name one missing identifier: user, tenant or teamspace.
        /// </summary>
        public const string USER_ID_REQUIRED = "USER_ID_REQUIRED";
        public const string TENANT_ID_REQUIRED = "TENANT_ID_REQUIRED";
        public const string TEAMSPACE_ID_REQUIRED = "TEAMSPACE_ID_REQUIRED";
        public const string INVALID_CAPABILITY_MASTER_DATA = "INVALID_CAPABILITY_MASTER_DATA";
        public const string User_Not_Have_Permission_To_Be_Owner = "User_Not_Have_Permission_To_Be_Owner";
        /// <summary>
        /// The value adds "_ANY_FURTHER" to the name's wording.
        /// </summary>
        public const string LICENSE_COULDNOT_BE_ASSIGNED = "LICENSE_COULDNOT_BE_ASSIGNED_ANY_FURTHER";
        /// <summary>
        /// The value is "LICENSE_HAS_BEEN_EXPIRED", worded differently from the name.
        /// </summary>
        public const string EXPIRED_LICENSE = "LICENSE_HAS_BEEN_EXPIRED";

        /// <summary>
        /// This value reports a successful assignment rather than a failure, even though it sits in
        /// this class.
        /// </summary>
        public const string LICENSE_ASSIGNED_SUCCESSFULLY = "LICENSE_ASSIGNED_SUCCESSFULLY";

        #endregion

        #region Department_JobTitle
        /// <summary>
        /// Department_Name_Duplicate is a key, while Department_Already_Exists below is a
        /// displayable sentence. Both can stand for a name clash.
        /// </summary>
        public const string Department_Name_Duplicate = "Department_Name_Duplicate";
        public const string Department_NotFound = "Department_NotFound";

        /// <summary>
        /// This is a full sentence with no placeholder, so it is shown as written.
        /// </summary>
        public const string Department_Already_Exists = "Department with same name already exists. Please provide some other Department Name.";
        public const string Title_Name_Duplicate = "Title_Name_Duplicate";
        public const string Title_NotFound = "Title_NotFound";

        #endregion

        #region Email_Service
        /// <summary>
        /// These mail keys separate an invalid server type, missing configuration and invalid
        /// configuration. The keys below them cover the sender, the settings and the credentials.
        /// </summary>
        public const string INVALID_MAIL_SERVER_TYPE = "INVALID_MAIL_SERVER_TYPE";
        public const string MAIL_SERVER_CONFIGURATION_MISSING = "MAIL_SERVER_CONFIGURATION_MISSING";
        public const string INVALID_MAIL_SERVER_CONFIGURATION = "INVALID_MAIL_SERVER_CONFIGURATION";
        public const string MAIL_SENDER_EMAIL_NOT_CONFIGURED = "MAIL_SENDER_EMAIL_NOT_CONFIGURED";
        public const string MAIL_SETTINGS_NOT_CONFIGURED = "MAIL_SETTINGS_NOT_CONFIGURED";
        public const string USER_CREDENTIALS_NOT_CONFIGURED = "USER_CREDENTIALS_NOT_CONFIGURED";
        public const string INVALID_HOST_NAME = "INVALID_HOST_NAME";
        #endregion

        #region Finx.Transformation.2.0

        /// <summary>
        /// AssignmentId_Not_Found is distinct from Assignment_Not_Found higher up.
        /// </summary>
        public const string AssignmentId_Not_Found = "AssignmentId_Not_Found";
        public const string Task_Not_Found = "Task_Not_Found";


        /// <summary>
        /// These four Job_ values record job progress and outcome, and two of them report success.
        /// </summary>
        public const string Job_Submitted_To_IS = "Job_Submitted_To_IS";
        public const string Job_Error = "Job_Error";
        public const string Job_Completed_Successfully = "Job_Completed_Successfully";
        public const string Job_Aborted_Successfully = "Job_Aborted_Successfully";

        /// <summary>
        /// The value is "Caching_Job_Errored_Out", worded differently from the name.
        /// </summary>
        public const string Job_Caching_Failed = "Caching_Job_Errored_Out";
        public const string FormFile_NOT_FOUND = "FormFile_NOT_FOUND";
        /// <summary>
        /// The value is "LoggingAuditing_Job_Errored_Out", worded differently from the name.
        /// </summary>
        public const string Job_LoggingAuditing_Failed = "LoggingAuditing_Job_Errored_Out";
        public const string File_NOT_FOUND = "File_NOT_FOUND";
        #endregion

        #region SetColumn Plugin
        /// <summary>
        /// Each SetColumn value is a format string prefixed with "SetColumnPlugin: " and one
        /// placeholder. For example, string.Format with the argument "Amount" gives
        /// "SetColumnPlugin: The field 'Amount' could not be retrieved."
        /// </summary>
        public const string Plugin_SetColumn_FieldError = "SetColumnPlugin: The field '{0}' could not be retrieved.";
        public const string Plugin_SetColumn_SyntaxError = "SetColumnPlugin: The directive '{0}' contains a syntax error.";
        /// <summary>
        /// Here the placeholder is not quoted, so the criteria text appears inline before the
        /// closing period.
        /// </summary>
        public const string Plugin_SetColumn_No_User_Found = "SetColumnPlugin: No user found for criteria {0}.";
        public const string Plugin_SetColumn_Cannot_Convert_To_Enum = "SetColumnPlugin: Could not convert to enum {0}";
        #endregion
        #region Password Recovery
        /// <summary>
        /// This is a format string whose placeholder takes the file name, so string.Format with
        /// "a.txt" gives "Duplicate File Name a.txt" plus the rest of the literal.
        /// </summary>
        public const string DuplicateFileName = "Duplicate File Name {0} ";
        #endregion
        #region "File_Exchange"
        public const string To_User_Cannot_be_null = "To_User_Cannot_be_null";
        #endregion
        #region "Delegation_errorcodes"
        /// <summary>
        /// These delegation values are readable sentences naming the missing parameter, StartDate
        /// or EndDate.
        /// </summary>
        public const string Missing_Start_Date = "Missing required parameter: StartDate";
        public const string Missing_End_Date = "Missing required parameter: EndDate";
        /// <summary>
        /// This is a sentence, not a key, and it has no placeholder.
        /// </summary>
        public const string FromUserId_And_ToUserId_Cannot_Be_Same = "FromUserID and ToUserId cannot be same";
        /// <summary>
        /// The value is "DelegationID_Does_Not_Exist", worded differently from the name.
        /// </summary>
        public const string DelegationID_Not_Found = "DelegationID_Does_Not_Exist";
        public const string DelegationID_Conflict = "DelegationID_Conflict";
        #endregion
        #region "Solution_Errocodes"
        /// <summary>
        /// The value "Data_Not_Found" also belongs to SD_Data_Not_Found. It does not equal
        /// DATA_NOT_FOUND because the case differs.
        /// </summary>
        public const string Data_Not_Found = "Data_Not_Found";
        /// <summary>
        /// SolutionDataset_Details_Mismatch shares this exact value, so a received string cannot be
        /// traced to one of the two.
        /// </summary>
        public const string ReferenceData_Details_Mismatch = "ReferenceData_Details_Mismatch";
        public const string SolutionName_Duplicate = "SolutionName_Duplicate";
        public const string Solution_Columns_Not_Found = "Solution_Columns_Not_Found";
        public const string Solution_Id_Missing = "Soluiton_ID_Missing";
        #endregion
        #region "Finx.DBTransformation"
        public const string Connection_Name_Duplicate = "Connection_Name_Duplicate";
        public const string Connection_NotFound = "Connection_NotFound";
        public const string Connection_Mismatch = "Connection_Mismatch";
        public const string LDAP_Connection_Failed = "LDAP_Connection_Failed";
        /// <summary>
        /// The value "Connection Failed" contains a space, unlike Connection_Failure-style keys
        /// elsewhere.
        /// </summary>
        public const string Connection_Failure = "Connection Failed";
        /// <summary>
        /// This shares the value "Test_Connection_Failed" with TEST_CONNECTION_FAILURE in the
        /// connection manager region.
        /// </summary>
        public const string TestConnection_Failed = "Test_Connection_Failed";
        /// <summary>
        /// The value extends the name with "_For_Provided_credentials".
        /// </summary>
        public const string Token_Not_Found = "Token_Not_Found_For_Provided_credentials";
        #endregion
        #region"Finx.DataAccess"
        public const string Invalid_Language_Id = "Invalid_Language_Id";
        public const string Invalid_Language_File = "Invalid_Language_File";
        public const string Tenant_Already_Exist = "Tenant_Already_Exist";
        #endregion

        #region "Finx.DataAccess(DB_Plugin)"
        /// <summary>
        /// Both values begin with "Database_" where the names begin with "DB_".
        /// </summary>
        public const string DB_Plugin_MissingParams = "Database_Plugin_MissingParams";
        public const string DB_Plugin_ConnectionStringFetchIssue = "Database_Plugin_ConnectionStringFetchIssue";
        #endregion

        #region "Finx.Plugin(Update_FieldInfo)"
        /// <summary>
        /// Plugin_GetFieldError and Plugin_UpdateFields_FieldError are separate keys for failures
        /// while reading a field and while updating one.
        /// </summary>
        public const string Plugin_GetFieldError = "Plugin_GetFieldError";
        public const string Plugin_UpdateFields_FieldError = "Plugin_UpdateFields_FieldError";
        #endregion
        #region "Finx.Plugin(Import_ExcelLineItems)"

        public const string Plugin_MissingLineItems = "Plugin_MissingLineItems";
        public const string Plugin_InvalidLineItemImportKey = "Plugin_InvalidLineItemImportKey";
        #endregion

        #region "Finx.Plugin(Set_TOCattr)"

        public const string Plugin_InvalidXPath = "Plugin_InvalidXPath";
        public const string Plugin_InvalidColumnParameter = "Plugin_InvalidColumnParameter";
        #endregion

        #region "Finx.Plugin(SQLScript)"
        public const string Plugin_ColumnDoesnotExist = "Plugin_ColumnDoesnotExist";
        #endregion

        #region Finx.Plugin(SetValidation)
        /// <summary>
        /// The three length keys separate a minimum check, a maximum check and a combined minimum
        /// and maximum check.
        /// </summary>
        public const string Valid_Minimum_Length = "Valid_Minimum_Length";
        public const string Valid_Maximum_Length = "Valid_Maximum_Length";
        public const string Valid_Minimum_And_Maximum_Length = "Valid_Minimum_And_Maximum_Length";
        public const string Field_Required = "Field_Required";
        public const string Invalid_Character = "Invalid_Character";
        #endregion

        #region "Solution_Dataset_Errocodes"
        /// <summary>
        /// SD_Data_Not_Found, SolutionDataset_Details_Mismatch, SD_Solution_Columns_Not_Found and
        /// SD_Solution_Id_Missing share their values with constants in the solution region. A
        /// received string therefore does not show which set it came from.
        /// </summary>
        public const string SD_Data_Not_Found = "Data_Not_Found";
        public const string SolutionDataset_Details_Mismatch = "ReferenceData_Details_Mismatch";
        /// <summary>
        /// Unlike most of its neighbours, this value, "SolutionDatasetName_Duplicate", differs from
        /// SolutionName_Duplicate in the solution region.
        /// </summary>
        public const string SD_SolutionName_Duplicate = "SolutionDatasetName_Duplicate";
        public const string SD_Solution_Columns_Not_Found = "Solution_Columns_Not_Found";
        public const string SD_Solution_Id_Missing = "Soluiton_ID_Missing";
        /// <summary>
        /// These three keys occur only in this region and separate a calculated column, an unknown
        /// column and invalid data.
        /// </summary>
        public const string SD_CalculatedColumnSupplied = "Calculated_Column_Supplied";
        public const string SD_InvalidColumnSupplied = "Invalid_Column_Supplied";
        public const string SD_InvalidDataSupplied = "Invalid_Data_Supplied";
        #endregion
    }
}
