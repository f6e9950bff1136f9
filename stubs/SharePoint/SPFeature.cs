// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPFeature
    {
        internal SPFeature(Guid id, object parent) { DefinitionId = id; Parent = parent; }

        public Guid DefinitionId { get; private set; }
        /// <summary>The web, site or web application the feature is activated on.</summary>
        public object Parent { get; private set; }
        public SPFeatureDefinition Definition { get { return new SPFeatureDefinition(DefinitionId); } }
    }

    public class SPFeatureDefinition
    {
        internal SPFeatureDefinition(Guid id) { Id = id; }

        public Guid Id { get; private set; }
        /// <summary>
        /// Gives the id as text in this stub, whereas SharePoint gives the feature's own name from
        /// its definition.
        /// </summary>
        public string DisplayName { get { return Id.ToString(); } }
    }

    /// <summary>The features activated on a scope, kept in memory.</summary>
    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly List<SPFeature> features = new List<SPFeature>();
        private readonly object parent;

        internal SPFeatureCollection(object parent) { this.parent = parent; }

        public int Count { get { return features.Count; } }

        public SPFeature this[Guid featureId] { get { return features.FirstOrDefault(f => f.DefinitionId == featureId); } }

        public SPFeature Add(Guid featureId) { return Add(featureId, false); }

        /// <summary>
        /// Activation here only records the feature, and no FeatureActivated receiver runs. With
        /// force, an already activated feature is returned as it is, whereas SharePoint activates
        /// it again.
        /// </summary>
        public SPFeature Add(Guid featureId, bool force)
        {
            SPFeature feature = this[featureId];
            if (feature == null)
                features.Add(feature = new SPFeature(featureId, parent));
            else if (!force)
                throw new InvalidOperationException("Feature is already activated: " + featureId);
            return feature;
        }

        public void Remove(Guid featureId) { Remove(featureId, false); }

        /// <summary>
        /// The force flag is ignored and no FeatureDeactivating receiver runs, unlike SharePoint,
        /// which calls the receiver before it removes the feature.
        /// </summary>
        public void Remove(Guid featureId, bool force) { features.RemoveAll(f => f.DefinitionId == featureId); }

        public IEnumerator<SPFeature> GetEnumerator() { return features.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum SPEventReceiverType
    {
        ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3, SiteDeleting = 201, WebDeleting = 202, WebMoving = 203,
        ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003, SiteDeleted = 10201, WebDeleted = 10202, WebMoved = 10203
    }

    public class SPEventReceiverDefinition
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Assembly { get; set; }
        public string Class { get; set; }
        public SPEventReceiverType Type { get; set; }
        internal SPEventReceiverDefinitionCollection Owner { get; set; }

        public void Delete() { if (Owner != null) Owner.Remove(this); }

        /// <summary>Registers a definition made by Add() in its collection.</summary>
        public void Update() { if (Owner != null) Owner.Register(this); }
    }

    public class SPEventReceiverDefinitionCollection : IEnumerable<SPEventReceiverDefinition>
    {
        private readonly List<SPEventReceiverDefinition> receivers = new List<SPEventReceiverDefinition>();

        public int Count { get { return receivers.Count; } }
        public SPEventReceiverDefinition this[int index] { get { return receivers[index]; } }
        public SPEventReceiverDefinition this[Guid eventReceiverId] { get { return receivers.First(r => r.Id == eventReceiverId); } }

        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            receivers.Add(new SPEventReceiverDefinition { Type = receiverType, Assembly = assembly, Class = className, Owner = this });
        }

        public SPEventReceiverDefinition Add() { return new SPEventReceiverDefinition { Owner = this }; }

        internal void Register(SPEventReceiverDefinition definition) { if (!receivers.Contains(definition)) receivers.Add(definition); }

        internal void Remove(SPEventReceiverDefinition definition) { receivers.Remove(definition); }

        public IEnumerator<SPEventReceiverDefinition> GetEnumerator() { return receivers.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPEventReceiverBase
    {
        [ThreadStatic] private static bool firingDisabled;

        /// <summary>Whether item events are switched off on this thread.</summary>
        public static bool EventFiringDisabled { get { return firingDisabled; } }

        protected void DisableEventFiring() { firingDisabled = true; }

        protected void EnableEventFiring() { firingDisabled = false; }

        protected bool EventFiringEnabled { get { return !firingDisabled; } set { firingDisabled = !value; } }
    }

    public class SPItemEventReceiver : SPEventReceiverBase
    {
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
        public virtual void ItemDeleting(SPItemEventProperties properties) { }
    }

    public class SPWebEventReceiver : SPEventReceiverBase
    {
        public virtual void WebDeleting(SPWebEventProperties properties) { }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeatureReceiverProperties(SPFeature feature) { Feature = feature; }

        public SPFeature Feature { get; private set; }
    }

    public class SPEventPropertiesBase
    {
        public bool Cancel { get; set; }
        public string ErrorMessage { get; set; }
        public Guid SiteId { get; set; }
        public string UserLoginName { get; set; }
    }

    /// <summary>The event of one list item: the receiver reads the item and may cancel with a message.</summary>
    public class SPItemEventProperties : SPEventPropertiesBase
    {
        public SPItemEventProperties(SPListItem listItem)
        {
            ListItem = listItem;
            SiteId = listItem.Web.Site.ID;
        }

        public SPListItem ListItem { get; private set; }
        public Guid ListId { get { return ListItem.ParentList.ID; } }
        public string ListTitle { get { return ListItem.ParentList.Title; } }
        public string WebUrl { get { return ListItem.Web.Url; } }
        public string RelativeWebUrl { get { return ListItem.Web.ServerRelativeUrl; } }
        public SPWeb Web { get { return ListItem.Web; } }
        /// <summary>
        /// Gives the item's current URL, whereas in SharePoint this is the URL from before the
        /// event, which differs when an item is moved or renamed.
        /// </summary>
        public string BeforeUrl { get { return ListItem.Url; } }
    }

    public class SPWebEventProperties : SPEventPropertiesBase
    {
        public SPWebEventProperties(SPWeb web)
        {
            Web = web;
            SiteId = web.Site.ID;
        }

        public SPWeb Web { get; private set; }
    }

    public class SPRegionalSettings
    {
        /// <summary>
        /// Both defaults come from the machine that runs the code, whereas SharePoint reads the
        /// regional settings stored with the web.
        /// </summary>
        public SPTimeZone TimeZone { get; set; } = new SPTimeZone(TimeZoneInfo.Local);
        public uint LocaleId { get; set; } = (uint)CultureInfo.CurrentCulture.LCID;

        /// <summary>The machine's current UI culture is the one installed language.</summary>
        public static SPLanguageCollection GlobalInstalledLanguages { get { return new SPLanguageCollection { new SPLanguage(CultureInfo.CurrentUICulture.LCID) }; } }
    }

    public class SPLanguage
    {
        public SPLanguage(int lcid) { LCID = lcid; }

        public int LCID { get; private set; }
    }

    public class SPLanguageCollection : List<SPLanguage>
    {
    }

    /// <summary>A text with a value per UI culture.</summary>
    public class SPUserResource
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void SetValueForUICulture(CultureInfo cultureInfo, string value) { values[cultureInfo.Name] = value; }
    }

    /// <summary>A time zone, backed by the machine's TimeZoneInfo.</summary>
    public class SPTimeZone
    {
        private readonly TimeZoneInfo zone;

        public SPTimeZone(TimeZoneInfo zone) { this.zone = zone; }

        public string Description { get { return zone.DisplayName; } }
        public string StandardName { get { return zone.StandardName; } }

        public DateTime UTCToLocalTime(DateTime date) { return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(date, DateTimeKind.Utc), zone); }

        public DateTime LocalTimeToUTC(DateTime date) { return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date, DateTimeKind.Unspecified), zone); }

        public override string ToString() { return zone.DisplayName; }
    }
}
