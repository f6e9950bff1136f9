/*
 * Repository contract for data dictionary file info, adding queries filtered by user and
 * permission mask.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Projections;
using MelriTro.DAL;
using Microsoft.SqlServer.Server;

namespace MelriTro.DAL
{
    public interface IFileInfoDataDictionaryRepository : IRepository<MelriTro.DAL.Entities.FR_FileInfo_DataDictionary>
    {
        /// <summary>
        /// Acesss is passed by ref, so the caller supplies an initialized int that the
        /// implementation can overwrite alongside the returned projection.
        /// </summary>
        DataDictionaryProjectionEnt GetDataDictionaryByName(Guid tenantId, Guid teamspaceId, Guid UserId, String FileName,Int64 Mask, ref int Acesss);
        IQueryable<FR_FileInfo_DataDictionary> GetByAccess(System.Linq.Expressions.Expression<Func<FR_FileInfo_DataDictionary, bool>> condition, Guid UserId, Int64 Mask);
    }
}
