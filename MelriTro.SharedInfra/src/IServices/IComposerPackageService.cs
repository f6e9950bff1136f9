/*
 * Declares saving, updating and status-changing of solution files, reading the latest file, and
 * checking whether a solution name exists.
 */
#region
using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public  interface IComposerPackageService
    {
        Task<ServiceResponse<SolutionFile>> SaveSolutionFileAsync(SolutionFile solutionFile);
        /// <summary>
        /// SolStatusToProduction is optional and stays false unless the caller passes true.
        /// </summary>
        Task<ServiceResponse<SolutionFile>> UpdateSolutionFileAsync(SolutionFile solutionFile, Guid SolutionId, bool SolStatusToProduction = false);
        /// <summary>
        /// Despite the Async suffix, both GetLatestSolutionFileAsync overloads are synchronous.
        /// This one narrows the search by nullable LibraryId and SolutionId, while the other uses
        /// only the name.
        /// </summary>
        ServiceResponse<SolutionFile> GetLatestSolutionFileAsync(FinxContext finxContext, string SolutionName, Guid? LibraryId, Guid? SolutionId);
        
        Task<ServiceResponse<SolutionFile>> UpdateSolutionFileStatusAsync(SolutionFile solutionFile, short solStatus);

        ServiceResponse<SolutionFile> GetLatestSolutionFileAsync(FinxContext finxContext, string SolutionName);

        /// <summary>
        /// The check returns an int rather than a bool.
        /// </summary>
        Task<ServiceResponse<int>> SolutionFileExistsAsync(FinxContext finxContext, SolutionCheckName SolutionName);

    }
}
