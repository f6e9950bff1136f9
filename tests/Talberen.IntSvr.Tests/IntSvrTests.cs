/*
 * Drives integration-server parts in process: a SQLite backup of ROI logs, the auto-run job
 * executor, and the publish and execute actions for transaction and query scripts. Publish turns a
 * script and a service name into a WSDL, which Fields reads back by complexType. Execute builds
 * encrypted SAP logon info, server params and a SOAP input, and expects ExecuteAction to throw
 * because no SAP system answers at 127.0.0.1. Component assembly happens in the constructor, so it
 * is done before each test starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models.IS;
using Talberen.Core.ServerHelper.JobBackup;
using Talberen.Core.ServerHelper.JobExecution;
using Talberen.Core.ServerInfrastructure.Entities;
using Talberen.Core.ServerInfrastructure.Helpers;
using Talberen.IntSvr.Business.DataPreparator;
using Talberen.IntSvr.Business.ProcessorActions.Actions;
using Xunit;

public partial class IntSvrTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test in both parts of
    /// the partial class.
    /// </summary>
    public IntSvrTests() => ClientCompositionHelper.AssembleComponents();

    [Fact]
    public void Roi_log_backup_stores_reads_back_and_marks_synced()
    {
        // A fresh database file for each test, so no rows from earlier runs are seen.
        var backup = new RoiLogBackupSqlite(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
        Assert.True(backup.InsertLog(new List<string> { "<Log><Common><SiteGUID>site1</SiteGUID><UserName>bob</UserName></Common></Log>" }, "Transaction"));
        // The log is filed under "Transaction" and read back under "TransactionLog" for the
        // SiteGUID in its XML; exactly one row must come back.
        var row = backup.GetUnSyncedROILogs("TransactionLog", "site1").Rows.Cast<System.Data.DataRow>().Single();
        Assert.Equal("bob", row["UserName"]);
        // Marking the row's LogID as synced removes it from the unsynced set, so the second read
        // is empty.
        backup.UpdateRecordEntryAsSynced(row["LogID"].ToString(), "Transaction");
        Assert.Empty(backup.GetUnSyncedROILogs("TransactionLog", "site1").Rows);
    }

    [Fact]
    public void Job_for_a_product_without_processor_reports_no_processor()
    {
        // No processor is registered for JournalEntry; the exception must be exactly
        // System.Exception and carry the NoProcessorForProduct key.
        var ex = Assert.Throws<Exception>(() => new AutoRunJobExecutor().Execute(new AutoRunData(), "JournalEntry", CancellationToken.None, Guid.NewGuid()));
        Assert.Contains("NoProcessorForProduct", ex.Message);
    }

    /// <summary>
    /// WSDL and XML Schema namespaces, used to query the published documents.
    /// </summary>
    static XNamespace w = "http://schemas.xmlsoap.org/wsdl/", xs = "http://www.w3.org/2001/XMLSchema";

    static XDocument Publish(ProductType product, string script)
    {
        var data = new PublishActionData
        {
            PublishProperties = new PublishProperties { ServiceName = "Create Order", ProductType = product },
            ScriptInfo = new List<ServerScriptEntity> { new ServerScriptEntity { ScriptBlob = Encoding.UTF8.GetBytes(script), ScriptProps = new ScriptProps { ScriptName = "order" } } }
        };
        // The action returns the WSDL as text, which is parsed here so the tests can query it.
        return XDocument.Parse(((PublishActionOutputData)new PublishAction().Action(data)).Wsdl);
    }

    /// <summary>
    /// Single throws unless exactly one complexType has the name; the names of all elements beneath
    /// it come back in document order.
    /// </summary>
    static string[] Fields(XDocument wsdl, string type) => wsdl.Descendants(xs + "complexType").Single(t => (string)t.Attribute("name") == type)
        .Descendants(xs + "element").Select(e => (string)e.Attribute("name")).ToArray();

    // Runs the script through 033's ExecuteAction with the execution info 033's DataPreparator encrypts.
    static FinxException Execute(string product, string script, XElement runParameter)
    {
        // A fresh folder is set as WINDIR, with an empty sapnwrfc.dll in both System32 and
        // Syswow64, so a lookup of that library under WINDIR finds a file; the variable stays set
        // for the rest of the process.
        string windir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        foreach (var dir in new[] { "System32", "Syswow64" })
        {
            Directory.CreateDirectory(Path.Combine(windir, dir));
            File.WriteAllText(Path.Combine(windir, dir, "sapnwrfc.dll"), "");
        }
        Environment.SetEnvironmentVariable("WINDIR", windir);
        var logon = new LogonInformation();
        logon.SapServerInformation.ApplicationServerHost = "127.0.0.1";
        logon.SapServerInformation.SystemNo = "00";
        logon.SapServerInformation.Client = "100";
        logon.SapServerInformation.SystemName = "DEV";
        logon.ServerCredentials.UserName = "TESTER";
        logon.ServerCredentials.Password = "secret";
        // The licence expires 30 days ahead and is written in the universal sortable format.
        var data = new ExecuteActionData
        {
            ProductType = product,
            ExecutionInfoXML = DataPreparator.Instance.GetExecInfo(logon, null, null),
            ScriptProps = new XDocument(new XElement("ScriptProps", new XElement("ScriptName", "order"))),
            ScriptBlob = Encoding.UTF8.GetBytes(script),
            SoapInputMessage = new XDocument(new XElement("Run", runParameter)),
            ServerParams = new XDocument(new XElement("ServerParams", new XElement("WFMTrace", true), new XElement("SiteIdentifier", "site1"),
                new XElement("LicenseData", new XElement("ArrayOfLicense", new XElement("License", new XElement("LicenseName", "Professional"),
                    new XElement("IsBlocked", false), new XElement("ExpiryDate", DateTime.UtcNow.AddDays(30).ToString("u")), new XElement("CapabilityString", "Runner"))))))
        };
        // Returns the thrown exception so that callers can check its error code and message.
        return Assert.Throws<FinxException>(() => new ExecuteAction().Action(data));
    }

    [Fact]
    public void Transaction_processor_publishes_the_script_fields_and_runs_into_the_sap_stand_in()
    {
        const string script = "<ScriptInfo><BapiName>BAPI_SALESORDER_CREATEFROMDAT2</BapiName>" +
            "<Field><Name>SOLD_TO</Name><IsRequired>true</IsRequired></Field><Field><Name>ORDER_NO</Name><Read>true</Read></Field></ScriptInfo>";
        var wsdl = Publish(ProductType.Transaction, script);

        XNamespace soap = "http://schemas.xmlsoap.org/wsdl/soap/";
        // A transaction publishes four operations: Run and BulkRun, each also in a variant with
        // SAP credentials.
        Assert.Equal(new[] { "Run", "BulkRun", "RunWithSAPCreds", "BulkRunWithSAPCreds" },
            wsdl.Root.Element(w + "portType").Elements(w + "operation").Select(o => (string)o.Attribute("name")));
        // The SOAP endpoint takes the service name from the soapAction with this pattern.
        string action = (string)wsdl.Descendants(soap + "operation").First().Attribute("soapAction");
        // Group 4 is the text inside the closing parentheses, which for this service is the
        // URL-encoded name Create%20Order.
        Assert.Equal("Create%20Order", Regex.Match(action, @"^([\w]+://[\w\./]+)/W([\w]*)Service/([\w]+)\((.+)\)$").Groups[4].Value);
        // Only the required SOLD_TO field goes to Input; the read field ORDER_NO goes to Output,
        // followed by Message.
        Assert.Equal(new[] { "SOLD_TO" }, Fields(wsdl, "Input"));
        Assert.Equal(new[] { "ORDER_NO", "Message" }, Fields(wsdl, "Output"));

        // Run parameters are named like the published input fields.
        var ex = Execute("SapUpload", script, new XElement("RunParameter", new XElement("SOLD_TO", "1000")));
        Assert.Equal("Server_Processor_Error", ex.Errors.Single().ErrorCode);
        Assert.Contains("No SAP system is reachable", ex.Message);
    }

    [Fact]
    public void Query_processor_publishes_the_script_fields_and_runs_into_the_sap_stand_in()
    {
        const string script = "<QueryInfo><FieldList><FieldDetail><TableDisplayName>MARA</TableDisplayName><FieldName>MATNR</FieldName></FieldDetail>" +
            "<FieldDetail><TableDisplayName>MARA</TableDisplayName><FieldName>MTART</FieldName><IsRequired>true</IsRequired></FieldDetail></FieldList></QueryInfo>";
        var wsdl = Publish(ProductType.Query, script);

        // A query publishes only Run and RunWithSAPCreds, without the bulk variants.
        Assert.Equal(new[] { "Run", "RunWithSAPCreds" }, wsdl.Root.Element(w + "portType").Elements(w + "operation").Select(o => (string)o.Attribute("name")));
        // Row fields are named table_field, so MARA and MATNR give MARA_MATNR.
        Assert.Equal(new[] { "MARA_MATNR", "MARA_MTART" }, Fields(wsdl, "Row"));
        // IsRequired on MTART turns into minOccurs="1" on its element.
        Assert.Equal("1", (string)wsdl.Descendants(xs + "element").First(e => (string)e.Attribute("name") == "MARA_MTART").Attribute("minOccurs"));

        var ex = Execute("Query", script, new XElement("RunParameter", new XElement("MARA_MTART", "FERT")));
        Assert.Equal("Server_Processor_Error", ex.Errors.Single().ErrorCode);
        Assert.Contains("No SAP system is reachable", ex.Message);
    }
}
