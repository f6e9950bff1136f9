/*
 * Tests that the installer's entry point reports a farm property it cannot store. The farm file's
 * path is pointed at a folder, the program's console output is captured, and the test checks that
 * the output names the installer error. The environment variable, the console and the farm are
 * restored afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Talberen.ralneDor.Tests
{
    /// <summary>Cases for 042's configuration and 045's database installer.</summary>
    public class InstallerFailureTests
    {
        [Fact]
        public void InstallerMain_ReportsAFarmPropertyItCannotStore()
        {
            // The farm file's path is a folder, so storing the connection string fails.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The previous value is kept so that the finally block can put it back for later
            // tests.
            string oldFile = Environment.GetEnvironmentVariable("SHAREPOINT_STUB_FARM_FILE");
            Environment.SetEnvironmentVariable("SHAREPOINT_STUB_FARM_FILE", folder);
            SPFarm.Reload();
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            // The installer's output is redirected into a StringWriter so the assertion can search
            // it.
            Console.SetOut(output);
            try
            {
                // Calls the assembly's Main with a connection string split on spaces, the way a
                // command line would pass it.
                Assembly.Load("Talberen.ralneDor").EntryPoint.Invoke(null, new object[] { new[] { "Data", "Source=.;Initial", "Catalog=Central;" } });
            }
            finally
            {
                Console.SetOut(oldOut);
                Environment.SetEnvironmentVariable("SHAREPOINT_STUB_FARM_FILE", oldFile);
                // Reloads the farm so that it reads the restored file setting and not the folder.
                SPFarm.Reload();
                Directory.Delete(folder);
            }
            Assert.Contains("Error running database installer", output.ToString());
        }
    }
}
