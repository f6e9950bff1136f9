/*
 * Downloads a single file from the server as a ScriptFileBlob. GetbyId builds a libraries path
 * under TeamspaceFrurl from an id array, while Get chooses a route template by file type and fills
 * it with library, solution and file identifiers. Neither method catches exceptions, so request
 * failures reach the caller.
 */
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Services
{
    /// <summary>
    /// The class to receive file blob
    /// </summary>
    public class FileBlobReceiver : BaseService
    {
        public ScriptFileBlob GetbyId(string []id)
        {
            TalberenLogger.Instance.LogInformation("Start GetFileblob");
            ScriptFileBlob fileblob = null;
            // The array order is library, file, solution: {"L","F","S"} gives libraries/L/S/F, and
            // fewer than three elements throws IndexOutOfRangeException.
            var requestUrl = Talberen.Core.FinxServiceProxy.UtilityFunctions.CombineUrl(TeamspaceFrurl, $"libraries/{id[0]}/{id[2]}/{id[1]}");
            fileblob = RequestAs<ScriptFileBlob>(RequestType.GET, requestUrl);
            TalberenLogger.Instance.LogInformation("Complete GetFileblob");
            return fileblob;
        }


        public ScriptFileBlob Get(string libraryID,string solutionID, string fileID, string fileType = "script", string DataItemId="" )
        {
            TalberenLogger.Instance.LogInformation("Start GetFileblob");
            ScriptFileBlob fileblob = null;
            string requestUrl = string.Empty;
            // Matching is case-sensitive, and a type outside these cases leaves requestUrl empty
            // yet still sends the GET.
            switch (fileType)
            {
                case "script":
                case "scripts":
                    requestUrl = string.Format(GetScriptFileUrl, libraryID, solutionID, fileID);
                    break;
                case "InputFiles":
                    requestUrl = string.Format(GetInputFileUrl, libraryID, solutionID, fileID);
                    break;
                case "datafiles":
                    requestUrl = string.Format(GetDataFileURL, libraryID, solutionID, fileID);
                    break;
                case "supportingfiles":
                    // A DataItemId selects the item-scoped template, with DataItemId as {2} and
                    // fileID as {3}.
                    if (string.IsNullOrEmpty(DataItemId))
                    {
                        requestUrl = string.Format(GetSuppurdingDocUrl, libraryID, solutionID, fileID);
                    }
                    else
                    {
                        requestUrl = string.Format(GetSupportingDocForDataItemUrl, libraryID, solutionID, DataItemId, fileID);
                    }
                    break;
            }
            fileblob = RequestAs<ScriptFileBlob>(RequestType.GET, requestUrl);
            TalberenLogger.Instance.LogInformation("Complete GetFileblob");
            return fileblob;
        }
    }
}
