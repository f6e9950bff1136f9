/*
 * Tests for server-side licence checks, role checks, reference-field building and SOAP validation.
 * Two small subclasses make the abstract server processor and enterprise helper usable. Processor
 * exposes the protected licence and SOAP checks and leaves every other member inert or throwing.
 * Licence builds the license elements that both checks read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.ReferenceData;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using Talberen.Core.ServerInfrastructure;
using Talberen.Core.ServerInfrastructure.Builder;
using Talberen.Core.ServerInfrastructure.Entities;
using Talberen.Core.ServerInfrastructure.Helpers;
using Xunit;

public class ServerInfrastructureTests
{
    /// <summary>
    /// Builds a License element whose expiry is now plus the given days, in UTC, written in the "u"
    /// format. A negative day count gives an expired licence. The capability string is the name
    /// followed by "-cap".
    /// </summary>
    static XElement Licence(string name, bool blocked, int days) =>
        new XElement("License", new XElement("LicenseName", name), new XElement("IsBlocked", blocked),
            new XElement("ExpiryDate", DateTime.Now.AddDays(days).ToUniversalTime().ToString("u")), new XElement("CapabilityString", name + "-cap"));

    /// <summary>
    /// Exposes SetActiveLicense and ValidateSoapMessageForExecutionAndLov for direct calls. The
    /// remaining overrides do nothing or throw NotSupportedException, so a test must not reach
    /// them.
    /// </summary>
    class Processor : ServerProcessor
    {
        public override event EventHandler<XDocument> AutoPostProgress { add { } remove { } }
        /// <summary>
        /// Sets the active licence from the server parameters and returns the one chosen.
        /// </summary>
        public string Activate(XDocument serverParams) { SetActiveLicense(serverParams); return ActiveLicense; }
        public void Validate(XDocument soapMessage) => ValidateSoapMessageForExecutionAndLov(soapMessage);
        public override void StopAutoRun() { }
        public override void Dispose() { }
        public override XDocument QueryListofValues(QueryLOVParams p) => throw new NotSupportedException();
        protected override void CheckDocAttachmentInOlderScript() { }
        protected override void AutopostCore(AutoRunData d, ref AutoRunResult r) => throw new NotSupportedException();
        protected override void ExecuteCore(FormsData d, FormsExecutionResult r, XElement s) => throw new NotSupportedException();
        protected override bool IsProcessorInGuiScriptingMode() => false;
        protected override bool OpenScriptFromServer(ScriptInfo s) => false;
        protected override XDocument GetScriptDocFromServer(ScriptInfo s) => null;
        protected override void PreRunValidations(object d, XElement s) { }
        protected override XElement CreateRunSettings() => new XElement("RunSettings");
        protected override void CanExecuteScript(XDocument p) { }
        protected override void ValidateScriptProperties(PublishData d) { }
        protected override void AddLicenseValues(ResultData r) { }
        protected override XDocument GenerateWsdlforScript(PublishData d) => null;
        protected override XDocument GeneratePublishInfo() => null;
        protected override string GetProcessorScript() => "";
        protected override string GetFunctionalScriptType() => "";
        protected override string GetScriptFields() => "";
    }

    /// <summary>
    /// A concrete subclass, so that ValidateLicense and ValidateRolesforserver from the base class
    /// can be called. The abstract checks return null.
    /// </summary>
    class Enterprise : EnterpriseHelper
    {
        public override XDocument CanExecuteScript(XDocument p, XDocument r, XDocument e) => null;
        public override XDocument CanDevelopScript(XDocument e) => null;
        public override XDocument ValidatePolicies(XDocument p, XDocument e, XDocument r) => null;
    }

    [Fact]
    public void Processor_takes_the_first_usable_licence_type_and_refuses_without_one()
    {
        var ok = new XDocument(new XElement("ServerParams", new XElement("LicenseData", new XElement("ArrayOfLicense",
            Licence("Standard", false, 30), Licence("Professional", false, 30), Licence("Enterprise Studio", true, 30)))));
        // Standard comes first in the list and is usable, yet Professional is chosen. The pick
        // follows the licence type, not the list order, and the blocked Enterprise Studio is
        // passed over.
        Assert.Equal("Professional", new Processor().Activate(ok));

        // Professional has expired and Standard is blocked, so no licence can be used.
        var none = new XDocument(new XElement("ServerParams", new XElement("LicenseData", new XElement("ArrayOfLicense",
            Licence("Professional", false, -1), Licence("Standard", true, 30)))));
        var refused = Assert.Throws<ServerProcessorException>(() => new Processor().Activate(none));
        // The refusal carries error code 2053.
        Assert.Equal(2053, refused.ErrorCode);
        // The message comes from Talberen.Core.Resources.dll, found by CoreResourceLocator.
        Assert.Equal("The licence is not valid.", refused.Message);
    }

    [Fact]
    public void EnterpriseHelper_reports_blocked_expired_and_reviewer_licences()
    {
        var result = new Enterprise().ValidateLicense(new XDocument(new XElement("Licenses",
            Licence("Professional", true, 30), Licence("Standard", false, -1), Licence("Reviewer", false, 30))));
        Assert.False(result.LicenseValid);
        // Each licence gets one detail, in input order, with codes "1", "2" and "3".
        Assert.Equal(new[] { "1", "2", "3" }, result.LicenseDetails.Root.Elements("License").Select(l => l.Element("LicenseCode").Value));
        // A single unblocked, unexpired Standard licence is valid.
        Assert.True(new Enterprise().ValidateLicense(new XDocument(new XElement("Licenses", Licence("Standard", false, 30)))).LicenseValid);
    }

    [Fact]
    public void EnterpriseHelper_needs_the_runner_role_for_a_known_server_type()
    {
        // Builds the input with one role description and a Production server type.
        XDocument Input(string role) => new XDocument(new XElement("Input",
            new XElement("IRoleList", new XElement("IRole", new XElement("RoleDescription", role))),
            new XElement("ActionData", new XElement("ErpDetails", new XElement("ServerType", "Production")))));
        // The runners role may act on this server type, but the developers role may not.
        Assert.True(new Enterprise().ValidateRolesforserver(Input("RoleDefinationName_Runners")).CanExecuteAction);
        Assert.False(new Enterprise().ValidateRolesforserver(Input("RoleDefinationName_Developers")).CanExecuteAction);
    }

    [Fact]
    public void Query_reference_fields_are_named_table_field_and_map_to_column_A_by_default()
    {
        var script = new XDocument(new XElement("Script", new XElement("FieldList", new XElement("FieldDetail",
            new XElement("TableDisplayName", "MARA"), new XElement("FieldName", "MATNR"), new XElement("FieldSize", "18")))));
        // The script properties are empty, and the field has no MappedToColumn.
        string json = new ReferenceDataScriptBuilder().Build<string>(ReferenceDataCreationMode.Query, ReferenceDataBuildMode.Fields,
            script, new XDocument(new XElement("ScriptProps")), string.Empty);
        var field = JsonConverter.DeserializeObject<List<ReferenceDataModel>>(json)[0];
        // The field name joins the table display name and the field name with an underscore: MARA
        // and MATNR give "MARA_MATNR".
        Assert.Equal("MARA_MATNR", field.FieldName);
        Assert.Equal("A", field.MappedTo);
    }

    [Fact]
    public void Unmapped_log_columns_go_after_the_highest_mapped_column()
    {
        XElement Field(string name, string column) => new XElement("FieldDetail", new XElement("TableDisplayName", "MARA"),
            new XElement("FieldName", name), new XElement("FieldSize", "18"), new XElement("MappedToColumn", column));
        // MATNR is mapped to C and MTART to B.
        var script = new XDocument(new XElement("Script", new XElement("FieldList", Field("MATNR", "C"), Field("MTART", "B"))));
        var info = new ReferenceDataScriptBuilder().Build<Talberen.Core.ClientData.ReferenceData.ReferenceDataScriptInfo>(ReferenceDataCreationMode.Query,
            ReferenceDataBuildMode.ScriptInfo, script, new XDocument(new XElement("ScriptProps")), string.Empty);
        // The two mapped fields keep C and B. The two added log columns take D and E, right after
        // the highest mapped column, C.
        Assert.Equal(new[] { "C", "B", "D", "E" }, info.FieldList.Items.Select(f => f.OutputFieldDetails.MappedToColumn));
    }

    [Fact]
    public void QueryData_with_a_SAP_user_is_refused_under_X509()
    {
        XNamespace ns = "http://tempuri.org/";
        // The SOAP body is QueryData in the tempuri.org namespace, with SAP user BOB and an empty
        // password.
        var soap = new XDocument(new XElement(ns + "QueryData", new XElement(ns + "SAPCredentials", new XElement(ns + "SAPUser", "BOB"), new XElement(ns + "SAPPassword", ""))));
        // With SSO type X509, naming a SAP user is refused with error code 2082.
        var refused = Assert.Throws<ServerProcessorException>(() => new Processor { SSoType = Ssotype.X509 }.Validate(soap));
        Assert.Equal(2082, refused.ErrorCode);
    }
}
