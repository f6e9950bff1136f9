/*
 * Read-side copy of a server configuration with the same XmlMetaData parsing over MetaData;
 * TenantId is nullable here, so rows without a tenant fit.
 */
using System;
using System.Xml.Linq;

namespace MelriTro.DAL
{
    public class ServerConfigurationProjection
    {
        public ServerConfigurationType Type { get; set; }

        public string MetaData
        {
            get;set;
        }

        public XElement XmlMetaData
        {
            get { return XElement.Parse(this.MetaData); }
            set { this.MetaData = value.ToString(); }
        }

        public string Name { get; set; }

        public Guid Id { get; set; }

        public Guid? TenantId { get; set; }
        
    }
}
