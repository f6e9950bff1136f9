/*
 * Declares an asynchronous contract to read the FileProperties of one file, identified by store
 * id, library type and file id, and to save changes to them.
 */
using System;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models.UG;

namespace MelriTro.SharedInfra.IServices.FR
{
    public interface IFilePropertiesService
    {
        Task<FileProperties> GetFileProperties(FinxContext finxContext, Guid StoreId, LibraryType libraryType, Guid FileId);
        Task<bool> Update(FileProperties fileProperties, FinxContext finxContext);
    }
}
