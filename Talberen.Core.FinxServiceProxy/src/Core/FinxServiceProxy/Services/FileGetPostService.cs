/*
 * Reads and writes solution files, data files and data dictionaries on the server through
 * BaseService's Request and RequestAs. Read methods map a file type or name to a route template
 * and return the response body as a string. Update and Post send a JSON string as POST content and
 * turn a non-success status into a System.Exception whose message is the reason phrase; Post also
 * picks its route from which identifiers are supplied and, for client errors carrying a body,
 * rethrows the first server error message. The two existence checks send HEAD requests and answer
 * true only on 204 No Content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Newtonsoft.Json;

namespace Talberen.Core.FinxServiceProxy.Services
{
    /// <summary>
    /// Service to post file to Finx
    /// </summary>
    public class FileGetPostService : BaseService
    {
        /// <summary>
        /// GetbyId file for file by ID.
        /// </summary>
        /// <param name="fileType"></param>
        /// <param name="libID"></param>
        /// <param name="solID"></param>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public virtual string GetbyId(string fileType, string libID, string solID, string itemID = "")
        {
            TalberenLogger.Instance.LogInformation("Start GetFile");
            string file = string.Empty;
            string url = string.Empty;
            // ToLower makes the match case-insensitive, and a null fileType throws
            // NullReferenceException; an unmatched type leaves url empty but the GET is still
            // sent, and itemID is read only for datafiles.
            switch (fileType.ToLower())
            {
                case "scripts":
                    url = string.Format(TeamspaceSolutionurl, libID, solID);
                    break;
                case "datatemplates":
                    url = string.Format(TeamspaceSolutionTemplateUrl, libID, solID);
                    break;
                case "referencedataquerysol":
                    url = string.Format(TeamspaceSolutionurlForReference, libID, solID);
                    break;
                case "datafiles":
                    url = string.Format(GetDataFileURL, libID, solID, itemID);
                    break;
            }
            file = RequestAs<string>(RequestType.GET, url);
            TalberenLogger.Instance.LogInformation("Complete GetFile");
            return file;
        }


        /// <summary>
        /// Gets data dictionary
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetDD(string fileName)
        {
            TalberenLogger.Instance.LogInformation("Start GetDDAsync");
            string file = string.Empty;
            // fileName goes into the query string exactly as given, without URL encoding.
            string dataDictionaryUrl = Talberen.Core.FinxServiceProxy.UtilityFunctions.CombineUrl(TeamspaceFrurl, "DataDictionary?Filename=" + fileName);
            TalberenLogger.Instance.LogDebug("routeurl : " + dataDictionaryUrl);
            file = RequestAs<string>(RequestType.GET, dataDictionaryUrl);
            TalberenLogger.Instance.LogInformation("Complete GetDDAsync");
            return file;
        }


        /// <summary>
        /// Update json document on Finx
        /// </summary>
        /// <param name="json"></param>
        /// <param name="libraryId"></param>
        /// <param name="solutionId"></param>
        /// <param name="dataFileId"></param>
        public void Update(string json, string libraryId, string solutionId, string dataFileId)
        {
            TalberenLogger.Instance.LogInformation("Start Put File");
            string url = string.Empty;
            Dictionary<OptionKeys, string> options = new Dictionary<OptionKeys, string>();

            // The body and its content type travel to Request in this options dictionary; Post
            // builds the same pair.
            options.Add(OptionKeys.Content, json);
            options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());

            url = string.Format(DataFileUpdateUrl, libraryId, solutionId, dataFileId);
            var httpResponse = Request(RequestType.POST, url, options, true);

            TalberenLogger.Instance.LogDebug("httpResponse.IsSuccessStatusCode : " + httpResponse.IsSuccessStatusCode);
            // A failed status becomes an exception whose message and inner message are both the
            // reason phrase.
            if(!httpResponse.IsSuccessStatusCode)
            {
                throw new System.Exception(httpResponse.ReasonPhrase, new System.Exception(httpResponse.ReasonPhrase.ToString()));
            }

            TalberenLogger.Instance.LogInformation("Complete Put File");
        }


        /// <summary>
        /// Post json document to Finx
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="libraryId"></param>
        /// <param name="solutionId"></param>
        /// <param name="dataFileId"></param>
        public async Task Post(string jsonString, string libraryId, string solutionId = "", string dataFileId = "", bool isRevisedDoc = false, bool isVersioningRequired=false)
        {
            TalberenLogger.Instance.LogInformation("Start Post File");
            string routeUrl = string.Empty;
            Dictionary<OptionKeys, string> options = new Dictionary<OptionKeys, string>();

            options.Add(OptionKeys.Content, jsonString);
            options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
            var httpResponse = new HttpResponseMessage();
            // Route choice runs in order: a revised document always uses ReviseDataTemplateUrl;
            // otherwise a dataFileId means resubmit, a solutionId means submit, no identifiers at
            // all means the data dictionary, and a libraryId alone falls through to FileSubmitUrl.
            // For example, Post(json, "L1") formats FileSubmitUrl with L1.
            if (isRevisedDoc)
            {
                routeUrl = string.Format(ReviseDataTemplateUrl, libraryId, solutionId);
            }
            else if (!string.IsNullOrEmpty(dataFileId))
            {
                routeUrl = string.Format(DataFileResubmitUrl, libraryId, solutionId, dataFileId);
            }
            else if (!string.IsNullOrEmpty(solutionId) && string.IsNullOrEmpty(dataFileId))
            {
                routeUrl = string.Format(DataFileSubmitUrl, libraryId, solutionId);
            }
            else if ((string.IsNullOrEmpty(solutionId)) && (string.IsNullOrEmpty(libraryId)) && (string.IsNullOrEmpty(dataFileId)))
            {
                // DataDictionaryUrl is used unformatted because no identifier is available to fill
                // it.
                routeUrl = DataDictionaryUrl;
            }
            else
            {
                routeUrl = string.Format(FileSubmitUrl, libraryId);
            }
            try
            {
                // Versioning changes the route only when isVersioningRequired is set, isRevisedDoc
                // is not, and no dataFileId is given; then /update is appended, so Post(json,
                // "L1", "S1", isVersioningRequired: true) posts to the formatted DataFileSubmitUrl
                // plus /update.
                if (!isVersioningRequired || isRevisedDoc)
                {
                    httpResponse = Request(RequestType.POST, routeUrl, options, true);

                }
                else
                {
                    if (!string.IsNullOrEmpty(dataFileId))
                    {
                        httpResponse = Request(RequestType.POST, routeUrl, options, true);
                    }
                    else
                    {
                        httpResponse = Request(RequestType.POST, routeUrl + "/update", options, true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Anything other than a FinxClientException with a response message is rethrown
                // unchanged.
                var clientException = ex as Talberen.Core.FinxServiceProxy.Exception.FinxClientException;
                if (clientException?.ResponseMessage == null)
                {
                    throw;
                }
                // Result blocks until the error body has been read.
                var Content = clientException.ResponseMessage.Content.ReadAsStringAsync().Result;
                TalberenLogger.Instance.LogError("Exception in posting file " + Content);
                // The body is read as a JSON array of ExceptionModel; a body that is not such an
                // array makes JsonConvert throw from inside this catch, and a null or empty result
                // rethrows the original exception.
                var exceptionList = JsonConvert.DeserializeObject<List<ExceptionModel>>(Content);
                var errorMessage = exceptionList?.FirstOrDefault();
                if (errorMessage == null)
                {
                    throw;
                }
                // Only the first server error is kept, as both message and inner message.
                throw new System.Exception(errorMessage.Message, new System.Exception(errorMessage.Message));
            }

            TalberenLogger.Instance.LogDebug("httpResponse.IsSuccessStatusCode : " + httpResponse.IsSuccessStatusCode.ToString());
            // Reached only when Request returned a response instead of throwing, so a failed
            // status is checked here as well.
            if (!httpResponse.IsSuccessStatusCode)
            {
                throw new System.Exception(httpResponse.ReasonPhrase, new System.Exception(httpResponse.ReasonPhrase.ToString()));
            }
            TalberenLogger.Instance.LogInformation("Complete Post File");
        }

        /// <summary>
        /// Check for existence of file
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool CheckFileExistOnServer(string[] id)
        {
            TalberenLogger.Instance.LogInformation("Start CheckFileExistOnServer");
            // id[0] is the library and id[1] the supporting document name, placed in the query
            // unencoded.
            string url = Talberen.Core.FinxServiceProxy.UtilityFunctions.CombineUrl(TeamspaceFrurl, $"libraries/{id[0]}/supportingfiles?supportingDocumentName={id[1]}");
            HttpResponseMessage response = Request(RequestType.HEAD, url, null, true);
            // Only 204 No Content counts as present; 200 OK or any other success code returns
            // false, as does a non-success response.
            if (response.IsSuccessStatusCode)
            {
                if (response.StatusCode.Equals(HttpStatusCode.NoContent))
                {
                    TalberenLogger.Instance.LogInformation("Complete GetFileblobByName");
                    return true;
                }
            }
            TalberenLogger.Instance.LogInformation("Complete GetFileblobByName");
            return false;
        }



        /// <summary>
        ///  Check for existence of solution name on server
        /// </summary>  
        ///  <param name="libraryId"></param> 
        /// <param name="fileName"></param> 
        /// <returns></returns>
        public bool CheckSoltuionNameOnServer(string libraryId, string fileName)
        {
            TalberenLogger.Instance.LogInformation("Start CheckFileExistOnServer");
            // libraryId fills {0} and fileName {1} of CheckBySolutionNameUrl before the result is
            // joined onto TeamspaceFrurl.
            string url = Talberen.Core.FinxServiceProxy.UtilityFunctions.CombineUrl(TeamspaceFrurl, string.Format(CheckBySolutionNameUrl, libraryId, fileName));

            HttpResponseMessage response = Request(RequestType.HEAD, url, null, true);
            // Same rule as CheckFileExistOnServer: only 204 means the solution name exists.
            if (response.IsSuccessStatusCode)
            {
                if (response.StatusCode.Equals(HttpStatusCode.NoContent))
                {
                    TalberenLogger.Instance.LogInformation("Complete GetFileblobByName");
                    return true;
                }
            }
            TalberenLogger.Instance.LogInformation("Complete GetFileblobByName");
            return false;
        }


        /// <summary>
        /// Gets file by name
        /// </summary>
        /// <param name="fileDetails"></param>
        /// <returns></returns>
        public string GetbyName(Dictionary<string, string> fileDetails)
        {
            TalberenLogger.Instance.LogInformation("Start GetFileblobByName");
            string fileblob = string.Empty;
            string libraryName = string.Empty;
            string fileType = string.Empty;
            string fileName = string.Empty;
            // All three keys must be present, spelled as ServiceConstants.LibraryName, FileType
            // and FileName; if any is missing no request is made and string.Empty is returned.
            // FileType is required but not used in the URL.
            if (fileDetails.TryGetValue("LibraryName", out libraryName) &&
                fileDetails.TryGetValue("FileType", out fileType) &&
                fileDetails.TryGetValue("FileName", out fileName))
            {
                string url = string.Format(GetFileByNameUrl, libraryName, fileName);
                fileblob = RequestAs<string>(RequestType.GET, url);
            }
            TalberenLogger.Instance.LogInformation("Complete GetFileblobByName");
            return fileblob;
        }



    }
}
