/*
 * Carries the tenant and team space ids for a configuration request, plus a date-time helper bound
 * to the same context. Equality and hashing use only the two ids.
 */
using Microsoft.Extensions.Logging;
using System;
using MelriTro.SharedInfra;

namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// A utility class to provide configuration context information (tenant, team space, user, etc)
    /// </summary>
    public class SVConfigurationContext
    {
        // Fields
        public SVDateTime _svDT { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamSpaceId { get; set; }

        public String url { get; set; }

        // Constructors
        public SVConfigurationContext() { }
     
        /// <summary>
        /// Fills both ids and the date-time helper from the context but leaves url unset.
        /// </summary>
        public SVConfigurationContext(FinxContext finxContext, ILoggerFactory loggerFactory)
        {
            this.TenantId = finxContext.TenantId.Value;
            this.TeamSpaceId= finxContext.TeamspaceId.Value;
            _svDT = new SVDateTime(loggerFactory);
            _svDT.setfinxContext(finxContext);
        }

        // Methods
        public override string ToString()
        {
            return "SVConfigurationContext: TenantGuid = " + this.TenantId.ToString() + ", TeamSpaceGuid = " + this.TeamSpaceId.ToString();
        }
        public override bool Equals(Object o)
        {
            Boolean blnRetVal = false;
            if ((o != null) && (o is SVConfigurationContext))
            {
                SVConfigurationContext holder = (SVConfigurationContext)o;
                // url and _svDT are ignored, so two contexts for the same tenant and team space
                // compare equal.
                blnRetVal = (this.TenantId == holder.TenantId) && (this.TeamSpaceId == holder.TeamSpaceId);
            }
            return blnRetVal;
        }
        public override int GetHashCode()
        {
            int hashcode = 0;
            // XOR of the two id hashes keeps GetHashCode consistent with Equals; the same Guid in
            // both fields gives 0.
            hashcode ^= this.TenantId.GetHashCode();
            hashcode ^= this.TeamSpaceId.GetHashCode();
            return (hashcode);
        }
    }
}
