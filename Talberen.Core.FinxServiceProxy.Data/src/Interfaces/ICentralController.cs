/*
 * Declares the controller's contract: opening, downloading, uploading, saving and revising
 * documents; task, workflow and reviewer lookups; SAP server, credential and SQL connection
 * records; permissions, licensing and login. Many of its methods match ICentralHandler in name and
 * parameter types. Several differ in parameter order, optional parameters or return type, so an
 * implementation that delegates to a handler cannot pass every call through unchanged. Three
 * events notify subscribers. Most file lookups take a library id and a solution id as strings.
 * Many results come back as untyped dictionaries, XDocument or XElement trees, or lists of the
 * interfaces declared alongside.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralController
    {
        /// <summary>
        /// Takes no input and returns a whole XDocument, so callers read the fields from XML rather
        /// than from a typed model.
        /// </summary>
        XDocument GetAuthorizationFields();
        /// <summary>
        /// Read-only through this interface, while CloudAuthenticationType on the next line can
        /// also be assigned.
        /// </summary>
        AuthenticationType AuthType { get; }
        CloudAuthType CloudAuthenticationType { get; set; }
        /// <summary>
        /// Replaced as a whole list through the setter; ICentralModel declares a property with the
        /// same name and type.
        /// </summary>
        List<Document> CentralDocuments { get; set; }

        /// <summary>
        /// Both upload events use the non-generic EventHandler, so subscribers receive only the
        /// sender and an EventArgs and must query any state they need.
        /// </summary>
        event System.EventHandler DocumentUploadCompleteEvent;
        event System.EventHandler DocumentUploadStartedEvent;
        /// <summary>
        /// Unlike the upload events, this one hands each subscriber a string through the generic
        /// EventHandler.
        /// </summary>
        event System.EventHandler<string> ApplicationCloseEvent;

        /// <summary>
        /// Has the same dictionary type that GetDocLibs and GetUpdatedDocLibs return, but the
        /// interface does not tie the property to either call.
        /// </summary>
        Dictionary<string, string> DocLibs { get; set; }

        List<ICentralServerConfiguration> CentralSapServers { get; set; }

        /// <summary>
        /// connectionName defaults to null, whereas most optional strings in these interfaces
        /// default to an empty string, so an implementation that checks only for one of them treats
        /// an omitted name differently. Defaults declared here are the ones compiled into calls
        /// made through an ICentralController reference; defaults on the implementing class apply
        /// only to calls made through the class type.
        /// </summary>
        string GetSapCredentials(string userName, string systemId, string clientId, string connectionName = null);

        /// <summary>
        /// Returns only a success flag; this signature hands no credential back.
        /// </summary>
        bool GetWindowsCredentials(string userName);

        void SaveSapServer(ICentralServerConfiguration sapServerConfiguration);

        void UpdateManagementServiceInstances();

        string LoggedInUser { get; set; }
        string ActualUserName { get; set; }
        string SiteGuid { get; set; }
        string localAppDownloadedpath { get; set; }
        string AppName { get; }
        void SaveSapCredentials(ICentralSapCredential sapCredentials);

        /// <summary>
        /// Only the first argument is required. Each omitted argument arrives as an empty string,
        /// not null. ICentralHandler's version names the first parameter FilePath instead of
        /// SolutionId.
        /// </summary>
        void OpenAttachment(
             string SolutionId,
             string FileName = "",
             string FileId = "",
             string Libid = "",
             string fileType = "",
             string DataItemId = "");

        void DeleteSapServer(ICentralServerConfiguration sapServerConfiguration);

        /// <summary>
        /// ICentralHandler's DeleteSupportingDocs also takes a site URL before these two arguments,
        /// so a delegating implementation must supply one.
        /// </summary>
        bool DeleteSupportingDocs(string dataFileUrl, string[] DeleteFileUrlArray);

        void DeleteSapCredentials(ICentralSapCredential sapCredentials);

        bool CanAttachNewDocument(string centralUrl);

        string SiteURL { get; set; }

        void UnregisterStaticEvent();
        void RegisterStaticEvent();

        /// <summary>
        /// Besides the bool result, the implementation can write back through error, warning and
        /// dataFileVersion. Because these are ref rather than out, each caller must assign all
        /// three first, for example two empty strings and 0.
        /// </summary>
        bool CheckDataFileExists(string filename, string libname, string solutionId, ref string error, ref string warning, ref int dataFileVersion);

        /// <summary>
        /// The third and fourth parameters come in the order ContentType, solutionId, the reverse
        /// of ICentralHandler.CanCommitFile. Both are strings, so swapping them still compiles.
        /// solutionId defaults to an empty string and isSiteAdmin to false.
        /// </summary>
        Dictionary<string, object> CanCommitFile(string filename, string libname, string ContentType, string solutionId = "", bool isSiteAdmin = false);

        /// <summary>
        /// The first parameter is a string-to-object dictionary, not a single URL string; success
        /// is reported only as a bool.
        /// </summary>
        bool Construct(Dictionary<string, object> centralUrl, string centralKey);

        /// <summary>
        /// Generic in its element type: the caller picks T at each call site and the signature
        /// places no constraint on it. reset defaults to false and clientMode to an empty string.
        /// </summary>
        List<T> GetTeamSpaces<T>(string url, bool reset = false, string clientMode = "");

        UserSiteLoginDetails UserSiteLoginDetails { get; }

        List<CustomWFReviewProcess> LastSelectedCustomWFReviewProcesses { get; }

        /// <summary>
        /// dataItemId and filePath are optional here, while ICentralHandler.DownloadFileLocally
        /// requires dataItemId.
        /// </summary>
        string DownloadFileLocally(string libraryId, string solutionId, string dataItemId = "", string filePath = "");

        string SaveFileLocally(string fileContent, string filePath);

        /// <summary>
        /// The returned ICentralTaskCollection pairs a list of ICentralTaskData with a
        /// NextQueryString.
        /// </summary>
        ICentralTaskCollection GetCurrentUserTasks(EnterprisePagination objPagination);

        List<ICentralTaskLibraryCollection> GetCurrentTabCollection(string centralURL, string userName, List<string> contentType);

        /// <summary>
        /// Columns come before pagination here, while ICentralHandler.GetTaskCollectionForTaskLib
        /// takes pagination first. The types differ, so the compiler rejects a swapped call.
        /// </summary>
        CentralDataCollection GetTaskCollectionPerTaskLibrary(string taskLibraryName, List<string> columnCollection, EnterprisePagination objPagination);

        UserCentralDefaults GetDefaultPath(string productKey);

        /// <summary>
        /// dataItemId defaults to an empty string here but is required in
        /// ICentralHandler.GetFileProperties.
        /// </summary>
        Dictionary<string, object> GetFileProperties(string libraryId, string solutionId, string dataItemId = "");

        Dictionary<string, object> GetDataDictionary(string DDName, bool DownloadFileLocally = false);

        Dictionary<string, object> GetItemWorkflow(string filePath, string fileGuid, Dictionary<string, object> fileContent);

        /// <summary>
        /// statusFilter is an array of strings and has no default, so every caller must pass an
        /// array or null.
        /// </summary>
        List<XElement> GetLiveSearchFiles(string searchText, string listURL, EnterprisePagination enterprisePagination, string[] statusFilter);

        /// <summary>
        /// The two GetFiles overloads differ by argument type. A URL with optional pagination and
        /// solution id yields XML elements. A list of ids plus a main library id yields plain
        /// strings. Passing null for objPagination is the same as omitting it.
        /// </summary>
        List<XElement> GetFiles(string centralUrl, EnterprisePagination objPagination = null, string solutionID = "");

        List<string> GetFiles(List<string> fileIds, string mainLibID);

        ICentralTaskData GetLatestTaskByFileUrl(string fileURL);

        ICentralTaskData SetTaskFromFileURL(string fileURL);

        /// <summary>
        /// Callers who name the last argument must spell it conenctionName as declared here;
        /// ICentralHandler.GetPolicies spells it connectionName.
        /// </summary>
        XDocument GetPoliciesOfUser(string productKey, string systemID, string client, string conenctionName = "");
        List<ICentralUserInfo> GetReviewersList();

        /// <summary>
        /// Overloads the parameterless GetReviewersList, narrowing the request by a library id and
        /// a solution id.
        /// </summary>
        List<ICentralUserInfo> GetReviewersList(string libraryId, string solutionId);
        List<ICentralUserInfo> GetDataFileReviewersList();
        List<ICentralUserInfo> GetJEReviewersList();
        List<ICentralUserInfo> GetJEDataFileReviewersList();
        /// <summary>
        /// UploadDocToEnterprise below has the same signature, so the compiler will not flag a call
        /// to the wrong one.
        /// </summary>
        void UploadDocument(List<Document> documents);

        bool UpdatePropWithoutVersioningWhenFilecheckedOut(string fileName, Dictionary<string, object> properties);

        string GetServerRelativeUrlFromLib(string folderUrl);

        XDocument GetSystemUsageDetail();

        List<string> GetSystemUsageLevels();

        ICentralTaskData GetTaskByFileUrl(string fileURL);

        string GetWorkFlowHistoryLink(string strFileName);

        bool IsFileOfCurrentSite(string filename);

        /// <summary>
        /// Returns nothing, while ICentralHandler.Login with the same parameter returns a string.
        /// </summary>
        void Login(Dictionary<string, object> connectionDetails);

        void SaveDefaultPaths(string productKey, UserCentralDefaults centralDefaults);

        /// <summary>
        /// assignmentID is a long while taskID and taskType are ints, so only the assignment id can
        /// exceed Int32.MaxValue.
        /// </summary>
        ICentralTaskData GetUserTabTasksByTaskID(int taskID, int taskType, long assignmentID, string taskLibraryName);

        /// <summary>
        /// refreshTask defaults to false, so a call that omits it passes false.
        /// </summary>
        void UpdateWorkflowTask(ICentralTaskData taskData, bool refreshTask = false);

        void UploadDocToEnterprise(List<Document> documents);

        List<ICentralDocumentLibrary> GetDocumentLibraries();

        List<ICentralDocumentLibrary> GetDocumentLibrariesForSubmit();

        string GetApplicationURL();

        /// <summary>
        /// Returns a string-to-bool dictionary rather than a single flag, so callers must look up
        /// the entry they need.
        /// </summary>
        Dictionary<string, bool> IsProductionServer(string client, string name, string connectionName = "");

        /// <summary>
        /// Typed as object, so callers must cast it to the type the implementation returns.
        /// </summary>
        object CentralIdentity { get; }

        List<DataReviewProcess> GetDataReviewProcess();

        /// <summary>
        /// The list is an ObservableCollection, so any change the implementation makes to it raises
        /// CollectionChanged for subscribers such as bound views.
        /// </summary>
        CustomWFReviewProcess AddCustomWorkflowProcessInProcessList(ObservableCollection<DataReviewProcess> processList, CustomWFReviewProcess selectedCustomWFProcess);

        bool IsDocumentLibraryContainsCustomWorkflow(string libraryId);

        bool CheckWorkflowStateOfFile(string fileurl);

        void ReviseFile(Document ReviseDoc);

        /// <summary>
        /// This method and the after-run form share one signature and both return
        /// EnterpriseFileUpload; ICentralModel's methods with the same names return nothing.
        /// </summary>
        EnterpriseFileUpload SaveDocumentOnCentral(XDocument document, Document uploadDocument);

        EnterpriseFileUpload SaveDocumentOnCentralAfterRun(XDocument document, Document uploadDocument);

        string GetServerTime();

        string GetUserProfileLink();

        string GetAllTasksLink(string pageUrlKey);

        /// <summary>
        /// Takes the same string-to-object dictionary type as Login.
        /// </summary>
        string GetCentralVersion(Dictionary<string, object> connectionDetails);
        string GetSupportingDocURL(string doclibGuid, Document document);

        bool IsServerExists(string serverName, string client);

        /// <summary>
        /// The two GetDocumentPropertiesByKey overloads differ only by arity: a path and a key, or
        /// a filename, library name and content type. The two VerifyTemplateVersion overloads
        /// follow the same split.
        /// </summary>
        string GetDocumentPropertiesByKey(string filePath, string key);

        string GetDocumentPropertiesByKey(string filename, string libname, string ContentType);

        bool VerifyTemplateVersion(string strVersion, string strPath);

        bool VerifyTemplateVersion(string strVersion, string filename, string libname, string ContentType);

        bool IsTalberenServerConfigured();

        /// <summary>
        /// Read-only here, while ICentralHandler declares the same property with a setter.
        /// </summary>
        bool CanReviseFromDifferentName { get; }

        Dictionary<string, string> GetUpdatedDocLibs();

        /// <summary>
        /// skipsiteminder defaults to true. The handler's GetUserSapCredentials, GetSapServers and
        /// GetNonProductionSapServers take no parameter, so this flag has no counterpart there.
        /// </summary>
        List<ICentralSapCredential> GetUserSapCredentials(bool skipsiteminder = true);

        List<ICentralServerConfiguration> GetSapServers(bool skipsiteminder = true);

        List<SqlDatabaseConnection> GetSqlServers();

        List<ICentralServerConfiguration> GetNonProductionSapServers(bool skipsiteminder = true);

        /// <summary>
        /// Takes no input and returns an XDocument, as SetSQLRunLaterPrefrence does.
        /// </summary>
        XDocument SetSplListRunLaterPrefrence();

        XDocument SetSQLRunLaterPrefrence();

        void AddAutoRunJob(IAutoRunJob objAutoRunJob);

        List<ICentralProcessAndLibrary> GetProcessAndLibraries(string centralSiteURL, string dataFileLib);

        /// <summary>
        /// Takes an int status alongside the URL; ICentralHandler also has a single-string
        /// GetProcessHistory that returns a string.
        /// </summary>
        List<IProcessDataCentral> GetProcessHistory(string documentUrl, int procStatus);
        List<ISystemRunnerInfo> GetSystemPostUsers(ICentralServerConfiguration sapServer);
        List<ICentralUserInfo> GetReviewerWSWorkFlow(string assignmentId);
        Dictionary<string, string> GetDocLibs();
        string PublishWebService(IPublishInfo publishInfo);
        bool CheckIfScriptIsAlreadyPublished(string serviceName);
        bool UpdatePropWithoutVersioning(string url, Dictionary<string, object> properties);
        string GetCurrentCentralUser();
        bool ScheduleWorkflowJob(string pstrLibraryId, string pstrUniqueId);
        Dictionary<string, object> GetInputFileOnPremiseLink(Dictionary<string, object> inputFileData);
        Dictionary<string, string> AuthenticateUser(string url, Dictionary<string, string> conn);

        /// <summary>
        /// Returns object, so callers must cast the result. LicenseCheckIn takes a dictionary and
        /// returns only a bool.
        /// </summary>
        object LicenseCheckout(string url, string teamspaceId, Dictionary<string, string> BodyDict);
        bool LicenseCheckIn(Dictionary<string, string> licenseDict);
        bool IsServerFilePath(string filename, string solutionName);

        List<CustomColumnProperties> GetCustomProperties(string libraryId, string solutionId);

        /// <summary>
        /// When filetype is omitted, the call passes the literal "scripts".
        /// </summary>
        Dictionary<string, object> GetFileByName(string filename, string solutionName, string filetype = "scripts");

        string GetVersion(string libraryId, string solutionId);
        bool CheckVersion(string version, string libraryId, string solutionId);
        void SetSolutionPermissions(string libId, string solId, string reviewProcess, bool includeLibPermissions = false);
        void SetDefaultPermissions(string solutionType);
        /// <summary>
        /// itemID is optional in GetFileContent but required in GetFileStream, where
        /// convertFromBase64String defaults to true and fileID to an empty string.
        /// </summary>
        Dictionary<string, object> GetFileContent(string fileType, string libID, string solID, string itemID = "");
        Dictionary<string, object> GetFileStream(string fileType, string libID, string solID, string itemID, string fileID = "", bool convertFromBase64String = true);
        string GetLibraryTypeExt(string LibraryName);
        /// <summary>
        /// filter is required for GetOOBSolutionTasks but optional, defaulting to empty, for
        /// GetCustomSolutionTasks.
        /// </summary>
        string GetOOBSolutionTasks(string SolutionID, string LibId, string filter);
        string GetCustomSolutionTasks(string SolutionID, string LibId, string filter = "");
        /// <summary>
        /// Returns IEnumerable rather than List, so callers get no count or index access without
        /// materializing the sequence.
        /// </summary>
        IEnumerable<CustomField> GetCustomFields(string SolutionID, string LibId);
        IEnumerable<AppSolutions> GetAllSolutionsWithTasks();
        bool SetDefaultApp(string TeamspaceId);
    }
}
