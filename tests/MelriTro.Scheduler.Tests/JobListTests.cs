/*
 * Runs JobManager.AddJob over in-memory repositories in place of database tables. ListRepository
 * keeps entities in a list, answers queries with LINQ over it, and treats saving as a no-op.
 * JobList adds a separate history list. The test adds a recurring scale-out job and checks the
 * stored row and its first history entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra.Scheduler;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.Scheduler.Tests
{
    /// <summary>In-memory job list in place of the FinX database tables.</summary>
    public class ListRepository<T> : IRepository<T>
    {
        public readonly List<T> Rows = new List<T>();
        /// <summary>
        /// Includes are ignored: the rows are plain objects, so related data is whatever the test
        /// put on them.
        /// </summary>
        public IQueryable<T> Get(Expression<Func<T, bool>> condition, List<Expression<Func<T, object>>> includes) => Get(condition);
        public IQueryable<T> Get(Expression<Func<T, bool>> condition) => Rows.AsQueryable().Where(condition);
        public Task<ICollection<T>> GetAllAsync(Expression<Func<T, bool>> condition) => Task.FromResult<ICollection<T>>(Get(condition).ToList());
        /// <summary>
        /// SingleOrDefault gives null when nothing matches and throws when more than one row does.
        /// </summary>
        public Task<T> GetSingle(Expression<Func<T, bool>> condition) => Task.FromResult(Get(condition).SingleOrDefault());
        public T Add(T entity) { Rows.Add(entity); return entity; }
        /// <summary>
        /// Nothing to do: rows are held by reference, so changes made to the entity are already in
        /// Rows.
        /// </summary>
        public T Update(T entity) => entity;
        public T Delete(T entity) { Rows.Remove(entity); return entity; }
        /// <summary>
        /// Copies the input first, so passing Rows itself, or a query over it, does not fail from
        /// changing the list while it is enumerated.
        /// </summary>
        public IEnumerable<T> DeleteRange(IEnumerable<T> entity) { foreach (var e in entity.ToList()) Rows.Remove(e); return entity; }
        public Task<int> SaveChangesAsync() => Task.FromResult(0);
        public int SaveChanges() => 0;
        public bool IsTransactionRunning() => false;
        /// <summary>
        /// Transactions are not modelled; code under test that starts one fails with this
        /// exception.
        /// </summary>
        public IFinxDBTransactionManager BeginTransManaged() => throw new NotSupportedException();
    }

    public class HistoryList : ListRepository<ScheduledJobsHistory>, IScheduledJobsHistoryRepository { }

    public class JobList : ListRepository<SchedulerJobDetails>, ISchedulerJobDetailsRepository
    {
        /// <summary>
        /// History rows live in their own list behind this property, which is where the test reads
        /// them back.
        /// </summary>
        public IScheduledJobsHistoryRepository scheduledJobsHistoryRepository { get; set; } = new HistoryList();
    }

    public class JobListTests
    {
        [Fact]
        public async Task AddedRecurringJobWaitsAsCreatedForItsFirstCronRun()
        {
            var jobs = new JobList();
            // Only the logger and the job list are given; the other dependencies are null.
            var manager = new JobManager(null, NullLogger<JobManager>.Instance, null, null, jobs, null);
            var start = new DateTime(2030, 1, 7, 0, 0, 0);

            await manager.AddJob(new JobModel { JobId = Guid.NewGuid(), ClassName = "DummyJob", StartDate = start, CronExpression = "30 9 * * *", ProcessingHost = "node2" }, true, (byte)JobExecutionType.ScaleOut);

            var job = jobs.Rows.Single();
            Assert.Equal((byte)DBJobStatus.Created, job.Status);
            Assert.Equal("node2", job.ProcessingHost);
            Assert.Equal((byte)JobHostType.Cloned, job.HostType);
            // The start is midnight on 7 Jan 2030, and "30 9 * * *" first fires at 09:30 that same
            // day, so the stored start moves to that first run.
            Assert.Equal(new DateTime(2030, 1, 7, 9, 30, 0), job.StartDate);
            // AddJob also writes a history row that points at the new job's ID.
            Assert.Equal(job.ID, ((HistoryList)jobs.scheduledJobsHistoryRepository).Rows.Single().ScheduledJobId);
        }
    }
}
