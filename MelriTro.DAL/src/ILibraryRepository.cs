/*
 * Extends the library repository with an int-returning existence check, permission and
 * solution-count queries returned as IQueryable for further filtering, an async save that returns
 * a FrLibrary, and a view builder for data files driven by a JObject of properties.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using System.Collections.Generic;

namespace MelriTro.DAL
{
    public interface ILibraryRepository : IRepository<FrLibrary>
    {
        Task<int> IfExists(Expression<Func<FrLibrary, bool>> condition);
        Task<Boolean> CreateDataFileLibraryView(Guid StoreId, JObject properties);
        IQueryable<FrLibrary> GetByAccess(Expression<Func<FrLibrary, bool>> condition, Guid UserId, long Mask);
        IQueryable<GroupRoleView> GetLibraryGroupPermissions(Expression<Func<GroupRoleView, bool>> condition);
        Task<FrLibrary> SaveLibraryAsync(FrLibrary lib);
        Task<List<PermissionGrouping>> GetLibraryPermissions(FrLibrary lib);
        IQueryable<MelriTro.DAL.LibrariesWithSolutionCount> GetLibraryWithSolutionCount(Expression<Func<LibrariesWithSolutionCount, bool>> condition);

        /// <summary>
        /// Same signature as in the script repository: ids arrive as one string with an int level,
        /// while MarkForDeletion takes a List&lt;Guid&gt;.
        /// </summary>
        Task<bool> ValidateDeleteItem(string ids, int ItemLevel);
        Task<bool> MarkForDeletion(List<Guid> LibraryIds);
    }
}
