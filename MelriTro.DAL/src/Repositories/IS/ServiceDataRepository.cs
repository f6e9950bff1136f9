/*
 * Looks up stored service records within a teamspace and tenant, by service name or by service id.
 * The two check methods count matching rows and report whether any exist. The two detail methods
 * fetch a single record, or null when none match. The name lookup also loads the related script
 * info and takes only the row flagged as latest.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities.IS;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Projections;
using System.Data.Entity;

namespace MelriTro.DAL.Repositories.IS
{
    public class ServiceDataRepository : Repository<IS_ServiceData>, IServiceDataRepository
    {
        public ServiceDataRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }

        public async Task<bool> CheckServiceName(string wsdlName, Guid teamspaceId, Guid tenandId)
        {
            // The case-insensitive compare lowers both sides in the database.
            var wsdlCount = await context.IS_ServiceData.Where(x => x.ServiceName.ToLower() == wsdlName.ToLower() && x.TeamSpaceId.Equals(teamspaceId) && x.TenantId.Equals(tenandId)).CountAsync();
            // Any count above zero gives true, including several rows with the same name.
            if (wsdlCount > 0)
                return true;
            else
                return false;
        }

        public async Task<IS_ServiceData> GetServiceDetails(string wsdlName, Guid teamspaceId, Guid tenandId)
        {
            // SingleOrDefaultAsync throws if more than one latest row matches, so at most one
            // latest row is expected for each name, teamspace and tenant.
            return await context.IS_ServiceData.Include(path => path.ServiceScriptsInfo).Where(x => x.ServiceName.ToLower() == wsdlName.ToLower() && x.TeamSpaceId.Equals(teamspaceId) && x.TenantId.Equals(tenandId) && x.IsLatest == true).SingleOrDefaultAsync();
        }

        public async Task<IS_ServiceData> GetServiceDetailsById(Guid serviceId, Guid teamspaceId, Guid tenandId)
        {
            // Unlike the name lookup, this one neither filters on IsLatest nor loads the script
            // info.
            return await context.IS_ServiceData.Where(x => x.ServiceId.Equals(serviceId) && x.TeamSpaceId.Equals(teamspaceId) && x.TenantId.Equals(tenandId)).SingleOrDefaultAsync();
        }

        public async Task<bool> CheckByServiceId(Guid serviceId, Guid teamspaceId, Guid tenandId)
        {
            var wsdlCount = await context.IS_ServiceData.Where(x => x.ServiceId == serviceId && x.TeamSpaceId.Equals(teamspaceId) && x.TenantId.Equals(tenandId)).CountAsync();
            if (wsdlCount > 0)
                return true;
            else
                return false;

        }
    }
}
