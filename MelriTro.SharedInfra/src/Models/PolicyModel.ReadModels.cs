/*
 * Read-side policy models. GetPolicyModel returns one policy with its schedules, time zone and
 * targeted users and groups, and it rebuilds the typed rule from a stored JSON string.
 * GetPolicyModelForOdata is a flatter list row with the policy and server types as ints, plus a
 * modified date and app name.
 */
using System;
using System.Collections.Generic;
using MelriTro.SharedInfra.Enums;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// PolicySchedule.AccessType below is typed EnumPolicyScheduleType, not this enum.
    /// </summary>
    public enum EnumPolicySchedule
    {
        M, W, D, ET
    }
    public class PolicySchedule
    {
        /// <summary>
        /// can be M - Monthly (1-12 Id == Month)), W - Weekly (1-7), D - Daily (1 - 31), ET - Entire time (1 - 4) One for each policy type
        /// </summary>
        public EnumPolicyScheduleType AccessType { get; set; }
        public int Month { get; set; }
        public long Day { get; set; }
        public int FromTime { get; set; }
        public int ToTime { get; set; }
        public DateTime TimeFrom { get; set; }
        public DateTime TimeTo { get; set; }
        public bool AppliesToEntireSchedule { get; set; }
        public int[] DaysOfMonth { get; set; }
    }

    public class GetPolicyModel
    {
        [Key]
        public Guid PolicyId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid TeamspaceId { get; set; }
        public EnumPolicyType PolicyType { get; set; }
        public EnumServerType ServerType { get; set; }
        private PolicyRule _policyRule;

        public PolicyRule PolicyRule
        {
            get
            {
                // A non-empty JSON string takes priority over any value given to the setter.
                // Transaction policies deserialize it as TransactionPolicyRule, and every other
                // policy type as QueryPolicyRule. A new object is built on each read.
                if(!string.IsNullOrEmpty(PolicyRuleStringValue))
                    return PolicyType == EnumPolicyType.Transaction ? JsonConvert.DeserializeObject<TransactionPolicyRule>(PolicyRuleStringValue) : (PolicyRule)JsonConvert.DeserializeObject<QueryPolicyRule>(PolicyRuleStringValue);
                // The setter's value comes back only when PolicyRuleStringValue is null or empty.
                return _policyRule;
            }
            set
            {
                _policyRule = value;
            }
        }
        /// <summary>
        /// Hidden from JSON, so clients get the typed PolicyRule instead of the raw string.
        /// </summary>
        [JsonIgnore]
        public string PolicyRuleStringValue { get; set; }
        public string ConnectionName { get; set; }
        public List<PolicySchedule> PolicySchedules { get; set; }
        public int TimeZoneId { get; set; }
        public string TimeZoneName { get; set; }
        public ICollection<string> UserNameGroupName { get; set; }
        public Guid[] UserIds { get; set; }
        public Guid[] GroupIds { get; set; }
        public bool AppliesToEntireScheduleType { get; set; }

    }

    public class GetPolicyModelForOdata
    {
        [Key]
        public Guid PolicyId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid TeamspaceId { get; set; }
        /// <summary>
        /// Held as plain ints here, unlike the enum-typed PolicyType and ServerType in
        /// GetPolicyModel.
        /// </summary>
        public int PolicyType { get; set; }
        public int ServerType { get; set; }

        // added to display people value in the user or group to UI
        public string UserName1 { get; set; }
        public ICollection<string> UserNameGroupName { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string AppName { get; set; }
    }
}
