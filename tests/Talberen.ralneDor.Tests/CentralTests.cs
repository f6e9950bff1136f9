/*
 * Tests central services that sit on file-backed SharePoint stubs. Resource strings are read
 * through a folder named by an environment variable. The farm connection string is stored
 * encrypted, written to the farm file, reloaded and decrypted. SAP logon fields pass through an
 * ALF string and back into a table with the same columns. The enterprise-licensing check is tested
 * against product IDs.
 */
using System;
using System.Data;
using System.IO;
using Microsoft.SharePoint.Administration;
using Talberen.ralneDor.ALFManagement;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.SQL;
using Xunit;

namespace Talberen.ralneDor.Tests
{
    public class CentralTests
    {
        [Fact]
        public void Localization_ReadsFarmResourceFile_AndFallsBackToKey()
        {
            // Points the resource stub at the Resources folder copied next to the test assembly;
            // without it no farm resource file is found.
            Environment.SetEnvironmentVariable("SHAREPOINT_STUB_RESOURCES", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"));
            // The key is given as an accessor lambda and the locale as 1033.
            string text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Mail_IDM_MailTemplateNotFound, 1033);
            Assert.Equal("Mail Template Not Found", text);
            Assert.Equal("Mail Template Not Found", Talberen_Common.Mail_IDM_MailTemplateNotFound);
            // An unknown key comes back unchanged as the text.
            Assert.Equal("NoSuchKey", SPResources.GetLocalizedString("Talberen.Common", "NoSuchKey", 1033));
        }

        [Fact]
        public void FarmConnectionString_WrittenByInstaller_IsReadBackBySqlPart()
        {
            // A farm file with a unique name keeps this test's properties apart from those of
            // other runs.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            Environment.SetEnvironmentVariable("SHAREPOINT_STUB_FARM_FILE", file);
            SPFarm.Reload();
            SPFarm.Local.Properties["ralneDorConnectionString"] = DBConnection.GetEncryptedString("Data Source=.;Initial Catalog=Central;true");
            SPFarm.Local.Update();
            // Reloading after Update drops the in-memory farm, so the value read next comes from
            // the file.
            SPFarm.Reload();
            try
            {
                // The text put in was encrypted, so an equal result shows that GetConnFarmProperty
                // decrypts it.
                Assert.Equal("Data Source=.;Initial Catalog=Central;true", DBConnection.GetConnFarmProperty());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AlfString_WrittenAndReadBack()
        {
            DataTable table = new DataTable();
            // Every column is added without a type, so each one holds strings.
            foreach (string c in "LogonType SystemName SystemId Language AppServerAddress Client UserName Password SystemNumber MsgServerGroup MsgServerAddress EPUrl EPLogonUsing SNCMode SNCQop SNCPartnerName SNCLib SNCMyName".Split(' '))
                table.Columns.Add(c);
            // Values are listed in column order. The int LogonType, 0, false and 0 are stored as
            // their string forms.
            table.Rows.Add((int)SapLogonType.SapAppServerLogon, "PRD", "PRD", "EN", "sap.local", "100", "jdoe", "pw", "00", "", "", "", 0, false, 0, "", "", "");
            ALFManager manager = new ALFManager();
            string alf = manager.GetConnectionString(table);

            // Clone copies the columns but no rows, so the row checked below comes only from the
            // ALF string.
            DataTable read = table.Clone();
            manager.GetLogonFieldsFromALFString(alf, read);
            Assert.Equal("jdoe", read.Rows[0]["UserName"]);
            Assert.Equal("100", read.Rows[0]["Client"]);
            Assert.Equal("sap.local", read.Rows[0]["AppServerAddress"]);
            // LogonType is read back as text, so it is compared with the enum's integer value
            // turned into a string.
            Assert.Equal(((int)SapLogonType.SapAppServerLogon).ToString(), read.Rows[0]["LogonType"]);
        }

        [Fact]
        public void EnterpriseLicensing_OnlyForItsProductIds()
        {
            Assert.True(CommonFunctions.IsEnterpriseLicensing(5003));
            Assert.True(CommonFunctions.IsEnterpriseLicensing(5006));
            Assert.False(CommonFunctions.IsEnterpriseLicensing(5001));
        }
    }
}
