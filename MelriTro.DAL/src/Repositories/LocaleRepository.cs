/*
 * Exposes Locale entities through the generic base repository, adding only a constructor that
 * passes the context on.
 */
using System.Data.Entity;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;

namespace MelriTro.DAL.Repositories
{
    public class LocaleRepository : Repository<Locale>, ILocaleRepository
    {
        public LocaleRepository(FinxDbContext dbContext) : base(dbContext)
        {
        }
    }
}
