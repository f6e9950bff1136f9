namespace MelriTro.DAL.Repositories
{
    using System;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Entities;
    using global::MelriTro.DAL;

    /// <summary> Composer Package Repository . </summary>
    public class ComposerPackageRepository : Repository<FR_FileInfo_ComposerPkg>, IComposerPackageRepository
    {
        /// <summary> Initializes a new instance of the <see cref="ComposerPackageRepository" /> class. </summary>
        /// <param name="finxDbContext"> The Database Context. </param>
        public ComposerPackageRepository(FinxDbContext finxDbContext)
                    : base(finxDbContext)
        {
        }

        /// <summary>  Counts the composer packages matching the specified condition.</summary>
        /// <param name="condition">Condition.</param>
        /// <returns> The number of matching composer packages. </returns>
        public async Task<int> IfExists(Expression<Func<FR_FileInfo_ComposerPkg, bool>> condition)
        {
            // The count runs in the database and returns zero when no composer package matches; a
            // null condition is not guarded here.
            return await this.context.FR_FileInfo_ComposerPkg.Where(condition).CountAsync();
        }
    }
}
