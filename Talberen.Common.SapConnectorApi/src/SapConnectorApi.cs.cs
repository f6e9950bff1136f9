using System;
using System.Web;

using ERPConnect;


namespace Talberen.Common.SapConnectorApi
{
    public class ServerType
    {
        /// <summary>
        /// Gets or sets Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets ServerTypeMasterId.
        /// </summary>
        public int ServerTypeMasterId { get; set; }
    }

    /// <summary>
    /// Stores credentials and connection details for one SAP user at a site. Password is held as
    /// given.
    /// </summary>
    public class SapCreds
    {
        /// <summary>
        /// Gets or sets UserCredsId.
        /// </summary>
        public string UserCredsId { get; set; }

        /// <summary>
        /// Gets or sets ConnectionName.
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets ConnectionString.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets CreatedBy.
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets CreatedOn.
        /// </summary>
        public DateTime? CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets Language.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets ModifiedBy.
        /// </summary>
        public string ModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets ModifiedOn.
        /// </summary>
        public DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// Gets or sets Password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets SapCredentialId.
        /// </summary>
        public string SapCredentialId { get; set; }

        /// <summary>
        /// Gets or sets SapUserName.
        /// </summary>
        public string SapUserName { get; set; }

        /// <summary>
        /// Gets or sets SiteUrl.
        /// </summary>
        public string SiteUrl { get; set; }

        /// <summary>
        /// Gets or sets SapServerConfiguration.
        /// </summary>
        public SapServerConfig SapServerConfiguration { get; set; }

        /// <summary>
        /// Gets or sets UserLoginName.
        /// </summary>
        public string UserLoginName { get; set; }

        /// <summary>
        /// Gets or sets SiteIdentifier.
        /// </summary>
        public Guid SiteIdentifier { get; set; }
    }

    public class CommonSapCreds : SapCreds
    {
        /// <summary>
        /// Gets or sets Foundation.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool Foundation { get; set; }

        /// <summary>
        /// Gets or sets LocalKey.
        /// </summary>
        public string LocalKey { get; set; }
    }

    /// <summary>
    /// Server settings for one connection; SncMode and SncUserPassword are flags, and SncQop is the
    /// numeric protection level.
    /// </summary>
    public class SapServerConfig
    {
        /// <summary>
        /// Gets or sets Connection Name.
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets ServerDisplayName.
        /// </summary>
        public string ServerDisplayName { get; set; }

        /// <summary>
        /// Gets or sets AppServerAddress.
        /// </summary>
        public string AppServerAddress { get; set; }

        /// <summary>
        /// Gets or sets Client.
        /// </summary>
        public string Client { get; set; }

        /// <summary>
        /// Gets or sets CreatedBy.
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets CreatedOn.
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets EpLogonUsing.
        /// </summary>
        public int EpLogonUsing { get; set; }

        /// <summary>
        /// Gets or sets EpAuthScheme.
        /// </summary>
        public string EpAuthScheme { get; set; }

        /// <summary>
        /// Gets or sets EpUrl.
        /// </summary>
        public string EpUrl { get; set; }

        /// <summary>
        /// Gets or sets LogonType.
        /// </summary>
        public string LogonType { get; set; }

        /// <summary>
        /// Gets or sets ModifiedBy.
        /// </summary>
        public string ModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets ModifiedOn.
        /// </summary>
        public DateTime ModifiedOn { get; set; }

        /// <summary>
        /// Gets or sets MsgServerAddress.
        /// </summary>
        public string MsgServerAddress { get; set; }

        /// <summary>
        /// Gets or sets MsgServerPort.
        /// </summary>
        public string MsgServerPort { get; set; }

        /// <summary>
        /// Gets or sets MsgServerGroup.
        /// </summary>
        public string MsgServerGroup { get; set; }

        /// <summary>
        /// Gets or sets RouterString.
        /// </summary>
        public string RouterString { get; set; }

        /// <summary>
        /// Gets or sets SapServerConfigurationId.
        /// </summary>
        public int SapServerConfigurationId { get; set; }

        /// <summary>
        /// Gets or sets ServerTypeMaster.
        /// </summary>
        public ServerType ServerTypeMaster { get; set; }

        /// <summary>
        /// Gets or sets SiteIdentifier.
        /// </summary>
        public Guid SiteIdentifier { get; set; }

        /// <summary>
        /// Gets or sets SMURL.
        /// </summary>
        public string SMURL { get; set; }

        /// <summary>
        /// Gets or sets SncLib.
        /// </summary>
        public string SncLib { get; set; }

        /// <summary>
        /// Gets or sets SncMode.
        /// </summary>
        public bool SncMode { get; set; }

        /// <summary>
        /// Gets or sets SncUserPassword.
        /// </summary>
        public bool SncUserPassword { get; set; }

        /// <summary>
        /// Gets or sets SncMyName.
        /// </summary>
        public string SncMyName { get; set; }

        /// <summary>
        /// This public field backs SncPartnerName, so setting either changes both; it starts empty,
        /// not null.
        /// </summary>
        public string _SncPartnerName = string.Empty;


        public string SncPartnerName
        {
            set { _SncPartnerName = value; }
            get { return _SncPartnerName; }
        }

        /// <summary>
        /// Gets or sets SncQop.
        /// </summary>
        public int SncQop { get; set; }

        /// <summary>
        /// Gets or sets SystemId.
        /// </summary>
        public string SystemId { get; set; }

        /// <summary>
        /// Gets or sets SystemName.
        /// </summary>
        public string SystemName { get; set; }

        /// <summary>
        /// Gets or sets SystemNumber.
        /// </summary>
        public string SystemNumber { get; set; }
    }
}
