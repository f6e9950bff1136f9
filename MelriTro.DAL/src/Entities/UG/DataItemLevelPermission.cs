/*
 * Entity Framework shape for per-role flags on an SSID, plus a key-less grouping of a role's
 * permission mode and allowed groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MelriTro.DAL.Entities.UG;
using System.Xml.Serialization;

namespace MelriTro.DAL.Entities.UG
{
    public class DataItemLevelPermission
    {
        /// <summary>
        /// Composite key of RoleId then SSID, so each role has at most one row per SSID, and Find
        /// takes the values in this order.
        /// </summary>
        [Key]
        [Column(Order =0)]
        public Guid RoleId{ get; set; }
        public String RoleCodeName { get; set; }
        [Key]
        [Column(Order = 1)]
        public Guid SSID { get; set; }
        public bool Originator { get; set; }
        public bool Participant { get; set; }
    }

    public class PermissionGrouping
    {
        public System.String PermissionMode { get; set; }
        public System.String RoleCodeName { get; set; }
        public List<AllowedGroup> Groups { get; set; }
        /// <summary>
        /// Starts as true, so a grouping built without setting it counts as a default permission.
        /// </summary>
        public bool DefaultPermisson { get; set; } = true;
    }

}
