/*
 * Declares the model's contract for document and task work. It holds the current documents and
 * multi-script files, opens, submits and revises documents, and runs a pre-run check. It also
 * looks up reviewers and review processes, checks granted actions and permissions, and queries
 * tasks by tab or by id. Several members share parameter types with handler and controller
 * methods, such as GetUserTasksByTaskID and the tab collection calls. SaveDocumentOnCentral and
 * its after-run form return nothing here, rather than an upload result.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.CommonData;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.SapDownload;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralModel
    {
        List<Document> CentralDocuments { get; set; }
        List<MultiScriptStructure> MultiScriptFiles { get; set; }

        string SolutionName { get; set; }
        string LibraryName { get; set; }

        List<string> GetContentFilters();

        List<string> GetDataFileContentFilters();

        ICentralTaskCollection GetCurrentUserTask(EnterprisePagination objPagination);

        string GetExtensions();

        /// <summary>
        /// OpenDocuments is overloaded: the dictionary form returns nothing, while the path form
        /// returns a bool.
        /// </summary>
        void OpenDocuments(Dictionary<string, object> contentObject);

        bool OpenDocuments(string filePath);

        /// <summary>
        /// should be return object for pre run errors
        /// </summary>
        XDocument PreRunCheck(Document scriptDocument, XDocument actionData, object scriptData);

        /// <summary>
        /// Submit and ReviseDoc each take a list of documents and report a single bool for the
        /// whole list.
        /// </summary>
        bool Submit(List<Document> submitInfoDoc);

        bool ReviseDoc(List<Document> revisedInfoDoc);

        bool ScheduleWorkflowJob(string pstrLibraryId, string pstrUniqueId);

        bool OpenDataDocument(string filePath);

        void OpenDataFileDocument(Dictionary<string, object> fileproperties);

        InputFileDocument GetScriptInputFiles(string fileName);

        void SaveDocumentOnCentral(XDocument options, Document document);

        void SaveDocumentOnCentralAfterRun(XDocument options, Document document);

        string CopyDataFileForPublishingScript(string currentFileName);

        void DeleteTempFolderFiles();

        /// <summary>
        /// Get reviewer list of JEM TA Docs
        /// </summary>

        List<ICentralUserInfo> GetReviewerList();

        List<ICentralUserInfo> GetReviewerList(string LibraryId, string SolutionId);
        List<ICentralUserInfo> GetDataFileReviewerList();
        /// <summary>
        /// Overloads the parameterless GetDataFileReviewerList with a library id and a solution id.
        /// </summary>
        List<ICentralUserInfo> GetDataFileReviewerList(string libraryId, string solutionId);
        List<ICentralUserInfo> GetWFTaskDataFileReviewerList(string siteUrl, string taskId);

        List<DataReviewProcess> GetDataReviewProcesses(string destinationType);

        /// <summary>
        /// licensedProducts is a dictionary of dictionaries whose innermost values are untyped
        /// Hashtables; isvalidationOnRun defaults to false.
        /// </summary>
        bool GetGrantedActiononDocument(DocumentType doctype, ActionOnFile actionOnFile, Dictionary<string, Dictionary<string, Hashtable>> licensedProducts, bool isvalidationOnRun = false);

        bool IsTalberenServerDefined();

        SitePreferences Preferences { get; set; }

        /// <summary>
        /// Read-only, while Preferences above can be replaced by callers.
        /// </summary>
        UserPermissions Permissions { get; }

        bool IsRunnerRole();

        List<ICentralTaskLibraryCollection> GetCurrentTabCollection(string url, string userName, List<string> contentTypes);

        CentralDataCollection GetCurrentTasksFromTab(string taskLibraryName, List<string> columnCollection, EnterprisePagination objPagination);

        ICentralTaskData GetUserTasksByTaskID(int taskID, int taskType, long assignmentID, string taskLibraryName);
    }
}
