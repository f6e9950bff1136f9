// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPFolder
    {
        internal SPFolder(SPList list, SPFolder parent, string name)
        {
            ParentList = list;
            ParentFolder = parent;
            Name = name;
        }

        internal SPList ParentList { get; private set; }
        public SPFolder ParentFolder { get; private set; }
        public string Name { get; private set; }
        public SPListItem Item { get; internal set; }
        public bool Exists { get { return ParentList != null; } }
        public Guid ParentListId { get { return ParentList == null ? Guid.Empty : ParentList.ID; } }
        public string Url { get { return ParentFolder == null ? Name : ParentFolder.Url + "/" + Name; } }
        public string ServerRelativeUrl { get { return ParentList == null ? "/" + Url : ParentList.ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + Url; } }

        public SPFolderCollection SubFolders { get { return new SPFolderCollection(this); } }

        public SPFileCollection Files { get { return new SPFileCollection(this); } }

        /// <summary>The content types offered for new items: the unique order when one is set, else the list's.</summary>
        public IList<SPContentType> ContentTypeOrder
        {
            get { return UniqueContentTypeOrder ?? (ParentList == null ? new List<SPContentType>() : ParentList.ContentTypes.Cast<SPContentType>().ToList()); }
        }

        public IList<SPContentType> UniqueContentTypeOrder { get; set; }

        internal IEnumerable<SPFolder> AllFolders()
        {
            return ParentList == null ? Enumerable.Empty<SPFolder>() : ParentList.items.Where(i => i.IsFolder).Select(i => i.Folder);
        }

        /// <summary>
        /// Does nothing here, whereas SharePoint saves the folder's changed properties.
        /// </summary>
        public void Update() { }

        public void Delete()
        {
            if (Item != null)
                Item.Delete();
        }
    }

    public class SPFolderCollection : IEnumerable
    {
        private readonly SPFolder parent;

        internal SPFolderCollection(SPFolder parent) { this.parent = parent; }

        private IEnumerable<SPFolder> Folders { get { return parent.AllFolders().Where(f => f.ParentFolder == parent); } }

        public int Count { get { return Folders.Count(); } }

        public SPFolder Add(string strUrl)
        {
            string name = strUrl.TrimEnd('/').Substring(strUrl.TrimEnd('/').LastIndexOf('/') + 1);
            SPListItem item = parent.ParentList.NewItem(parent, name, true);
            item["Title"] = name;
            item.SystemUpdate(false);
            return item.Folder;
        }

        public IEnumerator GetEnumerator() { return Folders.GetEnumerator(); }
    }

    public class SPFile
    {
        public enum SPCheckOutType { Online = 0, Offline = 1, None = 2 }

        private byte[] content;

        internal SPFile(SPListItem item, string url)
        {
            Item = item;
            url_ = url;
        }

        private readonly string url_;

        public SPListItem Item { get; private set; }
        public bool Exists { get { return Item != null; } }
        public string Name { get { return Item == null ? url_.Substring(url_.LastIndexOf('/') + 1) : Item.Name; } }
        public string Url { get { return Item == null ? url_ : Item.Url; } }
        public string ServerRelativeUrl { get { return Item == null ? "/" + url_ : Item.ParentList.ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + Item.Url; } }
        public SPList ParentList { get { return Item == null ? null : Item.ParentList; } }
        public SPFolder ParentFolder { get { return Item == null ? null : Item.ParentFolder; } }
        public SPCheckOutType CheckOutType { get; private set; } = SPCheckOutType.None;
        public long Length { get { return content == null ? 0 : content.Length; } }
        public SPFileVersionCollection Versions { get { return new SPFileVersionCollection(Item == null ? null : Item.Versions); } }

        public byte[] OpenBinary() { return content == null ? new byte[0] : (byte[])content.Clone(); }

        public System.IO.Stream OpenBinaryStream() { return new System.IO.MemoryStream(OpenBinary(), false); }

        public SPUser Author { get; internal set; }

        /// <summary>The property bag of the file's item.</summary>
        public Hashtable Properties { get { return Item == null ? new Hashtable() : Item.Properties; } }

        public void SaveBinary(byte[] file) { content = (byte[])file.Clone(); }

        public SPUser CheckedOutByUser { get; private set; }

        /// <summary>
        /// Sets the state even when the file is already checked out, whereas SharePoint refuses a
        /// file checked out to another user.
        /// </summary>
        public void CheckOut()
        {
            CheckOutType = SPCheckOutType.Online;
            CheckedOutByUser = Item == null ? null : Item.Web.CurrentUser;
        }

        /// <summary>Moves the item to another folder of the same web, given as a URL ending in the new name.</summary>
        public void MoveTo(string newUrl)
        {
            // A new item is made and the old one deleted, so the item's ID does not follow the
            // file as it does in SharePoint's MoveTo. The author becomes the current user, and the
            // old item's versions are not copied.
            int slash = newUrl.TrimEnd('/').LastIndexOf('/');
            SPFolder target = Item.Web.GetFolder(newUrl.Substring(0, slash));
            if (!target.Exists)
                throw new System.IO.DirectoryNotFoundException("No folder for " + newUrl);
            SPFile moved = Create(target, newUrl.Substring(slash + 1), OpenBinary());
            foreach (KeyValuePair<string, object> v in Item.Values.ToList())
                moved.Item.Values[v.Key] = v.Value;
            Item.Delete();
            Item = moved.Item;
        }

        public void CheckIn(string comment) { CheckIn(comment, SPCheckinType.MinorCheckIn); }

        /// <summary>
        /// The comment and check-in type are ignored, and a file that was not checked out is
        /// accepted. SharePoint records the comment, numbers the version by type and throws when
        /// the file is not checked out.
        /// </summary>
        public void CheckIn(string comment, SPCheckinType checkinType)
        {
            CheckOutType = SPCheckOutType.None;
            CheckedOutByUser = null;
            if (Item != null)
                Item.SystemUpdate(true);
        }

        public void UndoCheckOut()
        {
            CheckOutType = SPCheckOutType.None;
            CheckedOutByUser = null;
        }

        public void Update() { if (Item != null) Item.Update(); }

        public void Delete() { if (Item != null) Item.Delete(); }

        internal static SPFile Create(SPFolder folder, string name, byte[] data)
        {
            SPListItem item = folder.ParentList.NewItem(folder, name, false);
            SPFile file = new SPFile(item, null);
            file.content = (byte[])data.Clone();
            file.Author = item.Web.CurrentUser;
            item.File = file;
            item.SystemUpdate(true);
            return file;
        }
    }

    public class SPFileCollection : IEnumerable
    {
        private readonly SPFolder folder;
        private readonly SPWeb web;

        internal SPFileCollection(SPFolder folder, SPWeb web = null)
        {
            this.folder = folder;
            this.web = web ?? (folder == null ? null : folder.ParentList.ParentWeb);
        }

        private IEnumerable<SPFile> Files
        {
            get { return folder == null ? Enumerable.Empty<SPFile>() : folder.ParentList.items.Where(i => i.File != null && i.ParentFolder == folder).Select(i => i.File); }
        }

        public int Count { get { return Files.Count(); } }

        public SPFile this[string urlOfFile]
        {
            get
            {
                // Only the name after the last slash is used, so the folder part of the URL is
                // ignored, whereas SharePoint resolves the whole URL.
                string name = urlOfFile.Substring(urlOfFile.LastIndexOf('/') + 1);
                return Files.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("File not found: " + urlOfFile);
            }
        }

        /// <summary>Adds a file to this folder, or by a URL of the form "Library/Folder/Name" under its web.</summary>
        public SPFile Add(string urlOfFile, byte[] file) { return Add(urlOfFile, file, true); }

        public SPFile Add(string urlOfFile, System.IO.Stream file, bool overwrite) { return Add(urlOfFile, ReadAll(file), overwrite); }

        /// <summary>Adds the file with the given author and editor ("Author"/"Editor" fields) and times.</summary>
        public SPFile Add(string urlOfFile, System.IO.Stream file, SPUser createdBy, SPUser modifiedBy, DateTime timeCreated, DateTime timeLastModified)
        {
            SPFile added = Add(urlOfFile, ReadAll(file), false);
            added.Author = createdBy;
            added.Item.Values["Author"] = createdBy;
            added.Item.Values["Editor"] = modifiedBy;
            added.Item.Values["Created"] = timeCreated;
            added.Item.Values["Modified"] = timeLastModified;
            return added;
        }

        /// <summary>The whole content of the stream, from its start where it can seek.</summary>
        private static byte[] ReadAll(System.IO.Stream stream)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            System.IO.MemoryStream copy = new System.IO.MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            SPFolder target = folder;
            string name = urlOfFile;
            int slash = urlOfFile.LastIndexOf('/');
            if (target == null || slash >= 0)
            {
                target = web.GetFolder(slash < 0 ? string.Empty : urlOfFile.Substring(0, slash));
                if (!target.Exists)
                    throw new System.IO.DirectoryNotFoundException("No folder for " + urlOfFile);
                name = urlOfFile.Substring(slash + 1);
            }
            SPFile existing = new SPFileCollection(target).Files.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (!overwrite)
                    throw new InvalidOperationException("File exists: " + urlOfFile);
                existing.SaveBinary(file);
                existing.Item.SystemUpdate(true);
                return existing;
            }
            return SPFile.Create(target, name, file);
        }

        public IEnumerator GetEnumerator() { return Files.GetEnumerator(); }
    }

    /// <summary>The item's versions seen as file versions (their field values as properties).</summary>
    public class SPFileVersionCollection : IEnumerable
    {
        /// <summary>
        /// SharePoint's file versions leave out the current version while its item versions include
        /// it, but here the file versions are the item's versions as they are.
        /// </summary>
        private readonly SPListItemVersionCollection versions;

        internal SPFileVersionCollection(SPListItemVersionCollection versions) { this.versions = versions; }

        public int Count { get { return versions == null ? 0 : versions.Count; } }

        public SPFileVersion GetVersionFromLabel(string versionLabel)
        {
            SPListItemVersion v = versions == null ? null : versions.GetVersionFromLabel(versionLabel);
            return v == null ? null : new SPFileVersion(v);
        }

        public IEnumerator GetEnumerator()
        {
            return (versions == null ? Enumerable.Empty<SPFileVersion>() : versions.Cast<SPListItemVersion>().Select(v => new SPFileVersion(v))).GetEnumerator();
        }
    }

    public class SPFileVersion
    {
        internal SPFileVersion(SPListItemVersion version)
        {
            VersionLabel = version.VersionLabel;
            Properties = new Hashtable();
            foreach (KeyValuePair<string, object> v in version.Values)
                Properties[v.Key.Replace("_x0020_", string.Empty)] = v.Value;
        }

        public string VersionLabel { get; private set; }
        public Hashtable Properties { get; private set; }
    }
}
