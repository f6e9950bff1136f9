/*
 * Declares data access for supporting document records: a cascading delete, a query filtered by
 * user, mask and store, and a lookup that also reports back an int.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    public interface IFileInfoSupportingDocumentRepository : IRepository<FR_FileInfo_SupportingDocuments>
    {
        bool DeleteCascading(FR_FileInfo_SupportingDocuments entity);

        IQueryable<FR_FileInfo_SupportingDocuments> GetByAccess(Expression<Func<FR_FileInfo_SupportingDocuments, bool>> condition, Guid UserId, long Mask, Guid StoreId);
        /// <summary>
        /// Acesss is passed by ref, so the implementation can write an int back to the caller
        /// beside the returned projection.
        /// </summary>
        SupportingDocumentProjectionEnt GetSupportingDocumentById(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid SupportingDocumentId, Guid UserId, long Mask, ref int Acesss);
    }
}
