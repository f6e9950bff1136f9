/*
 * Reads job detail rows from the shared context in three ways: the state byte of one job, all jobs
 * in a given state, or one whole row by id. Each method runs its own query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities.IS;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Projections;
using System.Data.Entity;

namespace MelriTro.DAL.Repositories.IS
{
    public class JobDetailRepository : Repository<IS_JobDetail>, IJobDetailRepository
    {
        public JobDetailRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
        public byte GetJobStatus(Guid condition)
        {
            var query = context.IS_JobDetails.Where(x => x.Id == condition).FirstOrDefault();
            return query.CurrentState;
        }
        public List<IS_JobDetail> GetJobOfStatus(byte status)
        {
            // The filter runs in the database when ToList executes it. A status that matches no
            // rows gives an empty list.
            IQueryable<IS_JobDetail> query = context.IS_JobDetails.Where(x => x.CurrentState == status);
            return query.ToList();
        }
        public IS_JobDetail GetJobDetail(Guid id)
        {
            return context.IS_JobDetails.Where(x => x.Id == id).FirstOrDefault();
        }
    }
}
