/*
 * Drives MelriTro.Logging with an NLog configuration written by the test. It routes every logger
 * and the AuditLogger rule through one async file target whose layout joins logger, message and
 * three event properties with "|". One test builds the logger factory from that config, logs and
 * audits, flushes, and reads the file back. The other runs LoggingAuditingJob twice on a config in
 * the bin folder and reads the rewritten attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelriTro.Logging;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Scheduler;
using Microsoft.Extensions.Logging;
using Xunit;

namespace MelriTro.Foundations.Tests
{
    public class LoggingTests
    {
        // Paths in MelriTro.Logging use "\"; under Mono they resolve with MONO_IOMAP=all, as CI sets.
        private static string WriteConfig(string dir, string logFile)
        {
            // The returned directory is where callers find nlog.config; the configuration step is
            // given this directory, not the file.
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "nlog.config"),
                "<nlog xmlns=\"http://www.nlog-project.org/schemas/NLog.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<targets><target name=\"asyncFile\" xsi:type=\"AsyncWrapper\"><target name=\"f\" xsi:type=\"File\" fileName=\"" + logFile + "\" " +
                "layout=\"${logger}|${message}|${event-properties:UserId}|${event-properties:Activity}|${event-properties:Description}\" /></target></targets>" +
                "<rules><logger name=\"AuditLogger\" minlevel=\"Trace\" writeTo=\"asyncFile\" final=\"true\" enabled=\"true\" />" +
                "<logger name=\"*\" minlevel=\"Info\" writeTo=\"asyncFile\" /></rules></nlog>");
            return dir;
        }

        [Fact]
        public void Configuration_WritesLogAndAuditEntries()
        {
            string dir = Path.Combine(Path.GetTempPath(), "finxlog-" + Guid.NewGuid().ToString("N"));
            string logFile = Path.Combine(dir, "finx.log");
            WriteConfig(dir, logFile);
            var userId = Guid.NewGuid();

            // FilePath is the folder holding nlog.config; the log file's own path comes from the
            // config's fileName.
            var factory = FinxLoggerConfiguration.Config(s => s.FilePath = dir).Build();
            factory.CreateLogger("Server").LogInformation("server started");
            var audit = new AuditLog();
            Assert.True(audit.IsAuditEnabled());
            audit.Audit(userId, EnumResourceType.User, Guid.NewGuid(), "a", "b", "user renamed", EnumActivity.Update);
            // The file target sits behind an AsyncWrapper, so entries reach the file only after
            // this flush.
            NLog.LogManager.Flush();

            string text = File.ReadAllText(logFile);
            Assert.Contains("Server|server started", text);
            // The message field is empty: the audit call's data arrives as event properties, which
            // the layout writes as UserId, Activity and Description in that order.
            Assert.Contains("AuditLogger||" + userId + "|Update|user renamed", text);
        }

        [Fact]
        public async Task LoggingAuditingJob_RewritesBinConfig()
        {
            // The job edits the config under the application base's bin folder, so the test writes
            // one there. Its log file name is relative because this test never writes to it.
            string config = Path.Combine(WriteConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin"), "finx.log"), "nlog.config");
            var job = new LoggingAuditingJob(new LoggerFactory().CreateLogger<LoggingAuditingJob>());
            // FileSize 5 is read as megabytes, 5 × 1024 × 1024 = 5242880, the archiveAboveSize
            // checked below. EnableLogging "2" is expected to set the catch-all rule to Warn.
            var data = new Dictionary<object, object> { { "EnableLogging", "2" }, { "FileSize", "5" }, { "MaxRollingFileCount", "3" } };

            var response = await job.Run(new JobModel { JobId = Guid.NewGuid(), JobData = data });
            // The second run carries only EnableAuditing "0". The asserts read the file after both
            // runs, so the second run must keep the first run's settings and only disable the
            // AuditLogger rule.
            await job.Run(new JobModel { JobId = Guid.NewGuid(), JobData = new Dictionary<object, object> { { "EnableAuditing", "0" } } });

            Assert.Equal(JobStatus.Completed, response.status);
            var elements = XDocument.Load(config).Descendants().ToList();
            // Elements are told apart by their name attribute: "*" is the catch-all logger rule
            // and "f" is the inner file target.
            var rule = elements.Single(e => (string)e.Attribute("name") == "*");
            var file = elements.Single(e => (string)e.Attribute("name") == "f");
            Assert.Equal("Warn", (string)rule.Attribute("minlevel"));
            Assert.Equal("5242880", (string)file.Attribute("archiveAboveSize"));
            Assert.Equal("3", (string)file.Attribute("maxArchiveFiles"));
            Assert.Equal("false", (string)elements.Single(e => (string)e.Attribute("name") == "AuditLogger").Attribute("enabled"));
        }
    }
}
