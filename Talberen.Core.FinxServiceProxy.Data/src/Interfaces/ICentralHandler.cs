/*
 * Declares the handler's contract: the same kinds of document, task, reviewer, SAP and licensing
 * operations as ICentralController. It adds members for user login and entered names, permissions,
 * preferences, the site GUID, licence registration, centrally managed features, proficiency levels
 * and syncing of records. It exposes a read-only ServiceURL and a settable LocalTempPath beside
 * the download and save methods. Two upload events signal start and completion; the start event is
 * named DocumentUploadStartEvent, unlike the controller's DocumentUploadStartedEvent.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.CommonData;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralHandler
    {
        /// <summary>
        /// Plain EventHandler events, so subscribers receive no payload beyond sender and
        /// EventArgs.
        /// </summary>
        event EventHandler DocumentUploadCompleteEvent;
        event EventHandler DocumentUploadStartEvent;

        /// <summary>
        /// Check if document do exists on portal based on filename and library name
        /// </summary>
        Dictionary<string, object> CanCommitFile(string filename, string libname, string solutionId, string ContentType, bool isSiteAdminUser = false);

        bool IsServerExists(string serverName, string client);

        /// <summary>
        /// Both this and GetUserEnteredName take no input and return a string, so they differ only
        /// in what the implementation reads.
        /// </summary>
        string GetUserLoginName();

        List<SqlDatabaseConnection> GetSqlServers();

        string GetUserEnteredName();

        XDocument GetAuthorizationFields();

        /// <summary>
        /// Read-only through the interface, while LocalTempPath on the next line can be reassigned
        /// by callers.
        /// </summary>
        string ServiceURL { get; }
        string LocalTempPath { get; set; }

        bool GetWindowsCredentials(string userName);

        /// <summary>
        /// dataItemId has no default here, unlike the controller's DownloadFileLocally; filePath
        /// still defaults to an empty string.
        /// </summary>
        string DownloadFileLocally(string libraryId, string solutionId, string dataItemId, string filePath = "");

        string SaveFileLocally(string fileContent, string filePath);

        /// <summary>
        /// Get Tasks of user in current site
        /// </summary>

        ICentralTaskCollection GetCurrentUserTasks(EnterprisePagination objPagination);

        UserCentralDefaults GetDefaultPath(string productKey);

        /// <summary>
        /// Get list of document libraries(tabs) including count
        /// </summary>

        List<ICentralTaskLibraryCollection> GetCurrentUserTaskLibrariesCollection(string centralSiteUrl, string currentUser, List<string> contentTypes);

        /// <summary>
        /// Pagination comes before the column list, the reverse of
        /// ICentralController.GetTaskCollectionPerTaskLibrary.
        /// </summary>
        CentralDataCollection GetTaskCollectionForTaskLib(string strDocLibName, EnterprisePagination objPagination, List<string> columnCollection);

        /// <summary>
        /// Same parameter list as ICentralController.GetUserTabTasksByTaskID and
        /// ICentralModel.GetUserTasksByTaskID: two ints, a long assignment id and a library name.
        /// </summary>
        ICentralTaskData GetUserTasksByTaskID(int taskID, int taskType, long assignmentID, string taskLibraryName);

        Dictionary<string, string> GetDocLibs();

        List<ICentralDocumentLibrary> GetDocumentLibraries();

        List<ICentralDocumentLibrary> GetDocumentLibrariesForSubmit();

        /// <summary>
        /// Delete support doc first then delete file, if it fails then don't pass(stop) to delete file
        /// </summary>

        bool DeleteSupportingDocs(string siteUrl, string dataFileUrl, string[] DeleteFileUrlArray);

        /// <summary>
        /// filetype defaults to the literal "scripts", as in GetFileByName.
        /// </summary>
        Dictionary<string, object> GetFile(string filePath, string fileGuid, string filetype = "scripts");

        /// <summary>
        /// As in the controller, error, warning and dataFileVersion are ref, so callers must
        /// initialize them, and the implementation can overwrite them alongside the bool result.
        /// </summary>
        bool CheckDataFileExists(string filename, string libname, string solutionId, ref string error, ref string warning, ref int dataFileVersion);

        /// <summary>
        /// dataItemId is required here, though the controller's version makes it optional.
        /// </summary>
        Dictionary<string, object> GetFileProperties(string libraryId, string solutionId, string dataItemId);

        Dictionary<string, object> GetDataDictionary(string DDName, bool DownloadLocally = false);

        Dictionary<string, object> GetItemWorkflow(string filePath, string fileGuid, Dictionary<string, object> fileContent);

        List<XElement> GetLiveSearchFiles(string searchText, string listURL, EnterprisePagination enterprisePagination, string[] statusFilter);

        List<XElement> GetFiles(string centralUrl, EnterprisePagination objPagination = null, string solutionID = "");

        List<string> GetFiles(List<string> fileIds, string mainLibID);

        /// <summary>
        /// The optional connectionName defaults to an empty string.
        /// </summary>
        XDocument GetPolicies(string productKey, string systemID, string client, string connectionName = "");

        /// <summary>
        /// Overloaded by GetProcessHistory(string, int), which returns a list of
        /// IProcessDataCentral instead of a string.
        /// </summary>
        string GetProcessHistory(string pstrFileName);

        string GetServerRelativeUrlFromLib(string folderUrl);

        XDocument GetSystemUsageDetail();

        bool IsServerLicenseRegistered();
        string DescriptionDetail { get; set; }

        /// <summary>
        /// The caller chooses T with no constraint; reset defaults to false and clientMode to an
        /// empty string.
        /// </summary>
        List<T> GetTeamSpaces<T>(string url, bool reset = false, string clientMode = "");

        List<string> GetSystemUsageLevels();

        List<DataReviewProcess> GetDataReviewProcesses();

        /// <summary>
        /// Check if doc contain customWF for current site
        /// </summary>
        bool IsDocumentLibraryContainsCustomWorkflow(string libraryId);

        /// <summary>
        /// isUpdated defaults to false, so a one-argument call passes false.
        /// </summary>
        ICentralTaskData GetTaskFromFileURL(string fileURL, bool isUpdated = false);

        ICentralTaskData SetTaskFromFileURL(string fileURL);

        /// <summary>
        /// Login is overloaded: this form takes connection details and returns a string, while the
        /// parameterless form returns nothing.
        /// </summary>
        string Login(Dictionary<string, object> connectionDetails);

        void Login();

        void SaveDefaultPaths(string productKey, UserCentralDefaults centralDefaults);

        /// <summary>
        /// refreshTasks defaults to false.
        /// </summary>
        void UpdateWorkflowTask(ICentralTaskData taskData, bool refreshTasks = false);

        void SaveSapServer(ICentralServerConfiguration sapServerConfiguration);

        void SaveSapCredentials(ICentralSapCredential sapCredentials);

        void DeleteSapServer(ICentralServerConfiguration sapServerConfiguration);

        void DeleteSapCredentials(ICentralSapCredential sapCredentials);

        /// <summary>
        /// UploadDocument two lines below takes the same list type, so the compiler will not catch
        /// a call to the wrong method.
        /// </summary>
        void UploadDocToEnterprise(List<Document> documents);

        void UploadDocument(List<Document> documents);

        bool ScheduleWorkflowJob(string pstrLibraryId, string pstrUniqueId);

        string GetApplicationURL();

        Dictionary<string, bool> IsProductionServer(string client, string name, string connectionName = "");

        PermissionsSet GetUserPermissions();
        void SetSolutionPermissions(string libId, string solId, string reviewProcess, bool includeLibPermissions = false);
        void SetDefaultPermissions(string solutionType);

        /// <summary>
        /// Returns the same SitePreferences type that ICentralModel exposes through its Preferences
        /// property.
        /// </summary>
        SitePreferences GetUserPreferences();

        void ReviseFile(Document revisedDoc);

        EnterpriseFileUpload SaveDocumentOnCentral(XDocument document, Document uploadDocument);

        EnterpriseFileUpload SaveDocumentOnCentralAfterRun(XDocument document, Document uploadDocument);

        string GetServerTime();

        string GetCentralVersion(Dictionary<string, object> connectionDetails);

        /// <summary>
        /// Takes a single bool and returns nothing, so its effect is visible only through the
        /// handler's state.
        /// </summary>
        void ResetLogin(bool loggedIn);

        /// <summary>
        /// get list of centrally managed features
        /// </summary>
        CentrallyManagedClientEndFeatures SetCentralManagedFeatures();

        string GetSupportingDocURL(string doclibGuid, Document document);

        /// <summary>
        /// Returns the levels as a typed object and also hands back an XElement through the out
        /// parameter. The implementation must assign it before returning; callers need not
        /// initialize it.
        /// </summary>
        DeveloperProficiencyLevelProperties SetProficienyLevels(out XElement DeveloperProfLevelsXDocument);

        /// <summary>
        /// Returns the GUID as a string, while ICentralServerConfiguration.SiteIdentifier is a
        /// Guid, so comparisons need a parse or a string conversion.
        /// </summary>
        string GetSiteGuid();

        string GetUserProfileLink();

        string GetAllTasksLink(string pageUrlKey);

        string GetDocumentPropertiesByKey(string filePath, string key);

        string GetDocumentPropertiesByKey(string filename, string libname, string ContentType);

        bool IsTalberenServerConfigured();

        /// <summary>
        /// Settable here, unlike the read-only property of the same name on ICentralController.
        /// </summary>
        bool CanReviseFromDifferentName { get; set; }

        /// <summary>
        /// Takes no parameters, unlike the controller's GetSapServers and
        /// GetNonProductionSapServers, which accept skipsiteminder.
        /// </summary>
        List<ICentralServerConfiguration> GetSapServers();

        List<ICentralServerConfiguration> GetNonProductionSapServers();

        bool CheckSupportingDocExistence(string filePath);

        XDocument SetSplListRunLaterPrefrence();

        XDocument SetSQLRunLaterPrefrence();

        List<ICentralProcessAndLibrary> GetProcessAndLibraries(string centralSiteURL, string dataFileLib);

        List<IProcessDataCentral> GetProcessHistory(string documentUrl, int procStatus);

        List<ICentralSapCredential> GetUserSapCredentials();

        /// <summary>
        /// connectionName defaults to null, not an empty string.
        /// </summary>
        string GeUserSapCredential(string username, string systemid, string clientid, string connectionName = null);

        List<ISystemRunnerInfo> GetSystemPostUsers(ICentralServerConfiguration sapServer);

        List<ICentralUserInfo> GetReviewerWSWorkFlow(string assignmentId);
        string PublishWebService(IPublishInfo publishInfo);
        bool CheckIfScriptIsAlreadyPublished(string serviceName);

        /// <summary>
        /// Same parameter types as UpdatePropWithoutVersioningWhenFilecheckedOut, so only the
        /// method name selects the behaviour.
        /// </summary>
        bool UpdatePropWithoutVersioning(string fileUrl, Dictionary<string, object> properties);
        string GetCurrentCentralUser();

        List<ICentralUserInfo> GetReviewersList();

        List<ICentralUserInfo> GetReviewersList(string libraryId, string solutionId);
        List<ICentralUserInfo> GetDataFileReviewersList();
        List<ICentralUserInfo> GetJEMDataFileReviewersList();
        List<ICentralUserInfo> GetJEMScriptReviewersList();
        /// <summary>
        /// Same signature as the controller's CheckWorkflowStateOfFile: a file URL in, a bool out.
        /// </summary>
        bool CheckWorkFlowInProgress(string fileurl);

        void AddAutoRunJob(IAutoRunJob objAutoRunSchedule);

        Dictionary<string, object> GetInputFileOnPremiseLink(Dictionary<string, object> inputFileData);

        /// <summary>
        /// Here the first parameter is named FilePath; the other five default to empty strings.
        /// </summary>
        void OpenAttachment(string FilePath, string FileName = "", string FileId = "", string Libid = "", string fileType = "", string DataItemId = "");

        bool UpdatePropWithoutVersioningWhenFilecheckedOut(string fileUrl, Dictionary<string, object> properties);

        /// <summary>
        /// Returns a string-to-string dictionary built from a URL and a credentials dictionary of
        /// the same type.
        /// </summary>
        Dictionary<string, string> AuthenticateUser(string centralUrl, Dictionary<string, string> Creds);

        /// <summary>
        /// Returns object, so callers must cast the result.
        /// </summary>
        object LicenseCheckout(string url, string teamspaceId, Dictionary<string, string> BodyDict);
        bool LicenseCheckIn(Dictionary<string, string> BodyDict);
        bool IsServerFilePath(string filename, string solutionName);
        List<CustomColumnProperties> GetCustomProperties(string libraryId, string solutionId);

        Dictionary<string, object> GetFileByName(string filename, string solutionName, string filetype = "scripts");

        UserSiteLoginDetails UserSiteLoginDetails { get; }
        string AppName { get; }
        Dictionary<string, object> GetFileContent(string fileType, string libID, string solID, string itemID = "");
        /// <summary>
        /// fileID defaults to an empty string and convertFromBase64String to true; itemID has no
        /// default.
        /// </summary>
        Dictionary<string, object> GetFileStream(string fileType, string libID, string solID, string itemID, string fileID = "", bool convertFromBase64String = true);
        string GetVersion(string libraryId, string solutionId);
        bool CheckVersion(string version, string libraryId, string solutionId);
        string GetLibraryTypeExt(string LibraryName);
        string GetOOBSolutionTasks(string SolutionID, string LibId, string filter);
        string GetCustomSolutionTasks(string SolutionID, string LibId, string filter = "");
        IEnumerable<CustomField> GetCustomFields(string SolutionID, string LibId);
        IEnumerable<AppSolutions> GetAllSolutionsWithTasks();
        bool SetDefaultApp(string TeamspaceId);
        /// <summary>
        /// Takes no input and returns nothing; it has no counterpart on ICentralController.
        /// </summary>
        void SyncUnsyncedRecords();
    }
}
