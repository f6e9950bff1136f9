/*
 * Describes one server entry: addresses, message server and router settings, client, system id and
 * number, names, audit fields and SNC settings. Audit times are DateTime values and the site
 * identifier is a Guid, while ports and system numbers are strings.
 */
using System;
using Talberen.Core.FinxServiceProxy.Data.CommonData;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralServerConfiguration
    {
        string AppServerAddress { get; set; }
        string CreatedBy { get; set; }
        DateTime CreatedOn { get; set; }
        /// <summary>
        /// EpLogonUsing is an int while LogonType is a string; nothing in the interface ties the
        /// two together.
        /// </summary>
        int EpLogonUsing { get; set; }
        string EpUrl { get; set; }
        string LogonType { get; set; }
        string ModifiedBy { get; set; }
        DateTime ModifiedOn { get; set; }
        string MsgServerAddress { get; set; }
        string MsgServerPort { get; set; }
        string MsgServerGroup { get; set; }
        string RouterString { get; set; }
        int SapServerConfigurationId { get; set; }
        CentralServerType ServerTypeMaster { get; set; }
        Guid SiteIdentifier { get; set; }
        string SMURL { get; set; }
        string SncLib { get; set; }
        bool SncMode { get; set; }

        bool SncUserPassword { get; set; }
        string SncMyName { get; set; }
        string SncPartnerName { get; set; }
        int SncQop { get; set; }

        /// <summary>
        /// These carry the _X509 suffix and are separate from SncPartnerName and SncQop, so one
        /// record can hold both pairs at once.
        /// </summary>
        string SncPartnerName_X509 { get; set; }
        int SncQop_X509 { get; set; }

        string Client { get; set; }
        string Description { get; set; }
        string SystemId { get; set; }
        string SystemName { get; set; }
        string SystemNumber { get; set; }
        string EpAuthScheme { get; set; }
        string ConnectionName { get; set; }
        string ServerDisplayName { get; set; }
        string ScopeId { get; set; }
    }
}
