/*
 * Repository contract for data file info. It adds cascading delete, a locked fetch, queries
 * filtered by user, mask and store, and a projection lookup by id. It also covers supporting
 * document retrieval, delete validation and marking files for deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Threading.Tasks;
using MelriTro.DAL;

namespace MelriTro.DAL {
    public interface IFileInfoDataFileRepository : IRepository<FR_FileInfo_DataFiles>
    {
        bool DeleteCascading(FR_FileInfo_DataFiles entity);
        MelriTro.DAL.Entities.FR_FileInfo_DataFiles GetLock(System.Linq.Expressions.Expression<Func<MelriTro.DAL.Entities.FR_FileInfo_DataFiles, bool>> condition);
        /// <summary>
        /// Returns a DbContext built from the caller's model builder.
        /// </summary>
        DbContext CreateNewDBContext(DbModelBuilder dbModelBuilder);
        IQueryable<FR_FileInfo_DataFiles> GetByAccess(System.Linq.Expressions.Expression<Func<FR_FileInfo_DataFiles, bool>> condition, Guid UserId, Int64 Mask, Guid StoreId);
        DataFileProjectionEnt GetDataFileById(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid DataFileId);
        /// <summary>
        /// This overload works on the details view type and takes only a condition, with no user,
        /// mask or store filter.
        /// </summary>
        IQueryable<MelriTro.DAL.Entities.FR_FileInfo_DataItemDetailsView> GetByAccess(System.Linq.Expressions.Expression<Func<MelriTro.DAL.Entities.FR_FileInfo_DataItemDetailsView, bool>> condition);
        /// <summary>
        /// Returns Task&lt;Object&gt;, so callers cast the result themselves.
        /// </summary>
        Task<Object> GetSolutionSupportingDocument(Guid SupportingDocumentId);
        Task<Object> GetSolutionSupportingDocument(string SupportingDocumentname,Guid storeId);
        Task<Object> GetSolutionSupportingDocumentByFileId(List<Guid> FileId);
        Task<Object> GetDataItemSupportingDocumentBytes(Guid dataItemId, List<string>  supportingFiles, Guid? tenantId, Guid? teamspacceId);
        /// <summary>
        /// Takes ids as one string rather than a list, unlike MarkForDeletion.
        /// </summary>
        Task<Boolean> ValidateDeleteItem(string ids, int ItemLevel);
        Task<bool> MarkForDeletion(List<Guid> DataFileIds);
    }
}
