/*
 * Declares one async mapping creation from raw source bytes and a JSON parameter string, returning
 * a dynamic result.
 */
#region
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IImportService
    {
        Task<ServiceResponse<dynamic>> CreateMapping(byte[] src, string paramsJson);
    }
}
