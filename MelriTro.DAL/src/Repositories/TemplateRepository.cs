/*
 * Exposes app template rows through the inherited generic query, add, update, delete and save
 * methods, with no members of its own.
 */
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using System.Data.Entity;

namespace MelriTro.DAL.Repositories
{
    /// <summary>
    /// To work with Finx.AppTemplate Table.
    /// </summary>

    public class TemplateRepository : Repository<AppTemplate>,ITemplateRepository
    {
        public TemplateRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
    }
}
