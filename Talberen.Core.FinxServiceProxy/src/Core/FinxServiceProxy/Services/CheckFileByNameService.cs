using System;
using System.Net;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;
using Talberen.Core.FinxServiceProxy.Data.Exceptions;
using Talberen.Core.FinxServiceProxy.Exception;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Services
{
    /// <summary>
    /// CheckFileByNameService class to check whether a file exists on server by name
    /// </summary>
    public class CheckFileByNameService : BaseService
    {
        /// <summary>
        /// Defaults to data files when the constructor gets null or empty; any other value selects
        /// the solution-name check.
        /// </summary>
        private string FileType = "datafiles";

        public CheckFileByNameService(string fileType)
        {
            TalberenLogger.Instance.LogDebug("filetype: "+fileType);
            if ((!String.IsNullOrEmpty(fileType)))
            {
                FileType = fileType;
            }

        }
        #region Public Methods
        //Fomrat and send the request to teamspace by File Name
        public FileExistData GetbyId(string[] id)
        {
            var response = string.Empty;
            // For data files the route takes id[0], then id[2], then id[1], so the caller's array
            // order differs from the URL order; other types use only id[0] and id[1].
            if (FileType == "datafiles")
            {
                response = string.Format(CheckByDataFileNameUrl, id[0], id[2], id[1]);

            }
            else
            {
                response = string.Format(CheckBySolutionNameUrl, id[0], id[1]);
            }
            TalberenLogger.Instance.LogDebug("fileurl: " + response);
            return GetProperties(response);
        }

        /// <summary>
        /// A 404 from the server becomes an empty FileExistData instead of an error; other client
        /// errors and non-client exceptions propagate.
        /// </summary>
        private FileExistData GetProperties(string routeurl)
        {
            FileExistData fileinfo = new FileExistData();
            try
            {
                fileinfo = RequestAs<FileExistData>(RequestType.GET, routeurl);
            }
            catch (FinxClientException exp)
            {
                if (exp.ResponseMessage?.StatusCode == HttpStatusCode.NotFound)
                {
                    fileinfo = new FileExistData();
                }
                else
                {
                    throw;
                }
            }

            return fileinfo;
        }

        #endregion

    }
}
