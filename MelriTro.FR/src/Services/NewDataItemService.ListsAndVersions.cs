using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.Extensions.Logging;
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : SharedInfra.IServices.INewDataItemService
    {
        /// <summary>
        /// Latest data items of the solution the logged-in user has access to, for OData queries.
        /// </summary>
        public ServiceResponse<IQueryable<DataFileListItem>> GetSolutionDataItemsAsync(FinxContext finxContext, Guid LibraryId, Guid SoluionId)
        {
            // The query stays deferred, so OData options the caller applies are translated
            // together with the access filter and the IsLatest condition.
            var items = AccessibleDataItems(finxContext, LibraryId, SoluionId, x => x.IsLatest).ProjectTo<DataFileListItem>(FRMap.mapper.ConfigurationProvider);
            return new ServiceResponse<IQueryable<DataFileListItem>> { ResponseStatus = ResponseStatus.Success, Result = items };
        }

        /// <summary>
        /// Details of the latest version of a data item, without its file content.
        /// </summary>
        public async Task<ServiceResponse<object>> GetDataFileWithoutBlobByIdAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ItemId)
        {
            // Null when the item has no latest row this user can access, which is reported the
            // same way as an item that does not exist.
            var item = await AccessibleDataItems(finxContext, LibraryId, SolutionId, x => x.DataFileID == ItemId && x.IsLatest).ProjectTo<DataFileListItem>(FRMap.mapper.ConfigurationProvider).FirstOrDefaultAsync();
            var response = new ServiceResponse<object> { ResponseStatus = ResponseStatus.Success, Result = item };
            if (item == null)
                response.AddError("DataFile_NOT_FOUND", string.Format("DataFile with TeamSpace: {0}, SolutionId: {1}, DataFileId: {2} doesn't exist", finxContext.TeamspaceId, SolutionId, ItemId)).ResponseStatus = ResponseStatus.RecordNotFound;
            return response;
        }

        /// <summary>
        /// Every version of a data item, newest first.
        /// </summary>
        public async Task<ServiceResponse<object>> GetVersionhistory(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ItemId)
        {
            // An unknown or inaccessible item gives an empty list with Success, not a not-found
            // error.
            var versions = await AccessibleDataItems(finxContext, LibraryId, SolutionId, x => x.DataFileID == ItemId).OrderByDescending(x => x.Version).ProjectTo<DataFileListItem>(FRMap.mapper.ConfigurationProvider).ToListAsync();
            return new ServiceResponse<object> { ResponseStatus = ResponseStatus.Success, Result = versions };
        }

        /// <summary>
        /// Every active version of a data item with its supporting documents (no user filter).
        /// </summary>
        public ServiceResponse<IQueryable<DataFileListItemWithSupporitngDocsDetails>> GetDataFileAllVersions(FinxContext finxContext, Guid SolutionId, Guid DataItemId)
        {
            // Unlike AccessibleDataItems, this applies no user or library filter and keeps every
            // version, not only the latest.
            var versions = fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == SolutionId && x.DataFileID == DataItemId && x.State == (int)DAL.Entities.Constants.State.Active)
                .ProjectTo<DataFileListItemWithSupporitngDocsDetails>(FRMap.mapper.ConfigurationProvider);
            return new ServiceResponse<IQueryable<DataFileListItemWithSupporitngDocsDetails>> { ResponseStatus = ResponseStatus.Success, Result = versions };
        }

        /// <summary>
        /// Limits rows to the caller's tenant, teamspace and user, and to active rows of the given
        /// library and solution. The caller's condition is added with Where, so it can narrow that
        /// scope but never widen it.
        /// </summary>
        private IQueryable<FR_FileInfo_DataItemDetailsView> AccessibleDataItems(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Expression<Func<FR_FileInfo_DataItemDetailsView, bool>> condition)
        {
            return fileInfoDataFileRepository.GetByAccess(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptStoreId == LibraryId
                && x.StoreId == SolutionId && x.UserId == finxContext.LoggedInUserId && x.State == (int)DAL.Entities.Constants.State.Active).Where(condition);
        }
    }
}
