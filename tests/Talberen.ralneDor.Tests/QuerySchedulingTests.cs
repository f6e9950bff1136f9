/*
 * Tests that QueryScheduling computes the next run from the last run, a schedule expression and
 * the local UTC offset. The result falls on a day the expression allows, lies after now and within
 * one period, and keeps the last run's local time of day.
 */
using System;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Xunit;

namespace Talberen.ralneDor.Tests
{
    public class QuerySchedulingTests
    {
        [Fact]
        public void NextExecutionTime_KeepsTheRunsTimeOfDay_OnTheCronsDays()
        {
            DateTime lastRunUtc = new DateTime(2020, 3, 4, 10, 15, 30, DateTimeKind.Utc);
            // The offset of the local zone is passed as TimeSpan text, for example "01:00:00".
            string offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString();
            QueryScheduling scheduling = new QueryScheduling();

            // A weekly expression on Mondays, so the result must be the next Monday within seven
            // days.
            DateTime weekly = scheduling.SetNextExecutionTime(lastRunUtc, "? * MON", offset);
            Assert.True(weekly > DateTime.UtcNow && weekly <= DateTime.UtcNow.AddDays(7));
            Assert.Equal(DayOfWeek.Monday, weekly.ToLocalTime().DayOfWeek);
            Assert.Equal(lastRunUtc.ToLocalTime().TimeOfDay, weekly.ToLocalTime().TimeOfDay);

            // A monthly expression on day 15, so the result is the next 15th within 31 days.
            DateTime monthly = scheduling.SetNextExecutionTime(lastRunUtc, "15 * ?", offset);
            Assert.Equal(15, monthly.ToLocalTime().Day);
            Assert.True(monthly > DateTime.UtcNow && monthly <= DateTime.UtcNow.AddDays(31));
        }
    }
}
