/*
 * Turns five-field cron expressions into concrete run times and builds job history rows. The shape
 * of an expression is read from how many of its fields are "*": three means daily, two means
 * weekly or monthly, one means yearly, which matches what RecurrenceRule.ToCron writes.
 * GetExecutionTimeFromCron validates the string, lets GetDateFromCronExpression place the run
 * inside the base date's day, week, month or year, and, when that time is already behind UtcNow,
 * asks NextScheduleDate for the following occurrence.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Collections.Generic;
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;

namespace MelriTro.Scheduler.CommonFunctions
{
    public class SchedulerCommonFunctions
    {
        /// <summary>
        /// Frequency names; RecurrenceRule.ToCron compares the saved FREQ value with the first four
        /// ignoring case, and they equal the FrequencyEnum names that RecurrenceRule.ToString
        /// writes.
        /// </summary>
        public struct ScheduledTypes
        {
            public const string Daily = "Daily";
            public const string Weekly = "Weekly";
            public const string Monthly = "Monthly";
            public const string Yearly = "Yearly";
            public const string OneTime = "One Time";
        }

        /// <summary>
        /// Gets the date form cron expression.
        /// </summary>
        /// <param name="objDateTime">The object date time.</param>
        /// <param name="cronExpression">The cron expression.</param>
        public static DateTime GetDateFromCronExpression(DateTime objDateTime, string cronExpression)
        {
            string[] expressionSplit = cronExpression.Split(' ');
            // The number of "*" fields selects the branch below; a count of 0, 4 or 5 returns the
            // base date unchanged.
            int intrepeatCheck = expressionSplit.Count(d => d.Equals("*"));
            int minute;
            int.TryParse(expressionSplit[0], out minute);
            int hour;
            int.TryParse(expressionSplit[1], out hour);
            int day;
            // Day is the base date's day for "*", the length of the base month for "L" (30 for any
            // April date), otherwise the literal field; an unparsable field leaves 0.
            int.TryParse((expressionSplit[2] == "*") ? (objDateTime.Day.ToString()) : (expressionSplit[2] == "L") ? (DateTime.DaysInMonth(objDateTime.Year, objDateTime.Month).ToString()) : (expressionSplit[2]), out day);
            int month;
            int.TryParse((expressionSplit[3] == "*") ? (objDateTime.Month.ToString()) : (expressionSplit[3]), out month);
            int day_of_week;
            int.TryParse((expressionSplit[4] == "*") ? (objDateTime.DayOfWeek.ToString()) : (expressionSplit[4]), out day_of_week);
            switch (intrepeatCheck)
            {
                case 3:
                    // Daily keeps the base date and only sets the cron hour and minute, so the
                    // result may already be in the past.
                    objDateTime = new DateTime(objDateTime.Year, objDateTime.Month, objDateTime.Day, hour, minute, 0);
                    break;
                case 2:
                    int numofdays = 0;
                    int moval = 0;
                    int yearval = 0;
                    switch (expressionSplit[2])
                    {
                        case "L":
                            // Last day of the month; day already holds the month length from
                            // above.
                            objDateTime = new DateTime(objDateTime.Year, objDateTime.Month, day, hour, minute, 0);
                            break;
                        case "*":
                            // Weekly moves forward to the next matching weekday, or stays when the
                            // weekday already matches. Example: base Wednesday the 10th (3) with
                            // field 1 gives 10 + (7 - 3 + 1) % 7 = 15; a field of 7 gives the same
                            // offset as 0 because of the modulo.
                            numofdays = day + ((7 - ((int)objDateTime.DayOfWeek) + day_of_week) % 7);
                            // A day past the month end wraps into the next month, e.g. 33 in a
                            // 31-day month becomes the 2nd; December rolls to January of the next
                            // year through moval -11 and yearval 1.
                            if (numofdays > DateTime.DaysInMonth(objDateTime.Year, objDateTime.Month))
                            {
                                if (objDateTime.Month == 12)
                                {
                                    moval = -11;
                                    yearval = 1;
                                    day = numofdays - DateTime.DaysInMonth(objDateTime.Year + yearval, objDateTime.Month);
                                }
                                else
                                {
                                    moval = 1;
                                    day = numofdays - DateTime.DaysInMonth(objDateTime.Year, objDateTime.Month);
                                }

                            }
                            else
                            {
                                day = numofdays;
                            }
                            objDateTime = new DateTime(objDateTime.Year + yearval, objDateTime.Month + moval, day, hour, minute, 0);
                            break;
                        default:
                            // Fixed-day monthly: the base year and month with the literal day; new
                            // DateTime throws ArgumentOutOfRangeException when that day does not
                            // exist, e.g. 31 in April.
                            objDateTime = new DateTime(objDateTime.Year + yearval, objDateTime.Month + moval, day, hour, minute, 0);
                            break;
                    }
                    break;
                case 1:
                    // Yearly uses the cron month and day in the base year; "L" is recomputed here
                    // because day was taken from the base month, not the cron month.
                    if (expressionSplit[2] == "L")
                    {
                        day = DateTime.DaysInMonth(objDateTime.Year, month);
                    }
                    objDateTime = new DateTime(objDateTime.Year, month, day, hour, minute, 0);
                    break;
                case 0:
                    break;
            };
            return objDateTime;
        }

        /// <summary>
        /// Gets the execution time from cron.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <param name="cronstring">The cronstring.</param>
        public static DateTime GetExecutionTimeFromCron(DateTime dateTime, string cronstring)
        {
            // Throws ArgumentException before any parsing, so GetDateFromCronExpression only sees
            // five fields.
            ValidateCronString(cronstring);
            DateTime dt = DateTime.MinValue;
            DateTime dttemp = GetDateFromCronExpression(dateTime, cronstring);
            dt = dttemp;
            // A past time is moved on by one step of NextScheduleDate. Example: a monthly run on
            // the 5th computed on the 20th lands on this month's 5th, which is past, so the 5th of
            // next month is returned.
            if (dttemp < DateTime.UtcNow)
            {
                DateTime nexttime = DateTime.MinValue;
                nexttime = NextScheduleDate(dttemp, cronstring);
                dt = nexttime;
            }
            return dt;
        }

        /// <summary>
        /// Checks only the shape: non-empty, exactly five fields split on single spaces, none empty
        /// (two spaces in a row make an empty field). Field contents are not checked; the exception
        /// message names the first failing part.
        /// </summary>
        public static void ValidateCronString(string strCornFormat)
        {
            if (string.IsNullOrEmpty(strCornFormat))
            {
                throw new ArgumentException("strCornFormat");
            }

            string[] Expression = strCornFormat.Split(' ');
            if (Expression.Length != 5)
            {
                throw new ArgumentException("strCornFormat");
            }
            if (string.IsNullOrEmpty(Expression[0]))
            {
                throw new ArgumentException("minutes");
            }
            if (string.IsNullOrEmpty(Expression[1]))
            {
                throw new ArgumentException("hours");
            }
            if (string.IsNullOrEmpty(Expression[2]))
            {
                throw new ArgumentException("days");
            }
            if (string.IsNullOrEmpty(Expression[3]))
            {
                throw new ArgumentException("months");
            }
            if (string.IsNullOrEmpty(Expression[4]))
            {
                throw new ArgumentException("daysOfWeek");
            }
        }

        public static DateTime NextScheduleDate(DateTime currDate, string strCornFormat)
        {
            DateTime dt = currDate;
            string[] Expression = strCornFormat.Split(' ');
            int intrepeatCheck = Expression.Count(d => d.Equals("*"));
            int minute;
            int.TryParse(Expression[0], out minute);
            int hour;
            int.TryParse(Expression[1], out hour);
            switch (intrepeatCheck)
            {
                case 3:
                    // Daily and weekly steps keep the time of day already on currDate.
                    dt = currDate.AddDays(1);
                    break;
                case 2:
                    if (Expression[2] == "*" && Expression[4] != "*")
                    {
                        dt = currDate.AddDays(7);
                    }
                    else if (Expression[2] == "L")
                    {
                        // Last-day monthly: the length of the following month, e.g. 30 April
                        // becomes 31 May.
                        currDate = currDate.AddMonths(1);
                        int day = DateTime.DaysInMonth(currDate.Year, currDate.Month);
                        dt = new DateTime(currDate.Year, currDate.Month, day, hour, minute, 0);
                    }
                    else
                    {

                        // AddMonths clamps to the end of a shorter month, so when the original day
                        // no longer fits, the run skips one more month and keeps the day. Example:
                        // 31 January 2023 gives 28 February, 31 > 28, so the result is 31 March.
                        currDate = currDate.AddMonths(1);
                        int yr = currDate.Year;
                        int mo = currDate.Month;
                        int dy = currDate.Day;

                        if (dt.Day > currDate.Day)
                        {
                            dy = dt.Day;
                            mo = mo + 1;
                            if (mo > 12)
                            {
                                mo = 1;
                                yr = yr + 1;
                            }
                        }

                        dt = new DateTime(yr, mo, dy, hour, minute, 0);
                    }

                    break;
                case 1:
                    // A 29 February date jumps four years to keep the 29th, e.g. 2024-02-29
                    // becomes 2028-02-29; any other date moves one year with AddYears.
                    if (currDate.Year % 4 == 0 && currDate.Month == 2 && currDate.Day == 29)
                    {
                        dt = new DateTime(currDate.Year + 4, currDate.Month, currDate.Day, hour, minute, 0);
                    }
                    else
                    {
                        dt = currDate.AddYears(1);
                    }
                    break;
                case 0:
                    // No "*" fields: same date with the cron hour and minute.
                    dt = new DateTime(currDate.Year, currDate.Month, currDate.Day, hour, minute, 0);
                    break;
            };

            return dt;
        }

        public static DateTime GetDateFromCronExpression(string cronExpression)
        {
            // Uses the current UTC time as the base date.
            return GetDateFromCronExpression(DateTime.UtcNow, cronExpression);
        }

        public static bool AddJobHistory(SchedulerJobDetails schedulerJobDetails,
        ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository)
        {
            // The history row gets its own Guid, and both Scheduled and Started take the job's
            // StartDate. It is only added to the repository here, with no save call, and the
            // method returns true whenever it does not throw.
            ScheduledJobsHistory scheduledJobsHistory = new ScheduledJobsHistory();
            scheduledJobsHistory.ScheduledJobHistoryId = Guid.NewGuid();
            scheduledJobsHistory.ScheduledJobId = schedulerJobDetails.ID;
            scheduledJobsHistory.JobType = schedulerJobDetails.Type;
            scheduledJobsHistory.Status = schedulerJobDetails.Status;
            scheduledJobsHistory.Scheduled = schedulerJobDetails.StartDate;
            scheduledJobsHistory.Started = schedulerJobDetails.StartDate;
            scheduledJobsHistory.Comments = schedulerJobDetails.Comments;
            scheduledJobsHistory.CreatedBy = schedulerJobDetails.CreatedBy;
            scheduledJobsHistory.CreatedOn = schedulerJobDetails.CreatedDate;

            //Add the record in Scheduled Job History Details Table.
            iSchedulerJobDetailsRepository.scheduledJobsHistoryRepository.Add(scheduledJobsHistory);

            return true;
        }
        public static List<string> GetAllActiveHosts()
        {
            // The list always holds exactly one host name.
            List<string> hostList = new List<string>();
            // The host comes from the "SchedulerHost" setting; by default this machine.
            hostList.Add(ConfigurationManager.AppSettings["SchedulerHost"] ?? Environment.MachineName);
            return hostList;
        
        }
    }
}
