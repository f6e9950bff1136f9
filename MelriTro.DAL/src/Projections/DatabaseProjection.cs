/*
 * Two flat shapes of saved connections: one for databases and one for external web services.
 * Neither type has any behaviour; a query fills their properties. ScopeId and ScopeRefId, together
 * with TenantId, place each row in a scope and a tenant.
 */
using System;

namespace MelriTro.DAL.Projections
{
    /// <summary>
    /// A saved database connection as listed for a scope.
    /// </summary>
    public class DatabaseProjection
    {
        public string ConnectionName { get; set; }
        public int ScopeId { get; set; }
        public Guid ScopeRefId { get; set; }
        public int ConnectionType { get; set; }
        public string ServerName { get; set; }
        /// <summary>
        /// AuthenticationType is nullable, so a row can carry no authentication type;
        /// ConnectionType cannot be empty.
        /// </summary>
        public int? AuthenticationType { get; set; }
        public string DatabaseName { get; set; }
        /// <summary>
        /// AppliesToComposer and AppliesToSQL are separate flags, so one connection can apply to
        /// both, to one or to neither.
        /// </summary>
        public bool AppliesToComposer { get; set; }
        public bool AppliesToSQL { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string ConnectionString { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Guid ModifiedBy { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid TenantId { get; set; }
    }

    /// <summary>
    /// A saved external web service connection as listed for a scope (without its secret).
    /// </summary>
    public class ExternalWebServicesProjection
    {
        public string ConnectionName { get; set; }
        public string URL { get; set; }
        public string APIKey { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Guid ModifiedBy { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid TenantId { get; set; }
        public int ScopeId { get; set; }
        public Guid ScopeRefId { get; set; }
    }
}
