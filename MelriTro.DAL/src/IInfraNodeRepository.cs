/*
 * Adds two async lookups of infrastructure node details, one by node name and one by node id
 * passed as a string.
 */
using System.Data.SqlClient;
using System.Linq.Expressions;

using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;

namespace MelriTro.DAL
{
    public interface IInfraNodeRepository : IRepository<InfraNodeDetails>
    {
        Task<InfraNodeDetails> CheckNode(string nodeName);
        Task<InfraNodeDetails> GetNode(string nodeId);
    }
}
