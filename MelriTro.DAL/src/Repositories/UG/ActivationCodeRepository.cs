/*
 * Reads activation codes: one method lists codes matching a trimmed code string and the given id,
 * optionally limited to certain states, and the other returns one code by its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;

namespace MelriTro.DAL.Repositories.UG
{
    public class ActivationCodeRepository : Repository<ActivationCode>, IActivationCodeRepository
    {
        public ActivationCodeRepository(FinxDbContext finxDbContext) : base(finxDbContext) { }

        public List<ActivationCode> GetActivationByCodeForStates(string activationCode, Guid teamspaceId, int[] states)
        {
            IQueryable<ActivationCode> result = null;
            // A null states array skips the state filter; an empty array matches no rows, since
            // Contains over no values is false.
            if (states == null)
            {
                result = from ac in context.ActivationCodes
                         where ac.Code == activationCode.Trim() && ac.TenantId == teamspaceId
                         select ac;
            }
            else
            {
                result = from ac in context.ActivationCodes
                         where ac.Code == activationCode.Trim() && ac.TenantId == teamspaceId && states.Contains(ac.State)
                         select ac;
            }

            return result.ToList();
        }

        public ActivationCode GetActivationCodeByID(Guid guid)
        {
            // SingleOrDefault gives null when no code has this id and throws if more than one
            // does.
            var ActivationCode = (from ac in context.ActivationCodes
                                  where ac.ActivationCodeId == guid
                                  select ac).SingleOrDefault();
            return ActivationCode;
        }
    }
}
