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
        internal SPFeature(Guid id) { DefinitionId = id; }

        public Guid DefinitionId { get; private set; }
        public SPFeatureDefinition Definition { get { return new SPFeatureDefinition(DefinitionId); } }
    }

    public class SPFeatureDefinition
    {
        internal SPFeatureDefinition(Guid id) { Id = id; }

        public Guid Id { get; private set; }
        public string DisplayName { get { return Id.ToString(); } }
    }

    /// <summary>The features activated on a scope, kept in memory.</summary>
    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly List<SPFeature> features = new List<SPFeature>();

        public int Count { get { return features.Count; } }

        public SPFeature this[Guid featureId] { get { return features.FirstOrDefault(f => f.DefinitionId == featureId); } }

        public SPFeature Add(Guid featureId) { return Add(featureId, false); }

        public SPFeature Add(Guid featureId, bool force)
        {
            SPFeature feature = this[featureId];
            if (feature == null)
                features.Add(feature = new SPFeature(featureId));
            else if (!force)
                throw new InvalidOperationException("Feature is already activated: " + featureId);
            return feature;
        }

        public void Remove(Guid featureId) { Remove(featureId, false); }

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
    }

    public class SPRegionalSettings
    {
        public SPTimeZone TimeZone { get; set; } = new SPTimeZone(TimeZoneInfo.Local);
        public uint LocaleId { get; set; } = (uint)CultureInfo.CurrentCulture.LCID;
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
