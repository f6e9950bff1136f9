/*
 * Declares async updates of file metadata given as string key-value pairs. One targets a data file
 * in a store, and the other targets a task file whose LibraryType the caller states.
 */
#region
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Constant;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IFileProcessingService
    {
        Task<ServiceResponse<bool>> UpdateFileMetadata(Guid StoreId, Guid DataFileID, Dictionary<string, string> metaData);

        Task<ServiceResponse<bool>> UpdateTaskDataFileMetadata(Guid StoreId, Guid FileId, LibraryType FileType, Dictionary<string, string> metaData);
    }
}
