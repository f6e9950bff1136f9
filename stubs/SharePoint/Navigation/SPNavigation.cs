// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigation
    {
        public SPNavigationNodeCollection QuickLaunch { get; } = new SPNavigationNodeCollection();
    }

    public class SPNavigationNode
    {
        public SPNavigationNode(string title, string url, bool isExternal)
        {
            Title = title;
            Url = url;
        }

        internal SPNavigationNodeCollection Owner { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public SPUserResource TitleResource { get; } = new SPUserResource();

        /// <summary>
        /// Empty in this stub, so changes to Title or Url are not saved, whereas SharePoint's
        /// Update writes the node to the site.
        /// </summary>
        public void Update() { }

        public void Delete() { if (Owner != null) Owner.Remove(this); }
    }

    public class SPNavigationNodeCollection : IEnumerable<SPNavigationNode>
    {
        private readonly List<SPNavigationNode> nodes = new List<SPNavigationNode>();

        public int Count { get { return nodes.Count; } }
        public SPNavigationNode this[int index] { get { return nodes[index]; } }

        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            node.Owner = this;
            nodes.Add(node);
            return node;
        }

        internal void Remove(SPNavigationNode node) { nodes.Remove(node); }

        public IEnumerator<SPNavigationNode> GetEnumerator() { return nodes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
