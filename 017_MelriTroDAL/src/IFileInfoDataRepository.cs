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
    }
}
