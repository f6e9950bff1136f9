/*
 * Generate assembles one XML Schema element for a published script, using the element-building
 * helpers here and the shared pieces of the base class. Input and output fields become the Input
 * and Output complex types. These sit next to a Run request, a RunResponse, and the credential and
 * language types. Transaction schemas also get the Bulk types and operations, and query schemas a
 * Row type instead. Generate reads only its arguments and the base class members, so it may be
 * called again for another field list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Talberen.Core.ServerInfrastructure.Processors
{
    /// <summary>
    /// Builds the schema of a published script: the Input and Output types from the script's fields
    /// and the request and response elements of every operation OperationGenerator lists.
    /// </summary>
    public class ScriptWsdlGenerator : BaseWsdlGenerator
    {
        /// <summary>
        /// required maps to minOccurs 1, otherwise 0. For example, Element("Row", "tns:Row", false,
        /// "unbounded") gives minOccurs 0 and maxOccurs unbounded.
        /// </summary>
        private XElement Element(string name, string type, bool required = true, string maxOccurs = "1")
        {
            return new XElement(xmlnamespace + "element", new XAttribute("minOccurs", required ? "1" : "0"), new XAttribute("maxOccurs", maxOccurs), new XAttribute("name", name), new XAttribute("type", type));
        }

        /// <summary>
        /// The sequence keeps the elements in the order given, so fields appear in the schema in
        /// the order of the script's field list.
        /// </summary>
        private XElement Type(string name, IEnumerable<XElement> elements)
        {
            return new XElement(xmlnamespace + "complexType", new XAttribute("name", name), new XElement(xmlnamespace + "sequence", elements));
        }

        private XElement Request(string name, string type, XElement validate)
        {
            // RunParameter and LanguageData are always required, and validate comes last. An
            // element that already has a parent is copied when added here, so the one validate
            // element can go into both Run and BulkRun.
            return new XElement(xmlnamespace + "element", new XAttribute("name", name), new XElement(xmlnamespace + "complexType", new XElement(xmlnamespace + "sequence",
                Element("RunParameter", type), GetWindowsCredsElement(), Element("LanguageData", "tns:LanguageDetails"), validate)));
        }

        private XElement Response(string name, string type)
        {
            return new XElement(xmlnamespace + "element", new XAttribute("name", name), new XElement(xmlnamespace + "complexType", new XElement(xmlnamespace + "sequence", Element("RunResult", type))));
        }

        /// <summary>
        /// A transaction's Output carries its output fields and gets the Bulk operations; a query's
        /// Output carries one Row per record read.
        /// </summary>
        public XDocument Generate(List<ScriptField> fields, bool transaction, bool isAsync)
        {
            XElement validate = Element("Validate", "s:boolean", false);
            XElement run = Request("Run", "tns:Input", validate);
            XElement message = Element("Message", "s:string", false);
            // Deferred query, so each enumeration creates fresh elements. Every field is typed
            // s:string. For example, take field A (Input, Required) and field B (Output). Input
            // then holds A with minOccurs 1, and B appears with minOccurs 0.
            var outputs = fields.Where(f => f.Output).Select(f => Element(f.Name, "s:string", false));
            // The XElement constructor skips null content. So query schemas get no Bulk types,
            // transaction schemas no Row type, and synchronous services no async types.
            XElement schema = new XElement(xmlnamespace + "schema", new XAttribute("elementFormDefault", "qualified"), new XAttribute("targetNamespace", "http://talberen.com/server/"),
                Type("Input", fields.Where(f => f.Input).Select(f => Element(f.Name, "s:string", f.Required))),
                transaction ? Type("Output", outputs.Concat(new[] { message })) : Type("Output", new[] { Element("Row", "tns:Row", false, "unbounded"), message }),
                transaction ? null : Type("Row", outputs),
                run, Response("RunResponse", "tns:Output"),
                GenerateSapLanguageElement(), GetWindowsCredsStructure(), GetRunWithSapCredsTypes(validate, isAsync),
                isAsync ? GenerateRunAsyncTypes(run) : null);
            // BulkInput takes one or more Input elements, and BulkOutput one or more Output
            // elements.
            if (transaction)
            {
                schema.Add(Type("BulkInput", new[] { Element("Input", "tns:Input", true, "unbounded") }), Type("BulkOutput", new[] { Element("Output", "tns:Output", true, "unbounded") }),
                    Request("BulkRun", "tns:BulkInput", validate), Response("BulkRunResponse", "tns:BulkOutput"), GetBulkRunWithSapCredsTypes(validate, isAsync));
            }

            return new XDocument(schema);
        }
    }
}
