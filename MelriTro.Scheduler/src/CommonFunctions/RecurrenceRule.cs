using System;
using System.Linq;

namespace MelriTro.Scheduler.CommonFunctions
{
    /// <summary>
    /// Class for converting list of repeat options to the saved format and vice versa
    /// </summary>
    public class RecurrenceRule
    {
        public RecurrenceRule()
        {
            ByDay = ByDayEnum.None;
            this.Frequency = FrequencyEnum.None;
            ByMonth = 0;
            ByMonthDay = 0;
        }

        /// <summary>
        /// Based on the day frequency changes. The jobs will be scheduled or changed to this frequency.
        /// </summary>
        public FrequencyEnum Frequency { get; set; }
        /// <summary>
        /// The days/weeks/months/year interval
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// The single weekday for a weekly repeat; None leaves BYDAY out of the saved string.
        /// </summary>
        public ByDayEnum ByDay { get; set; }
        /// <summary>
        /// The specified day monthly/yearly repeat on.
        /// </summary>
        public int ByMonthDay { get; set; }
        /// <summary>
        /// The Month No. in which to repeat. Valid only for Yearly repeat.
        /// </summary>
        public int ByMonth { get; set; }
                 
        /// <summary>
        /// The specific days for weekly repeat.
        /// </summary>
        public enum ByDayEnum
        {
            /// <summary>
            /// SU is 0 and MO to SA are 1 to 6, matching DayOfWeek numbering.
            /// </summary>
            None = -1,
            MO = 1,
            TU = 2,
            WE = 3,
            TH = 4,
            FR = 5,
            SA = 6,
            SU = 0
        }
        /// <summary>
        /// Recurrence Rule: Repeat the jobs. None = Execute one time only.
        /// </summary>
        public enum FrequencyEnum
        {
            None = 0,
            Daily,
            Weekly,
            Monthly,
            Yearly
        }
        /// <summary>
        /// The week start day.
        /// </summary>
        public const string WKST = "SU";

        /// <summary>
        /// Converts the repeat options to the saved string.
        /// </summary>
        public override string ToString()
        {
            // A rule with Frequency None yields an empty string, which ToCron in turn turns into
            // an empty cron expression.
            string scheduleConfigString = "";
            if (this.Frequency != FrequencyEnum.None)
            {
                // Example: weekly on Monday gives "FREQ=Weekly;WKST=SU;BYDAY=MO;". Zero or
                // negative month values are left out.
                scheduleConfigString += "FREQ=" + this.Frequency.ToString() + ";";
                scheduleConfigString += "WKST="+ WKST + ";";
                if(ByDay != ByDayEnum.None)
                {
                    scheduleConfigString += "BYDAY=" + this.ByDay.ToString() + ";";
                }
                if(ByMonthDay > 0)
                {
                    scheduleConfigString += "BYMONTHDAY=" + this.ByMonthDay.ToString() + ";";
                }
                if(ByMonth > 0)
                {
                    scheduleConfigString += "BYMONTH=" + this.ByMonth.ToString() + ";";
                }
            }
            return scheduleConfigString;
        }
               
        /// <summary>
        /// Gets the Occurrence start date time.
        /// </summary>
        public DateTime Start { get; }
        /// <summary>
        /// Converts a cron expression to a RecurrenceRule
        /// </summary>
        /// <param name="cronExpression">The cron expression.</param>
        public static RecurrenceRule FromCron(string cronExpression)
        {
            RecurrenceRule rrule = new RecurrenceRule();
            rrule.ByDay = ByDayEnum.None;
            // new DateTime() is 1 January of year 1, not the current date, so "*" fields fill from
            // that date.
            DateTime today = new DateTime();
            string[] expressionSplit = cronExpression.Split(' ');
            // The frequency is read from how many of the five fields are "*": 3 daily, 2 weekly or
            // monthly, 1 yearly-shaped.
            int intrepeatCheck = expressionSplit.Count(d => d.Equals("*"));
            int minute;
            int.TryParse(expressionSplit[0], out minute);
            int hour;
            int.TryParse(expressionSplit[1], out hour);
            int day;
            int.TryParse((expressionSplit[2] == "*") ? (today.Day.ToString()) : (expressionSplit[2] == "L") ? (DateTime.DaysInMonth(today.Year, today.Month).ToString()) : (expressionSplit[2]), out day);
            int month;
            int.TryParse((expressionSplit[3] == "*") ? (today.Month.ToString()) : (expressionSplit[3]), out month);
            int day_of_week;
            // For "*" this passes the weekday name, such as "Monday", which int.TryParse rejects,
            // leaving day_of_week 0.
            int.TryParse((expressionSplit[4] == "*") ? (today.DayOfWeek.ToString()) : (expressionSplit[4]), out day_of_week);
            switch (intrepeatCheck)
            {
                case 3:
                    rrule.Frequency = FrequencyEnum.Daily;
                    break;
                case 2:
                    if (expressionSplit[4].Equals("*"))
                    {
                        rrule.Frequency = FrequencyEnum.Monthly;
                        // "L", which ToCron writes for a monthly rule without BYMONTHDAY,
                        // leaves ByMonthDay 0 so the rule saves without BYMONTHDAY again.
                        rrule.ByMonthDay = expressionSplit[2] == "L" ? 0 : Int32.Parse(expressionSplit[2]);
                    }
                    else
                    {
                        rrule.Frequency = FrequencyEnum.Weekly;
                        ByDayEnum byDayEnum;
                        // Enum.TryParse accepts the numeric cron value, so "1" gives MO and "0"
                        // gives SU; "7", which ToCron writes for Sunday, is read as "0".
                        Enum.TryParse<ByDayEnum>(expressionSplit[4] == "7" ? "0" : expressionSplit[4], out byDayEnum);
                        rrule.ByDay = byDayEnum;
                    }
                    break;
                // A yearly-shaped expression with one "*" is returned with Frequency Yearly plus
                // ByMonth set.
                case 1:
                    rrule.Frequency = FrequencyEnum.Yearly;
                    rrule.ByMonthDay = Int32.Parse(expressionSplit[2]);
                    rrule.ByMonth = Int32.Parse(expressionSplit[3]);
                    break;
            }
            return rrule;
        }
        /// <summary>
        /// Converts the saved RecurrenceRule string to  cron expression
        /// </summary>
        /// <param name="recurringExpression">The saved recurrence rule string.</param>
        /// <param name="occuranceTime">The occurrence time.</param>
        public static string ToCron(string recurringExpression, DateTime occuranceTime)
        {
            string cronExpression = string.Empty;
            if (string.IsNullOrEmpty(recurringExpression))
                return cronExpression;
            // Expects "KEY=VALUE;" pairs as ToString writes them; a repeated key makes
            // Dictionary.Add throw, and a missing FREQ key throws on lookup.
            string[] expressionSplit = recurringExpression.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            System.Collections.Generic.Dictionary<string, string> recurringExpressionKeyValues = new System.Collections.Generic.Dictionary<string, string>();
            // Minute and hour come from the occurrence time; the other three fields are added per
            // frequency. Example: 09:30 daily gives "30 9 * * *".
            cronExpression = occuranceTime.Minute.ToString() + " " + occuranceTime.Hour.ToString() + " ";
            foreach (var item in expressionSplit)
            {
                var vars = item.Split('=');
                recurringExpressionKeyValues.Add(vars[0], vars[1]);
            }
            // FREQ is compared to the ScheduledTypes names without case, so "Weekly" from ToString
            // matches.
            if (string.Equals(recurringExpressionKeyValues["FREQ"], SchedulerCommonFunctions.ScheduledTypes.Daily, StringComparison.InvariantCultureIgnoreCase))
            {
                cronExpression = GetDailyCronString(recurringExpressionKeyValues, cronExpression);
            }
            else if (string.Equals(recurringExpressionKeyValues["FREQ"], SchedulerCommonFunctions.ScheduledTypes.Weekly, StringComparison.InvariantCultureIgnoreCase))
            {
                cronExpression = GetWeeklyCronString(recurringExpressionKeyValues, cronExpression);
            }
            else if (string.Equals(recurringExpressionKeyValues["FREQ"], SchedulerCommonFunctions.ScheduledTypes.Monthly, StringComparison.InvariantCultureIgnoreCase))
            {
                cronExpression = GetMonthlyCronString(recurringExpressionKeyValues, cronExpression);
            }
            else if (string.Equals(recurringExpressionKeyValues["FREQ"], SchedulerCommonFunctions.ScheduledTypes.Yearly, StringComparison.InvariantCultureIgnoreCase))
            {
                // An unknown FREQ leaves only the minute and hour, a two-field string that
                // ValidateCronString rejects.
                cronExpression = GetYearlyCronString(recurringExpressionKeyValues, cronExpression);
            }
            return cronExpression;
        }
        /// <summary>
        /// Generate cron expression for Daily Jobs
        /// </summary>
        private static string GetDailyCronString(System.Collections.Generic.Dictionary<string, string> recurringExpressionKeyValues, string cronString)
        {
            cronString += "* * *";
            return cronString;
        }
        /// <summary>
        /// Generate cron expression for weekly jobs
        /// </summary>
        private static string GetWeeklyCronString(System.Collections.Generic.Dictionary<string, string> recurringExpressionKeyValues, string cronString)
        {
            if (recurringExpressionKeyValues.ContainsKey("BYDAY"))
            {
                int weekdayValue = ConvertWeekDayToInt(recurringExpressionKeyValues["BYDAY"]);
                // Example: BYDAY=WE at 09:30 gives "30 9 * * 3".
                cronString += "* * " + weekdayValue.ToString();
            }
            else
                cronString += "* * *";
            return cronString;
        }
        /// <summary>
        /// Generate cron expression for Monthly jobs
        /// </summary>
        private static string GetMonthlyCronString(System.Collections.Generic.Dictionary<string, string> recurringExpressionKeyValues, string cronString)
        {
            if (recurringExpressionKeyValues.ContainsKey("BYMONTHDAY"))
            {
                string day = recurringExpressionKeyValues["BYMONTHDAY"];
                cronString += day + " * *";
            }
            else
                cronString += "L * *";
            return cronString;
        }
        /// <summary>
        /// Generate cron expression for Yearly Jobs
        /// </summary>
        private static string GetYearlyCronString(System.Collections.Generic.Dictionary<string, string> recurringExpressionKeyValues, string cronString)
        {
            if (recurringExpressionKeyValues.ContainsKey("BYMONTH"))
            {
                string month = recurringExpressionKeyValues["BYMONTH"];
                if (recurringExpressionKeyValues.ContainsKey("BYMONTHDAY"))
                {
                    string day = recurringExpressionKeyValues["BYMONTHDAY"];
                    cronString += day + " " + month + " *";
                }
                else
                    cronString += "1 " + month + " *";
            }
            // Yearly without BYMONTH returns only minute and hour.
            return cronString;
        }
        /// <summary>
        /// Convert the week days into number format
        /// </summary>
        private static int ConvertWeekDayToInt(string rawWeekDayString)
        {
            int weekDayInInt = 0;
            string[] weekDays = rawWeekDayString.Split(',');
            // Only the first of comma-separated days is used; unknown text gives 0.
            switch (weekDays[0])
            {
                case "MO":
                    weekDayInInt = 1;
                    break;
                case "TU":
                    weekDayInInt = 2;
                    break;
                case "WE":
                    weekDayInInt = 3;
                    break;
                case "TH":
                    weekDayInInt = 4;
                    break;
                case "FR":
                    weekDayInInt = 5;
                    break;
                case "SA":
                    weekDayInInt = 6;
                    break;
                case "SU":
                    // Sunday maps to 7 here while ByDayEnum and DayOfWeek use 0; FromCron reads 7
                    // back as SU.
                    weekDayInInt = 7;
                    break;
            }
            return weekDayInInt;
        }
    }
}
