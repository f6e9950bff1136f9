/*
 * Describes the SQL Server for one node, with its type, version, database, authentication and last
 * up and ping times; NodeId is the key, so each node maps to one record.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models.UG
{
    public class GetSQLServerDetails
    {
        public string SQLType { get; set; }

        [Key]
        public Guid NodeId { get; set; }
        public DateTime LastUpTime { get; set; }
        public DateTime LastPingReceivedDateTime { get; set; }
        public string SQLVersion { get; set; }
        public string DatabaseName { get; set; }
        public string Authentication { get; set; }

    }
}
