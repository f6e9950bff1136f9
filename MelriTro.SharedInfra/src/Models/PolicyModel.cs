using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Base policy model from which others can inherit, it handles scheduling
    /// </summary>
    public abstract class PolicyBaseModel
    {
        /// <summary>
        /// Schedule when policy is enforced 
        /// </summary>
        [Required]
        public PolicyScheduleMetadata PolicySchedule { get; set; }
    }

    /// <summary>
    /// Input model for creating a policy; the schedule requirement comes from PolicyBaseModel.
    /// </summary>
    public class CreatePolicyModel : PolicyBaseModel
    {
        /// <summary>
        /// Required rejects null, empty and whitespace names; StringLength caps the name at 200
        /// characters.
        /// </summary>
        [Required, StringLength(200)]
        public string Name { get; set; }

        [StringLength(500)]
        public string Description { get; set; }

        /// <summary>
        /// Required cannot catch a missing enum, which deserializes to its zero value and still
        /// passes.
        /// </summary>
        [Required]
        public EnumPolicyType PolicyType { get; set; }

        /// <summary>
        /// Type of SAP server that in NT
        /// </summary>
        [Required]
        public EnumServerType ServerType { get; set; }

        /// <summary>
        /// Time zone for policy schedule 
        /// </summary>
        public int TimeZoneId { get; set; }

        /// <summary>
        /// policy specific rule for transaction
        /// </summary>
        public TransactionPolicyRule TransactionPolicyRule { get; set; }

        /// <summary>
        /// policy specific rule for query
        /// </summary>
        public QueryPolicyRule QueryPolicyRule { get; set; }

        /// <summary>
        /// Name of SAP connection
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Ids of user whom policy is to be applied, so if all users are there in List then Users has policy applied
        /// </summary>
        public Guid[] UserIds { get; set; }

        /// <summary>
        /// Ids of Group to whom policy is to be applied, so if all users are there in List then Groups has policy applied
        /// </summary>
        public Guid[] GroupIds { get; set; }
    }

    /// <summary>
    /// Input model for changing a policy; its type cannot change, only its settings.
    /// </summary>
    public class UpdatePolicyModel : PolicyBaseModel
    {
        [Required, StringLength(200)]
        public string Name { get; set; }

        public string Description { get; set; }

        public EnumServerType ServerType { get; set; }

        public int TimeZoneId { get; set; }

        public TransactionPolicyRule TransactionPolicyRule { get; set; }

        public QueryPolicyRule QueryPolicyRule { get; set; }

        public string SAPConnectionName { get; set; }

        public Guid[] UserIds { get; set; }

        public Guid[] GroupIds { get; set; }
    }

    /// <summary>
    /// The rule of a policy; each policy type has its own (transaction or query).
    /// </summary>
    public class PolicyRule
    {
    }

    /// <summary>
    /// Only the rule matching PolicyType is expected to be filled; both rule properties are
    /// optional here.
    /// </summary>
    public class TransactionPolicyRule : PolicyRule
    {
        /// <summary>
        /// Transaction count per run in NT 
        /// </summary>
        public long TransactionsPerRun { get; set; }

        /// <summary>
        /// String of SAP Transaction that is allowed
        /// </summary>
        public string AllowSAPtransactions { get; set; }

        /// <summary>
        /// String of SAP Transaction that is not allowed
        /// </summary>
        public string DisallowSAPtransactions { get; set; }
    }
    /// <summary>
    /// The counterpart rule for query policies, limiting tables and record counts instead of
    /// transactions.
    /// </summary>
    public class QueryPolicyRule : PolicyRule
    {
        public short AllowedSystemUsageLevels { get; set; }
        /// <summary>
        /// String of SAP table that is allowed
        /// </summary>
        public string AllowedTable { get; set; }

        /// <summary>
        /// String of SAP table that is not allowed 
        /// </summary>
        public string DisAllowedTable { get; set; }

        /// <summary>
        /// Query count per run in NT
        /// </summary>
        public long RecordsPerRun { get; set; }

    }

    /// <summary>
    /// Required on the bool AccessType and AppliesToEntireScheduleType never fails, because value
    /// types always have a value.
    /// </summary>
    public class PolicyScheduleMetadata
    {
        [Required]
        public EnumPolicyScheduleType AccessType { get; set; }
        [Required]
        public bool AppliesToEntireScheduleType { get; set; }
        /// <summary>
        /// Required rejects a null list but allows an empty one.
        /// </summary>
        [Required]
        public List<Schedule> Schedules { get; set; }
    }
    /// <summary>
    /// Ranges named in the comments, such as month 1 to 12, are not enforced by attributes.
    /// </summary>
    public class Schedule
    {
        /// <summary>
        /// Month (Jan - 1, Dec - 12)
        /// </summary>
        public short Month { get; set; }
        /// <summary>
        /// Days of month (Sunday - 1, Sat - 7)
        /// </summary>
        public long Day { get; set; }
        /// <summary>
        /// Day is the specific date of the month as named in calendar
        /// </summary>
        public int[] DaysOfMonth { get; set; }
        /// <summary>
        /// Start time of day
        /// </summary>
        public int FromTime { get; set; }
        /// <summary>
        /// End time of day
        /// </summary>
        public int ToTime { get; set; }
        /// <summary>
        /// Schedule appliec to entire day
        /// </summary>

        public bool AppliesToEntireSchedule { get; set; }
    }
}
