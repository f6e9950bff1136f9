/*
 * Covers the scheduler side of the server. One part starts the server through Program.CreateServer
 * and calls the ping routes in memory, with no socket. The other part converts repeat rules to
 * cron expressions and back, and computes first and next run times from the cron. The static
 * constructor seeds the model-validation rules before any test starts the server.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using MelriTro.Scheduler.CommonFunctions;
using MelriTro.Server;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.IS;
using Talberen.IntSvr.Server;
using Talberen.IntSvr.Server.Controllers;
using Unity;
using Xunit;

namespace MelriTro.Scheduler.Tests
{
    public class SchedulerTests
    {
        /// <summary>
        /// Runs once before the first test. The Count check avoids adding a second entry when rules
        /// are already loaded.
        /// </summary>
        static SchedulerTests()
        {
            // No FinX database here: the model-validation rules the start would read from it are given in memory.
            if (MelriTro.SharedInfra.Validators.DataModelValidator.datamodelvalidator.Count == 0)
                MelriTro.SharedInfra.Validators.DataModelValidator.datamodelvalidator.Add(new MelriTro.DAL.DataModelValidation { ApiName = "", Value = "[]" });
        }

        /// <summary>
        /// Goes straight through the HttpServer's pipeline. Passing false keeps the server alive
        /// for further requests, and Result blocks until the response is built.
        /// </summary>
        private static HttpResponseMessage Send(HttpServer server, HttpMethod method, string url)
        {
            using (var client = new HttpMessageInvoker(server, false))
                return client.SendAsync(new HttpRequestMessage(method, url), default(System.Threading.CancellationToken)).Result;
        }

        [Fact]
        public void PingAnswersThroughTheStart()
        {
            // Loads 024 before the start maps the attribute routes.
            Assert.NotNull(typeof(PingController));
            // The URL only sets the route base, with api routes under /svr/; requests are handed
            // to the server object, not sent over the network.
            using (var server = Program.CreateServer("http://127.0.0.1:8080/svr/"))
            {
                // PingService's SAP services are built over FinxDB (through the scheduler), which is not here; ping does not use them.
                var container = (IUnityContainer)server.Configuration.DependencyResolver.GetService(typeof(IUnityContainer));
                // Registered after the start but before the first request, so ping resolves these
                // interfaces as null instead of building them.
                container.RegisterFactory<ISAPService>(c => null);
                container.RegisterFactory<ISAPCredentialsService>(c => null);

                // HEAD checks the route answers; GET on the version route returns the product
                // text.
                Assert.Equal(HttpStatusCode.OK, Send(server, HttpMethod.Head, "http://127.0.0.1:8080/svr/api/v1/is/ping").StatusCode);
                var version = Send(server, HttpMethod.Get, "http://127.0.0.1:8080/svr/api/v1/is/ping/version");
                Assert.Equal(HttpStatusCode.OK, version.StatusCode);
                Assert.Contains("Finx Server 13.0", version.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void RepeatRulesGiveTheNextRunTimes()
        {
            // 7 Jan 2030 is a Monday, and the rules take their time of day, 09:30, from it.
            var monday = new DateTime(2030, 1, 7, 9, 30, 0);

            string daily = RecurrenceRule.ToCron("FREQ=Daily;WKST=SU;", monday);
            Assert.Equal("30 9 * * *", daily);
            // From midnight the first daily run is 09:30 the same day. From 09:30 itself, the next
            // run is the following day, so a run at the start time is not repeated.
            Assert.Equal(new DateTime(2030, 1, 7, 9, 30, 0), SchedulerCommonFunctions.GetExecutionTimeFromCron(monday.Date, daily));
            Assert.Equal(new DateTime(2030, 1, 8, 9, 30, 0), SchedulerCommonFunctions.NextScheduleDate(monday, daily));

            var weekly = new RecurrenceRule { Frequency = RecurrenceRule.FrequencyEnum.Weekly, ByDay = RecurrenceRule.ByDayEnum.WE };
            string weeklyCron = RecurrenceRule.ToCron(weekly.ToString(), monday);
            // Day-of-week 3 is Wednesday, so from Monday 09:30 the first run is Wednesday 9 Jan.
            Assert.Equal("30 9 * * 3", weeklyCron);
            Assert.Equal(RecurrenceRule.ByDayEnum.WE, RecurrenceRule.FromCron(weeklyCron).ByDay);
            Assert.Equal(new DateTime(2030, 1, 9, 9, 30, 0), SchedulerCommonFunctions.GetExecutionTimeFromCron(monday, weeklyCron));

            string monthly = RecurrenceRule.ToCron("FREQ=Monthly;WKST=SU;BYMONTHDAY=15;", monday);
            // BYMONTHDAY=15 gives 15 Jan as the first run after the 7th, then 15 Feb after that.
            Assert.Equal(new DateTime(2030, 1, 15, 9, 30, 0), SchedulerCommonFunctions.GetExecutionTimeFromCron(monday, monthly));
            Assert.Equal(new DateTime(2030, 2, 15, 9, 30, 0), SchedulerCommonFunctions.NextScheduleDate(new DateTime(2030, 1, 15, 9, 30, 0), monthly));
        }

        /// <summary>
        /// Rules round-trip through cron, with these mappings. A monthly rule without a day runs on
        /// the last day, "L". A yearly rule without a day gets day 1, which the read-back makes
        /// explicit. Sunday is written as 7.
        /// </summary>
        [Theory]
        [InlineData("FREQ=Monthly;WKST=SU;", "30 9 L * *", "FREQ=Monthly;WKST=SU;")]
        [InlineData("FREQ=Yearly;WKST=SU;BYMONTHDAY=15;BYMONTH=3;", "30 9 15 3 *", "FREQ=Yearly;WKST=SU;BYMONTHDAY=15;BYMONTH=3;")]
        [InlineData("FREQ=Yearly;WKST=SU;BYMONTH=3;", "30 9 1 3 *", "FREQ=Yearly;WKST=SU;BYMONTHDAY=1;BYMONTH=3;")]
        [InlineData("FREQ=Weekly;WKST=SU;BYDAY=SU;", "30 9 * * 7", "FREQ=Weekly;WKST=SU;BYDAY=SU;")]
        public void SavedRepeatRuleIsReadBackFromItsCron(string rule, string cron, string readBack)
        {
            Assert.Equal(cron, RecurrenceRule.ToCron(rule, new DateTime(2030, 1, 7, 9, 30, 0)));
            Assert.Equal(readBack, RecurrenceRule.FromCron(cron).ToString());
        }

        [Fact]
        public void LastDayOfAFixedShortMonthIsThatMonthsLastDay()
        {
            // With month 2 fixed, "L" resolves to the last day of February 2030, the 28th, since
            // 2030 is not a leap year.
            Assert.Equal(new DateTime(2030, 2, 28, 9, 30, 0), SchedulerCommonFunctions.GetDateFromCronExpression(new DateTime(2030, 1, 7), "30 9 L 2 *"));
        }
    }
}
