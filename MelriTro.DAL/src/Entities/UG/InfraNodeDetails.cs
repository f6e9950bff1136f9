/*
 * Entity Framework entities for infrastructure nodes and the services running on them. A node
 * lists its services through InfraServices, and each service points back through InfraNode; both
 * are virtual so EF can lazy-load them through proxies. Each type carries its own State and
 * SubState integers plus created and modified timestamps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities.UG
{
    [Table("UG_InfraNode")]
    public class InfraNodeDetails
    {
        [Key]
        public Guid Id { get; set; }
        public string NodeName { get; set; }
        public int SubState { get; set; }
        public int State { get; set; }
        public DateTime NodeParamUpdatedOn { get; set; }
        public string IP { get; set; }
        public string OS { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Nothing here initializes the list, so it is null until it is loaded, included in a
        /// query, or reached through lazy loading.
        /// </summary>
        public virtual List<InfraServiceDetails> InfraServices { get; set; }       
    }

    [Table("UG_InfraServices")]
    public class InfraServiceDetails
    {
        [Key]
        public Guid Id { get; set; }        
        public string ServiceName { get; set; }
        public Guid NodeId { get; set; }
        public int State { get; set; }
        public int SubState { get; set; }
        public DateTime LastUpTime { get; set; }
        /// <summary>
        /// Non-nullable DateTime, so a service that was never pinged still holds a value, which is
        /// DateTime.MinValue if it was never set.
        /// </summary>
        public DateTime LastPingReceivedDateTime { get; set; }
        public string ServiceData1 { get; set; }
        public string ServiceData2 { get; set; }
        public string ServiceAccount { get; set; }
        public string Version { get; set; }
        public string IISVersion { get; set; }
        public string Note { get; set; }
        public int ResourceType { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public bool WorkerCapability { get; set; }
        public bool IsMaster { get; set; }
        public virtual InfraNodeDetails InfraNode { get; set; }
    }
}
