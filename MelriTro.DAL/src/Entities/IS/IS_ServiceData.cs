/*
 * Entity Framework entity for one version of a service, holding its connection, endpoint and audit
 * fields, with its script content kept in the separate IS_ServiceScriptsInfo entity reached
 * through ServiceScriptsInfo.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities.IS
{
    [Table("IS_ServiceData")]
    public class IS_ServiceData
    {
        [Key]
        public Guid Id { get; set; }
        public Guid ServiceId { get; set; }
        public Guid SolutionId { get; set; }
        public string ServiceName { get; set; }
        public bool EnableCache { get; set; }
        public string ConnectionName { get; set; }
        public string ServiceDescription { get; set; }
        public int GUIDependency { get; set; }
        public string ProductType { get; set; }
        public Guid TeamSpaceId { get; set; }
        public Guid TenantId { get; set; }
        public string ServiceUrl { get; set; }
        public string WSDL { get; set; }
        public Int16 Version { get; set; }
        public bool IsLatest { get; set; }
        public string SystemPostUser { get; set; }
        public bool IsAsync { get; set; }
        public Guid CreatedBy { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Virtual so EF can load the related script row lazily through a proxy when lazy loading
        /// is enabled; otherwise it stays null unless the query includes it.
        /// </summary>
        public virtual IS_ServiceScriptsInfo ServiceScriptsInfo { get; set; }
    }
}
