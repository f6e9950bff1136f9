/*
 * Runs prepared AutoRunData on the processor registered for a product type and returns that
 * processor's result. Execute first decides whether progress is backed up, then gets the processor
 * through ProcessorHelper. It subscribes to the processor's progress event for the run and
 * unsubscribes in a finally block. When a backup store exists, each progress event writes the
 * processed-record count for the request id as a Processing update. The processor, token, store
 * and request id live in fields, so each instance serves one run at a time, and
 * AbortRunningExecution reaches the processor of the latest run.
 */
using Talberen.Core.ServerHelper.Interfaces;
using Talberen.Core.ServerInfrastructure.Entities;
using Talberen.Core.ServerInfrastructure.Helpers;
using Talberen.Core.ServerInfrastructure.Interfaces;
using System.Threading;
using System;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using System.Xml.Linq;
using Talberen.Core.ServerHelper.Enums;
using Talberen.Core.ServerInfrastructure;
using Talberen.Server.Description;
using ProcEnitities = Talberen.Core.ServerInfrastructure.Entities;

namespace Talberen.Core.ServerHelper.JobExecution
{
    public class AutoRunJobExecutor : IJobExecutor<ProcEnitities.AutoRunData, ProcEnitities.AutoRunResult>
    {
        /// <summary>
        /// Set by Execute and read by AbortRunningExecution and the progress handler; a second
        /// Execute on the same instance replaces them.
        /// </summary>
        IServerProcessor serverProcessor;
        CancellationToken cancelToken;
        IJobBackup jobBackup;
        Guid requestId;

        /// <summary>
        /// Stops the processor of the last Execute call, if there is one, and returns true whether
        /// or not anything was running.
        /// </summary>
        public bool AbortRunningExecution()
        {
            if (serverProcessor != null)
                serverProcessor.StopAutoRun();
            return true;
        }

        public ProcEnitities.AutoRunResult Execute(ProcEnitities.AutoRunData request, string ProductType, CancellationToken token,Guid requestId,BackUpSoucre Connection=null)
        {
            string strTrace = string.Empty;
            cancelToken = token;
            this.requestId = requestId;
            ProcEnitities.AutoRunResult result = null;
            
            if (Connection != null)
            {
                // A SQLite store whose file is missing turns backup off instead of failing, and
                // every other case goes to the factory. Connection.JobId replaces requestId only
                // when a store is built. It must parse as a Guid, or Guid.Parse throws before the
                // run starts.
                if (Connection.Type.Equals(EnumWorkerRepository.SQLITE.ToString()) && !System.IO.File.Exists(Connection.ConnectionString))
                {
                    jobBackup = null;
                }
                else
                {
                    jobBackup = JobBackup.WorkerRepositoryFactory.GetDaoObject(Connection);
                    this.requestId = Guid.Parse(Connection.JobId);
                }
            }
            else
            {
                jobBackup = null;
            }

            try
            {
                var parameters = request;
                // Throws when ProductType is empty or no processor is registered for it.
                serverProcessor = ProcessorHelper.GetProcessor<IServerProcessor>(ProductType);

                // The token is checked here, before the run starts. If it is already cancelled,
                // the processor is stopped and null is returned.
                if (!cancelToken.IsCancellationRequested)
                {
                    try
                    {
                        serverProcessor.AutoPostProgress += ServerProcessor_AutoRunProgress;
                        TalberenLogger.Instance.LogDebug("Calling server processor");
                        result = serverProcessor.Autorun(parameters);
                        strTrace = result != null && result.SapTrace != null ? result.SapTrace.ToString() : string.Empty;

                        ModifyResponseWEntity(result, null);
                    }
                    catch (ServerProcessorException spex)
                    {
                        TalberenLogger.Instance.LogError(spex.StackTrace);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        TalberenLogger.Instance.LogError(ex.StackTrace);
                        throw;
                    }
                    finally
                    {
                        // Running in finally ensures the processor stops calling this handler
                        // after the run, even when Autorun throws.
                        serverProcessor.AutoPostProgress -= ServerProcessor_AutoRunProgress;
                    }
                }
                else
                {
                    if (serverProcessor != null)
                        serverProcessor.StopAutoRun();
                }
                
                return result;
            }
            catch (Exception ex)
            {
                // Logged at debug level and rethrown, so the caller gets the original exception.
                TalberenLogger.Instance.LogDebug("Error executing job" + ex.Message);
                TalberenLogger.Instance.LogDebug("Error executing job" + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Expects a document whose RunProgressResult root holds integer SuccessRecords and
        /// ErroredRecords; for example, 40 and 2 give "Processed Records: 42". A missing element or
        /// non-numeric text throws back into the code that raised the event.
        /// </summary>
        private void ServerProcessor_AutoRunProgress(object sender, XDocument e)
        {
            if (jobBackup!=null)
            {
                // save data to database
                JobBackupData backup = new JobBackupData();
                backup.Id = requestId;
                backup.CurrentState = JobState.Processing;
                string SuccessCount = e.Element("RunProgressResult").Element("SuccessRecords").Value;
                string FailureCount = e.Element("RunProgressResult").Element("ErroredRecords").Value;
                backup.UpdatedStatus = string.Format("Processed Records: {0}", int.Parse(SuccessCount) + int.Parse(FailureCount));
                jobBackup.UpdateStatus(backup);
            }


        }
        private void ModifyResponseWEntity(ProcEnitities.AutoRunResult parameters, object response)
        {
            try
            {
                if (parameters != null)
                {
                    if (parameters.LicenseValues != null)
                    {
                        if (parameters.LicenseValues.Count >= 3)
                        {
                            if (!string.IsNullOrEmpty(parameters.LicenseValues[0]) && !string.IsNullOrEmpty(parameters.LicenseValues[1]) && !string.IsNullOrEmpty(parameters.LicenseValues[2]))
                            {
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogDebug("Error with ModifyResponseWEntity" + ex.Message);
            }

        }
    }
}
