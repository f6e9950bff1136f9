/*
 * Three read models for server connections: a full configuration record with scope, logon, auth
 * and audit fields and navigations to its tenant and users; a subset holding only auth and logon
 * settings, filled by GetSAPServerAuthType; and a connection name with optional teamspace id,
 * filled by GetSAPServerValid.
 */
using System;
using MelriTro.DAL.Entities;
namespace MelriTro.DAL.Projections
{
    public class SAPProjection
    {        
        public string ConnectionName { get; set; }
        public Guid TenantId { get; set; }
        /// <summary>
        /// In the credentials view queries of SAPCredentialsRepository, ScopeId 0 matches
        /// ScopeRefId against a tenant id and 1 against a teamspace id.
        /// </summary>
        public int ScopeId { get; set; }
        public Guid ScopeRefId { get; set; }
        public int ServerTypeId { get; set; }
        public string SystemId { get; set; }
        public string Client { get; set; }
        public string Description { get; set; }
        public bool? SncMode { get; set; }
        public int LogonType { get; set; }
        public string LogonOptions { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int? AuthType { get; set; }
        public string AuthOptions { get; set; }
        public virtual Tenant Tenant { get; set; }
        public virtual User CreatedByUser { get; set; }
        public virtual User ModifiedByUser { get; set; }
        public int ScopeRefName { get; set; }
    }
     public class SapServerLogonType
    {
        public int? AuthType { get; set; }

        public string AuthOptions { get; set; }

        public string LogonOptions { get; set; }
    }

    public class SapServerExistProjection
    {
        public string ConnectionName { get; set; }
        public Guid? TeamSpaceId { get; set; }
    }

}
