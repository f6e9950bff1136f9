/*
 * Order step that stores the raw order XML as an archive record linked to the order's customer
 * tenant. Execute builds the record, stages it in the archive repository and saves it. Errors are
 * logged and rethrown. Revert leaves any saved archive in place.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using MelriTro.DAL;

namespace MelriTro.UG.OrderProcessing.Steps
{
    public class SaveOrderArchive : IOrderStep
    {
        private readonly ILogger<SaveOrderArchive> log;
        private Tenant customer;
        private readonly IOrderArchiveRepository orderArchiveRepository = default(IOrderArchiveRepository);

        public SaveOrderArchive(ILoggerFactory logger, IOrderArchiveRepository orderArchiveRepository)
        {
            this.log = new Logger<SaveOrderArchive>(logger);
            this.orderArchiveRepository = orderArchiveRepository;
        }

        public async Task<bool> Execute(OrderProcessingContext orderContext)
        {
            try
            {
                this.customer = orderContext.Customer;
                log.LogDebug("Entering SaveOrderArchive step");

                OrderArchive orderArchive = new OrderArchive();
                // Each run gets a new Guid, so executing the step twice stores two archive
                // records.
                orderArchive.OrderArchiveId = Guid.NewGuid();
                orderArchive.OrderXmlText = orderContext.OrderXml;
                // The context's Customer must be set. If it is null, this dereference throws, and
                // the exception is logged and rethrown below.
                orderArchive.CustomerName = this.customer.Name;
                orderArchive.IsCreated = true;
                orderArchive.Tenant = this.customer;
                this.orderArchiveRepository.Add(orderArchive);

                // Add only stages the record; this save is what writes it.
                var test = await this.orderArchiveRepository.SaveChangesAsync();
                log.LogDebug("Leaving SaveOrderArchive step");
                return true;
            }
            catch (Exception ex)
            {
                this.log.LogError(ex, "Exception");
                throw ex;
            }

        }

        public void Revert()
        {
            
        }
    }
}
