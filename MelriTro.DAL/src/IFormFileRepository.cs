/*
 * Adds to the form file blob repository an async existence check that returns an int rather than a
 * bool.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    public interface IFormFileRepository: IRepository<FR_FileBlob_FormsFile>
    {
       Task<int> IfExists(Expression<Func<FR_FileBlob_FormsFile, bool>> condition);
    }
}
