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
    }
}
