/*
 * Adds two async lookups of infrastructure service details: one by service name within a node id,
 * one by service id, both passed as strings.
 */
using System.Data.SqlClient;
using System.Linq.Expressions;

using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;

namespace MelriTro.DAL
{
    public interface IInfraServiceRepository : IRepository<InfraServiceDetails>
    {
        Task<InfraServiceDetails> CheckService(string serviceName, string nodeId);
        Task<InfraServiceDetails> GetService(string serviceId);
    }
}
