/*
 * Reads, stores and updates workflow performer records through a performer repository and maps
 * them with the shared WFMap mapper into WFPerformerModel objects. The lookup methods filter
 * either by the current ProcId or by OriginalProcId, and most of the named variants funnel into
 * Query. Store and Update both run InsertOrUpdate, which finds an existing row by original
 * process, performer definition name and lookup key before it decides whether to skip, update or
 * insert. A performer whose ProcId is Guid.Empty is treated as detached. BulkInsertOrUpdate writes
 * that state for removed users and lets InsertOrUpdate reuse such rows later.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AutoMapper;
using MelriTro.Workflow.Shared;
using MelriTro.SharedInfra.IServices;
using MelriTro.DAL;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
namespace MelriTro.Workflow
{
    ///<inheritdoc/>
    public class PerformerService : IPerformerService
    {
        private readonly IPerformerRepository performerRepository = null;
        private readonly IActDefService actDefService = null;
        ///<inheritdoc/>
        readonly ILogger<PerformerService> logger;

        ///<inheritdoc/>
        public PerformerService(IPerformerRepository iPerformerRepository,
                              IGroupService grpService,
                              IUserService usrService,
                              ILogger<PerformerService> Logger)
        {
            performerRepository = iPerformerRepository;
            logger = Logger;
        }

        ///<inheritdoc/>
        public IEnumerable<WFPerformerModel> GetPerformersByProcessId(Guid procId)
        {
            // Matches on OriginalProcId rather than ProcId, so detached performers whose ProcId
            // was cleared are still returned.
            var wfPerformer = performerRepository.Get(x => x.OriginalProcId == procId).ToList();
            return WFMap.mapper.Map<IEnumerable<WF_Performer>, IEnumerable<WFPerformerModel>>(wfPerformer);
        }

        ///<inheritdoc/>
        public IEnumerable<WFPerformerModel> GetPerformersByProcessIdAndUserId(Guid procId, Guid UserId)
        {
            // Same OriginalProcId match as above, narrowed to one user, so more than one row can
            // come back if the user fills several performer definitions.
            var wfPerformer = performerRepository.Get(x => x.OriginalProcId == procId && x.UserId==UserId).ToList();
            return WFMap.mapper.Map<IEnumerable<WF_Performer>, IEnumerable<WFPerformerModel>>(wfPerformer);
        }

        ///<inheritdoc/>
        public IEnumerable<WFPerformerModel> QueryByPerformerName(string performerDefName, Guid procId)
        {
            return this.Query(performerDefName, null, procId, false);
        }

        ///<inheritdoc/>
        public IEnumerable<WFPerformerModel> QueryByPerformerNameAndKey(string performerDefName, string lookupKey, Guid procId)
        {
            return this.Query(performerDefName, lookupKey, procId, false);
        }

        ///<inheritdoc/>
        public IEnumerable<WFPerformerModel> queryByPerformerNameAndKeyWithOriginalProcId(string performerDefName, string lookupKey, Guid procId)
        {
            return this.Query(performerDefName, lookupKey, procId, true);
        }

        ///<inheritdoc/>
        public IEnumerable<WFPerformerModel> Query(string performerDefName, string key, Guid procId, bool isOriginal)
        {
            logger.LogDebug("Entering PerformerService Query method");
            IEnumerable<WF_Performer> performers = null;
            if (isOriginal)
            {
                if (!string.IsNullOrEmpty(performerDefName) && !string.IsNullOrEmpty(key))
                {
                    performers = performerRepository.Get(x => x.OriginalProcId == procId && x.PerformerDefName == performerDefName && x.LookupKey == key).ToList();
                }
                else if (!string.IsNullOrEmpty(performerDefName) && string.IsNullOrEmpty(key))
                {
                    performers = performerRepository.Get(x => x.OriginalProcId == procId && x.PerformerDefName == performerDefName).ToList();
                }
                else if (string.IsNullOrEmpty(performerDefName) && !string.IsNullOrEmpty(key))
                {
                    performers = performerRepository.Get(x => x.OriginalProcId == procId && x.LookupKey == key).ToList();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(performerDefName) && !string.IsNullOrEmpty(key))
                {
                    performers = performerRepository.Get(x => x.ProcId == procId && x.PerformerDefName == performerDefName && x.LookupKey == key).ToList();
                }
                else if (!string.IsNullOrEmpty(performerDefName) && string.IsNullOrEmpty(key))
                {
                    performers = performerRepository.Get(x => x.ProcId == procId && x.PerformerDefName == performerDefName).ToList();
                }
                else if (string.IsNullOrEmpty(performerDefName) && !string.IsNullOrEmpty(key))
                {
                    performers = performerRepository.Get(x => x.ProcId == procId && x.LookupKey == key).ToList();
                }
            }
            logger.LogDebug("Exiting PerformerService Query method");
            return WFMap.mapper.Map<IEnumerable<WF_Performer>, IEnumerable<WFPerformerModel>>(performers);
        }

        ///<inheritdoc/>
        public void Store(WFPerformerModel performerModel)
        {
            InsertOrUpdate(performerModel, false);
        }

        ///<inheritdoc/>
        public void Update(WFPerformerModel performerModel)
        {
            InsertOrUpdate(performerModel, true);
        }

        private void InsertOrUpdate(WFPerformerModel performerModel, bool update)
        {
            logger.LogDebug("Entering InsertOrUpdate");
            // The guard skips the seven detail log calls entirely unless debug logging is on.
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Process ID: {0}", performerModel.ProcId);
                logger.LogDebug("Swimlane: {0}", performerModel.PerformerDefName);
                logger.LogDebug("Name: {0}", performerModel.Name);
                logger.LogDebug("Email: {0}", performerModel.Email);
                logger.LogDebug("Full Name: {0}", performerModel.FullName);
                logger.LogDebug("Lookup Key: {0}", performerModel.LookupKey);
                logger.LogDebug("Original Proc Id: {0}", performerModel.OriginalProcId);
            }

            // The match uses OriginalProcId, PerformerDefName and LookupKey but not ProcId, so it
            // can also find a row that an earlier bulk delete detached.
            WF_Performer existingPerformer = performerRepository.Get(x => x.OriginalProcId == performerModel.OriginalProcId
                                                                                 && x.PerformerDefName == performerModel.PerformerDefName
                                                                                 && x.LookupKey == performerModel.LookupKey)
                                                                                 .FirstOrDefault();
            // Example: a Store call for OriginalProcId A, definition "Reviewer" and key "k1" finds
            // a row whose ProcId is B. That row is still attached, so nothing is written and only
            // a warning is logged.
            if (!update && existingPerformer != null && existingPerformer.ProcId != Guid.Empty)  //if update is false and a record already exist with procId, we will skip the insert
            {
                logger.LogWarning("Record already exists. Skipping Insert.");
            }
            else if (update || existingPerformer != null && existingPerformer.ProcId == Guid.Empty) //update
            {
                // Every row matching the three keys receives performerModel.ProcId, and nothing
                // else on the model is written here.
                performerRepository.UpdatePerformers(x => x.OriginalProcId == performerModel.OriginalProcId
                                                      && x.PerformerDefName == performerModel.PerformerDefName
                                                      && x.LookupKey == performerModel.LookupKey,
                                                      performerModel.ProcId);
            }
            else //insert
            {
                // Reached only by Store when no row matches the three keys. SaveChanges follows
                // the Add immediately, so each insert is saved on its own.
                var performer = WFMap.mapper.Map<WFPerformerModel, WF_Performer>(performerModel);
                performerRepository.Add(performer);
                performerRepository.SaveChanges();
            }
            logger.LogDebug("Exiting InsertOrUpdate");
        }

        ///<inheritdoc/>
        public void BulkInsertOrUpdate(InsertUpdatePerformerData insertUpdatePerformerData)
        {
            logger.LogDebug("Entering");

            // New rows are only queued here. They are saved together with the updates below by the
            // single SaveChanges at the end.
            foreach (var performerModel in insertUpdatePerformerData.addUsers)
            {
                var performer = WFMap.mapper.Map<WFPerformerModel, WF_Performer>(performerModel);
                performerRepository.Add(performer);
            }

            // Unlike InsertOrUpdate, removal matches on UserId instead of LookupKey. Clearing
            // ProcId to Guid.Empty detaches the performer and leaves its row in place. This also
            // changes the ProcId on the caller's model objects.
            foreach (var performerModel in insertUpdatePerformerData.deleteUsers)
            {
                performerModel.ProcId = Guid.Empty;
                performerRepository.UpdatePerformerforBulk(x => x.OriginalProcId == performerModel.OriginalProcId
                          && x.PerformerDefName == performerModel.PerformerDefName
                          && x.UserId == performerModel.UserId,
              performerModel.ProcId);
            }

            // Re-attaching sets ProcId back to OriginalProcId, so the performer counts for the
            // original process again.
            foreach (var performerModel in insertUpdatePerformerData.updateUsers)
            {
                performerModel.ProcId = performerModel.OriginalProcId;
                performerRepository.UpdatePerformerforBulk(x => x.OriginalProcId == performerModel.OriginalProcId
                        && x.PerformerDefName == performerModel.PerformerDefName
                        && x.UserId == performerModel.UserId,
              performerModel.ProcId);
            }

            // Adds from the first loop and the repository's bulk updates are committed here in one
            // call. An exception in any loop ends the method before this call is reached.
            performerRepository.SaveChanges();
            logger.LogDebug("Exiting");
        }

        ///<inheritdoc/>
        public WFPerformerModel GetTopPerformerForSwimlane(int internalTag, Guid procId, Guid procDefId)
        {
            WFPerformerProjection fetchedTopPerformer=null;
            // The repository returns a projection chosen from the tag, process and process
            // definition. The mapper converts it to the model type callers use.
            fetchedTopPerformer = performerRepository.GetTopPerformerForSwimlane(internalTag, procId, procDefId);
            return WFMap.mapper.Map<WFPerformerProjection, WFPerformerModel>(fetchedTopPerformer);
        }

        ///<inheritdoc/>
        [ExcludeFromCodeCoverage]
        public WFPerformerModel GetRecentActorOfActivity(Guid procId, Guid procDefId, string activityName)
        {
            // The repository answers the actor's name (null while the activity has none); the process's performer of that name is the model.
            string actor = performerRepository.GetRecentActorOfActivity(procId, procDefId, activityName);
            var performer = actor == null ? null : performerRepository.Get(x => x.OriginalProcId == procId && x.Name == actor).FirstOrDefault();
            // When no actor name or no matching performer is found, null goes to the mapper.
            return WFMap.mapper.Map<WF_Performer, WFPerformerModel>(performer);
        }
    }
}
