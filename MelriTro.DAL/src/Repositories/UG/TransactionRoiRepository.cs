/*
 * Returns all TransactionRoi rows whose IsLogSync is false as TransactionLogDAO objects,
 * materialized by ToList at the moment of the call.
 */
using System.Collections.Generic;
using System.Linq;
using MelriTro.DAL.Entities.UG;
using MelriTro.DAL.IRepositories;

namespace MelriTro.DAL.Repositories.UG
{
    public class TransactionRoiRepository : Repository<TransactionLogDAO>, ITransactionRoiRepository
    {
        public TransactionRoiRepository(FinxDbContext dbContext) : base(dbContext)
        {
        }
        public List<TransactionLogDAO> GetAllUnsyncedLogs()
            => context.TransactionRoi
            .Where(x => x.IsLogSync == false)
            .ToList();
    }
}
