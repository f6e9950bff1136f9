/*
 * Runs GetSchemaAction on a query script whose blob lists the single field MARA/MATNR, and checks
 * that the schema JSON names that field and the output reports success.
 */
using System.Text;
using System.Xml.Linq;
using Talberen.IntSvr.Business.ProcessorActions.Actions;
using Xunit;

public partial class IntSvrTests
{
    [Fact]
    public void Schema_request_that_returns_a_schema_reports_success()
    {
        var data = new GetSchemaActionData
        {
            ProductType = "Query",
            JsonString = string.Empty,
            ScriptProps = new XDocument(new XElement("ScriptProps", new XElement("CreationMode", "Query"), new XElement("OutputMode", "Fields"))),
            ScriptBlob = Encoding.UTF8.GetBytes("<QueryInfo><FieldList><FieldDetail><TableDisplayName>MARA</TableDisplayName><FieldName>MATNR</FieldName></FieldDetail></FieldList></QueryInfo>")
        };
        // Action returns a base output type, cast here to read JSonString and Success.
        var output = (GetSchemaActionOutputData)new GetSchemaAction().Action(data);
        Assert.Contains("MATNR", output.JSonString);
        Assert.True(output.Success);
    }
}
