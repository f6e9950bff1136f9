/*
 * Repository contract for composer package file info, adding an asynchronous existence check that
 * returns an int rather than a bool for the caller's condition.
 */
using System;
using System.Linq.Expressions;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using MelriTro.DAL;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    public interface IComposerPackageRepository : IRepository<FR_FileInfo_ComposerPkg>
    {
        System.Threading.Tasks.Task<int> IfExists(Expression<Func<FR_FileInfo_ComposerPkg, bool>> condition);
    }
}
