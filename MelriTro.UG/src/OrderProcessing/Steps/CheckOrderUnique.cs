/*
 * One step of order processing. It looks up a stored order with the incoming CRM order id and
 * throws a FinxException with code DuplicateOrder when one exists; otherwise it returns true. The
 * step only reads, so Revert has nothing to undo.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;

namespace MelriTro.UG.OrderProcessing.Steps
{
    /// <summary>
    /// Order step that refuses an order whose CRM order id is already stored.
    /// </summary>
    public class CheckOrderUnique : IOrderStep
    {
        private readonly ILogger<CheckOrderUnique> log;
        private readonly IOrderRepository orderRepository = default(IOrderRepository);

        public CheckOrderUnique(ILoggerFactory logger, IOrderRepository orderRepository)
        {
            this.log = new Logger<CheckOrderUnique>(logger);
            this.orderRepository = orderRepository;
        }

        public async Task<bool> Execute(OrderProcessingContext orderContext)
        {
            log.LogDebug("Entering CheckOrderUnique step");
            string crmOrderId = orderContext.OrderInfo.CRMOrderId;
            Order existingOrder = await this.orderRepository.GetSingle(x => x.CRMOrderId == crmOrderId);
            if (existingOrder != null)
            {
                // The step throws instead of returning false, so a duplicate stops processing with
                // this error code and message.
                throw new FinxException("DuplicateOrder", "Order with CRMOrderId " + crmOrderId + " is already processed");
            }
            log.LogDebug("Leaving CheckOrderUnique step");
            return true;
        }

        public void Revert()
        {
        }
    }
}
