/*
 * Entity for a named tenant server configuration in WF_ServerConfiguration, whose settings live as
 * XML text in MetaData; the database generates Id on insert.
 */
using System;
using System.Xml.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL
{
    [Table("WF_ServerConfiguration")]
    public class ServerConfiguration
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        public Guid TenantId { get; set; }

        public string Name { get; set; }

        [Column(TypeName = "xml")]
        public string MetaData { get; set; }

        /// <summary>
        /// Not stored: each get parses MetaData anew and throws if it is null or not well-formed
        /// XML, so edits to the returned element persist only when assigned back through the
        /// setter.
        /// </summary>
        [NotMapped]
        public XElement XmlMetaData
        {
            get { return XElement.Parse(this.MetaData); }
            set { this.MetaData = value.ToString(); }
        }
        public ServerConfigurationStatus Status { get; set; }

        public ServerConfigurationType Type { get; set; }
    }
}
