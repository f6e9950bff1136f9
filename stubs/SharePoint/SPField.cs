// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public enum SPFieldType { Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7, Boolean = 8, Number = 9, Currency = 10, URL = 11, MultiChoice = 15, User = 20 }

    public static class SPBuiltInFieldId
    {
        public static readonly Guid Title = new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247");
        public static readonly Guid Priority = new Guid("a8eb573e-9e11-481a-a8c9-1104a54b2fbd");
        public static readonly Guid ID = new Guid("1d22ea11-1e32-424e-89ab-9fedbadb6ce1");
    }

    public class SPField
    {
        internal SPField(string name, SPFieldType type, bool required)
        {
            // Only spaces are encoded here, whereas SharePoint also encodes other characters that
            // are not letters or digits and cuts internal names to 32 characters.
            InternalName = name.Replace(" ", "_x0020_");
            Title = name;
            Type = type;
            Required = required;
            Id = name == "Title" ? SPBuiltInFieldId.Title : name == "Priority" ? SPBuiltInFieldId.Priority : Guid.NewGuid();
        }

        public Guid Id { get; private set; }
        public string InternalName { get; private set; }
        public string Title { get; set; }
        public string StaticName { get { return InternalName; } }
        public SPFieldType Type { get; private set; }
        public bool Required { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnlyField { get; set; }
        public string DefaultValue { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public string TypeAsString { get { return Type.ToString(); } }

        public virtual object GetFieldValue(string value) { return value; }

        /// <summary>
        /// Does nothing here, whereas in SharePoint it saves the field's changed properties to the
        /// database.
        /// </summary>
        public void Update() { }
    }

    public class SPFieldChoice : SPField
    {
        internal SPFieldChoice(string name, bool required) : base(name, SPFieldType.Choice, required) { }

        public StringCollection Choices { get; } = new StringCollection();
    }

    public class SPFieldUser : SPField
    {
        internal SPFieldUser(string name, bool required) : base(name, SPFieldType.User, required) { }

        public override object GetFieldValue(string value) { return string.IsNullOrEmpty(value) ? null : new SPFieldUserValue(null, value); }
    }

    /// <summary>A user field value in the form "id;#login".</summary>
    public class SPFieldUserValue
    {
        public SPFieldUserValue(SPWeb web, string fieldValue)
        {
            string[] parts = fieldValue.Split(new[] { ";#" }, StringSplitOptions.None);
            int id;
            LookupId = int.TryParse(parts[0], out id) ? id : 0;
            LookupValue = parts[parts.Length - 1];
            User = web == null ? null : web.SiteUsers.FirstOrDefault(u => u.ID == LookupId || u.LoginName == LookupValue);
        }

        public SPFieldUserValue(SPWeb web, int id, string value) : this(web, id + ";#" + value) { }

        public int LookupId { get; private set; }
        public string LookupValue { get; private set; }
        public SPUser User { get; private set; }

        public override string ToString() { return LookupId + ";#" + LookupValue; }
    }

    public class SPFieldCollection : IEnumerable
    {
        private readonly List<SPField> fields = new List<SPField>();

        internal SPFieldCollection(SPList list) { List = list; }

        public SPList List { get; private set; }
        public int Count { get { return fields.Count; } }

        internal SPField Find(string name)
        {
            return fields.FirstOrDefault(f => string.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(f.Title, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Matches the title or the internal name, ignoring case, and throws ArgumentException when
        /// neither fits, whereas SharePoint's indexer looks up the display name only.
        /// </summary>
        public SPField this[string strDisplayName]
        {
            get { return Find(strDisplayName) ?? throw new ArgumentException("Field not found: " + strDisplayName); }
        }

        /// <summary>
        /// First throws InvalidOperationException for an unknown id, where SharePoint throws
        /// ArgumentException.
        /// </summary>
        public SPField this[Guid id] { get { return fields.First(f => f.Id == id); } }

        public SPField this[int index] { get { return fields[index]; } }

        public bool ContainsField(string fieldName) { return Find(fieldName) != null; }

        public SPField GetField(string strName) { return this[strName]; }

        public SPField GetFieldByInternalName(string strName)
        {
            return fields.FirstOrDefault(f => f.InternalName == strName) ?? throw new ArgumentException("Field not found: " + strName);
        }

        /// <summary>
        /// Types other than Choice and User get a plain SPField, where SharePoint makes its typed
        /// class, such as SPFieldText or SPFieldNumber.
        /// </summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            SPField field = type == SPFieldType.Choice ? new SPFieldChoice(strDisplayName, bRequired)
                : type == SPFieldType.User ? new SPFieldUser(strDisplayName, bRequired)
                : new SPField(strDisplayName, type, bRequired);
            fields.Add(field);
            return field.InternalName;
        }

        /// <summary>
        /// bCompactName is ignored, and the internal name is made as in the three-argument Add.
        /// </summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired, bool bCompactName, StringCollection choices)
        {
            string name = Add(strDisplayName, type, bRequired);
            SPFieldChoice choice = Find(name) as SPFieldChoice;
            if (choice != null && choices != null)
                foreach (string c in choices)
                    choice.Choices.Add(c);
            return name;
        }

        public string Add(SPField field)
        {
            fields.Add(field);
            return field.InternalName;
        }

        public void Delete(string strFieldName) { fields.Remove(this[strFieldName]); }

        public IEnumerator GetEnumerator() { return fields.GetEnumerator(); }
    }

    public struct SPContentTypeId
    {
        private readonly string id;

        public SPContentTypeId(string id) { this.id = id ?? string.Empty; }

        public static readonly SPContentTypeId Empty = new SPContentTypeId(string.Empty);

        public bool IsChildOf(SPContentTypeId id) { return ToString().StartsWith(id.ToString(), StringComparison.OrdinalIgnoreCase); }

        public override string ToString() { return id ?? string.Empty; }

        public override bool Equals(object obj) { return obj is SPContentTypeId && string.Equals(ToString(), obj.ToString(), StringComparison.OrdinalIgnoreCase); }

        public override int GetHashCode() { return ToString().ToUpperInvariant().GetHashCode(); }

        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return a.Equals(b); }

        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !a.Equals(b); }
    }

    public class SPContentType
    {
        /// <summary>
        /// contentTypes is ignored and Parent stays unset until it is assigned, whereas in
        /// SharePoint the parent follows from the id and Parent cannot be set.
        /// </summary>
        public SPContentType(SPContentTypeId contentTypeId, SPContentTypeCollection contentTypes, string name)
        {
            Id = contentTypeId;
            Name = name;
        }

        public SPContentTypeId Id { get; private set; }
        public SPContentType Parent { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public SPWorkflowAssociationCollection WorkflowAssociations { get; } = new SPWorkflowAssociationCollection();
        public SPFieldCollection Fields { get; } = new SPFieldCollection(null);
        public SPEventReceiverDefinitionCollection EventReceivers { get; } = new SPEventReceiverDefinitionCollection();

        public SPWorkflowAssociation AddWorkflowAssociation(SPWorkflowAssociation association) { return WorkflowAssociations.Add(association); }

        public void RemoveWorkflowAssociation(SPWorkflowAssociation association) { WorkflowAssociations.Remove(association); }

        /// <summary>
        /// Both Update overloads do nothing here, whereas SharePoint saves the content type and,
        /// with updateChildren, pushes the changes to derived types.
        /// </summary>
        public void Update() { }

        public void Update(bool updateChildren) { }
    }

    public class SPContentTypeCollection : IEnumerable
    {
        private readonly List<SPContentType> types = new List<SPContentType>();

        public int Count { get { return types.Count; } }
        public SPContentType this[int index] { get { return types[index]; } }
        public SPContentType this[string name] { get { return types.FirstOrDefault(t => t.Name == name); } }
        public SPContentType this[SPContentTypeId id] { get { return types.FirstOrDefault(t => t.Id == id); } }

        public SPContentType Add(SPContentType contentType)
        {
            types.Add(contentType);
            return contentType;
        }

        public void Delete(SPContentTypeId id) { types.RemoveAll(t => t.Id == id); }

        /// <summary>The content type whose id is the longest prefix of the given one.</summary>
        public SPContentTypeId BestMatch(SPContentTypeId contentTypeId)
        {
            SPContentType best = types.Where(t => contentTypeId.IsChildOf(t.Id)).OrderByDescending(t => t.Id.ToString().Length).FirstOrDefault();
            return best == null ? SPContentTypeId.Empty : best.Id;
        }

        public IEnumerator GetEnumerator() { return types.GetEnumerator(); }
    }
}
