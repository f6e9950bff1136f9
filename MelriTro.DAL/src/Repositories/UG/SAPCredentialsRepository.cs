/*
 * Queries connection configurations and user credentials. Two methods apply a caller-built filter
 * to SapServerConfiguration and expect at most one match: one reduces it to true or false
 * depending on the teamspace argument, the other returns its auth and logon settings or null. The
 * other three return deferred queries over the credentials and connection-name views, filtered by
 * user, which callers can extend before running.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Projections;

namespace MelriTro.DAL.Repositories.UG
{
    public class SAPCredentialsRepository : Repository<SapCreds>, ISapCredentialsRepository
    {
        public SAPCredentialsRepository(FinxDbContext finxDbContext) : base(finxDbContext) { }

        /// <summary>
        /// SingleOrDefault gives null when nothing matches and throws when the condition matches
        /// more than one configuration.
        /// </summary>
        public bool GetSAPServerValid(Expression<Func<SapServerConfiguration, bool>> condition, Guid? teamSpaceId)
        {
            var result = (from sap in context.SapServerConfiguration.Where(condition)
                         select new SapServerExistProjection()
                         {
                             ConnectionName = sap.ConnectionName,
                             TeamSpaceId = teamSpaceId
                         }).AsQueryable()
                         .SingleOrDefault();

            // TeamSpaceId here is the argument copied into the projection, not a stored value, so
            // the test works out as: a match with a null teamSpaceId gives true, a match with any
            // teamspace id gives false because that id equals itself, and no match gives false.
            if (result != null)
                return !result.TeamSpaceId.HasValue || result.TeamSpaceId != teamSpaceId;
            else
                return false;
        }

        public SapServerLogonType GetSAPServerAuthType(Expression<Func<SapServerConfiguration, bool>> condition, Guid? teamSpaceId)
        {
            var result = (from sap in context.SapServerConfiguration.Where(condition)
                          select new SapServerLogonType()
                          {
                              AuthType = sap.AuthType,
                              AuthOptions = sap.AuthOptions,
                              LogonOptions =sap.LogonOptions
                          }).AsQueryable()
                         .SingleOrDefault();
            if (result != null)
            {
                return result;
            }
            else
                return null;
        }

        public IQueryable<SapCredsView> GetUserAllCredsTeamspace(Guid TeamSpaceID,Guid TenantID,Guid UserID)
        {
                    //    ScopeId:0 Tenant
                    //        ScopeId:1 Teamspace
            var query = this.context.Set<SapCredsView>();
            // && binds tighter than ||, so each scope test pairs ScopeId with its own id, rows
            // with a null ScopeRefId also pass, and the user filter applies to the whole group.
            var result = (from SapCredsView in this.context.SapCredsView
                         where (SapCredsView.ScopeId == 0 && SapCredsView.ScopeRefId == TenantID || SapCredsView.ScopeId == 1 && SapCredsView.ScopeRefId == TeamSpaceID || SapCredsView.ScopeRefId == null) && SapCredsView.UserId == UserID
                         select SapCredsView).AsQueryable<SapCredsView>();

            // The query is not run here; it executes when enumerated, which needs the context
            // still alive.
            return result;
        }

        /// <summary>
        /// Has no scope test, so credentials from every tenant and teamspace come back for the
        /// user.
        /// </summary>
        public IQueryable<SapCredsView> GetUserAllCreds(Guid UserID)
        {
            var query = this.context.Set<SapCredsView>();
            var result = (from SapCredsView in this.context.SapCredsView
                          where SapCredsView.UserId == UserID
                          select SapCredsView).AsQueryable<SapCredsView>();

            return result;
        }

        public IQueryable<SapConnectionNameView> GetServerWithoutCreds(Guid TeamSpaceID, Guid TenantID, Guid? UserID)
        {
            var result = (from SapConnectionNameView in this.context.SapConnectionNameView
                          where SapConnectionNameView.UserId == UserID
                          select SapConnectionNameView).AsQueryable<SapConnectionNameView>();

            return result;
        }
    }
}
