/*
 * A plain data object describing a list item for a workflow, which XmlSerializer reads and writes
 * under the root element ListItemInfo. It holds a version number, a list type, display and list
 * names, an item URL, a disposition type and three identifiers kept as strings. Each property is a
 * direct get/set over its field with no checks or conversions. Values that a constructor does not
 * set keep their field defaults: 0 for the numbers, null for the strings and 2 for the disposition
 * type.
 */
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF
{
  /// <summary>
  /// XmlSerializer writes each public read/write property below as a child element; the public
  /// constants are not serialized.
  /// </summary>
  [XmlRoot("ListItemInfo")]
    public class ListItemInfo
    {
    private static readonly ILogger<ListItemInfo> logger = null;
    private int versionNumber = 0;
        private int listType = 0;
        private string displayName;
        private string displayItemUrl;
        private string listTypeName;
        private string listName;
        private string virtualServerGuid;
        private string siteGuid;
        private string webGuid;

        /// <summary>
        /// Values meant for DispositionType, but the property setter accepts any int, so nothing
        /// limits it to these two.
        /// </summary>
        public const int DO_NOTHING_DISPOSITION_TYPE = 1;
        public const int SET_APPROVED_DISPOSITION_TYPE = 2;
        /// <summary>
        /// Starts as SET_APPROVED_DISPOSITION_TYPE (2), so the parameterless and four-argument
        /// constructors keep that default.
        /// </summary>
        private int dispositionType = ListItemInfo.SET_APPROVED_DISPOSITION_TYPE;


        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; it creates the object this way
        /// and then fills it through the property setters.
        /// </summary>
        public ListItemInfo()
        {
        }

        /// <summary>
        /// Sets only the version and the three identifier strings. listType stays 0, the other
        /// strings stay null and the disposition stays 2.
        /// </summary>
        public ListItemInfo(int theVersionNumber,
                            string theVirtualServerGuid,
                            string theSiteGuid,
                            string theWebGuid)
        {
            versionNumber = theVersionNumber;
            virtualServerGuid = theVirtualServerGuid;
            siteGuid = theSiteGuid;
            webGuid = theWebGuid;
        }

        /// <summary>
        /// Chains to the full constructor with SET_APPROVED_DISPOSITION_TYPE, so items built this
        /// way get disposition 2.
        /// </summary>
        public ListItemInfo(int theVersionNumber,
                            int theListType,
                            string theDisplayName,
                            string theDisplayItemUrl,
                            string theListTypeName,
                            string theListName,
                            string theVirtualServerGuid,
                            string theSiteGuid,
                            string theWebGuid) : this(theVersionNumber, theListType, theDisplayName, theDisplayItemUrl, theListTypeName, theListName, ListItemInfo.SET_APPROVED_DISPOSITION_TYPE, theVirtualServerGuid, theSiteGuid, theWebGuid)
        {
        }

        public ListItemInfo(int theVersionNumber,
                            int theListType,
                            string theDisplayName,
                            string theDisplayItemUrl,
                            string theListTypeName,
                            string theListName,
                            int theDispositionType,
                            string theVirtualServerGuid,
                            string theSiteGuid,
                            string theWebGuid)
        {
            versionNumber = theVersionNumber;
            listType = theListType;
            displayName = theDisplayName;
            displayItemUrl = theDisplayItemUrl;
            listTypeName = theListTypeName;
            listName = theListName;
            dispositionType = theDispositionType;
            virtualServerGuid = theVirtualServerGuid;
            siteGuid = theSiteGuid;
            webGuid = theWebGuid;
        }

        public int VersionNumber
        {
            set { versionNumber = value;}
            get { return versionNumber;}
        }

        public int ListType
        {
            set { listType = value;}
            get { return listType;}
        }

        public int DispositionType
        {
            set { dispositionType = value;}
            get { return dispositionType;}
        }

        public string DisplayName
        {
            set { displayName = value;}
            get { return displayName;}
        }

        public string DisplayItemUrl
        {
            set { displayItemUrl = value;}
            get { return displayItemUrl;}
        }

        public string ListTypeName
        {
            set { listTypeName = value;}
            get { return listTypeName;}
        }

        public string ListName
        {
            set { listName = value;}
            get { return listName;}
        }

        /// <summary>
        /// The identifier strings are stored exactly as given and are never parsed as GUIDs, so any
        /// text or null is accepted.
        /// </summary>
        public string VirtualServerGuid
        {
            set { virtualServerGuid = value;}
            get { return virtualServerGuid;}
        }

        public string SiteGuid
        {
            set { siteGuid = value;}
            get { return siteGuid;}
        }

        public string WebGuid
        {
            set { webGuid = value;}
            get { return webGuid;}
        }
    }
}
