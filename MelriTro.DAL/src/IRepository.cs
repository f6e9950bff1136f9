using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MelriTro.DAL
{
    /// <summary>
    /// Interface to define common methods to be implemented by any Repository
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IRepository<T>
    {

        /// <summary>
        /// Each include expression loads a related navigation along with the result.
        /// </summary>
        IQueryable<T> Get(Expression<Func<T, bool>> condition, List<Expression<Func<T, object>>> includes);

        /// <summary>
        /// Returns a deferred query; nothing runs until it is enumerated.
        /// </summary>
        IQueryable<T> Get(Expression<Func<T, bool>> condition);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>

        Task<ICollection<T>> GetAllAsync(Expression<Func<T, bool>> condition);


        /// <summary>
        /// Gets the Single entity.
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        Task<T> GetSingle(Expression<Func<T, bool>> condition);

        /// <summary>
        /// Adds the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        T Add(T entity);

        /// <summary>
        /// Updates the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        T Update(T entity);

        /// <summary>
        /// Deletes the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        T Delete(T entity);

        IEnumerable<T> DeleteRange(IEnumerable<T> entity);

        /// <summary>
        /// Add, Update and Delete only stage changes; they reach the database here.
        /// </summary>
        Task<int> SaveChangesAsync();

        int SaveChanges();


        /// <summary>
        /// Lets callers join a running transaction instead of starting a nested one.
        /// </summary>
        bool IsTransactionRunning();

        /// <summary>
        /// The manager returned reports through OwnTransaction whether it began the transaction.
        /// </summary>
        IFinxDBTransactionManager BeginTransManaged();
    }
}
