/*
 * Reads server configuration rows as projections. ServerConfiguration runs its query at once and
 * returns the active plugin entries. GetPluginsQuery returns a deferred query filtered only by the
 * caller's condition.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Repositories;

#endregion

namespace MelriTro.DAL
{
    public class ServerConfigurationRepository : Repository<ServerConfiguration>, IServerConfigurationRepository
    {
        #region ctor

        public ServerConfigurationRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }

        #endregion

        public List<ServerConfigurationProjection> ServerConfiguration()
        {
            // The list is built when this line runs. Only Type and MetaData are filled, so Id,
            // TenantId and Name keep their default values.
            var query = (from item in context.ServerConfiguration
                where item.Type == ServerConfigurationType.Plugin && item.Status == ServerConfigurationStatus.Active
                select new ServerConfigurationProjection
                {
                    Type = item.Type, MetaData = item.MetaData
                }).AsQueryable().ToList();
            return query;
        }
        public IQueryable<ServerConfigurationProjection> GetPluginsQuery(Expression<Func<ServerConfiguration, bool>> condition)
        {
            // Status and Type are not checked here, so inactive or non-plugin rows come back
            // unless the condition excludes them.
            var query = context.ServerConfiguration.Where(condition).Select(config => new ServerConfigurationProjection
            {
                Id = config.Id,
                TenantId = config.TenantId,
                Name = config.Name,
                MetaData = config.MetaData,
                Type = config.Type,
            }).AsQueryable();
            return query;
        }
    }
}
