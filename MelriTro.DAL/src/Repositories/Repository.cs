using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using System.Data.Entity;

namespace MelriTro.DAL.Repositories
{
    /// <summary>
    /// Generic Repository for all table related operations.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Repository<T> : IRepository<T>
        where T : class
    {
        /// <summary>
        /// Every derived repository reads and writes through this one context, so they share its
        /// change tracker and transaction.
        /// </summary>
        protected readonly FinxDbContext context = null;
        /// <summary>
        /// Created lazily by BeginTransManaged and reused for every later transaction on this
        /// repository.
        /// </summary>
        protected IFinxDBTransactionManager finxDBTransactionManager = null;
        public Repository(FinxDbContext dbContext)
        {
            context = dbContext;
        }

        /// <summary>
        /// Other names under which the derived repositories use the shared context and its set.
        /// </summary>
        protected FinxDbContext FinxDbContext => context;
        protected FinxDbContext finxDbContext => context;
        protected FinxDbContext _DbContext => context;
        protected FinxDbContext _context => context;
        protected DbSet<T> _dbSet => context.Set<T>();

        /// <summary>
        /// Checks whether the transaction is active.
        /// </summary>
        /// <returns>True or False</returns>
        public bool IsTransactionRunning()
        {
            // Looks only at a transaction begun through this context's Database, not one begun
            // elsewhere.
            return context.Database.CurrentTransaction != null;
        }

        /// <summary>
        /// Sets the database context to begin the transaction.
        /// </summary>
        /// <returns>DBContextTransaction: DbContext transaction that is to be returned in begin tran.</returns>
        private DbContextTransaction BeginTran()
        {
            return context.Database.BeginTransaction();
        }
        /// <summary>
        /// Begins the transaction.
        /// </summary>
        public IFinxDBTransactionManager BeginTransManaged()
        {
            // The manager is reused, so repeated calls hand back the same instance.
            if (finxDBTransactionManager == null)
            {
                finxDBTransactionManager = new FinxDBTransactionManager();
            }

            var transactionManager = finxDBTransactionManager;

            // When a transaction is already open, the existing manager is returned as is and no
            // nested transaction is started.
            if (!IsTransactionRunning())
            {
                transactionManager = finxDBTransactionManager.Initialize(BeginTran());
            }

            return transactionManager;
        }
        /// <summary>
        /// Overryiding the existing isolation level.
        /// </summary>
        /// <param name="isolationLevel">Isolatoion level of the databse.</param>
        /// <returns>DBContextTransaction: DbContext transaction that is to be returned in begin tran.</returns>
        private DbContextTransaction BeginTran(System.Data.IsolationLevel isolationLevel)
        {
            return context.Database.BeginTransaction(isolationLevel);
        }
        /// <summary>
        /// Commits the transacttion to the database.
        /// </summary>
        private void CommitTran()
        {
            // Throws a NullReferenceException if BeginTransManaged has never run, because the
            // manager is still null.
            finxDBTransactionManager.CommitTran();
        }

        /// <summary>
        /// Discards the transaction.
        /// </summary>
        private void RollbackTran()
        {
            finxDBTransactionManager.RollbackTran();
        }

        /// <summary>
        /// Get List based on condition and inclusions.
        /// </summary>
        /// <param name="condition">Expression<Func<T, bool>>: Condition clause.</param>
        /// <param name="includes">List<Expression<Func<T, object>>>: Joins</param>
        /// <returns>IEnumerable<T>: Resulst.</returns>
        public IQueryable<T> Get(Expression<Func<T, bool>> condition, List<Expression<Func<T, object>>> includes)
        {
            // Builds the query without running it; nothing hits the database until the caller
            // enumerates it.
            IQueryable<T> lambda = context.Set<T>();
            if (includes != null)
            {
                // Each include is chained onto the previous one; null skips eager loading and an
                // empty list changes nothing.
                lambda = includes.Aggregate(lambda, (cur, inc) => cur.Include(inc));
            }

            // A null condition returns the whole table.
            if (condition != null)
            {
                lambda = lambda.Where(condition);
            }

            return lambda;
        }

        /// <summary>
        /// Gets Filter list result.
        /// </summary>
        /// <param name="condition">Expression<Func<T, bool>>: Condition clause.</param>
        /// <returns>IEnumerable<T>: Result.</returns>
        public IQueryable<T> Get(Expression<Func<T, bool>> condition)
        {
            // A null condition gives the whole table, still as a query that has not run.
            IQueryable<T> lambda = context.Set<T>();

            if (condition != null)
            {
                lambda = lambda.Where(condition);
            }

            return lambda;
        }

        /// <summary>
        /// Get all records.
        /// </summary>
        /// <returns>Task<ICollection<T>>: Task result.</returns>
        public async Task<ICollection<T>> GetAllAsync(Expression<Func<T, bool>> condition)
        {
            IQueryable<T> lambda = context.Set<T>();

            if (condition != null)
            {
                lambda = lambda.Where(condition);
            }

            // Runs the query and loads every matching row into memory.
            return await lambda.ToListAsync();
        }

        /// <summary>
        /// Get the single record.
        /// </summary>
        /// <param name="condition">Expression<Func<T, bool>>: Condition to get the record.</param>
        /// <returns>Single record.</returns>
        public async Task<T> GetSingle(Expression<Func<T, bool>> condition)
        {
            // Returns null when nothing matches and throws when more than one row matches.
            return await context.Set<T>().Where(condition).SingleOrDefaultAsync();
        }

        /// <summary>
        /// Insert record.
        /// </summary>
        /// <param name="entity">T: Entity.</param>
        /// <returns>DbEntityEntry<T>: Result.</returns>
        public T Add(T entity)
        {
            // Only starts tracking the entity; the row is inserted at the next SaveChanges.
            return context.Set<T>().Add(entity);
        }

        /// <summary>
        /// Update Record.
        /// </summary>
        /// <param name="entity">T: Entity.</param>
        /// <returns>DbEntityEntry<T>: Result.</returns>
        public T Update(T entity)
        {
            // Marks every column as modified, so the next save writes all of them, including any
            // left at default values.
            context.Entry(entity).State = EntityState.Modified;

            return entity;
        }

        /// <summary>
        /// Delete Record.
        /// </summary>
        /// <param name="entity">T: Entity.</param>
        /// <returns>DbEntityEntry<T>: Result.</returns>
        public T Delete(T entity)
        {
            // The entity must be tracked or attachable; the row is deleted only at the next save.
            return context.Set<T>().Remove(entity);
        }
        /// <summary>
        /// An empty sequence removes nothing.
        /// </summary>
        public IEnumerable<T> DeleteRange(IEnumerable<T> entity)
        {
            return context.Set<T>().RemoveRange(entity);
        }

        /// <summary>
        /// Save Changes
        /// </summary>
        /// <returns>Task<int>: Task result.</returns>
        public Task<int> SaveChangesAsync()
        {
            return context.SaveChangesAsync();
        }

        /// <summary>
        /// Saves pending changes from every repository that shares this context, not only this one.
        /// </summary>
        public int SaveChanges()
        {
            return this.context.SaveChanges();
        }

    }
}
