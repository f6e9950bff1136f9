/*
 * Wraps an Entity Framework DbContextTransaction so callers can commit, roll back and dispose it
 * through one interface. An instance made with the public constructor holds no transaction and
 * serves as a factory: Initialize returns a separate instance that holds the given transaction.
 * OwnTransaction is true only while a transaction is held. CommitTran and RollbackTran throw
 * InvalidOperationException without one, and Dispose releases the transaction only when one is
 * held.
 */
using System;
using System.Data.Entity;
using System.Runtime.InteropServices.ComTypes;

namespace MelriTro.DAL
{
    public class FinxDBTransactionManager : IFinxDBTransactionManager
    {
        /// <summary>
        /// Stays null on instances built with the public constructor, because only the private
        /// constructor sets it.
        /// </summary>
        private DbContextTransaction MyDbContextTransaction { get; set; }
        public bool OwnTransaction
        {
            get
            {
                return this.MyDbContextTransaction != null;
            }
        }

        public FinxDBTransactionManager()
        {

        }

        private FinxDBTransactionManager(DbContextTransaction dbContextTransaction)
        {
            this.MyDbContextTransaction = dbContextTransaction;
        }
        /// <summary>
        /// Leaves this instance unchanged and returns a new manager; passing null gives a manager
        /// whose OwnTransaction is false.
        /// </summary>
        public IFinxDBTransactionManager Initialize(DbContextTransaction dbContextTransaction)
        {
            return new FinxDBTransactionManager(dbContextTransaction);
        }

        public void CommitTran()
        {
            if (this.OwnTransaction)
            {
                this.MyDbContextTransaction.Commit();
            }
            else
            {
                throw new InvalidOperationException("Transaction_Not_Started");
            }
        }

        public void RollbackTran()
        {
            if (this.OwnTransaction)
            {
                this.MyDbContextTransaction.Rollback();
            }
            else
            {
                throw new InvalidOperationException("Transaction_Not_Started");
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls


        /// <summary>
        /// Runs its body once, because disposedValue blocks repeat calls; with disposing false
        /// nothing is released but the flag is still set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (this.OwnTransaction)
                    {
                        this.MyDbContextTransaction.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        void IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

    }
}
