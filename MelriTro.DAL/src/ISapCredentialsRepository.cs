/*
 * Extends the SAP credentials repository with server checks that filter SapServerConfiguration
 * rather than SapCreds, and queries over credential and connection views by user, teamspace and
 * tenant.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Projections;

namespace MelriTro.DAL
{
    public interface ISapCredentialsRepository: IRepository<SapCreds>
    {

        bool GetSAPServerValid(Expression<System.Func<SapServerConfiguration, bool>> condition, Guid? teamSpaceId);

        SapServerLogonType GetSAPServerAuthType(Expression<System.Func<SapServerConfiguration, bool>> condition, Guid? teamSpaceId);

        IQueryable<SapCredsView> GetUserAllCreds(Guid UserID);

        IQueryable<SapCredsView> GetUserAllCredsTeamspace(Guid TeamSpaceID,Guid TenantID, Guid UserID);

        /// <summary>
        /// UserID is nullable here, unlike in the other credential queries.
        /// </summary>
        IQueryable<SapConnectionNameView> GetServerWithoutCreds(Guid TeamSpaceID, Guid TenantID, Guid? UserID);
    }
}
