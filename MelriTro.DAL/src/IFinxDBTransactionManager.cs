/*
 * Wraps an Entity Framework DbContextTransaction behind commit, rollback and an OwnTransaction
 * flag, and is disposable.
 */
using System;

namespace MelriTro.DAL
{

    public interface IFinxDBTransactionManager: IDisposable
    {
        IFinxDBTransactionManager Initialize(System.Data.Entity.DbContextTransaction dbContextTransaction);

        bool OwnTransaction { get; }

        void RollbackTran();
        void CommitTran();

    }

}
