/*
 * Node shapes form an inheritance chain: NodeDetails holds a node's name, address, OS, disk and
 * load figures, InfraNodePostModel adds its list of services, and InfraNodePutModel adds state and
 * when the load figures were updated. GetInfraNodedetails is the read shape, keyed by node Id,
 * with its services nested. PermissionPostModel stands apart, carrying a message type with a user
 * and domain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models.UG
{
    /// <summary>
    /// Infra Node Details
    /// </summary>
    public class NodeDetails    
    {
        public string NodeName { get; set; }
        public string IP { get; set; }
        /// <summary>
        /// DiskSpace is a short, so it cannot hold values above 32767.
        /// </summary>
        public short DiskSpace { get; set; }
        public string IISVersion { get; set; }
        public string OS { get; set; }
        /// <summary>
        /// CPU and RAM are strings here but shorts in InfraServiceHealthPutModel.
        /// </summary>
        public string NodeParamCPU { get; set; }
        public string NodeParamRAM { get; set; }
    }
    /// <summary>
    /// Infra Node post details
    /// </summary>
    public class InfraNodePostModel : NodeDetails
    {
        /// <summary>
        /// Each service post can embed its own NodeDetails, so a node post may carry node data both
        /// at the top level and inside every service entry.
        /// </summary>
        public List<InfraServicePostModel> ServiceDetails { get; set; }
    }
    /// <summary>
    /// Infra node put details
    /// </summary>
    public class InfraNodePutModel : InfraNodePostModel
    {
        public EnumInfraSubState SubState { get; set; }

        public EnumInfraState State { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime NodeParamUpdatedOn { get; set; }
    }

    public class GetInfraNodedetails
    {
        [Key]
        public Guid Id { get; set; }
        public string NodeName { get; set; }
        public string IP { get; set; }
        public string OS { get; set; }
        public EnumInfraSubState SubState { get; set; }
        public EnumInfraState State { get; set; }
        public string NodeParamCPU { get; set; }
        public string NodeParamRAM { get; set; }
        public DateTime NodeParamUpdatedOn { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// Reuses the flattened service rows, so each nested entry repeats this node's name, IP and
        /// OS.
        /// </summary>
        public List<GetInfraServicedetails> ServiceDetails { get; set; }
    }


    /// <summary>
    /// Permission post model 
    /// </summary>
    public class PermissionPostModel
    {
        public string MessageType { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }

    }
}
