/*
 * Tests two WSDL layouts that the parser has to follow. In one, the WSDL elements sit in the
 * default namespace with no prefix. In the other, the response element is defined only in a schema
 * that the types section pulls in through xsd:include. Both tests check the same outcome: the
 * Symbol field as input and the Price field as output of GetQuote.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Talberen.WSDLParsingEngine;
using Xunit;

/// <summary>
/// Cases of the WSDL parser (032).
/// </summary>
public class WsdlNamespaceAndIncludeTests
{
    [Fact]
    public void AWsdlInTheDefaultNamespaceGivesItsFields()
    {
        // The same service as the prefixed case, except that definitions, message, portType,
        // binding and their children use the default WSDL namespace with no wsdl: prefix. The
        // parser therefore has to match these elements by namespace and not by the literal prefix.
        const string wsdl = @"<definitions xmlns='http://schemas.xmlsoap.org/wsdl/' xmlns:soap='http://schemas.xmlsoap.org/wsdl/soap/'
    xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:tns='urn:quotes' targetNamespace='urn:quotes'>
  <types>
    <xsd:schema targetNamespace='urn:quotes' elementFormDefault='qualified'>
      <xsd:element name='GetQuote'><xsd:complexType><xsd:sequence><xsd:element name='Symbol' type='xsd:string' /></xsd:sequence></xsd:complexType></xsd:element>
      <xsd:element name='GetQuoteResponse'><xsd:complexType><xsd:sequence><xsd:element name='Price' type='xsd:decimal' /></xsd:sequence></xsd:complexType></xsd:element>
    </xsd:schema>
  </types>
  <message name='GetQuoteIn'><part name='parameters' element='tns:GetQuote' /></message>
  <message name='GetQuoteOut'><part name='parameters' element='tns:GetQuoteResponse' /></message>
  <portType name='QuotesPort'>
    <operation name='GetQuote'><input message='tns:GetQuoteIn' /><output message='tns:GetQuoteOut' /></operation>
  </portType>
  <binding name='QuotesSoap' type='tns:QuotesPort'>
    <soap:binding transport='http://schemas.xmlsoap.org/soap/http' style='document' />
    <operation name='GetQuote'><soap:operation soapAction='urn:quotes/GetQuote' />
      <input><soap:body use='literal' /></input><output><soap:body use='literal' /></output></operation>
  </binding>
</definitions>";
        // This document is also loaded from a temporary file, so that the default-namespace case
        // goes through the same Load-by-path route.
        string path = Path.GetTempFileName();
        File.WriteAllText(path, wsdl);
        var doc = new XmlDocument();
        doc.Load(path);
        var parser = new WSDLParser(doc, false);

        Assert.Equal(new[] { "GetQuote" }, parser.GetWSDLOperations());
        // Only name and scope are compared, so this test pins the element lookup and not the type
        // or repeat handling.
        Assert.Equal(new[] { "Symbol Input", "Price Output" }, parser.ParseWSDL("GetQuote").Select(f => $"{f.ElementName} {f.ElementScope}"));
        File.Delete(path);
    }

    [Fact]
    public void IncludedSchemasAreAddedToTheSchemaThatIncludesThem()
    {
        // A fresh folder named from a GUID keeps the two .xsd files of parallel or repeated runs
        // apart.
        string dir = Path.Combine(Path.GetTempPath(), "wsdl" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // {0} is filled with the schema's body. Both included files share the WSDL's target
        // namespace, urn:quotes, which xsd:include requires.
        const string schema = "<xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:quotes'>{0}</xsd:schema>";
        // GetQuoteResponse exists only in this file. The output message refers to it, so Price can
        // appear only if the include is followed.
        File.WriteAllText(Path.Combine(dir, "response.xsd"), string.Format(schema,
            "<xsd:element name='GetQuoteResponse'><xsd:complexType><xsd:sequence><xsd:element name='Price' type='xsd:decimal' /></xsd:sequence></xsd:complexType></xsd:element>"));
        // Currency is not referred to by any message, so it must add no field to the operation.
        File.WriteAllText(Path.Combine(dir, "codes.xsd"), string.Format(schema, "<xsd:element name='Currency' type='xsd:string' />"));
        string wsdl = @"<wsdl:definitions xmlns:wsdl='http://schemas.xmlsoap.org/wsdl/' xmlns:soap='http://schemas.xmlsoap.org/wsdl/soap/'
    xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:tns='urn:quotes' targetNamespace='urn:quotes'>
  <wsdl:types>
    <xsd:schema targetNamespace='urn:quotes' elementFormDefault='qualified'>
      <xsd:include schemaLocation='file://" + dir + @"/response.xsd' />
      <xsd:include schemaLocation='file://" + dir + @"/codes.xsd' />
      <xsd:element name='GetQuote'><xsd:complexType><xsd:sequence><xsd:element name='Symbol' type='xsd:string' /></xsd:sequence></xsd:complexType></xsd:element>
    </xsd:schema>
  </wsdl:types>
  <wsdl:message name='GetQuoteIn'><wsdl:part name='parameters' element='tns:GetQuote' /></wsdl:message>
  <wsdl:message name='GetQuoteOut'><wsdl:part name='parameters' element='tns:GetQuoteResponse' /></wsdl:message>
  <wsdl:portType name='QuotesPort'>
    <wsdl:operation name='GetQuote'><wsdl:input message='tns:GetQuoteIn' /><wsdl:output message='tns:GetQuoteOut' /></wsdl:operation>
  </wsdl:portType>
  <wsdl:binding name='QuotesSoap' type='tns:QuotesPort'>
    <soap:binding transport='http://schemas.xmlsoap.org/soap/http' style='document' />
    <wsdl:operation name='GetQuote'><soap:operation soapAction='urn:quotes/GetQuote' />
      <wsdl:input><soap:body use='literal' /></wsdl:input><wsdl:output><soap:body use='literal' /></wsdl:output></wsdl:operation>
  </wsdl:binding>
</wsdl:definitions>";
        var doc = new XmlDocument();
        doc.LoadXml(wsdl);

        // Symbol comes from the inline schema and Price from response.xsd. Getting both shows that
        // the included elements were merged into the schema that holds the include.
        Assert.Equal(new[] { "Symbol Input", "Price Output" },
            new WSDLParser(doc, false).ParseWSDL("GetQuote").Select(f => $"{f.ElementName} {f.ElementScope}"));
        // Deletes the folder recursively, which removes both .xsd files with it.
        Directory.Delete(dir, true);
    }
}
