// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A timer schedule. ToString gives "kind v1 v2 ..." which FromString reads back; a run is due at
    /// the start of its window (the Begin values).
    /// </summary>
    public abstract class SPSchedule
    {
        public int Interval { get; set; }
        public int BeginMonth { get; set; }
        public int BeginDay { get; set; }
        public DayOfWeek BeginDayOfWeek { get; set; }
        public int BeginHour { get; set; }
        public int BeginMinute { get; set; }
        public int BeginSecond { get; set; }
        public int EndMonth { get; set; }
        public int EndDay { get; set; }
        public DayOfWeek EndDayOfWeek { get; set; }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }
        public int EndSecond { get; set; }

        internal abstract string Kind { get; }

        /// <summary>The first run of the period holding t (may be before t).</summary>
        internal abstract DateTime First(DateTime t);

        internal abstract DateTime Step(DateTime t);

        public virtual DateTime NextOccurrence(DateTime currentTime)
        {
            DateTime next = First(currentTime);
            while (next <= currentTime)
                next = Step(next);
            return next;
        }

        private int[] Values()
        {
            return new[] { Interval, BeginMonth, BeginDay, (int)BeginDayOfWeek, BeginHour, BeginMinute, BeginSecond, EndMonth, EndDay, (int)EndDayOfWeek, EndHour, EndMinute, EndSecond };
        }

        public override string ToString() { return Kind + " " + string.Join(" ", Values()); }

        /// <summary>
        /// FromString reads only the "kind v1 … v13" and "once time" text that this stub's ToString
        /// writes. SharePoint's SPSchedule.FromString instead reads schedule text such as "daily at
        /// 15:00:00" or "every 5 minutes between 0 and 59", and that is also the form its ToString
        /// gives, so strings do not carry over between the two.
        /// </summary>
        public static SPSchedule FromString(string strSchedule)
        {
            string[] parts = (strSchedule ?? string.Empty).Trim().Split(' ');
            if (parts[0] == "once" && parts.Length == 2)
                return new SPOneTimeSchedule(DateTime.Parse(parts[1], null, System.Globalization.DateTimeStyles.RoundtripKind));
            SPSchedule s = parts[0] == "minutes" ? new SPMinuteSchedule() : parts[0] == "hourly" ? new SPHourlySchedule()
                : parts[0] == "daily" ? new SPDailySchedule() : parts[0] == "weekly" ? new SPWeeklySchedule()
                : parts[0] == "monthly" ? new SPMonthlySchedule() : parts[0] == "yearly" ? (SPSchedule)new SPYearlySchedule() : null;
            if (s == null || parts.Length != 14)
                throw new FormatException("Not a schedule: " + strSchedule);
            int[] v = parts.Skip(1).Select(int.Parse).ToArray();
            s.Interval = v[0]; s.BeginMonth = v[1]; s.BeginDay = v[2]; s.BeginDayOfWeek = (DayOfWeek)v[3]; s.BeginHour = v[4]; s.BeginMinute = v[5]; s.BeginSecond = v[6];
            s.EndMonth = v[7]; s.EndDay = v[8]; s.EndDayOfWeek = (DayOfWeek)v[9]; s.EndHour = v[10]; s.EndMinute = v[11]; s.EndSecond = v[12];
            return s;
        }

        internal DateTime At(DateTime day) { return day.Date.AddHours(BeginHour).AddMinutes(BeginMinute).AddSeconds(BeginSecond); }
    }

    public class SPMinuteSchedule : SPSchedule
    {
        internal override string Kind { get { return "minutes"; } }
        internal override DateTime First(DateTime t)
        {
            int minute = (int)t.TimeOfDay.TotalMinutes;
            return t.Date.AddMinutes(minute - minute % Math.Max(1, Interval)).AddSeconds(BeginSecond);
        }
        internal override DateTime Step(DateTime t) { return t.AddMinutes(Math.Max(1, Interval)); }
    }

    public class SPHourlySchedule : SPSchedule
    {
        internal override string Kind { get { return "hourly"; } }
        internal override DateTime First(DateTime t) { return t.Date.AddHours(t.Hour).AddMinutes(BeginMinute).AddSeconds(BeginSecond); }
        internal override DateTime Step(DateTime t) { return t.AddHours(1); }
    }

    public class SPDailySchedule : SPSchedule
    {
        internal override string Kind { get { return "daily"; } }
        internal override DateTime First(DateTime t) { return At(t); }
        internal override DateTime Step(DateTime t) { return t.AddDays(1); }
    }

    public class SPWeeklySchedule : SPSchedule
    {
        internal override string Kind { get { return "weekly"; } }
        internal override DateTime First(DateTime t) { return At(t.AddDays(((int)BeginDayOfWeek - (int)t.DayOfWeek + 7) % 7)); }
        internal override DateTime Step(DateTime t) { return t.AddDays(7); }
    }

    public class SPMonthlySchedule : SPSchedule
    {
        internal override string Kind { get { return "monthly"; } }
        internal override DateTime First(DateTime t) { return At(new DateTime(t.Year, t.Month, Math.Min(Math.Max(1, BeginDay), DateTime.DaysInMonth(t.Year, t.Month)))); }
        internal override DateTime Step(DateTime t) { return First(new DateTime(t.Year, t.Month, 1).AddMonths(1)); }
    }

    public class SPYearlySchedule : SPSchedule
    {
        internal override string Kind { get { return "yearly"; } }
        internal override DateTime First(DateTime t)
        {
            int month = Math.Min(Math.Max(1, BeginMonth), 12);
            return At(new DateTime(t.Year, month, Math.Min(Math.Max(1, BeginDay), DateTime.DaysInMonth(t.Year, month))));
        }
        internal override DateTime Step(DateTime t) { return First(new DateTime(t.Year + 1, 1, 1)); }
    }

    public class SPOneTimeSchedule : SPSchedule
    {
        public SPOneTimeSchedule() { }

        public SPOneTimeSchedule(DateTime time) { Time = time; }

        public DateTime Time { get; set; }

        internal override string Kind { get { return "once"; } }
        internal override DateTime First(DateTime t) { return Time; }
        internal override DateTime Step(DateTime t) { return DateTime.MaxValue; }

        /// <summary>The one run, whether or not it is past.</summary>
        public override DateTime NextOccurrence(DateTime currentTime) { return Time; }

        public override string ToString() { return "once " + Time.ToString("s"); }
    }
}
