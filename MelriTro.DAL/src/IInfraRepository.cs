/*
 * Exposes only a connection string and, unlike the other repositories, extends no generic
 * repository.
 */
using System.Linq.Expressions;

using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    public interface IInfraRepository
    {
        string GetConnectionString();
    }
}
