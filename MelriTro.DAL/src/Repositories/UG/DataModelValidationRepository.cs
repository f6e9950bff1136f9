/*
 * Gives data model validation records the generic repository's filtering, change tracking and
 * saving over the shared context, with no methods of its own.
 */
using System.Linq.Expressions;
using MelriTro.DAL.Entities.UG;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Entities;
using System.Data.Entity;

namespace MelriTro.DAL.Repositories.UG
{
    public class DataModelValidationRepository : Repository<DataModelValidation>, IDataModelValidationRepository
    {
        public DataModelValidationRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }
    }
}
