/*
 * Extends the IS_JobDetail repository with job lookups by id and by a byte status.
 */
using System;
using System.Collections.Generic;
using MelriTro.DAL.Entities.IS;



namespace MelriTro.DAL.IRepositories
{
    public interface IJobDetailRepository : IRepository<IS_JobDetail>
    {
        byte GetJobStatus(Guid condition);

        /// <summary>
        /// Accepts the same byte type that GetJobStatus returns, so a status read there can be
        /// passed straight back.
        /// </summary>
        List<IS_JobDetail> GetJobOfStatus(byte status);
        IS_JobDetail GetJobDetail(Guid id);   

    }
}
