/*
 * Declares asynchronous calls that add transaction and query logs in batches as lists, and sync
 * logs for one tenant id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models.UG;

namespace MelriTro.SharedInfra.IServices.UG
{
    public interface IRoiService
    {
        Task<ServiceResponse<bool>> AddTransactionRoi(List<TransactionROILogs> transactionROILogs);
        Task<ServiceResponse<bool>> AddQueryRoi(List<QueryROILogs> transactionROILogs);
        Task<ServiceResponse<bool>> SyncLogsToConnect(System.Guid TenantId);
    }
}
