/*
 * Tests that the installer's entry point writes the connection string into the farm properties,
 * and that DBConnection reads it back. Each run is followed by a farm reload so the check reads
 * the file. A second run with a single argument stores text that reads back empty.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.SharePoint.Administration;
using Talberen.ralneDor.SQL;
using Xunit;

namespace Talberen.ralneDor.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void InstallerMain_StoresConnectionString_ThatSqlPartReadsBack()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            Environment.SetEnvironmentVariable("SHAREPOINT_STUB_FARM_FILE", file);
            SPFarm.Reload();
            try
            {
                // The configuration update that follows fails on the stored text (no SQL Server
                // here) and is only reported by the installer.
                Assembly.Load("Talberen.ralneDor").EntryPoint.Invoke(null, new object[] { new[] { "Data", "Source=.;Initial", "Catalog=Central;" } });
                SPFarm.Reload();
                // The three arguments come back joined with single spaces and followed by "false".
                Assert.Equal("Data Source=.;Initial Catalog=Central;false", DBConnection.GetConnFarmProperty());

                // A single argument, "source=;initial", replaces the stored value with one that
                // reads back as an empty string.
                Assembly.Load("Talberen.ralneDor").EntryPoint.Invoke(null, new object[] { new[] { "source=;initial" } });
                SPFarm.Reload();
                Assert.Equal(string.Empty, DBConnection.GetConnFarmProperty());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
