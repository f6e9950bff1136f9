/*
 * Request and response shapes for infra services. The put models report a service's sub-state, its
 * state or its health, and the post model registers a service together with the node it runs on.
 * The Get models return service details flattened with their node's fields, a state pair keyed by
 * service, and a node list with an endpoint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models.UG
{
    /// <summary>
    /// Infra Service post SubStatus details
    /// </summary>
    public class InfraServiceSubStatusPutModel
    {
        public EnumInfraSubState SubState { get; set; }
        public string Note { get; set; }
        public string NodeName { get; set; }
        public string ServiceName { get; set; }


    }
    /// <summary>
    /// Infra Service post Status details
    /// </summary>
    public class InfraServiceStatusPutModel
    {
        public EnumInfraState State { get; set; }
        public string Note { get; set; }


    }
    /// <summary>
    /// Infra service Health post model
    /// </summary>
    public class InfraServiceHealthPutModel
    {
        
        /// <summary>
        /// CPU and RAM are shorts here, while NodeDetails and GetInfraNodedetails keep them as
        /// strings, so values moving between these models need conversion.
        /// </summary>
        public short NodeParamCPU { get; set; }
        public short NodeParamRAM { get; set; }
        public DateTime LastPingReceivedDateTime { get; set; }
        
    }

    
    /// <summary>
    /// Infra Service post model for creation
    /// </summary>
    public class InfraServicePostModel
    {
        public string ServiceName { get; set; }
        public string ServiceData1 { get; set; }
        public string ServiceData2 { get; set; }
        public string ServiceAccount { get; set; }
        public string Version { get; set; }
        public int ResourceType { get; set; }
        /// <summary>
        /// Embeds the host node's details, so a single post can register a service and describe its
        /// node.
        /// </summary>
        public NodeDetails NodeDetails { get; set; }

    }

    /// <summary>
    /// Flattens service fields and node fields into one row, so one node with three services yields
    /// three rows that repeat the node's name, IP and OS.
    /// </summary>
    public class GetInfraServicedetails
    {
        public string ServiceName { get; set; }
        public Guid NodeId { get; set; }
        /// <summary>
        /// The key is ServiceId, so for OData each service on a node is an entity of its own.
        /// </summary>
        [Key]
        public Guid ServiceId { get; set; }
        public EnumInfraState State { get; set; }
        public EnumInfraSubState SubState { get; set; }
        public DateTime LastUpTime { get; set; }
        public DateTime LastPingReceivedDateTime { get; set; }
        public string ServiceData1 { get; set; }
        public string ServiceData2 { get; set; }
        public string ServiceAccount { get; set; }
        public string Version { get; set; }
        public int ResourceType { get; set; }
        public string NodeName { get; set; }
        public string IISVersion { get; set; }
        public string IP { get; set; }
        public string OS { get; set; }
        public bool WorkerCapability { get; set; }
        public bool IsMaster { get; set; }


    }
    /// <summary>
    /// Keyed by ServiceId and holding both NodeState and ServiceState, so a service's state can be
    /// read together with its node's.
    /// </summary>
    public class GetUpdateInfraServiceStatus
    {
        [Key]
        public Guid ServiceId { get; set; }
        public Guid NodeId { get; set; }
        public EnumInfraState NodeState { get; set; }
        public EnumInfraState ServiceState { get; set; }

    }

    /// <summary>
    /// Bundles a list of service rows with a single endpoint string that applies to the whole list.
    /// </summary>
    public class GetNodeDetilsWithEndpoint
    {
        public List<GetInfraServicedetails> Nodes { get; set; }
        public string Endpoint { get; set; }
    }
}
