/*
 * Reads QueryLogDAO rows from the QueryRoi set; its one query loads every row whose IsLogSync is
 * false into a list, running immediately.
 */
using System.Collections.Generic;
using System.Linq;
using MelriTro.DAL.Entities.UG;
using MelriTro.DAL.IRepositories;

namespace MelriTro.DAL.Repositories.UG
{
    public class QueryRoiRepository : Repository<QueryLogDAO>, IQueryRoiRepository
    {
        public QueryRoiRepository(FinxDbContext dbContext) : base(dbContext)
        {
        }

        public List<QueryLogDAO> GetAllUnsyncedLogs()
            => context.QueryRoi
            .Where(x => x.IsLogSync == false)
            .ToList();
    }
}
