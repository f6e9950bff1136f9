/*
 * Exposes the connection string of the database behind the given context, without deriving from
 * the generic repository.
 */
using System.Data.Entity;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class InfraRepository : IInfraRepository
    {
        readonly FinxDbContext finxDbContext = null;

        public InfraRepository(FinxDbContext dbContext)
        {
            finxDbContext = dbContext;
        }

        public string GetConnectionString()
        {
            return finxDbContext.Database.Connection.ConnectionString;
        }
    }
}
