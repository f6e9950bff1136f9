using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Models.IS;
using Talberen.Core.ServerHelper.JobBackup;
using Talberen.Core.ServerHelper.JobExecution;
using Talberen.Core.ServerInfrastructure;
using Talberen.Core.ServerInfrastructure.Entities;
using Talberen.Core.ServerInfrastructure.Helpers;
using Talberen.Core.ServerInfrastructure.Interfaces;
using Talberen.IntSvr.Business.ProcessorActions.Actions;
using Xunit;

public class IntSvrTests
{
    // The deployment hands in the product processors; this one stands for the Transaction plug-in.
    [Export(typeof(IServerProcessor)), ExportMetadata("MetaData", "Transaction")]
    public class TransactionProcessor : ServerProcessor
    {
        static readonly XNamespace s = "http://www.w3.org/2001/XMLSchema";
        public override event EventHandler<XDocument> AutoPostProgress { add { } remove { } }
        public override void StopAutoRun() { }
        public override void Dispose() { }
        public override XDocument QueryListofValues(QueryLOVParams p) => throw new NotSupportedException();
        protected override void CheckDocAttachmentInOlderScript() { }
        protected override void AutopostCore(AutoRunData d, ref AutoRunResult r) => throw new NotSupportedException();
        protected override void ExecuteCore(FormsData d, FormsExecutionResult r, XElement x) => throw new NotSupportedException();
        protected override bool IsProcessorInGuiScriptingMode() => false;
        protected override bool OpenScriptFromServer(ScriptInfo i) => true;
        protected override XDocument GetScriptDocFromServer(ScriptInfo i) => null;
        protected override void PreRunValidations(object d, XElement x) { }
        protected override XElement CreateRunSettings() => new XElement("RunSettings");
        protected override void CanExecuteScript(XDocument p) { }
        protected override void ValidateScriptProperties(PublishData d) { }
        protected override void AddLicenseValues(ResultData r) { }
        protected override XDocument GenerateWsdlforScript(PublishData d) =>
            new XDocument(new XElement(s + "schema", new XElement(s + "element", new XAttribute("name", "Run"))));
        protected override XDocument GeneratePublishInfo() => new XDocument(new XElement("Result"));
        protected override string GetProcessorScript() => "script";
        protected override string GetFunctionalScriptType() => "";
        protected override string GetScriptFields() => "";
    }

    public IntSvrTests() => ClientCompositionHelper.AssembleComponents();

    [Fact]
    public void Roi_log_backup_stores_reads_back_and_marks_synced()
    {
        var backup = new RoiLogBackupSqlite(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
        Assert.True(backup.InsertLog(new List<string> { "<Log><Common><SiteGUID>site1</SiteGUID><UserName>bob</UserName></Common></Log>" }, "Transaction"));
        var row = backup.GetUnSyncedROILogs("TransactionLog", "site1").Rows.Cast<System.Data.DataRow>().Single();
        Assert.Equal("bob", row["UserName"]);
        backup.UpdateRecordEntryAsSynced(row["LogID"].ToString(), "Transaction");
        Assert.Empty(backup.GetUnSyncedROILogs("TransactionLog", "site1").Rows);
    }

    [Fact]
    public void Job_for_a_product_without_processor_reports_no_processor()
    {
        var ex = Assert.Throws<Exception>(() => new AutoRunJobExecutor().Execute(new AutoRunData(), "Query", CancellationToken.None, Guid.NewGuid()));
        Assert.Contains("NoProcessorForProduct", ex.Message);
    }

    [Fact]
    public void Publish_builds_the_wsdl_of_the_service()
    {
        var data = new PublishActionData
        {
            PublishProperties = new PublishProperties { ServiceName = "Create Order", ProductType = ProductType.Transaction },
            ScriptInfo = new List<ServerScriptEntity> { new ServerScriptEntity { ScriptBlob = new byte[] { 1 }, ScriptProps = new ScriptProps { ScriptName = "order" } } }
        };
        var wsdl = XDocument.Parse(((PublishActionOutputData)new PublishAction().Action(data)).Wsdl);

        XNamespace w = "http://schemas.xmlsoap.org/wsdl/", soap = "http://schemas.xmlsoap.org/wsdl/soap/";
        Assert.Equal(new[] { "Run", "BulkRun", "RunWithSAPCreds", "BulkRunWithSAPCreds" },
            wsdl.Root.Element(w + "portType").Elements(w + "operation").Select(o => (string)o.Attribute("name")));
        // The SOAP endpoint takes the service name from the soapAction with this pattern.
        string action = (string)wsdl.Descendants(soap + "operation").First().Attribute("soapAction");
        Assert.Equal("Create%20Order", Regex.Match(action, @"^([\w]+://[\w\./]+)/W([\w]*)Service/([\w]+)\((.+)\)$").Groups[4].Value);
        Assert.Equal("schema", wsdl.Root.Descendants().First(x => x.Name.LocalName.StartsWith("s")).Name.LocalName);
    }
}
