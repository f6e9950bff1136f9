using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Shared;

namespace MelriTro.Workflow
{    
    /// <summary>
    /// The WFPerformer interface
    /// </summary>
    public interface IPerformerService
    {
        /// <summary>
        /// Query the performer
        /// </summary>
        IEnumerable<Shared.WFPerformerModel> QueryByPerformerNameAndKey(string performerDefName, string key, Guid procId);

        /// <summary>
        /// Query the performer by process id
        /// </summary>
        IEnumerable<Shared.WFPerformerModel> GetPerformersByProcessId(Guid procId);

        /// <summary>
        /// query by name
        /// </summary>
        IEnumerable<Shared.WFPerformerModel> QueryByPerformerName(string performerDefName, Guid procId);

        /// <summary>
        /// Perform query by performer name and key with procides.
        /// </summary>
        IEnumerable<Shared.WFPerformerModel> queryByPerformerNameAndKeyWithOriginalProcId(string performerDefName, string lookupKey, Guid procId);

        /// <summary>
        /// Store the perforemer detail
        /// </summary>
        void Store(Shared.WFPerformerModel performerModel);

        /// <summary>
        /// Gets the top performer for a swimlane
        /// </summary>
        Shared.WFPerformerModel GetTopPerformerForSwimlane(int internalTag, Guid procId, Guid procDefId);
        /// <summary>
        /// Gets the latest performer for an activity
        /// </summary>
        Shared.WFPerformerModel GetRecentActorOfActivity(Guid procId,  Guid procDefId, string activityName);
        /// <summary>
        /// Update performer model
        /// </summary>
        /// <param name="performerModel"></param>
        void Update(Shared.WFPerformerModel performerModel);

        /// <summary>
        /// bulk Insert or update
        /// </summary>
        /// <param name="insertUpdatePerformerData"></param>
        void BulkInsertOrUpdate(InsertUpdatePerformerData insertUpdatePerformerData);

        /// <summary>
        /// Get a list of performers for a given procId and userId
        /// </summary>
        IEnumerable<Shared.WFPerformerModel> GetPerformersByProcessIdAndUserId(Guid procId, Guid UserId);
    }
}
