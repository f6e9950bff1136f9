// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public enum SPBaseType { UnspecifiedBaseType = -1, GenericList = 0, DocumentLibrary = 1, DiscussionBoard = 3, Survey = 4, Issue = 5 }

    public enum SPListTemplateType { InvalidType = -1, GenericList = 100, DocumentLibrary = 101, Tasks = 107, WorkflowHistory = 140, WebPartCatalog = 113 }

    public enum SPCheckinType { MinorCheckIn = 0, MajorCheckIn = 1, OverwriteCheckIn = 2 }

    public class SPListCollection : IEnumerable<SPList>
    {
        private readonly List<SPList> lists = new List<SPList>();
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web) { this.web = web; }

        internal void AddExisting(SPList list) { lists.Add(list); }

        public int Count { get { return lists.Count; } }

        public SPList this[int index] { get { return lists[index]; } }

        public SPList this[Guid id] { get { return lists.First(l => l.ID == id); } }

        public SPList this[string title]
        {
            get
            {
                SPList list = TryGetList(title);
                if (list == null)
                    throw new ArgumentException("List does not exist: " + title);
                return list;
            }
        }

        public SPList TryGetList(string listTitle)
        {
            return lists.FirstOrDefault(l => string.Equals(l.Title, listTitle, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A list from a feature's template: its URL names the root folder; one with a document template is a library.</summary>
        public Guid Add(string title, string description, string url, string featureId, int templateType, string docTemplateType, SPListTemplate.QuickLaunchOptions quickLaunchOptions)
        {
            SPList list = new SPList(web, title, description, (SPListTemplateType)templateType, url, docTemplateType != null ? SPBaseType.DocumentLibrary : SPBaseType.GenericList);
            list.OnQuickLaunch = quickLaunchOptions == SPListTemplate.QuickLaunchOptions.On;
            lists.Add(list);
            return list.ID;
        }

        public Guid Add(string title, string description, SPListTemplate template) { return Add(title, description, template.Type); }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            SPList list = new SPList(web, title, description, templateType);
            lists.Add(list);
            return list.ID;
        }

        public void Delete(Guid id) { lists.RemoveAll(l => l.ID == id); }

        public IEnumerator<SPList> GetEnumerator() { return lists.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPList : SPSecurableObject
    {
        private int nextId = 1;
        internal readonly List<SPListItem> items = new List<SPListItem>();

        internal SPList(SPWeb web, string title, string description, SPListTemplateType templateType)
            : this(web, title, description, templateType, title.Replace(" ", string.Empty), templateType == SPListTemplateType.DocumentLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList)
        {
        }

        internal SPList(SPWeb web, string title, string description, SPListTemplateType templateType, string url, SPBaseType baseType)
        {
            ParentWeb = web;
            ID = Guid.NewGuid();
            Title = title;
            Description = description;
            BaseTemplate = templateType;
            BaseType = baseType;
            RootFolder = new SPFolder(this, null, url);
            Fields = new SPFieldCollection(this);
            Fields.Add("Title", SPFieldType.Text, false);
            Views = new SPViewCollection(this);
            ContentTypes = new SPContentTypeCollection();
            ContentTypes.Add(new SPContentType(SPContentTypeId.Empty, null, BaseType == SPBaseType.DocumentLibrary ? "Document" : "Item"));
            WorkflowAssociations = new SPWorkflowAssociationCollection();
            EventReceivers = new SPEventReceiverDefinitionCollection();
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        public SPBaseType BaseType { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public string ParentWebUrl { get { return ParentWeb.ServerRelativeUrl; } }
        public SPFolder RootFolder { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPViewCollection Views { get; private set; }
        /// <summary>
        /// Reading this adds an "All Items" view when the list has none, whereas SharePoint's
        /// getter creates no view.
        /// </summary>
        public SPView DefaultView { get { return Views.Count > 0 ? Views[0] : Views.Add("All Items", null, null, 0, true, true); } }
        /// <summary>
        /// Always built as Forms/AllItems.aspx under the root folder, whatever the default view or
        /// list type, while SharePoint returns the actual default view's URL.
        /// </summary>
        public string DefaultViewUrl { get { return RootFolder.ServerRelativeUrl + "/Forms/AllItems.aspx"; } }
        public SPContentTypeCollection ContentTypes { get; private set; }
        public SPWorkflowAssociationCollection WorkflowAssociations { get; private set; }
        public SPEventReceiverDefinitionCollection EventReceivers { get; private set; }
        public bool EnableVersioning { get; set; }
        public bool ForceCheckout { get; set; }
        public bool EnableAssignToEmail { get; set; }
        public SPUserResource DescriptionResource { get; } = new SPUserResource();
        public bool ContentTypesEnabled { get; set; }
        public bool OnQuickLaunch { get; set; }
        public bool Hidden { get; set; }
        public int ItemCount { get { return items.Count; } }
        public SPListItemCollection Items { get { return new SPListItemCollection(this, items.Where(i => !i.IsFolder)); } }
        public SPListItemCollection Folders { get { return new SPListItemCollection(this, items.Where(i => i.IsFolder)); } }

        internal SPListItem NewItem(SPFolder folder, string name, bool isFolder)
        {
            SPListItem item = new SPListItem(this, nextId++, folder ?? RootFolder, name, isFolder);
            return item;
        }

        public SPListItem AddItem() { return NewItem(RootFolder, null, false); }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = items.FirstOrDefault(i => i.ID == id);
            if (item == null)
                throw new ArgumentException("Item does not exist: " + id);
            return item;
        }

        public SPListItem GetItemByUniqueId(Guid uniqueId) { return items.First(i => i.UniqueId == uniqueId); }

        /// <summary>Filters by the query's folder and its Where clause (Eq, Neq, Contains, BeginsWith, IsNull, IsNotNull, And, Or).</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            IEnumerable<SPListItem> result = items.Where(i => !i.IsFolder);
            if (query.Folder != null)
                result = result.Where(i => i.ParentFolder == query.Folder);
            XElement where = string.IsNullOrEmpty(query.Query) ? null : XElement.Parse("<Query>" + query.Query + "</Query>").Element("Where");
            if (where != null && where.HasElements)
                result = result.Where(i => Caml.Match(where.Elements().First(), i));
            if (query.RowLimit > 0)
                result = result.Take((int)query.RowLimit);
            return new SPListItemCollection(this, result);
        }

        public SPListItemCollection GetItems(SPView view) { return GetItems(new SPQuery(view)); }

        /// <summary>
        /// Does nothing in this stub, whose list properties change in memory at once; SharePoint's
        /// Update commits the list's changes.
        /// </summary>
        public void Update() { }

        /// <summary>
        /// Returns the association unchanged and stores nothing, unlike SharePoint, which saves the
        /// changed association to the list.
        /// </summary>
        public SPWorkflowAssociation UpdateWorkflowAssociation(SPWorkflowAssociation association) { return association; }

        public void Delete() { ParentWeb.Lists.Delete(ID); }

        /// <summary>
        /// Removes the list outright and returns the list's own ID, while SharePoint moves it to
        /// the Recycle Bin and returns the recycle bin item's ID.
        /// </summary>
        public Guid Recycle()
        {
            Delete();
            return ID;
        }
    }

    internal static class Caml
    {
        /// <summary>
        /// Every value is compared as case-insensitive text, so the Value element's Type is ignored
        /// and numbers or dates never compare by magnitude. Operators such as Gt, Lt, Geq, Leq and
        /// In throw NotSupportedException here, although SharePoint supports them.
        /// </summary>
        internal static bool Match(XElement e, SPListItem item)
        {
            switch (e.Name.LocalName)
            {
                case "And": return e.Elements().All(c => Match(c, item));
                case "Or": return e.Elements().Any(c => Match(c, item));
            }
            string field = (string)e.Element("FieldRef").Attribute("Name");
            string actual = Convert.ToString(item[field]);
            string expected = (string)e.Element("Value");
            switch (e.Name.LocalName)
            {
                case "Eq": return string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
                case "Neq": return !string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
                case "Contains": return actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith": return actual.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
                case "IsNull": return actual.Length == 0;
                case "IsNotNull": return actual.Length > 0;
            }
            throw new NotSupportedException("CAML operator " + e.Name.LocalName);
        }
    }

    public class SPQuery
    {
        public SPQuery() { }

        public SPQuery(SPView view)
        {
            Query = view.Query;
            ViewFields = view.ViewFields.SchemaXml;
            RowLimit = view.RowLimit;
        }

        public string Query { get; set; }
        public string ViewFields { get; set; }
        public string ViewAttributes { get; set; }
        public uint RowLimit { get; set; }
        public bool DatesInUtc { get; set; }
        public bool ViewFieldsOnly { get; set; }
        public SPFolder Folder { get; set; }
    }

    public class SPSiteDataQuery
    {
        public string Lists { get; set; }
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public string Webs { get; set; }
        public uint RowLimit { get; set; }
    }

    public class SPViewCollection : IEnumerable<SPView>
    {
        private readonly List<SPView> views = new List<SPView>();
        private readonly SPList list;

        internal SPViewCollection(SPList list) { this.list = list; }

        public int Count { get { return views.Count; } }
        public SPView this[int index] { get { return views[index]; } }
        public SPView this[string title] { get { return views.First(v => v.Title == title); } }

        /// <summary>
        /// The view fields and paging arguments are ignored, so the new view's ViewFields stays
        /// empty, while SharePoint applies both.
        /// </summary>
        public SPView Add(string strViewName, System.Collections.Specialized.StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault)
        {
            SPView view = new SPView { Title = strViewName, Query = strQuery, RowLimit = iRowLimit, ParentList = list };
            if (bMakeViewDefault)
                views.Insert(0, view);
            else
                views.Add(view);
            return view;
        }

        internal void MakeDefault(SPView view)
        {
            views.Remove(view);
            views.Insert(0, view);
        }

        public IEnumerator<SPView> GetEnumerator() { return views.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPView
    {
        public Guid ID { get; } = Guid.NewGuid();
        public string Title { get; set; }
        public string Query { get; set; }
        public SPViewFieldCollection ViewFields { get; } = new SPViewFieldCollection();
        public uint RowLimit { get; set; }
        public SPList ParentList { get; internal set; }

        /// <summary>The list's default view is the first of its views.</summary>
        public bool DefaultView
        {
            get { return ParentList.Views[0] == this; }
            set { if (value) ParentList.Views.MakeDefault(this); }
        }

        /// <summary>
        /// Empty, since views here change in memory at once; SharePoint's Update saves the view's
        /// changes.
        /// </summary>
        public void Update() { }
    }

    public class SPViewFieldCollection : System.Collections.Specialized.StringCollection
    {
        public string SchemaXml { get { return string.Concat(this.Cast<string>().Select(f => "<FieldRef Name=\"" + f + "\"/>")); } }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items)
        {
            List = list;
            this.items = items.ToList();
        }

        public SPList List { get; private set; }
        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }

        public SPListItem Add() { return List.AddItem(); }

        public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            SPFolder parent = List.ParentWeb.GetFolder(folderUrl);
            SPListItem item = List.NewItem(parent.Exists ? parent : List.RootFolder, leafName, underlyingObjectType == SPFileSystemObjectType.Folder);
            return item;
        }

        public SPListItem GetItemById(int id) { return List.GetItemById(id); }

        /// <summary>The items as rowset XML: one z:row with an ows_ attribute per value.</summary>
        public string Xml
        {
            get
            {
                XNamespace rs = "urn:schemas-microsoft-com:rowset", z = "#RowsetSchema";
                return new XElement("xml", new XAttribute(XNamespace.Xmlns + "rs", rs), new XAttribute(XNamespace.Xmlns + "z", z),
                    new XElement(rs + "data", new XAttribute("ItemCount", items.Count),
                        items.Select(i => new XElement(z + "row", new XAttribute("ows_ID", i.ID),
                            i.Values.Where(v => v.Value != null).Select(v => new XAttribute("ows_" + XmlConvert.EncodeLocalName(v.Key), Convert.ToString(v.Value))))))).ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>One column per field of the list, one row per item.</summary>
        public DataTable GetDataTable()
        {
            if (items.Count == 0)
                return null;
            DataTable table = new DataTable();
            foreach (SPField f in List.Fields)
                table.Columns.Add(f.InternalName);
            table.Columns.Add("ID");
            foreach (SPListItem item in items)
            {
                DataRow row = table.NewRow();
                foreach (SPField f in List.Fields)
                    row[f.InternalName] = Convert.ToString(item[f.InternalName]);
                row["ID"] = item.ID;
                table.Rows.Add(row);
            }
            return table;
        }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class SPListTemplate
    {
        public enum QuickLaunchOptions { Off = 0, On = 1, DoNotChange = 2 }

        internal SPListTemplate(string internalName, SPListTemplateType type)
        {
            InternalName = internalName;
            Type = type;
        }

        public string InternalName { get; private set; }
        public SPListTemplateType Type { get; private set; }
    }

    /// <summary>The built-in list templates.</summary>
    public class SPListTemplateCollection : List<SPListTemplate>
    {
        /// <summary>
        /// Only three templates exist here, while SharePoint offers many more built-in list
        /// templates.
        /// </summary>
        internal SPListTemplateCollection()
        {
            Add(new SPListTemplate("custlist", SPListTemplateType.GenericList));
            Add(new SPListTemplate("doclib", SPListTemplateType.DocumentLibrary));
            Add(new SPListTemplate("tasks", SPListTemplateType.Tasks));
        }
    }

    public enum SPFileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }
}
