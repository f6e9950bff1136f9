/*
 * Order step that checks that the order's fulfillment contact exists as a user before later steps
 * run. Execute copies the order's new-customer flag into a field, loads the tenant whose name
 * matches the order's customer, and then looks up a non-deleted user by the order's user profile
 * id. If no such user exists, it fails with a FinxException. Because results are kept in instance
 * fields, each instance holds state from the last order it ran.
 */
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;

namespace MelriTro.UG.OrderProcessing.Steps
{
    public class CreateUser : IOrderStep
    {
        private Tenant customer;
        private User user;

        private readonly ILogger<CreateUser> log = default(ILogger<CreateUser>);
        private readonly ITenantRepository tenantRepository = default(ITenantRepository);
        private readonly IUserRepository userRepository = default(IUserRepository);

        private bool isCustomerNew = false;
        private bool isFunctionalAreaNew = false;
        private bool isOrganzationalAreaNew = false;

        public CreateUser(ILoggerFactory logger, ITenantRepository tenantRepository, IUserRepository userRepository)
        {
            log = new Logger<CreateUser>(logger);
            this.tenantRepository = tenantRepository;
            this.userRepository = userRepository;
        }

        public async Task<bool> Execute(OrderProcessingContext orderContext)
        {
            try
            {
                log.LogDebug("Entering step CreateUser");
                this.isCustomerNew = orderContext.IsCustomerNew;
                // Matches on name, so the tenant is found only if one already carries the order's
                // customer name; null is kept when none does.
                this.customer = await this.tenantRepository.GetSingle(x => x.Name == orderContext.Customer.Name);
                string fcFunctionalArea = orderContext.OrderInfo.FCFunctionalArea;
                string fcOrganizationalLevel = orderContext.OrderInfo.FCOrganizationalLevel;
                string userName = orderContext.OrderInfo.FulfillmentContactEmail;
                // A user whose State is Deleted counts as missing, so an order pointing at a
                // deleted profile is rejected.
                var user = await this.userRepository.GetSingle(x => x.UserId == orderContext.UserProfileId && x.State != (int)UserState.Deleted);
              
                if (user == null)
                {
                    throw new FinxException("InvalidFulfillmentContact", "InvalidFulfillmentContact");
                }
                log.LogDebug("Leaving step CreateUser");
                return true;

            }
            catch (System.Exception ex)
            {
                log.LogError(ex, ex.Message);
                // A bare throw rethrows the same exception after logging, so the caller still sees
                // the original error and stack.
                throw;
            }
        }

        public void Revert()
        {
            // The step writes nothing, so there is nothing to undo.
            log.LogDebug("Nothing to Delete in this step");
        }

      
    }
}
