/*
 * Describes a Windows time zone by display name, standard name and an index, and converts times
 * between UTC and a zone named by standard name or id. Instances come from two sources: FromIndex
 * reads the registry and keeps no TimeZoneInfo, while FromZone wraps a TimeZoneInfo from the
 * system list, which the conversion methods need. EnumZones numbers zones by their list position,
 * and TimeZoneComparer sorts by that number.
 */
using System;
using Microsoft.Win32;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>A Windows time zone, found by its registry "Index" value.</summary>
    public sealed class TimeZoneInformation
    {
        private const string CstrTimeZonesKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones";

        public string StandardName { get; private set; }
        public string DisplayName { get; private set; }
        public int Index { get; private set; }

        /// <summary>
        /// Scans every subkey of the Time Zones key and returns the first one whose Index value
        /// equals pintIndex. A subkey without an Index value reads as -1, so FromIndex(-1) can
        /// match such a key. The result's objZone stays null.
        /// </summary>
        public static TimeZoneInformation FromIndex(int pintIndex)
        {
            using (RegistryKey objZones = Registry.LocalMachine.OpenSubKey(CstrTimeZonesKey))
            {
                foreach (string strZone in objZones.GetSubKeyNames())
                {
                    using (RegistryKey objZone = objZones.OpenSubKey(strZone))
                    {
                        if (Convert.ToInt32(objZone.GetValue("Index", -1)) == pintIndex)
                            return new TimeZoneInformation { Index = pintIndex, StandardName = (string)objZone.GetValue("Std"), DisplayName = (string)objZone.GetValue("Display") };
                    }
                }
            }
            throw new ArgumentOutOfRangeException("pintIndex", pintIndex, "No time zone has this index.");
        }

        private TimeZoneInfo objZone;

        /// <summary>
        /// Index is -1 for wrapped zones unless EnumZones overwrites it.
        /// </summary>
        private static TimeZoneInformation FromZone(TimeZoneInfo pobjZone)
        {
            return new TimeZoneInformation { objZone = pobjZone, StandardName = pobjZone.StandardName, DisplayName = pobjZone.DisplayName, Index = -1 };
        }

        /// <summary>The time zone of this server.</summary>
        public static TimeZoneInformation CurrentTimeZone { get { return FromZone(TimeZoneInfo.Local); } }

        /// <summary>The time zone whose standard name (or id) is given.</summary>
        public static TimeZoneInformation FromStandardName(string pstrStandardName)
        {
            // The first match in list order wins; a zone matches either by StandardName or by Id.
            foreach (TimeZoneInfo objZone in TimeZoneInfo.GetSystemTimeZones())
            {
                if (objZone.StandardName == pstrStandardName || objZone.Id == pstrStandardName)
                    return FromZone(objZone);
            }
            throw new ArgumentOutOfRangeException("pstrStandardName", pstrStandardName, "No time zone has this name.");
        }

        /// <summary>The UTC time as the clock of the named time zone shows it.</summary>
        public static DateTime FromUniversalTime(string pstrStandardName, DateTime pdtUniversal)
        {
            TimeZoneInfo objZone = FromStandardName(pstrStandardName).objZone;
            // SpecifyKind discards the input's Kind, so even a Local DateTime is read as UTC:
            // 12:00 in becomes 12:00 UTC before conversion.
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(pdtUniversal, DateTimeKind.Utc), objZone);
        }

        /// <summary>The local clock time of the named time zone as UTC.</summary>
        public static DateTime ToUniversalTime(string pstrStandardName, DateTime pdtLocal)
        {
            TimeZoneInfo objZone = FromStandardName(pstrStandardName).objZone;
            // The clock time is marked Unspecified so that it is read as a time in objZone. A time
            // that does not exist in that zone, such as one skipped at a daylight change, makes
            // ConvertTimeToUtc throw.
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(pdtLocal, DateTimeKind.Unspecified), objZone);
        }

        /// <summary>Every time zone of this machine, Index being its place in the machine's list.</summary>
        public static TimeZoneInformation[] EnumZones()
        {
            System.Collections.ObjectModel.ReadOnlyCollection<TimeZoneInfo> objZones = TimeZoneInfo.GetSystemTimeZones();
            TimeZoneInformation[] arrZones = new TimeZoneInformation[objZones.Count];
            for (int i = 0; i < objZones.Count; i++)
            {
                arrZones[i] = FromZone(objZones[i]);
                // Index here is the position in GetSystemTimeZones, not the registry Index that
                // FromIndex matches, so the two numberings do not line up.
                arrZones[i].Index = i;
            }
            return arrZones;
        }

        public override string ToString() { return DisplayName; }
    }

    /// <summary>Orders time zones by their Index.</summary>
    public sealed class TimeZoneComparer : System.Collections.Generic.IComparer<TimeZoneInformation>
    {
        public int Compare(TimeZoneInformation x, TimeZoneInformation y) { return x.Index.CompareTo(y.Index); }
    }
}
