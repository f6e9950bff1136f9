/*
 * Extends the server configuration repository with a loaded list of projections and a filtered
 * projection query that stays composable as IQueryable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    public interface IServerConfigurationRepository : IRepository<ServerConfiguration>
    {
        List<ServerConfigurationProjection> ServerConfiguration();
        IQueryable<ServerConfigurationProjection> GetPluginsQuery(Expression<System.Func<ServerConfiguration, bool>> condition);
    }
}
