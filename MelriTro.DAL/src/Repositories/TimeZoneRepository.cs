/*
 * Exposes TimeZone entities through the generic base repository, adding only a constructor that
 * passes the shared context on.
 */
using System.Data.Entity;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;

namespace MelriTro.DAL.Repositories
{
  public  class TimeZoneRepository:Repository<TimeZone>, ITimeZoneRepository
    {
        public TimeZoneRepository(FinxDbContext dbContext) : base(dbContext)
        {
        }
    }
}
