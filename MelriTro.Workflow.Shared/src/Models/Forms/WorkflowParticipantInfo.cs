/*
 * Settings for one participant control: its SwimlaneInfo, and flags for allowing none, deferred
 * loading and swimlane reassignment. It also holds an integer behaviour and display options,
 * login, full name and email, a binding and pool field names.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    using System.Collections.Generic;
    using MelriTro.SharedInfra.Models;

    public class WorkflowParticipantInfo
    {
        public SwimlaneInfo Swimlane { get; set; }
        public bool AllowNone { get; set; }
        public bool DeferLoading { get; set; }
        public bool ReassignSwimlane { get; set; }
        public int SwimlaneBehavior { get; set; }
        public string UseAt { get; set; }
        public string LoginName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// CommaSeparated is an int, not a bool.
        /// </summary>
        public int CommaSeparated { get; set; }
        public int DisplayType { get; set; }
        public string Binding { get; set; }
        public List<string> PoolFields { get; set; }

    }
}
