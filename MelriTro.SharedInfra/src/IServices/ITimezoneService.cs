/*
 * Declares time zone reads: by string id, as a composable IQueryable, or through dynamic query
 * options bound at run time.
 */
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
using System.Linq;

namespace MelriTro.SharedInfra.IServices
{
    public interface ITimezoneService
    {
        Task<ServiceResponse<TimeZoneModel>> GetById(string timezoneId);
        ServiceResponse<IQueryable<TimeZoneModel>> GetTimezone();
        Task<ServiceResponse<System.Collections.Generic.List<dynamic>>> Get(dynamic odataQueryOptions);
    }
}
