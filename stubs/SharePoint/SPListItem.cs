// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    /// <summary>Base of lists, items and webs that carry role assignments.</summary>
    public class SPSecurableObject
    {
        public SPRoleAssignmentCollection RoleAssignments { get; } = new SPRoleAssignmentCollection();
        public bool HasUniqueRoleAssignments { get; private set; }

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            HasUniqueRoleAssignments = true;
            if (!copyRoleAssignments)
                RoleAssignments.Clear();
        }

        /// <summary>
        /// clearSubscopes is ignored, while SharePoint uses it to reset the unique permissions of
        /// child objects.
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes) { BreakRoleInheritance(copyRoleAssignments); }

        /// <summary>
        /// Only clears the flag and keeps the unique role assignments, whereas SharePoint drops
        /// them and inherits the parent's again.
        /// </summary>
        public void ResetRoleInheritance() { HasUniqueRoleAssignments = false; }

        /// <summary>
        /// Always true, for any user and mask, so no permission check made through this stub fails;
        /// SharePoint checks the actual permissions.
        /// </summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask) { return true; }

        public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissionMask) { return true; }
    }

    public abstract class SPItem : SPSecurableObject
    {
        public abstract object this[string fieldName] { get; set; }
    }

    public class SPListItem : SPItem
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private bool added;

        internal SPListItem(SPList list, int id, SPFolder folder, string name, bool isFolder)
        {
            ParentList = list;
            ID = id;
            ParentFolder = folder;
            IsFolder = isFolder;
            Name = name;
            UniqueId = Guid.NewGuid();
            Versions = new SPListItemVersionCollection(this);
            Properties = new Hashtable();
            Workflows = new SPWorkflowCollection();
            ContentType = list.ContentTypes.Count > 0 ? list.ContentTypes[0] : null;
            if (isFolder)
                Folder = new SPFolder(list, folder, name) { Item = this };
            values["Created"] = values["Modified"] = DateTime.Now;
        }

        internal bool IsFolder { get; private set; }
        internal SPFolder ParentFolder { get; private set; }

        public int ID { get; private set; }
        public Guid UniqueId { get; private set; }
        public SPList ParentList { get; private set; }
        public SPWeb Web { get { return ParentList.ParentWeb; } }
        public string Name { get; set; }
        public string Title { get { return Convert.ToString(this["Title"]); } }
        public string Url { get { return ParentFolder.Url + "/" + Name; } }
        public SPFile File { get; internal set; }
        public SPFolder Folder { get; private set; }
        public SPContentType ContentType { get; set; }
        public SPContentTypeId ContentTypeId { get { return ContentType == null ? SPContentTypeId.Empty : ContentType.Id; } }
        public SPFieldCollection Fields { get { return ParentList.Fields; } }
        public SPListItemVersionCollection Versions { get; private set; }
        public Hashtable Properties { get; private set; }
        public SPWorkflowCollection Workflows { get; private set; }
        public Guid ParentListId { get { return ParentList.ID; } }
        public SPWorkflowTaskCollection Tasks { get; } = new SPWorkflowTaskCollection();

        public override object this[string fieldName]
        {
            get
            {
                object value;
                if (values.TryGetValue(fieldName, out value))
                    return value;
                SPField field = ParentList.Fields.Find(fieldName);
                if (field == null)
                    throw new ArgumentException("Field not found: " + fieldName);
                return values.TryGetValue(field.InternalName, out value) ? value : null;
            }
            set
            {
                // A name that matches no field stores a new value under that name instead of
                // throwing, as SharePoint does.
                SPField field = ParentList.Fields.Find(fieldName);
                values[field == null ? fieldName : field.InternalName] = value;
            }
        }

        public object this[Guid fieldId]
        {
            get { return this[ParentList.Fields[fieldId].InternalName]; }
            set { this[ParentList.Fields[fieldId].InternalName] = value; }
        }

        /// <summary>
        /// Adds a new version on every call, whatever the list's EnableVersioning, so Versions
        /// grows with each update; SharePoint keeps a single version while versioning is off.
        /// </summary>
        public void Update()
        {
            values["Modified"] = DateTime.Now;
            SystemUpdate(true);
        }

        public void SystemUpdate() { SystemUpdate(true); }

        /// <summary>Saves the changes into the current version instead of a new one.</summary>
        public void UpdateOverwriteVersion()
        {
            SystemUpdate(false);
            if (Versions.Count > 0)
                foreach (KeyValuePair<string, object> v in values)
                    Versions[0].Values[v.Key] = v.Value;
        }

        public void SystemUpdate(bool incrementListItemVersion)
        {
            if (!added)
            {
                ParentList.items.Add(this);
                added = true;
            }
            if (incrementListItemVersion)
                Versions.Snapshot(values);
        }

        public void Delete() { ParentList.items.Remove(this); }

        /// <summary>
        /// Deletes the item for good, while SharePoint moves it to the Recycle Bin.
        /// </summary>
        public void Recycle() { Delete(); }

        internal IDictionary<string, object> Values { get { return values; } }
    }

    public class SPListItemVersionCollection : IEnumerable
    {
        private readonly List<SPListItemVersion> versions = new List<SPListItemVersion>();
        private readonly SPListItem item;

        internal SPListItemVersionCollection(SPListItem item) { this.item = item; }

        internal void Snapshot(IDictionary<string, object> values)
        {
            versions.Insert(0, new SPListItemVersion(item, (versions.Count + 1) + ".0", new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase)));
        }

        public int Count { get { return versions.Count; } }
        public SPListItemVersion this[int index] { get { return versions[index]; } }

        public SPListItemVersion GetVersionFromLabel(string versionLabel)
        {
            return versions.FirstOrDefault(v => v.VersionLabel == versionLabel);
        }

        public IEnumerator GetEnumerator() { return versions.GetEnumerator(); }
    }

    public class SPListItemVersion
    {
        private readonly Dictionary<string, object> values;

        internal IDictionary<string, object> Values { get { return values; } }

        internal SPListItemVersion(SPListItem item, string label, Dictionary<string, object> values)
        {
            ListItem = item;
            VersionLabel = label;
            this.values = values;
            Created = DateTime.Now;
        }

        public SPListItem ListItem { get; private set; }
        public string VersionLabel { get; private set; }
        public DateTime Created { get; private set; }
        public object this[string fieldName] { get { object v; return values.TryGetValue(fieldName, out v) ? v : null; } }
        public SPFieldCollection Fields { get { return ListItem.Fields; } }
    }
}
