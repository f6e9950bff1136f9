/*
 * Extends the workflow performer repository with an existence check, updates tied to a process id,
 * and lookups of the top performer for a swimlane and the most recent actor of an activity.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    public interface IPerformerRepository : IRepository<WF_Performer>
    {
        Task<int> IfExists(Expression<Func<WF_Performer, bool>> condition);

        int UpdatePerformers(Expression<Func<WF_Performer, bool>> condition, Guid procID);

        /// <summary>
        /// Takes a Func rather than an Expression, so the filter runs in memory on loaded objects
        /// and the result is IEnumerable.
        /// </summary>
        IEnumerable<WF_Performer> GetLocalPerformers(Func<WF_Performer, bool> condition);


        WFPerformerProjection GetTopPerformerForSwimlane(int internalTag, Guid procId, Guid procDefId);
        string GetRecentActorOfActivity(Guid procId, Guid procDefId, string activityName);
        void UpdatePerformerforBulk(Expression<Func<WF_Performer, bool>> condition, Guid procID);
    }
}
