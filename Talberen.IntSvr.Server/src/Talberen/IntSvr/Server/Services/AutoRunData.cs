/*
 * PrepareJobData copies a job request into the job structure a worker runs. It turns identifiers
 * and enum values into strings and adds the tenant, teamspace, execution info and server
 * parameters supplied by the caller. The script and data file are passed only as identifiers.
 */
using System;
using System.Xml.Linq;
using MelriTro.SharedInfra.Models.IS;

namespace Talberen.IntSvr.Server.Services
{
    /// <summary>
    /// Builds the job a worker runs (Core.ServerHelper.JobDetail) from a job request plus the
    /// execution info and server parameters DataPreparator prepared for it.
    /// </summary>
    public static class AutoRunData
    {
        public static Core.ServerHelper.JobDetail PrepareJobData(JobDetail jobDetail, string executionInfo, Guid teamspaceId, Guid tenantId, XDocument serverParams)
        {
            // Nullable identifiers go through ?. so an absent one stays null instead of becoming
            // an empty string. The server parameters are assigned as the same XDocument, not
            // converted to text.
            return new Core.ServerHelper.JobDetail
            {
                JobId = jobDetail.Id.ToString(),
                JobType = jobDetail.JobType.ToString(),
                ProductType = jobDetail.ProductType.ToString(),
                SolutionType = jobDetail.SolutionType,
                UserId = jobDetail.RunnerId.ToString(),
                UserName = jobDetail.RunnerFullName,
                TenantId = tenantId.ToString(),
                TeamspaceId = teamspaceId.ToString(),
                sapConnectionname = jobDetail.SapConnectionName,
                ExecutionInfoXml = executionInfo,
                ServerParams = serverParams,
                RunProperties = jobDetail.RunProperties,
                DestinationStoreRefID = jobDetail.DestinationStoreRefID?.ToString(),
                ScriptInfo = new Core.ServerHelper.ScriptInfo
                {
                    SolutionId = jobDetail.SolutionId.ToString(),
                    SolutionLibraryId = jobDetail.SolutionLibraryId.ToString()
                },
                DataSources = new Core.ServerHelper.DataSourceInfo
                {
                    DataFileId = jobDetail.DataFileId?.ToString(),
                    DataFileSolutionId = jobDetail.DataFileSolutionId?.ToString(),
                    DataFileLibraryId = jobDetail.DataFileLibraryId?.ToString()
                }
            };
        }
    }
}
