/*
 * Declares one async check of whether bulk reassignment is accessible for a given FinxContext,
 * answered as a bool.
 */
#region
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IBulkReassignmentService
    {
        Task<ServiceResponse<bool>> IsBulkReassignmentAccessible(FinxContext finxContext);
    }
    
}
