/*
 * Repository contract for external web services with the same shape as the connection repository.
 * It returns projections filtered by condition and account scope, or additionally by teamspace
 * scope and teamspace id.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Projections;

namespace MelriTro.DAL
{
    public interface IExternalWebServiceRepository : IRepository<ExternalWebServices>
    {
        IQueryable<MelriTro.DAL.Projections.ExternalWebServicesProjection> Get(Expression<Func<ExternalWebServices, bool>> condition, int accountScope);
        IQueryable<MelriTro.DAL.Projections.ExternalWebServicesProjection> GetWebServicesTeamspace(Expression<Func<ExternalWebServices, bool>> condition, int accountScope, int teamSpaceScope, Guid teamSpaceId);
    }
}
