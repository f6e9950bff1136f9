// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPAuditMaskType
    {
        None = 0, CheckOut = 1, CheckIn = 2, View = 4, Delete = 8, Update = 16, ProfileChange = 32, ChildDelete = 64,
        SchemaChange = 128, SecurityChange = 256, Undelete = 512, Workflow = 1024, Copy = 2048, Move = 4096, Search = 8192,
        All = -1
    }

    public enum SPAuditEventType
    {
        CheckOut = 1, CheckIn = 2, View = 3, Delete = 4, Update = 5, ProfileChange = 6, ChildDelete = 7, SchemaChange = 8,
        SecGroupCreate = 10, SecGroupDelete = 11, SecGroupMemberAdd = 12, SecGroupMemberDel = 13, SecRoleDefCreate = 14,
        SecRoleDefDelete = 15, SecRoleDefModify = 16, SecRoleDefBreakInherit = 17, SecRoleBindUpdate = 18, SecRoleBindInherit = 19,
        SecRoleBindBreakInherit = 20, Undelete = 22, Workflow = 23, Copy = 24, Move = 25, AuditMaskChange = 26, Search = 27,
        ChildMove = 28, AddUser = 31, UpdateUser = 32, DeleteUser = 33, RemoveUser = 34, Custom = 100
    }

    public enum SPAuditItemType { Document = 1, ListItem = 3, List = 4, Folder = 5, Web = 6, Site = 7 }

    public enum SPAuditEventSource { SharePoint = 0, ObjectModel = 1 }

    public class SPAuditEntry
    {
        public string DocLocation { get; set; }
        public int UserId { get; set; }
        public DateTime Occurred { get; set; }
        public SPAuditEventType Event { get; set; }
        public string EventData { get; set; }
        public SPAuditItemType ItemType { get; set; }
        public SPAuditEventSource EventSource { get; set; }
    }

    public class SPAuditEntryCollection : IEnumerable<SPAuditEntry>
    {
        private readonly List<SPAuditEntry> entries;

        internal SPAuditEntryCollection(IEnumerable<SPAuditEntry> entries) { this.entries = entries.ToList(); }

        public int Count { get { return entries.Count; } }

        public IEnumerator<SPAuditEntry> GetEnumerator() { return entries.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPAuditQuery
    {
        internal int? UserId;
        internal DateTime? Start, End;
        internal readonly List<SPAuditEventType> Events = new List<SPAuditEventType>();

        /// <summary>
        /// The site is ignored in this stub, whereas SharePoint binds the query to that site
        /// collection's audit log.
        /// </summary>
        public SPAuditQuery(SPSite site) { }

        public void RestrictToUser(int userId) { UserId = userId; }

        public void SetRangeStart(DateTime value) { Start = value; }

        public void SetRangeEnd(DateTime value) { End = value; }

        public void AddEventRestriction(SPAuditEventType type) { Events.Add(type); }
    }

    /// <summary>The audit settings and entries of a site collection, in memory.</summary>
    public class SPAudit
    {
        internal readonly List<SPAuditEntry> Entries = new List<SPAuditEntry>();

        public SPAuditMaskType AuditFlags { get; set; }

        public SPAuditEntryCollection GetEntries(SPAuditQuery query)
        {
            return new SPAuditEntryCollection(Entries.Where(e => (query.UserId == null || e.UserId == query.UserId)
                && (query.Start == null || e.Occurred >= query.Start) && (query.End == null || e.Occurred < query.End)
                && (query.Events.Count == 0 || query.Events.Contains(e.Event))));
        }

        /// <summary>Deletes the entries that occurred before the date; gives the number deleted.</summary>
        public int DeleteEntries(DateTime deleteEndDate) { return Entries.RemoveAll(e => e.Occurred < deleteEndDate); }

        /// <summary>
        /// Does nothing in this stub, so AuditFlags changes stay in memory, whereas SharePoint's
        /// SPAudit.Update saves the audit settings of the site or object.
        /// </summary>
        public void Update() { }
    }
}
