/*
 * Holds the user-facing error and status texts shared across the code as public string constants
 * in one static class. The texts are grouped by area: general tenant, user and group checks,
 * data-access lookups, licensing, workflow processing and form field validation. Texts containing
 * {0}, {1} or {2} are composite format strings meant for string.Format, with that many arguments
 * given in placeholder order; the others are used as they are. A few values are short keys rather
 * than sentences. Because they are const, their values are copied into each calling assembly at
 * compile time, so a changed text only takes effect once those assemblies are rebuilt.
 */
namespace MelriTro.SharedInfra.Constant
{
    /// <summary>
    /// Common Error Messages
    /// </summary>
    public static class ErrorMessage
    {
        /// <summary>
        /// Takes one argument, the title name: string.Format(Title_Name_Duplicate, "Manager") gives
        /// "Job Title Name Manager already exists", while passing no argument makes string.Format
        /// throw FormatException.
        /// </summary>
        public const string Title_Name_Duplicate = "Job Title Name {0} already exists";
        public const string Title_NotFound = "Job Title {0} doesNot exists!";
        /// <summary>
        /// The OneOrMore texts have no placeholder, so they cannot say which of several requested
        /// items were missing.
        /// </summary>
        public const string OneOrMoreTitle_NotFound = "One or More Job Title Doesnot exists";
        public const string Department_Name_Duplicate = "Department Name {0} already exists";
        public const string Department_NotFound = "Department {0} doesNot exists!";
        public const string OneOrMoreDept_NotFound = "One or More Department Doesnot exists";
        /// <summary>
        /// Unlike Department_Name_Duplicate above, this text names no department and needs no
        /// format call.
        /// </summary>
        public const string Department_Exists = "Department with same name already exists. Please provide some other Department Name.";
        public const string Group_Name_Duplicate = "Group Name {0} already exists";
        /// <summary>
        /// The colon after "Group" is part of the text, so formatting with "Sales" gives "Group :
        /// Sales doesNot exists!".
        /// </summary>
        public const string Group_NotFound = "Group : {0} doesNot exists!";
        public const string OneOrMoreGroup_NotFound = "One or More Groups Does not exists";
        public const string ERROR_FETCHING_ROLES = "Cannot Fetch Roles";
        public const string INVALID_GROUP_AND_TEAMSPACE = "TeamSpace Name Or Group Name is Invalid ";
        public const string Group_No_User = "Group Does not contain any user";
        public const string Invalid_Role_ID = "Invalid Role Id ";
        public const string No_Role = "No Rules have been assigned";
        public const string Cannot_Delete_Admin_User = "Admin User cannot be deleted";
        public const string User_Name_Duplicate = "UserName {0} already exists";
        /// <summary>
        /// Takes no argument, while User_NotAuthorized and UNAUTHORIZED_ACCESS below each need the
        /// user name as {0}.
        /// </summary>
        public const string User_NotFound = "Username doesn't exists";
        public const string User_NotAuthorized = "User {0} doesn't exist in the system. Please login with a valid user.";
        public const string UNAUTHORIZED_ACCESS = "User : {0} does not have access to this app";
        public const string TeamSpace_NotFound = "Unable to find TeamSpace";
        public const string Teamspace_Not_Associated = "There is no associated Teamspace";
        public const string AD_Settings_NotPresent = "Active Directory Settings UnAvailable";
        public const string Invalid_User_Details = "User Details you entered are not valid";
        public const string Cannot_Remove_Self = "Cannot remove self";
        public const string One_Or_More_User_Not_Found = "One Or More User Not Found";
        public const string Teamspace_Library_Not_Present = "TeamSpace or Library not available";
        public const string No_Defaults_Found = "There are no application defaults for this app";
        /// <summary>
        /// Generic texts like this one and Request_Not_Valid give no detail of which value was
        /// rejected.
        /// </summary>
        public const string UnwantedData = "Your Request cannot be processed as there is some unwanted data in your Request";
        public const string INVALID_CATEGORY_TYPE = "Category Type for the TeamSpace is not valid";
        public const string Request_Not_Valid = "The Request you are trying to make cannot be processed as the data is not valid";
        public const string LDAP_Connection_Failed = "LDAP Connection failed due to invalid LDAP Settings";
        public const string Plugin_Name_NotFound = "Plugin you are trying to access does not exists";
        public const string MAIL_SERVER_CONFIGURATION_MISSING = "Email settings are not Configured";
        public const string Preferences_NOT_FOUND = "Preferences are not avaiable";
        public const string No_Client_Feature_Found = "Client fetaures are not available";
        /// <summary>
        /// This pair states that query-script and transaction-script approval settings must be
        /// equal; only the texts live here, not the comparison itself.
        /// </summary>
        public const string Transaction_Query_Self_Approval_Should_Be_Same = "SelfApproval on QUERY Scripts should be equal to Self Approval on Transaction Scripts";
        public const string Transaction_Query_Script_Approval_Should_Be_Same = "Script Approval on QUERY Scripts should be equal to Script Approval on Transaction Scripts";
        public const string INVALID_SCOPE_TYPE = "Scope for the Workflow Key is not Valid";
        public const string Data_Tempalte_Revision_not_Allowed = "Revision of data template not allowed";

        //DAL
        public const string ScriptFile_NOT_FOUND = "Script File does not exists";
        /// <summary>
        /// {0} is written straight after the word Solution, whereas Solution_Not_Exists below puts
        /// "with ID" before its placeholder.
        /// </summary>
        public const string Solution_NOT_FOUND = "Solution {0} does not exists";
        public const string Library_NOT_FOUND = "Unable to find Library with given ID";
        public const string Solution_Name_Duplicate = "Solution with name {0} already exists";
        /// <summary>
        /// Modify_Old_Version below carries a similar text that does not mention the solution file.
        /// </summary>
        public const string Solution_NOT_Updateable = "You trying to modify older version of solution File. Kindly take new version and try again";
        public const string InputFile_NotFound = "Input Files not found for the solution";
        public const string SupportingDocs_NotFound = "Supporting Files not found for the solution";
        public const string Lib_NOT_Exist_OR_TYPE_MISMATCH = "Either Library does not exist or Library type does not match the File type, Kindly check and try again.";
        public const string ID_Duplicate_File_Submission = "FileName or FileId already exists";
        public const string InValid_Version = "Script File Version is Invalid";
        public const string MetaInfoName_Duplicate = "MetaInfo files name are duplicate, Use different Names ";
        /// <summary>
        /// DataReviewProcess_NOT_FOUND below has a shorter text for a missing data review process;
        /// neither takes arguments.
        /// </summary>
        public const string DataReviewProcess_NotFound = "Data Review Process NotFound for the script";
        public const string SupportingFile_AlreadyExists = "Supporting file name is duplicate, use different Name";
        public const string InputFile_Duplicate = "Input file name is duplicate, use different Name";
        public const string DataTemplate_DoesNotExists = "Data Template does not exists";
        public const string Version_Mismatch = "Script File Version mismatch";
        public const string FieldViewtype_IS_INVALID = "Field View Type is Invalid";
        public const string DataFile_NOT_FOUND = "Data File not Found";
        public const string FormFile_NOT_FOUND = "Form File not found";
        public const string File_NOT_FOUND = "File not found";
        public const string FormExcel_Required = "Form Excel is required";
        public const string Description_Required = "Description is required";
        public const string DataReviewProcess_NOT_FOUND = "DataReviewProcess not found";
        /// <summary>
        /// No_Custom_Workflow below has the same wording except the letter case of "Associated", so
        /// an exact, case-sensitive text comparison tells the two apart.
        /// </summary>
        public const string NoCustom_Workflow_Associated = "No custom workflow Associated with this solution";
        /// <summary>
        /// Takes three arguments in the order teamspace, library ID, solution name:
        /// string.Format(Solution_NOT_EXIST, "HR", 7, "Payroll") gives "Solution with TeamSpace:
        /// HR, LibraryId: 7 and solution name: Payroll doesn't exists".
        /// </summary>
        public const string Solution_NOT_EXIST = "Solution with TeamSpace: {0}, LibraryId: {1} and solution name: {2} doesn't exists";
        /// <summary>
        /// {0} is filled after "Title:" and {1} after "DataFileID:", so the title is passed first.
        /// </summary>
        public const string DataFileName_ALREADY_EXISTS = "DataFileName already exists Title: {0} DataFileID: {1}";
        public const string SupportingFile_DUPLICATE = "Supporting files name are duplicate";
        /// <summary>
        /// The argument order is teamspace, solution ID, data file ID; the supporting-file text
        /// below puts the file ID before the solution ID, so the two cannot take arguments in the
        /// same order.
        /// </summary>
        public const string Datafile_NOT_EXIST = "DataFile with TeamSpace: {0}, SolutionId: {1}, DataFileId: {2} doesn't exist";
        public const string SupportingFile_NOT_EXIST = "Supporting File with TeamSpace: {0}, FileId: {1} and SolutionId: {2} doesn't exist";
        /// <summary>
        /// The argument order is teamspace, store ID, script ID.
        /// </summary>
        public const string ScriptFile_NOT_EXIST = "ScriptFile with TeamSpace: {0}, StoreId: {1} and ScriptId: {2} doesn't exist";
        public const string No_Custom_Workflow = "No custom workflow associated with this solution";
        public const string Modify_Old_Version = "User trying to modify older version.Kindly take new version and try again";
        public const string Solution_Not_Exists = "Solution with ID {0} does not exist";
        /// <summary>
        /// Reports a completed deletion rather than a failure, with the solution ID as {0}.
        /// </summary>
        public const string Solution_Delete = "Solution with ID {0} deleted";
        public const string ReferenceData_NOT_FOUND = "Data does not exists for the solution";

        /// <summary>
        /// {0} is a single value, so several column names must be joined into one string before
        /// formatting.
        /// </summary>
        public const string Solution_Columns_Not_Found = "Solution columns {0} does not exists for the solution";
        public const string Invalid_library_type = "Library Type {0} is invalid";
        public const string Library_Name_Duplicate = "Library Name {0} already exists";
        public const string LibraryName_NOT_FOUND = "Library {0} Does not exists exists";

        public const string Connection_NotFound = "Connection Name {0} not found";

        public const string Connection_Mismatch = "Connections do not match";
        /// <summary>
        /// The trailing period belongs to the text, so none needs adding after formatting.
        /// </summary>
        public const string TestConnection_Failed = "Test connection failed for {0}.";
        public const string Token_Not_Found = "Token Not found.";
        //Image
        public const string Image_NotFound = "Image with storeType {0} Not Found";

        //License
        public const string INVALID_LICENSE_ASSIGNEE = "Invalid License Assignee";
        public const string INVALID_LICENSE_ADMIN = "Invalid License Admin";
        public const string LICENSE_ADMIN_DOES_NOT_HAVE_REQUIRED_PERMISSION = "License Admin doesn't have required permission";
        public const string INVALID_LICENSE = "Invalid License";
        public const string INVALID_LICENSE_ID = "Invalid License ID";
        public const string INVALID_USER = "Invalid User";
        public const string INVALID_TENANT_MISSING_TENANT_CONFIGURATION = "Missing Tenant Configuration";
        public const string LICENSE_ALREADY_ASSIGNED_TO_USER = "License already assigned to User";
        public const string LICENSE_ASSIGNED_TO_OTHER_USER = "License assigned to other User";
        public const string USER_ID_REQUIRED = "User ID Required";
        public const string TENANT_ID_REQUIRED = "Tenant ID Required";
        public const string TEAMSPACE_ID_REQUIRED = "Teamspace ID Required";
        public const string INVALID_CAPABILITY_MASTER_DATA = "Capability Master Data is Invalid";
        public const string User_Not_Have_Permission_To_Be_Owner = "User doesn't have permission to be Owner";
        public const string LICENSE_COULDNOT_BE_ASSIGNED = "License could not ne assigned";
        public const string EXPIRED_LICENSE = "License has been Expired";
        /// <summary>
        /// A success message among the license texts; like LicenseNotFoundInDB below, it takes no
        /// arguments.
        /// </summary>
        public const string LICENSE_ASSIGNED_SUCCESSFULLY = "License Assigned Successfully";
        public const string LICENSE_COULDNOT_BE_ASSIGNED_ANY_FURTHER = "Licnse could not be Assigned any further, Moves Completed";
        public const string LicenseNotFoundInDB = "No License Found";

        //Workflow Parameters
        public const string Invalid_Action = "Invalid Action {0}";
        /// <summary>
        /// {0} receives whatever single text the caller supplies, so several process IDs must be
        /// joined first.
        /// </summary>
        public const string Assignment_Not_Found = "Assignment with processIds: {0} doesn't exists";
        /// <summary>
        /// The argument order is teamspace, store ID, file ID, and the text has no space after its
        /// first comma.
        /// </summary>
        public const string Process_Not_Found = "Process with TeamSpace: {0},StoreId: {1} and FileId :{2} doesn't exists";
        public const string Process_Not_Found_TeamspaceID_ID = "Process with TeamSpace: {0},Id: {1} doesn't exists";
        public const string INVALID_PROCESS_ID = "Invalid ProcessId";
        /// <summary>
        /// The value equals the member name, so it reads as a key rather than a sentence;
        /// WF_MissingParameter, DATA_CONNECTION_NOT_FOUND and Duplicate_ItemName below are likewise
        /// key-style values.
        /// </summary>
        public const string ProcessSubStatusCancelling = "ProcessSubStatusCancelling";
        public const string Running_DataPosting = "Running Data Posting on this process.";

        // Wf
        public const string SOLUTION_NOT_VALID = "Solution Model is not valid.";
        public const string NOACTIVE_PROFILE = "No Active Deployment profile specified in solution.";
        public const string NO_DEPLOYMENT_PROFILE = "No Deployment profiles in solution.";
        public const string NO_TEAMSPACE_FOUND = "No teamspace found.";
        public const string INVALID_ASSIGNMENT_ID = "Invalid Assignment Id";
        /// <summary>
        /// ASSIGNMENT_DIFF_USER further down repeats this text and adds a clause about managed
        /// permission.
        /// </summary>
        public const string ASSIGNMENT_NO_USER = "Corresponding assignment does not belong to logged in user.";
        public const string NO_OUTGOING_TRANSITIONS = "No outgoing transitions were found for '{0}'.";
        public const string REVIEW_OUTGOING_TRANSITIONS = "The task '{0}' could not move forward.Please review outgoing transitions.";
        /// <summary>
        /// The number 40 is fixed text, not a placeholder, so only {0}, the loop name, is filled
        /// in.
        /// </summary>
        public const string LOOP_RUN_40 = "The loop '{0}' has repeated more than 40 times and a stack overflow is imminent.Execution must be halted.";
        /// <summary>
        /// {0} is the function name and {1} the expected parameter count, so ("Sum", 2) gives "The
        /// function 'Sum' expects '2' parameters.".
        /// </summary>
        public const string FUNCTION_EXPECTS_PARAMS = "The function '{0}' expects '{1}' parameters.";
        /// <summary>
        /// Takes three arguments matching {0}, {1} and {2} in this order: the token's actual type,
        /// the token itself, then the expected type.
        /// </summary>
        public const string UNEXPECTED_TOKEN_TYPE = "The token type '{0}' for the token '{1}' was unexpected. The expected token type was '{2}'.";
        public const string WF_MissingParameter = "WFParms.MissingParameter";


        //Data Connection
        public const string DATA_CONNECTION_NOT_FOUND = "DataConnection_NotFound";

        public const string Invalid_Login_Creds = "Login Credentials are invalid";
        public const string Correct_TryAgain = "Please correct below errors and try again.";

        public const string FILE_NOT_EXISTS = "File doesn't exist";
        public const string ASSIGNMENT_DIFF_USER = "Corresponding assignment does not belong to logged in user or user does not have managed permission.";


        public const string Missing_User = "Missing User.";
        public const string Duplicate_ItemName = "DuplicateItemName";

        //composer field validation
        public const string Valid_Minimum_Length = "Valid Minimum Length";
        public const string Valid_Maximum_Length = "Valid Maximum Length";
        public const string Valid_Minimum_And_Maximum_Length = "Valid Minimum And Maximum Length";
        public const string Field_Required = "Field Required";
        public const string Invalid_Character = "Invalid Character";

    }
}
