// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0, ViewListItems = 0x1, AddListItems = 0x2, EditListItems = 0x4, DeleteListItems = 0x8,
        ApproveItems = 0x10, OpenItems = 0x20, ViewVersions = 0x40, ManageLists = 0x800,
        BrowseDirectories = 0x4000000, ManageWeb = 0x40000000, FullMask = 0x7FFFFFFFFFFFFFFF
    }

    public enum SPRoleType { None = 0, Guest = 1, Reader = 2, Contributor = 3, WebDesigner = 4, Administrator = 5, Editor = 6 }

    public abstract class SPMember
    {
        public int ID { get; internal set; }
    }

    public abstract class SPPrincipal : SPMember
    {
        public string Name { get; set; }
        public string LoginName { get; internal set; }
    }

    public class SPUser : SPPrincipal
    {
        internal SPUser(SPWeb web) { ParentWeb = web; }

        internal SPWeb ParentWeb { get; private set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        public bool IsSiteAdmin { get; set; }
        public bool IsDomainGroup { get; set; }
        public SPRegionalSettings RegionalSettings { get; set; }
        public Guid Sid { get; } = Guid.NewGuid();
        public SPGroupCollection Groups
        {
            get
            {
                SPGroupCollection result = new SPGroupCollection(ParentWeb);
                foreach (SPGroup g in ParentWeb.SiteGroups)
                    if (g.Users.Contains(this))
                        result.AddExisting(g);
                return result;
            }
        }

        /// <summary>
        /// Empty, since user properties change in memory at once here; SharePoint's Update saves
        /// them.
        /// </summary>
        public void Update() { }
    }

    public class SPGroup : SPPrincipal
    {
        internal SPGroup(SPWeb web) { Users = new SPUserCollection(web); }

        public string Description { get; set; }
        public bool OnlyAllowMembersViewMembership { get; set; }
        public SPUserCollection Users { get; private set; }
        public SPMember Owner { get; set; }

        public void AddUser(SPUser user) { Users.AddExisting(user); }

        public void RemoveUser(SPUser user) { Users.RemoveExisting(user); }

        public void Update() { }
    }

    public class SPUserCollection : IEnumerable<SPUser>
    {
        /// <summary>
        /// Static, so every user collection in the process draws IDs from one counter, and groups
        /// use a separate counter that starts at 1000. SharePoint numbers users and groups from one
        /// shared ID space per site collection.
        /// </summary>
        private static int nextId = 1;
        private readonly List<SPUser> users = new List<SPUser>();
        private readonly SPWeb web;

        internal SPUserCollection(SPWeb web) { this.web = web; }

        public int Count { get { return users.Count; } }
        public SPUser this[int index] { get { return users[index]; } }

        public SPUser this[string loginName]
        {
            get
            {
                return users.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase))
                    ?? throw new SPException("User cannot be found.");
            }
        }

        public SPUser GetByID(int id) { return users.First(u => u.ID == id); }

        public SPUser Add(string loginName, string email, string name, string notes)
        {
            SPUser user = new SPUser(web) { ID = nextId++, LoginName = loginName, Email = email, Name = name, Notes = notes };
            users.Add(user);
            return user;
        }

        internal void AddExisting(SPUser user) { if (!users.Contains(user)) users.Add(user); }

        internal void RemoveExisting(SPUser user) { users.Remove(user); }

        public void Remove(string loginName) { users.RemoveAll(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase)); }

        public IEnumerator<SPUser> GetEnumerator() { return users.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPGroupCollection : IEnumerable<SPGroup>
    {
        private static int nextId = 1000;
        private readonly List<SPGroup> groups = new List<SPGroup>();
        private readonly SPWeb web;

        internal SPGroupCollection(SPWeb web) { this.web = web; }

        public int Count { get { return groups.Count; } }
        public SPGroup this[int index] { get { return groups[index]; } }

        public SPGroup this[string name]
        {
            get { return groups.FirstOrDefault(g => g.Name == name) ?? throw new SPException("Group cannot be found."); }
        }

        public SPGroup GetByID(int id) { return groups.First(g => g.ID == id); }

        /// <summary>
        /// A name already in use adds a second group here, while SharePoint refuses a duplicate
        /// group name with an exception.
        /// </summary>
        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            SPGroup group = new SPGroup(web) { ID = nextId++, Name = name, LoginName = name, Owner = owner, Description = description };
            if (defaultUser != null)
                group.AddUser(defaultUser);
            groups.Add(group);
        }

        internal void AddExisting(SPGroup group) { groups.Add(group); }

        public void Remove(string name) { groups.RemoveAll(g => g.Name == name); }

        public IEnumerator<SPGroup> GetEnumerator() { return groups.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPRoleDefinition
    {
        public SPRoleDefinition() { }

        internal SPRoleDefinition(string name, SPRoleType type, SPBasePermissions permissions)
        {
            Name = name;
            Type = type;
            BasePermissions = permissions;
        }

        public int Id { get; internal set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public SPRoleType Type { get; private set; }
        public SPBasePermissions BasePermissions { get; set; }
        public int Order { get; set; }

        /// <summary>
        /// Empty in this stub; SharePoint's Update saves the role definition's changes.
        /// </summary>
        public void Update() { }
    }

    public class SPRoleDefinitionCollection : IEnumerable<SPRoleDefinition>
    {
        /// <summary>
        /// Only three definitions exist here, while a SharePoint web carries more, such as Design
        /// and Limited Access.
        /// </summary>
        private readonly List<SPRoleDefinition> definitions = new List<SPRoleDefinition>
        {
            new SPRoleDefinition("Read", SPRoleType.Reader, SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewVersions),
            new SPRoleDefinition("Contribute", SPRoleType.Contributor, SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewVersions | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems),
            new SPRoleDefinition("Full Control", SPRoleType.Administrator, SPBasePermissions.FullMask),
        };

        internal SPRoleDefinitionCollection(SPWeb web) { }

        public int Count { get { return definitions.Count; } }
        public SPRoleDefinition this[int index] { get { return definitions[index]; } }

        public SPRoleDefinition this[string name]
        {
            get { return definitions.FirstOrDefault(d => d.Name == name) ?? throw new SPException("Role definition not found: " + name); }
        }

        public string Xml
        {
            get { return "<RoleDefinitions>" + string.Concat(definitions.Select(d => "<RoleDefinition Name=\"" + System.Security.SecurityElement.Escape(d.Name) + "\" />")) + "</RoleDefinitions>"; }
        }

        public SPRoleDefinition GetByType(SPRoleType roleType) { return definitions.First(d => d.Type == roleType); }

        public void Add(SPRoleDefinition role)
        {
            if (definitions.Any(d => d.Name == role.Name))
                throw new SPException("A role with this name already exists.");
            definitions.Add(role);
        }

        public void Delete(string name) { definitions.RemoveAll(d => d.Name == name); }

        /// <summary>
        /// Does nothing, while SharePoint gives the web its own role definitions here, copied from
        /// the parent when copyRoleDefinitions is true.
        /// </summary>
        public void BreakInheritance(bool copyRoleDefinitions, bool keepRoleAssignments) { }

        public IEnumerator<SPRoleDefinition> GetEnumerator() { return definitions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPRoleDefinitionBindingCollection : List<SPRoleDefinition>
    {
    }

    public class SPRoleAssignment
    {
        public SPRoleAssignment(SPPrincipal principal) { Member = principal; }

        public SPRoleAssignment(string logonName, string email, string name, string notes)
        {
            Member = new SPUser(null) { LoginName = logonName, Email = email, Name = name, Notes = notes };
        }

        public SPPrincipal Member { get; private set; }
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; } = new SPRoleDefinitionBindingCollection();

        /// <summary>
        /// Empty in this stub; SharePoint's Update saves the assignment's role definition bindings.
        /// </summary>
        public void Update() { }
    }

    public class SPRoleAssignmentCollection : IEnumerable<SPRoleAssignment>
    {
        private readonly List<SPRoleAssignment> assignments = new List<SPRoleAssignment>();

        public int Count { get { return assignments.Count; } }
        public SPRoleAssignment this[int index] { get { return assignments[index]; } }

        internal void Clear() { assignments.Clear(); }

        public void Add(SPRoleAssignment roleAssignment)
        {
            SPRoleAssignment existing = assignments.FirstOrDefault(a => a.Member.LoginName == roleAssignment.Member.LoginName);
            if (existing == null)
                assignments.Add(roleAssignment);
            else
                existing.RoleDefinitionBindings.AddRange(roleAssignment.RoleDefinitionBindings.Where(r => !existing.RoleDefinitionBindings.Contains(r)));
        }

        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
        {
            return assignments.FirstOrDefault(a => a.Member.LoginName == principal.LoginName) ?? throw new ArgumentException("No role assignment for " + principal.LoginName);
        }

        public void Remove(SPPrincipal principal) { assignments.RemoveAll(a => a.Member.LoginName == principal.LoginName); }

        public void Remove(int index) { assignments.RemoveAt(index); }

        public IEnumerator<SPRoleAssignment> GetEnumerator() { return assignments.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    public class SPDuplicateObjectException : SPException
    {
        public SPDuplicateObjectException(string message) : base(message) { }
    }
}
