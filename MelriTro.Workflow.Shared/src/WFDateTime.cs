using System;

namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Due-date arithmetic over business days (Monday to Friday).
    /// </summary>
    public class WFDateTime
    {
        /// <summary>
        /// Adds a duration given in hours, counting only business days: each whole 24 hours moves
        /// to the next weekday, the rest is added as hours, and a result on a weekend moves on to
        /// Monday.
        /// </summary>
        public DateTime addBusinessDays(DateTime theStart, int theHours, SVConfigurationContext theConfigurationContext)
        {
            DateTime result = theStart;
            for (int day = 0; day < theHours / 24; day++)
            {
                result = result.AddDays(1);
                while (IsWeekend(result))
                {
                    result = result.AddDays(1);
                }
            }
            result = result.AddHours(theHours % 24);
            while (IsWeekend(result))
            {
                result = result.AddDays(1);
            }
            return result;
        }

        private static bool IsWeekend(DateTime theDate)
        {
            return theDate.DayOfWeek == DayOfWeek.Saturday || theDate.DayOfWeek == DayOfWeek.Sunday;
        }
    }
}
