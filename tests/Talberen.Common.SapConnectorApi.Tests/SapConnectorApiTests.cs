/*
 * Tests for the SAP connector library: reading saved SAP GUI system lists, choosing where the ini
 * file lives, saving and loading auto-logon files and connection strings, opening a connection to
 * a host with no SAP system, listing generated web-service operations, and the authority report.
 * Several tests set the process-wide WINDIR variable, and it stays set for later tests in the same
 * run. Each test writes its files into its own new temp folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Talberen.Common.SapConnectorApi;
using Talberen.Common.SapConnectorApi.AutoLogon;
using Talberen.Core.Server.SapOperations;
using Xunit;

namespace Talberen.Common.SapConnectorApi.Tests
{
    public class SapConnectorApiTests
    {
        /// <summary>
        /// Makes a new folder under the temp path and returns it. The GUID "N" format is 32 hex
        /// digits with no hyphens, so every call gets a distinct folder. The tests do not delete
        /// it.
        /// </summary>
        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sapconn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void LandscapeXml_ReadsAppServerRouterAndMessageServerEntries()
        {
            string file = Path.Combine(TempDir(), "SAPUILandscape.xml");
            // The landscape holds three services. The first names its server as host:port and
            // points at router r1. The second points at message server m1 and puts the logon group
            // in its server attribute. The third has an empty systemid and produces no entry, so
            // only two entries come back.
            File.WriteAllText(file,
                "<Landscape><Services>" +
                "<Service type=\"SAPGUI\" name=\"QAS Test\" systemid=\"QAS\" server=\"qashost:3201\" routerid=\"r1\"/>" +
                "<Service type=\"SAPGUI\" name=\"PRD\" msid=\"m1\" server=\"PUBLIC\"/>" +
                "<Service type=\"SAPGUI\" systemid=\"\"/>" +
                "</Services><Messageservers><Messageserver uuid=\"m1\" name=\"PRD\" host=\"prdms\" port=\"3600\"/></Messageservers>" +
                "<Routers><Router uuid=\"r1\" router=\"/H/saprouter\"/></Routers></Landscape>");
            var list = new List<IniEntry>();

            new FullIniReader().ReadSystemsList(file, list);

            // The expected order is PRD, then QAS Test, which is not the order the services appear
            // in the file.
            Assert.Equal(new[] { "PRD", "QAS Test" }, list.Select(e => e.SystemDescription));
            Assert.Equal("prdms", list[0].MsgServerHost);
            // For the message-server entry, host prdms and port 3600 come from the Messageserver
            // element whose uuid matches the service's msid. The server attribute "PUBLIC" becomes
            // the logon group.
            Assert.Equal("PUBLIC", list[0].LogonGroup);
            Assert.Equal("3600", list[0].MsgServerPort);
            Assert.Equal("qashost", list[1].AppServerHost);
            // "qashost:3201" splits into host qashost and port 3201, and the last two digits of
            // the port give system number "01".
            Assert.Equal("01", list[1].SystemNumber);
            // The router's "/H/saprouter" comes back with a trailing "/H/".
            Assert.Equal("/H/saprouter/H/", list[1].SAPRouterString);
        }

        [Fact]
        public void IniSearchOrder_FallsBackToWindowsFolder()
        {
            string windir = TempDir();
            // No other location is prepared, so the search order ends at Saplogon.ini in the
            // Windows folder.
            Environment.SetEnvironmentVariable("WINDIR", windir);
            Assert.Equal(Path.Combine(windir, "Saplogon.ini"), SapConnector.GetIniPathUsingSearchOrder());
        }

        [Fact]
        public void AlfManager_SavesAndLoadsAutoLogonFile()
        {
            string file = Path.Combine(TempDir(), "qas.alf");
            var conn = new SapConnectorAppServer { AppServerAddress = "qashost", SystemNumber = "01", RouterString = "",
                SystemName = "QAS", Client = "100", UserName = "TESTER", Password = "secret", Language = "EN" };
            new ALFManager { SapConnector = conn }.Save(file, 1);
            // The password is not written to the file as plain text, yet loading the file must
            // still give it back.
            Assert.DoesNotContain("secret", File.ReadAllText(file));

            var loader = new ALFManager();
            // The loader starts with no connector and builds one from the file's contents.
            loader.GetLogonFieldsFromALF(file);

            var loaded = Assert.IsType<SapConnectorAppServer>(loader.SapConnector);
            Assert.Equal("qashost", loaded.AppServerAddress);
            Assert.Equal("01", loaded.SystemNumber);
            Assert.Equal("100", loaded.Client);
            Assert.Equal("TESTER", loaded.UserName);
            Assert.Equal("secret", loaded.Password);
        }

        [Fact]
        public void OpenConnection_ReportsThatNoSapSystemIsReachable()
        {
            string windir = TempDir();
            // Empty files named sapnwrfc.dll go into both System32 and Syswow64 under the fake
            // Windows folder. The test then expects OpenConnection to fail because no SAP system
            // can be reached at localhost, system 00.
            Directory.CreateDirectory(Path.Combine(windir, "System32"));
            Directory.CreateDirectory(Path.Combine(windir, "Syswow64"));
            File.WriteAllText(Path.Combine(windir, "System32", "sapnwrfc.dll"), "");
            File.WriteAllText(Path.Combine(windir, "Syswow64", "sapnwrfc.dll"), "");
            Environment.SetEnvironmentVariable("WINDIR", windir);
            var conn = new SapConnectorAppServer { AppServerAddress = "localhost", SystemNumber = "00", RouterString = "",
                Client = "100", UserName = "TESTER", Password = "secret", Language = "EN" };

            var ex = Assert.Throws<SapConnectorException>(() => conn.OpenConnection());

            Assert.Contains("No SAP system is reachable", ex.Message);
            // After the failed open, the connector must not report an open connection.
            Assert.False(conn.IsConnectionOpen);
        }

        [Fact]
        public void OperationGenerator_ListsCredentialOperationsOnlyWhereCredentialsApply()
        {
            // Builds the script properties the generator reads: the SSO type, the portal logon
            // method and the async flag.
            XDocument Props(string sso, string ep, string async) =>
                new XDocument(new XElement("Props", new XElement("SSOType", sso), new XElement("EpLogonUsing", ep), new XElement("IsAsync", async)));
            // Reads the name attribute of each Operation element under the root, in document
            // order.
            string[] Names(XDocument d) => d.Root.Elements("Operation").Select(o => (string)o.Attribute("name")).ToArray();
            var gen = new OperationGenerator();

            // With no properties, a transaction gets all seven operations, including the
            // credential and async ones.
            Assert.Equal(new[] { "Run", "BulkRun", "RunWithSAPCreds", "BulkRunWithSAPCreds", "RunWithSAPCredsAsync", "RunAsync", "GetRequestStatus" },
                Names(gen.GenerateOperations(ProductType.Transaction)));
            // A portal logon that uses credentials keeps RunWithSAPCreds. A query is not async, so
            // only Run and RunWithSAPCreds are listed.
            Assert.Equal(new[] { "Run", "RunWithSAPCreds" }, Names(gen.GenerateOperations(ProductType.Query, Props("EpLogon", "Credentials", "false"))));
            // With SpNego as the portal logon method, the credential operation is dropped.
            Assert.Equal(new[] { "Run" }, Names(gen.GenerateOperations(ProductType.Query, Props("EpLogon", "SpNego", "false"))));
            // Under Windows SSO with async on, the async operations stay and every operation with
            // SAP credentials is left out.
            Assert.Equal(new[] { "Run", "BulkRun", "RunAsync", "GetRequestStatus" }, Names(gen.GenerateOperations(ProductType.Transaction, Props("WindowsSSO", "None", "true"))));
        }

        [Fact]
        public void AlfManager_ConnectionStringFromTableParsesBackOnAFreshManager()
        {
            var table = new DataTable();
            foreach (string col in new[] { "LogonType", "SystemId", "SystemName", "Language", "AppServerAddress", "Client", "UserName", "Password", "SystemNumber",
                "MsgServerGroup", "MsgServerAddress", "EPUrl", "EPAuthScheme", "EPLogonUsing", "SNCMode", "SNCPartnerName", "SNCLib", "SNCMyName", "SNCQop" })
                table.Columns.Add(col);
            // SystemId, MsgServerGroup and MsgServerAddress are left unset on the row. The SNC
            // fields are filled so that they must survive the round trip.
            DataRow row = table.NewRow();
            row["LogonType"] = (int)SapLogonType.SapAppServerLogon; row["SystemName"] = "QAS"; row["Language"] = "EN"; row["AppServerAddress"] = "qashost";
            row["Client"] = "100"; row["UserName"] = "TESTER"; row["Password"] = "secret"; row["SystemNumber"] = "01"; row["EPUrl"] = "";
            row["EPAuthScheme"] = (int)EPAuthScheme.None; row["SNCMode"] = "True"; row["SNCPartnerName"] = "p:CN=QAS"; row["SNCLib"] = "sapcrypto.dll"; row["SNCMyName"] = ""; row["SNCQop"] = "8";
            table.Rows.Add(row);

            // Turns the table's row into a connection string, using one manager instance.
            string saved = new ALFManager().GetConnectionString(table);
            // Clone copies only the columns, so the parsed table starts with no rows.
            DataTable parsed = table.Clone();
            // A second, fresh manager reads the string back, so nothing is carried over in the
            // first manager's state.
            new ALFManager().GetLogonFieldsFromALFString(saved, parsed);

            Assert.Equal("qashost", parsed.Rows[0]["AppServerAddress"]);
            Assert.Equal("p:CN=QAS", parsed.Rows[0]["SNCPartnerName"]);
            Assert.Equal("8", parsed.Rows[0]["SNCQop"]);
        }

        [Fact]
        public void AlfManager_LoadsLegacyVersion7File()
        {
            // WINDIR points at a new empty folder, so any lookup under the Windows folder finds no
            // files while the older format is loaded.
            Environment.SetEnvironmentVariable("WINDIR", TempDir());
            string file = Path.Combine(TempDir(), "qas7.alf");
            var conn = new SapConnectorAppServer { AppServerAddress = "qashost", SystemNumber = "01", RouterString = "",
                SystemName = "QAS", Client = "100", UserName = "TESTER", Password = "secret", Language = "EN" };
            // This is the same connection as the round-trip test, but it is saved with format
            // argument 2 instead of 1.
            new ALFManager { SapConnector = conn }.Save(file, 2);

            var loader = new ALFManager();
            loader.GetLogonFieldsFromALF(file);

            var loaded = Assert.IsType<SapConnectorAppServer>(loader.SapConnector);
            Assert.Equal("qashost", loaded.AppServerAddress);
            Assert.Equal("TESTER", loaded.UserName);
        }

        [Fact]
        public void TableAuthorization_IsNotReportedWhenTheTrialReadFails()
        {
            Environment.SetEnvironmentVariable("WINDIR", TempDir());
            var conn = new SapConnectorAppServer { AppServerAddress = "localhost", SystemNumber = "00", RouterString = "",
                Client = "100", UserName = "TESTER", Password = "secret", Language = "EN" };
            // The R3Connection object is set directly with a localhost address where no server is
            // listening. The connector is never opened, so the trial table read in the check
            // cannot succeed.
            conn.SapConnectionObj = new ERPConnect.R3Connection("ASHOST=localhost SYSNR=00");

            string[] report = new TsSapAuthorization().CheckAuthority(conn);

            // Entry 19 of the report must name table T100.
            Assert.Contains("T100", report[19]);
            // From entry 19 on, the report must not contain the "user is authorized" resource
            // text, because the trial read failed.
            Assert.DoesNotContain(Talberen.Common.SapConnectorApi.Resource.SapConnectorResource.IDM_UserIsAuthorized, string.Concat(report.Skip(19)));
        }
    }
}
