/*
 * Describes one queue on a machine: its name, host, infra type and access mode, with flags for
 * authentication, read and write rights, journal use and transactions.
 */
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models.UG
{
    public class InfraNodeQueuesDetail
    {
        public string QueueName { get; set; }
        public string MachineName { get; set; }
        public string InfraType { get; set; }
        public string AccessMode { get; set; }
        public bool Authenticate { get; set; }
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }
        public bool UseJournalQueue { get; set; }
        public bool Transactional { get; set; }

    }
}
