/*
 * GenerateWSDL wraps a schema in a single WSDL definitions element. Each entry of the operation
 * list becomes an input message, an output message, a portType operation and a binding operation,
 * all tied together by the operation name. One port name, the service name plus "Soap", names both
 * the portType and the binding, and the service's port refers to that binding. The result is
 * returned as a string, not an XDocument.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Talberen.IntSvr.Business.Helpers
{
    /// <summary>
    /// Builds the WSDL 1.1 document of a published service from the processor's schema and its
    /// operation list.
    /// </summary>
    public class WSDLGenerator
    {
        private static readonly XNamespace wsdl = "http://schemas.xmlsoap.org/wsdl/";
        private static readonly XNamespace soap = "http://schemas.xmlsoap.org/wsdl/soap/";
        /// <summary>
        /// Must equal the targetNamespace of the schema put into wsdl:types, so that the tns:
        /// references in messages and bindings resolve to its elements.
        /// </summary>
        private const string TargetNamespace = "http://talberen.com/server/";

        /// <summary>
        /// The schema goes into wsdl:types as given. Each Operation of operationsInfo gets an input
        /// and output message on its InputType/OutputType elements and a document/literal SOAP
        /// binding. The soapAction has the form the SOAP endpoint parses:
        /// http://talberen.com/server/WebService/{soapAction}({service name}). The address is the
        /// {WinshutleServer_DeploymentPath} placeholder, replaced when the WSDL is served.
        /// </summary>
        public string GenerateWSDL(XElement wsdlContents, string serviceName, XElement operationsInfo)
        {
            // Materialized because the operations are walked four times. All SoapIn messages are
            // emitted before all SoapOut messages.
            var operations = operationsInfo.Elements("Operation").ToList();
            // For a service named Orders, both the portType and the binding are named OrdersSoap,
            // and the binding's type points back to tns:OrdersSoap.
            string portName = serviceName + "Soap";

            // The tns and s prefixes are declared here so that the schema's type references such
            // as tns:Input and s:string resolve. In soapAction only the service name is escaped:
            // "My Svc" becomes "My%20Svc". The operation's own soapAction attribute goes in as
            // written.
            var definitions = new XElement(wsdl + "definitions",
                new XAttribute("name", serviceName),
                new XAttribute("targetNamespace", TargetNamespace),
                new XAttribute(XNamespace.Xmlns + "tns", TargetNamespace),
                new XAttribute(XNamespace.Xmlns + "s", "http://www.w3.org/2001/XMLSchema"),
                new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "wsdl", wsdl.NamespaceName),
                new XElement(wsdl + "types", wsdlContents),
                operations.Select(op => Message(op, "SoapIn", "InputType")),
                operations.Select(op => Message(op, "SoapOut", "OutputType")),
                new XElement(wsdl + "portType", new XAttribute("name", portName),
                    operations.Select(op => new XElement(wsdl + "operation", new XAttribute("name", Name(op)),
                        new XElement(wsdl + "input", new XAttribute("message", "tns:" + Name(op) + "SoapIn")),
                        new XElement(wsdl + "output", new XAttribute("message", "tns:" + Name(op) + "SoapOut"))))),
                new XElement(wsdl + "binding", new XAttribute("name", portName), new XAttribute("type", "tns:" + portName),
                    new XElement(soap + "binding", new XAttribute("transport", "http://schemas.xmlsoap.org/soap/http")),
                    operations.Select(op => new XElement(wsdl + "operation", new XAttribute("name", Name(op)),
                        new XElement(soap + "operation",
                            new XAttribute("soapAction", TargetNamespace + "WebService/" + (string)op.Attribute("soapAction") + "(" + Uri.EscapeDataString(serviceName) + ")"),
                            new XAttribute("style", "document")),
                        new XElement(wsdl + "input", new XElement(soap + "body", new XAttribute("use", "literal"))),
                        new XElement(wsdl + "output", new XElement(soap + "body", new XAttribute("use", "literal")))))),
                new XElement(wsdl + "service", new XAttribute("name", serviceName),
                    new XElement(wsdl + "port", new XAttribute("name", portName), new XAttribute("binding", "tns:" + portName),
                        new XElement(soap + "address", new XAttribute("location", "{WinshutleServer_DeploymentPath}")))));

            // XDocument.ToString writes the document without an XML declaration.
            return new XDocument(definitions).ToString();
        }

        /// <summary>
        /// A missing name attribute yields null, and the concatenations then give names such as
        /// just "SoapIn".
        /// </summary>
        private static string Name(XElement operation) => (string)operation.Attribute("name");

        /// <summary>
        /// The part refers to the schema element named by the operation's InputType or OutputType
        /// child. An operation lacking that child throws a NullReferenceException.
        /// </summary>
        private static XElement Message(XElement operation, string suffix, string typeElement) =>
            new XElement(wsdl + "message", new XAttribute("name", Name(operation) + suffix),
                new XElement(wsdl + "part", new XAttribute("name", "parameters"),
                    new XAttribute("element", "tns:" + operation.Element(typeElement).Value)));
    }
}
