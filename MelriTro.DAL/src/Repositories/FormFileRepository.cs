namespace MelriTro.DAL.Repositories
{
    using System;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Entities;
    using global::MelriTro.DAL;

    /// <summary> Form File Repository . </summary>
    public class FormFileRepository : Repository<FR_FileBlob_FormsFile>, IFormFileRepository
    {
        /// <summary> Initializes a new instance of the <see cref="FormFileRepository" /> class. </summary>
        /// <param name="finxDbContext"> The Database Context. </param>
        public FormFileRepository(FinxDbContext finxDbContext)
                    : base(finxDbContext)
        {
        }

        /// <summary>  Counts the form files matching the specified condition.</summary>
        /// <param name="condition">Condition.</param>
        /// <returns> The number of matching form files. </returns>
        public async Task<int> IfExists(Expression<Func<FR_FileBlob_FormsFile, bool>> condition)
        {
            // The count runs in the database and returns zero when no form file matches; a null
            // condition is not guarded here.
            return await this.context.FR_FileBlob_FormsFile.Where(condition).CountAsync();
        }
    }
}
