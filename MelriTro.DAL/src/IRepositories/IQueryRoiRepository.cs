/*
 * Extends the QueryLogDAO repository with one call that returns all unsynced logs as a
 * materialized list.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using MelriTro.DAL.Entities.UG;

namespace MelriTro.DAL.IRepositories
{
    public interface IQueryRoiRepository : IRepository<QueryLogDAO>
    {
        List<QueryLogDAO> GetAllUnsyncedLogs();
    }
}
