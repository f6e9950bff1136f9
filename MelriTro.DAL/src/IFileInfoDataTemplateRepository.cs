/*
 * Repository contract for data template file info. It adds cascading delete, queries filtered by
 * user, permission mask and store, and a projection lookup by tenant, teamspace, store and
 * template id.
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

namespace MelriTro.DAL {
    public interface IFileInfoDataTemplateRepository : IRepository<MelriTro.DAL.Entities.FR_FileInfo_DataTemplates>
    {
        bool DeleteCascading(MelriTro.DAL.Entities.FR_FileInfo_DataTemplates entity);
        IQueryable<FR_FileInfo_DataTemplates> GetByAccess(System.Linq.Expressions.Expression<Func<MelriTro.DAL.Entities.FR_FileInfo_DataTemplates, bool>> condition, Guid UserId, Int64 Mask, Guid StoreId);
        DataTemplateProjectionEnt GetDataTemplateById(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid DataTemplateId);
    }
}
