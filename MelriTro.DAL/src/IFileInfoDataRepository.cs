using System;
using System.Data.Entity;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Projections;
using MelriTro.DAL;

namespace MelriTro.DAL {
    /// <summary>
    /// Reference data file records.
    /// </summary>
    public interface IFileInfoDataRepository : IRepository<MelriTro.DAL.Entities.FR_FileInfo_ReferenceData>
    {
        /// <summary>
        /// Asynchronously deletes every row matching the condition.
        /// </summary>
        System.Threading.Tasks.Task<bool> DeleteAsync(Expression<Func<MelriTro.DAL.Entities.FR_FileInfo_ReferenceData, bool>> condition);
        /// <summary>
        /// Stages a schema (data template) blob and returns its file id.
        /// </summary>
        Guid AddSchemaFileBlob(FR_FileBlob_DataTemplates schemaFileBlob);
        /// <summary>
        /// Latest data template of the teamspace with this file name, or null. version is the
        /// version a new revision gets (1 when none exists), dataTemplateId the id it keeps.
        /// </summary>
        FR_FileInfo_DataTemplates GetLatestDataTemplatesFileInfoBySchemaGUID(Guid? teamspaceId, string fileName, out short version, out Guid dataTemplateId);
        /// <summary>
        /// Stages a data template file info row.
        /// </summary>
        FR_FileInfo_DataTemplates Add(FR_FileInfo_DataTemplates entity);
    }
}
