/*
 * Read model of one out-of-office delegation keyed by its id, with both users' ids, display names
 * and user names.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class OdataOutOfOfficeDelegationModel
    {
        [Key]
        public Guid OutOfOfficeDelegationId { get; set; }

        public Guid FromUserId { get; set; }
       
        public Guid ToUserId { get; set; }

        public long Ordinal { get; set; }
        
        public DateTime StartDate { get; set; }
       
        public DateTime EndDate { get; set; }
        
        /// <summary>
        /// Type is nullable, so a delegation can carry no type, while Status always holds a value.
        /// </summary>
        public EnumOutOfOfficeDelegationType? Type { get; set; }
        public EnumOutOfOfficeDelegationStatusType Status { get; set; }
        public string Value { get; set; }
        public string FromUserDisplayName { get; set; }
        public string ToUserDisplayName { get; set; }
        public string FromUserName { get; set; }
        public string ToUserName { get; set; }
    }
}
