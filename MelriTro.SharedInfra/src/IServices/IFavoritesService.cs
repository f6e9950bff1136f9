/*
 * Declares setting a template favorite asynchronously and reading dashboard template favorites as
 * a synchronous IQueryable.
 */
#region
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IFavoritesService
    {
        Task<ServiceResponse<SetFavorites>> SetTemplateFavorite(SetFavorites Template);
        ServiceResponse<IQueryable<GetUserDashboardTemplates>> GetTemplateFavorite();
    }
}
