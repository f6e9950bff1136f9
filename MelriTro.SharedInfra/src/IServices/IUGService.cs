/*
 * Declares two asynchronous calls: one creates a policy by name and returns an int, the other
 * tests whether a user name exists.
 */
using MelriTro.DAL;
using MelriTro.SharedInfra.Models.UG;
using System.Data.Entity.Infrastructure;
using System.Threading.Tasks;

namespace MelriTro.SharedInfra.IServices
{
    public interface IUGService
    {
        Task<int> CreatePolicy(string pName);
        Task<bool> UserExists(string name);
    }
}
