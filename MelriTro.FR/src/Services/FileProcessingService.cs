/*
 * Routes metadata updates for stored files to either the script service or the data-file service
 * according to a type, and returns that service's response unchanged. UpdateFileMetadata reads the
 * type from the metadata dictionary, while UpdateTaskDataFileMetadata takes it as a LibraryType
 * argument. When no case matches, neither service is called and the newly constructed response is
 * returned as is.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using MelriTro.DAL;
using MelriTro.SharedInfra.IServices;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;

namespace MelriTro.FR.Services
{
    public class FileProcessingService : IFileProcessingService
    {
        private readonly ILogger<FileProcessingService> Logger;
        private readonly INewDataItemService iDataFileService = null;
        private readonly MelriTro.SharedInfra.IServices.FR.ISolutionService iScriptFileService = null;
        private readonly FinxContext finxContext = null;

        public FileProcessingService(INewDataItemService iDataFileService,
            FinxContext finxContext,
            ILogger<FileProcessingService> Logger,
            MelriTro.SharedInfra.IServices.FR.ISolutionService iScriptFileService)
        {
            this.iDataFileService = iDataFileService;
            this.iScriptFileService = iScriptFileService;
            this.finxContext = finxContext;
            this.Logger = Logger;
        }

        /// <summary>
        /// The "FileType" key is required: the Dictionary indexer throws KeyNotFoundException when
        /// it is missing. String switch matching is case-sensitive, so "script" or "datafile" fall
        /// to the default branch. The whole dictionary, FileType entry included, is passed to the
        /// chosen service.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateFileMetadata(Guid StoreId, Guid DataFileID, Dictionary<string, string> metaData)
        {
            Logger.LogDebug("Entering UpdateDataFileMetadata");
            var serviceResponse = new ServiceResponse<bool>();

            string type = metaData["FileType"];
            switch (type)
            {
                case "Script":
                    serviceResponse = await this.iScriptFileService.UpdateScriptFileMetadata(StoreId, DataFileID, metaData);
                    break;
                case "DataFile":
                    serviceResponse = await this.iDataFileService.UpdateDataFileMetadata(StoreId, DataFileID, metaData, true);
                    break;
                default:
                    break;
            }

            Logger.LogDebug("Exiting UpdateDataFileMetadata");
            return serviceResponse;
        }

        public async Task<ServiceResponse<bool>> UpdateTaskDataFileMetadata(Guid StoreId, Guid FileId, LibraryType FileType, Dictionary<string, string> metaData)
        {
            Logger.LogDebug("Entering UpdateDataFileMetadata");
            var serviceResponse = new ServiceResponse<bool>();

            // OneClickTask and AutomationScriptTask both use the script service's task update, and
            // DataFileTask uses the data-file service. Any other LibraryType value calls nothing
            // and gets the default response.
            switch (FileType)
            {
                case LibraryType.OneClickTask:
                case LibraryType.AutomationScriptTask:
                    serviceResponse = await this.iScriptFileService.UpdateTaskScriptMetadata(StoreId, FileId, metaData);
                    break;
                case LibraryType.DataFileTask:
                    serviceResponse = await this.iDataFileService.UpdateTaskDataFileMetadata(StoreId, FileId, metaData, true);
                    break;
                default:
                    break;

            }

            Logger.LogDebug("Exiting UpdateDataFileMetadata");
            return serviceResponse;
        }
    }
}
