/*
 * Repository contract for input file info, with cascading delete, filtered queries and a
 * projection lookup by id.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Projections;
using MelriTro.DAL;
using System.Data.Common;
using System.Data.SqlClient;

namespace MelriTro.DAL
{
    public interface IFileInfoInputFileRepository : IRepository<FR_FileInfo_InputFiles>
    {
        bool DeleteCascading(MelriTro.DAL.Entities.FR_FileInfo_InputFiles entity);
        IQueryable<FR_FileInfo_InputFiles> GetByAccess(System.Linq.Expressions.Expression<Func<FR_FileInfo_InputFiles, bool>> condition, Guid UserId, Int64 Mask, Guid StoreId);
        /// <summary>
        /// Unlike the data file lookup, this one also takes a user and a mask and passes Acesss by
        /// ref, so the caller must supply an initialized int.
        /// </summary>
        InputFileProjectionEnt GetInputFileById(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid InputFileId, Guid UserId, Int64 Mask, ref int Acesss);
    }
}
