/*
 * Tests that a WSDL document saved to a temporary file and loaded by path is read by WSDLParser
 * into one operation and its fields. The request's fields come first, then the response's. Each
 * field carries its type without the xsd prefix, its direction and whether it can repeat.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Talberen.WSDLParsingEngine;
using Xunit;

public class WSDLParserTests
{
    /// <summary>
    /// A document-style service with one operation, GetQuote. Days has minOccurs 0 and Price has
    /// maxOccurs unbounded, so each field differs from the others in one checked attribute.
    /// </summary>
    const string Wsdl = @"<wsdl:definitions xmlns:wsdl='http://schemas.xmlsoap.org/wsdl/' xmlns:soap='http://schemas.xmlsoap.org/wsdl/soap/'
    xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:tns='urn:quotes' targetNamespace='urn:quotes'>
  <wsdl:types>
    <xsd:schema targetNamespace='urn:quotes' elementFormDefault='qualified'>
      <xsd:element name='GetQuote'><xsd:complexType><xsd:sequence>
        <xsd:element name='Symbol' type='xsd:string' />
        <xsd:element name='Days' type='xsd:int' minOccurs='0' />
      </xsd:sequence></xsd:complexType></xsd:element>
      <xsd:element name='GetQuoteResponse'><xsd:complexType><xsd:sequence>
        <xsd:element name='Price' type='xsd:decimal' maxOccurs='unbounded' />
      </xsd:sequence></xsd:complexType></xsd:element>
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

    [Fact]
    public void WsdlFileParsesIntoOperationAndFields()
    {
        // The document goes through a real file so that XmlDocument.Load runs on a path, as it
        // does when a WSDL is read from disk.
        string path = Path.GetTempFileName();
        File.WriteAllText(path, Wsdl);
        var doc = new XmlDocument();
        doc.Load(path);
        var parser = new WSDLParser(doc, false);

        Assert.Equal(new[] { "GetQuote" }, parser.GetWSDLOperations());
        var fields = parser.ParseWSDL("GetQuote");
        // Each string is "name type scope repeating". Only Price is True, because only its element
        // has maxOccurs='unbounded'; minOccurs='0' on Days does not make it repeat.
        Assert.Equal(new[] { "Symbol string Input False", "Days int Input False", "Price decimal Output True" },
            fields.Select(f => $"{f.ElementName} {f.ElementType} {f.ElementScope} {f.IsRepeating}"));
        // MinOccurs is kept as the attribute's text, so Days, at index 1, gives the string "0"
        // rather than a number.
        Assert.Equal("0", fields[1].MinOccurs);
        File.Delete(path);
    }
}
