/*
 * Tests ShuttleServices policy and schedule checks and the restore path of FilesBackupRestore.
 * Non-public methods are reached through reflection by name and argument count. Policy tables are
 * built with a name column, an int cap column and an allowed-list column. The schedule case fixes
 * a zone whose offset is zero so that UTC and local times match. The restore case zips a
 * replacement file under its Base64-encoded URL and restores it over an existing file.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Xunit;

namespace Talberen.ralneDor.Tests
{
    public class ShuttlePolicyAndFilesRestoreTests
    {
        /// <summary>
        /// Takes the first non-public instance method with this name and this number of parameters.
        /// Overloads with the same count are not told apart.
        /// </summary>
        private static object Call(object target, string name, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length);
            return method.Invoke(target, args);
        }

        /// <summary>
        /// Rows are given as NAME, cap and allowed list, in that column order.
        /// </summary>
        private static DataTable Policies(string listColumn, string capColumn, params object[][] rows)
        {
            DataTable table = new DataTable();
            table.Columns.Add("NAME");
            table.Columns.Add(capColumn, typeof(int));
            table.Columns.Add(listColumn);
            foreach (object[] row in rows)
                table.Rows.Add(row);
            return table;
        }

        [Fact]
        public void CheckTxn_AllowMode_MergesOnlyTheCapsOfMatchingPolicies()
        {
            // Only the Tables policy lists SE16, so its cap of 500 is returned and Other's 100 is
            // left out.
            DataTable policies = Policies("ALLOWTRANSACTION", "TRANSACTIONPERJOB", new object[] { "Other", 100, "MM03" }, new object[] { "Tables", 500, "SE16" });
            ArrayList result = (ArrayList)Call(new ShuttleServices(), "CheckTxn", policies, new ArrayList { 0, 1 }, "SE16", false);
            Assert.True((bool)result[0]);
            Assert.Equal(500, result[1]);
        }

        [Fact]
        public void TableAllowCheck_OnePolicyAllowingEveryTable_AllowsTheQuery()
        {
            // MARA appears only in the Material policy, and that one match is enough to allow the
            // query.
            DataTable policies = Policies("ALLOWTABLE", "RECORDSPERRUN", new object[] { "Sales", 0, "VBAK" }, new object[] { "Material", 0, "MARA" });
            ArrayList result = (ArrayList)Call(new ShuttleServices(), "CheckTableRestrictAccess_CheckAllowed_QS", policies, new ArrayList { 0, 1 }, "MARA", false);
            Assert.True((bool)result[0]);
        }

        [Fact]
        public void CheckSchedule_OvernightWindow_AllowsInsideAndRefusesOutside()
        {
            // A zone at UTC+0 on both dates, so its local times equal the UTC times passed below
            // and daylight saving cannot shift them.
            string zone = TimeZoneInfo.GetSystemTimeZones().First(z => z.GetUtcOffset(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc)) == TimeSpan.Zero
                && z.GetUtcOffset(new DateTime(2020, 3, 4, 0, 0, 0, DateTimeKind.Utc)) == TimeSpan.Zero).Id;
            DataTable schedules = new DataTable();
            schedules.Columns.Add("ACCESSTYPE", typeof(int));
            schedules.Columns.Add("NAME");
            schedules.Columns.Add("TIMEZONEID");
            schedules.Columns.Add("TIMEFROM", typeof(DateTime));
            schedules.Columns.Add("TIMETO", typeof(DateTime));
            // The window runs from 22:00 to 06:00 the next day. The checks fall on a different
            // date, so only the time of day can decide the result.
            DataRow night = schedules.Rows.Add((int)EnuSAPAccessType.Weekly, "Night", zone, new DateTime(2020, 1, 1, 22, 0, 0), new DateTime(2020, 1, 2, 6, 0, 0));

            ShuttleServices services = new ShuttleServices();
            Assert.True((bool)Call(services, "CheckSchedule", night, new DateTime(2020, 3, 4, 23, 30, 0, DateTimeKind.Utc)));
            Assert.True((bool)Call(services, "CheckSchedule", night, new DateTime(2020, 3, 4, 5, 0, 0, DateTimeKind.Utc)));
            // 23:30 falls in the evening part and 05:00 in the morning part, while 12:00 falls in
            // neither.
            Assert.False((bool)Call(services, "CheckSchedule", night, new DateTime(2020, 3, 4, 12, 0, 0, DateTimeKind.Utc)));
        }

        [Fact]
        public void RoundOffTimeSpan_46MinutesAfterSecondsRounding_GoesToTheNextHour()
        {
            // 1:45:40 becomes 2:00:00. The negative span gives the mirror result, -2:00:00.
            Assert.Equal(new TimeSpan(2, 0, 0), CommonFunctions.RoundOffTimeSpan(new TimeSpan(1, 45, 40)));
            Assert.Equal(new TimeSpan(-2, 0, 0), CommonFunctions.RoundOffTimeSpan(new TimeSpan(-1, -45, -40)));
        }

        [Fact]
        public void FilesRestore_WithOverwrite_ReplacesAnExistingFileOfAKnownCreator()
        {
            SPWeb web = new SPSite("http://localhost/sites/" + Guid.NewGuid().ToString("N")).RootWeb;
            SPContext.Current = new SPContext(web);
            SPList docs = web.Lists[web.Lists.Add("Docs", "", SPListTemplateType.DocumentLibrary)];
            // The file starts with the text "old", so a changed content shows the restore replaced
            // it.
            docs.RootFolder.Files.Add("notes.txt", Encoding.UTF8.GetBytes("old"));
            string url = docs.RootFolder.Url + "/notes.txt";

            MemoryStream zipBytes = new MemoryStream();
            // IsStreamOwner is false, so disposing the zip writer leaves the MemoryStream open for
            // ZipFile to read.
            using (ZipOutputStream zip = new ZipOutputStream(zipBytes) { IsStreamOwner = false })
            {
                // The entry is named by the file's URL in Base64, and that name links it to the
                // row with that Url.
                zip.PutNextEntry(new ZipEntry(CommonFunctions.Base64Encode(url)));
                byte[] content = Encoding.UTF8.GetBytes("new");
                zip.Write(content, 0, content.Length);
            }
            // Rewinds the stream after writing so ZipFile reads it from the start.
            zipBytes.Position = 0;
            DataTable rows = new DataTable();
            rows.Columns.Add("Url");
            rows.Columns.Add("Created_x0020_By");
            rows.Columns.Add("Editor");
            // Creator and editor are both the current user's login, which the restore can find on
            // the web.
            rows.Rows.Add(url, web.CurrentUser.LoginName, web.CurrentUser.LoginName);

            BackupRestoreConfiguration configuration = new BackupRestoreConfiguration();
            using (ZipFile zipFile = new ZipFile(zipBytes))
                Call(new FilesBackupRestore(configuration), "RestoreFilesAndFolder", (uint)1033, web.Url, true, null, zipFile, rows, web);

            // The file at the same URL now holds "new".
            Assert.Equal("new", Encoding.UTF8.GetString(web.GetFile(url).OpenBinary()));
        }
    }
}
