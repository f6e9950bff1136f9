/*
 * Declares reading, updating and deleting an image template; reads and deletes are keyed by an int
 * store type.
 */
#region
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

#endregion

namespace MelriTro.SharedInfra.IServices {
    public interface IImageService
    {
        Task<ServiceResponse<ImageTemplate>> GetByStoreType(int storeType);

        Task<ServiceResponse<ImageTemplate>> UpdateImage(UpdateImageTemplate imageToUpdate);

        Task<ServiceResponse<bool>> DeleteByStoreType(int storeType);
    }
}
