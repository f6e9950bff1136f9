/*
 * Turns a WSDL document into a flat list of InfopathElementDetails entries for the input, output
 * and SOAP header fields of one chosen operation. It also lists the operations and port types that
 * have a SOAP 1.1 binding. ParseWSDL drives the work: it reads namespace prefixes from the root
 * element, downloads remote WSDL imports and schema includes and imports into objWSDL, resolves
 * the operation's message names through System.Web.Services.Description, then walks message parts,
 * elements, complexTypes and simpleTypes with XPath, recursing through GetElementsInType. Each
 * entry gets a new GUID string that its children use as their parent ID. The prefix fields and
 * strSchemaPrefix are shared state set at the start of each ParseWSDL call and read by every later
 * lookup, while objReplaceTypes collects type renames across calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Services.Description;
using System.Xml;

namespace Talberen.WSDLParsingEngine
{
    /// <summary>
    /// This class represents the implementation of 'IWSDLParsingModel' interface for WSDLs.
    /// </summary>
    public class WSDLParser : IWSDLParsingModel
    {
        /// <summary>
        /// Field length given to every entry whose node has no fieldLength attribute;
        /// GetElementsInType also falls back to it when the attribute is not a positive integer.
        /// </summary>
        int intDefaultFieldLength = 512;
        #region Private Members
        /// <summary>
        /// The WSDL being parsed. ParseWSDL edits it in place by splicing imported and included
        /// content into it, so later calls on the same instance see the expanded document.
        /// </summary>
        private XmlDocument objWSDL;
        /// <summary>
        /// Set only by the second constructor. When true, configured namespace URIs replace the
        /// defaults, parts whose element declares no nested elements are treated as special, and
        /// ParseWSDL applies the type renames held in objReplaceTypes.
        /// </summary>
        private bool blnIsThirdPartyWSDL = false;

        /// <summary>
        /// Namespace URIs used to find the prefixes the root element declares for XML Schema, WSDL
        /// and the SOAP 1.1 and 1.2 binding extensions; in third-party mode all of them except
        /// strWSDLSchema2 can be replaced from configuration.
        /// </summary>
        private string strXMLElementsSchema = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// Prefix of the XML Schema namespace, written by LoadXmlNamespace without a colon and
        /// overwritten by ParseWSDL with strElementPrefix, which ends with a colon; GetFormType
        /// reads it.
        /// </summary>
        private string strSchemaPrefix = "";
        private string strWSDLSchema = "http://schemas.xmlsoap.org/wsdl";
        /// <summary>
        /// The same WSDL namespace with a trailing slash, tried by LoadWSDLImports when the
        /// exact-match prefix lookup for strWSDLSchema finds nothing. GetSchemaPrefix instead trims
        /// trailing slashes before comparing, so it only needs strWSDLSchema.
        /// </summary>
        private string strWSDLSchema2 = "http://schemas.xmlsoap.org/wsdl/";
        private string strSOAPHeaders = "http://schemas.xmlsoap.org/wsdl/soap";
        private string strSOAPHeadersV12 = "http://schemas.xmlsoap.org/wsdl/soap12";

        /// <summary>
        /// Prefixes as returned by GetSchemaPrefix, each either empty or ending in a colon such as
        /// "xs:". They are concatenated straight into XPath strings like "//" + strWSDLPrefix +
        /// "message".
        /// </summary>
        private string strElementPrefix = string.Empty;
        private string strWSDLPrefix = string.Empty;
        private string strSOAPHeaderPrefix = string.Empty;
        private string strSOAPHeaderV12Prefix = string.Empty;

        /// <summary>
        /// Maps a non-built-in child type name to the name of the part element it was found under.
        /// It is filled only for special nodes in third-party mode and is never cleared, so
        /// mappings from earlier ParseWSDL calls remain, and only the first mapping for a given
        /// type is kept.
        /// </summary>
        Hashtable objReplaceTypes = new Hashtable();

        #endregion

        #region IWSDLParser Members

        /// <summary>
        /// Initializes a new instance of the <see cref="WSDLParser"/> class.
        /// </summary>
        public WSDLParser()
            : base()
        {
            // With this constructor objWSDL has no root element, so only the overloads that take
            // their own XmlDocument, such as GetWSDLOperations(XmlDocument) and GetSOAPPortNames,
            // have content to read.
            objWSDL = new XmlDocument();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WSDLParser"/> class.
        /// </summary>
        /// <param name="pobjWSDL">The pobj WSDL.</param>
        public WSDLParser(XmlDocument pobjWSDL, bool pblnIsThirdPartyWSDL)
            : base()
        {
            objWSDL = pobjWSDL;
            blnIsThirdPartyWSDL = pblnIsThirdPartyWSDL;
            // Each of the four app settings replaces its default URI only when the key is present
            // and non-empty; a missing key leaves the built-in W3C and xmlsoap URI in place.
            if (pblnIsThirdPartyWSDL)
            {
                string strTemp = ConfigurationSettings.AppSettings["ElementsSchemaUri"];
                if (!string.IsNullOrEmpty(strTemp))
                {
                    strXMLElementsSchema = strTemp;
                }

                strTemp = ConfigurationSettings.AppSettings["WSDLSchemaUri"];
                if (!string.IsNullOrEmpty(strTemp))
                {
                    strWSDLSchema = strTemp;
                }

                strTemp = ConfigurationSettings.AppSettings["SOAPHeadersSchemaUri"];
                if (!string.IsNullOrEmpty(strTemp))
                {
                    strSOAPHeaders = strTemp;
                }

                strTemp = ConfigurationSettings.AppSettings["SOAPHeadersV12SchemaUri"];
                if (!string.IsNullOrEmpty(strTemp))
                {
                    strSOAPHeadersV12 = strTemp;
                }
            }
        }

        /// <summary>
        /// Replaces each include inside a schema with the child nodes of the downloaded schema's
        /// root element, inserted where the include stood so their order is kept. Includes without
        /// a schemaLocation stay in the document. Only one pass is made, so includes inside the
        /// inserted content are not followed.
        /// </summary>
        private void LoadSchemaIncludes(XmlDocument theXmlDocument, XmlNamespaceManager nsManager)
        {
            // nsManager comes from LoadXmlNamespace, which registers "xsd" for the XML Schema
            // namespace when the root does not declare it, so a prefix is available for this
            // XPath.
            string thisPrefix = nsManager.LookupPrefix(strXMLElementsSchema);
            XmlNodeList includeNodes = theXmlDocument.SelectNodes("//" + thisPrefix + ":schema/" + thisPrefix + ":include", nsManager);
            foreach (XmlNode node in includeNodes)
            {
                XmlNode parent = node.ParentNode;
                XmlAttribute locationAttr = node.Attributes["schemaLocation"];
                if (locationAttr != null)
                {
                    string data;
                    using (System.Net.WebClient wc = new System.Net.WebClient())
                    {
                        // The location is fetched synchronously over the network. A failed
                        // download or malformed XML throws, and the exception propagates out of
                        // ParseWSDL because nothing here catches it.
                        data = wc.DownloadString(locationAttr.Value);
                    }
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.LoadXml(data);
                    // ImportNode gives the downloaded root theXmlDocument as its owner, so its
                    // children can be inserted into this document.
                    XmlNode newNode = theXmlDocument.ImportNode(xdoc.DocumentElement, true);
                    foreach (XmlNode n in newNode.ChildNodes)
                    {
                        // Cloning leaves newNode's child list unchanged while it is being
                        // enumerated; inserting n itself would move it out of that list.
                        parent.InsertBefore(n.Clone(), node);
                    }
                    // The include is removed only after its content is inserted, because node
                    // serves as the InsertBefore reference until then.
                    parent.RemoveChild(node);
                }
            }
        }

        /// <summary>
        /// Inlines wsdl:import elements until none remain. Each pass removes every import it finds
        /// and appends the children of the imported definitions, and the recursion repeats for any
        /// imports those children bring in. Returns true once a pass finds none.
        /// </summary>
        private bool LoadWSDLImports(XmlDocument theXmlDocument, XmlNamespaceManager nsManager)
        {
            string wsdlSchemaPrefix = nsManager.LookupPrefix(strWSDLSchema);
            // The root usually declares the WSDL namespace with a trailing slash, which the
            // exact-match LookupPrefix against strWSDLSchema does not find; that is why a second
            // lookup is made.
            if (wsdlSchemaPrefix == null || wsdlSchemaPrefix.Length == 0)
            {
                wsdlSchemaPrefix = nsManager.LookupPrefix(strWSDLSchema2); //check for trailing slashes
            }

            XmlNodeList includeNodes = theXmlDocument.SelectNodes("//" + wsdlSchemaPrefix + ":import", nsManager);
            if (includeNodes.Count == 0)
                return true; //done
            else
            {
                importNodes(theXmlDocument, includeNodes, "location", nsManager);
                return LoadWSDLImports(theXmlDocument, nsManager); //check for new additions imported - process till no new ones are added from imports
            }
        }

        /// <summary>
        /// Shared by WSDL and schema imports; locationAttr names the attribute that holds the URL,
        /// either "location" or "schemaLocation". Unlike LoadSchemaIncludes, the import node is
        /// removed before the download, the new content is appended at the end of the parent, and
        /// its XML Schema prefixes are rewritten to match the host document.
        /// </summary>
        private void importNodes(XmlDocument theXmlDocument, XmlNodeList includeNodes, string locationAttr, XmlNamespaceManager nsManager)
        {
            foreach (XmlNode node in includeNodes)
            {
                XmlNode parent = node.ParentNode;
                XmlAttribute locationAttribute = node.Attributes[locationAttr];
                // Removing first means an import without a location attribute is still dropped.
                // This is what lets the recursive callers stop once no new imports arrive.
                parent.RemoveChild(node);

                if (locationAttribute != null)
                {
                    //get the new document
                    string data;
                    using (System.Net.WebClient wc = new System.Net.WebClient())
                    {
                        data = wc.DownloadString(locationAttribute.Value);
                    }
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.LoadXml(data);
                    XmlNode newNode = theXmlDocument.ImportNode(xdoc.DocumentElement, true);
                    // Prefixes are rewritten on newNode before its children are cloned, so the
                    // copies carry the host document's schema prefix.
                    AdjustNamespacePrefixes(xdoc, newNode, nsManager);
                    foreach (XmlNode n in newNode.ChildNodes)
                    {
                        parent.AppendChild(n.Clone());
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same repeat-until-none scheme as LoadWSDLImports, for import elements directly
        /// under a schema, with schemaLocation as the URL.
        /// </summary>
        private bool LoadSchemaImports(XmlDocument theXmlDocument, XmlNamespaceManager nsManager)
        {
            string thisPrefix = nsManager.LookupPrefix(strXMLElementsSchema);
            XmlNodeList includeNodes = theXmlDocument.SelectNodes("//" + thisPrefix + ":schema/" + thisPrefix + ":import", nsManager);
            if (includeNodes.Count == 0)
                return true; //done
            else
            {
                importNodes(theXmlDocument, includeNodes, "schemaLocation", nsManager);
                return LoadSchemaImports(theXmlDocument, nsManager); //check for new additions imported - process till no new ones are added from imports
            }
        }

        /// <summary>
        /// Builds a namespace manager for the downloaded document to find its XML Schema prefix,
        /// then renames that prefix to the host's prefix throughout n. LoadXmlNamespace also writes
        /// strSchemaPrefix as a side effect, which ParseWSDL overwrites after all the imports are
        /// done.
        /// </summary>
        private void AdjustNamespacePrefixes(XmlDocument srcDoc, XmlNode n, XmlNamespaceManager nsManager)
        {
            //Adjust namespaces in that node
            XmlNamespaceManager newDocNSManager = LoadXmlNamespace(srcDoc);
            // Both lookups return a prefix, since LoadXmlNamespace adds "xsd" whenever a document
            // does not declare the XML Schema namespace on its root.
            string fromPrefix = newDocNSManager.LookupPrefix(strXMLElementsSchema);
            string toPrefix = nsManager.LookupPrefix(strXMLElementsSchema);

            AdjustNamespacePrefixesInner(n, fromPrefix, toPrefix);
        }

        /// <summary>
        /// Walks n and all its descendants. Node prefixes equal to from become to, and attribute
        /// values that start with from plus a colon are rewritten; for example, type="xs:string"
        /// becomes type="xsd:string" when from is "xs" and to is "xsd". Attributes are not in
        /// ChildNodes, so only their values change and their own prefixes are left as they are.
        /// </summary>
        private void AdjustNamespacePrefixesInner(XmlNode n, string from, string to)
        {
            if (from.Equals(n.Prefix))
            {
                n.Prefix = to;
            }
            if (n is XmlElement)
            {
                XmlElement ele = (XmlElement)n;
                foreach (XmlAttribute attr in ele.Attributes)
                {
                    if (attr.Value != null && attr.Value.IndexOf(from + ":") == 0)
                    {
                        // Replace changes every occurrence of the prefix and colon in the value,
                        // not only the leading one.
                        attr.Value = attr.Value.Replace(from + ":", to + ":");
                    }
                }
            }
            foreach(XmlNode child in n.ChildNodes)
            {
                AdjustNamespacePrefixesInner(child, from, to);
            }
            
        }

        /// <summary>
        /// Method name: ParseWSDL
        /// Overloaded function created for WSDL support in SOA Forms.
        /// Returns collection of InfopathElementDetails objects containing all elements which would be added in infopath form later.
        /// </summary>
        /// <param name="pstrOperationName"></param> the list of WSDL services is shown to the user when adding a service, the user has to select the particular service to process.
        /// <returns></returns>
        public List<InfopathElementDetails> ParseWSDL(string pstrOperationName)
        {
            List<InfopathElementDetails> objReturn = new List<InfopathElementDetails>();

            //Initializations for WSDL
            strElementPrefix = GetSchemaPrefix(objWSDL, strXMLElementsSchema);
            // Prefixes are read from the root element's declarations before any imports are
            // spliced in, so they reflect the document as it was passed in; each one ends with a
            // colon or is empty.
            strWSDLPrefix = GetSchemaPrefix(objWSDL, strWSDLSchema);
            strSOAPHeaderPrefix = GetSchemaPrefix(objWSDL, strSOAPHeaders);
            strSOAPHeaderV12Prefix = GetSchemaPrefix(objWSDL, strSOAPHeadersV12);

            // This manager is shared by all three import steps and the later XPath lookups. The
            // order matters because imported WSDL definitions can carry schemas whose includes and
            // imports the next two steps then inline.
            XmlNamespaceManager nsManager = LoadXmlNamespace(objWSDL);
            LoadWSDLImports(objWSDL, nsManager);
            LoadSchemaIncludes(objWSDL, nsManager);
            LoadSchemaImports(objWSDL, nsManager);
            // GetOperation re-reads the expanded objWSDL through ServiceDescription to find the
            // operation's input and output message names.
            WSDLOperation objOperation = GetOperation(pstrOperationName);
            // Resets strSchemaPrefix, which LoadXmlNamespace and AdjustNamespacePrefixes may have
            // changed during the import steps. GetFormType's result is only tested for null in
            // this file, so the exact prefix does not change which entries are produced.
            strSchemaPrefix = strElementPrefix;

            objReturn.AddRange(ProcessMessageElements(objWSDL, objOperation, nsManager));

            // Only third-party parsing fills objReplaceTypes, so the type renames are applied only
            // in that mode.
            if (blnIsThirdPartyWSDL)
            {
                HandleSpecialWSDL(objReturn);
            }

            return objReturn;
        }

        /// <summary>
        /// Method name: GetWSDLOperations
        /// Returns collection of strings containing all the operations available in the WSDL.
        /// </summary>
        /// <remarks></remarks>
        /// <returns></returns>
        public List<string> GetWSDLOperations()
        {
            // Lists the operations of the parser's own document, which therefore needs a root
            // element.
            return GetWSDLOperations(objWSDL);
        }

        /// <summary>
        /// Collects operation names from every port type that has a SOAP 1.1 binding, in port type
        /// order. A name shared by several port types appears once; Contains compares names
        /// case-sensitively.
        /// </summary>
        public List<string> GetWSDLOperations(XmlDocument pobjWSDL)
        {
            List<string> objReturn = new List<string>();

            ServiceDescription objWSDLDescription = null;
            objWSDLDescription = ServiceDescription.Read(new XmlNodeReader(pobjWSDL));
            foreach (PortType objPortType in objWSDLDescription.PortTypes)
            {
                if(HasSOAPBinding(objPortType, objWSDLDescription))
                {
                    foreach (Operation pobjOperation in objPortType.Operations)
                    {
                        if (!objReturn.Contains(pobjOperation.Name))
                        {
                            objReturn.Add(pobjOperation.Name);
                        }
                    }
                }
            }
            return objReturn;
        }

        /// <summary>
        /// Returns the name of each port type that has a SOAP 1.1 binding, without removing
        /// duplicates.
        /// </summary>
        public List<string> GetSOAPPortNames(XmlDocument pobjWSDL)
        {
            List<string> objReturn = new List<string>();

            ServiceDescription objWSDLDescription = null;
            objWSDLDescription = ServiceDescription.Read(new XmlNodeReader(pobjWSDL));
            foreach (PortType objPortType in objWSDLDescription.PortTypes)
            {
                if (HasSOAPBinding(objPortType, objWSDLDescription))
                {
                    objReturn.Add(objPortType.Name);
                }
            }
            return objReturn;
        }

        /// <summary>
        /// Invokes ParseWSDL to determine if special WSDLs exist.
        /// </summary>
        /// <returns> true if special WSDLs are found else false</returns>
        public bool ShouldTreatSpecialWSDL()
        {
            // Parsing the first operation fills objReplaceTypes as a side effect. The result is
            // true when any type rename has been recorded, including renames left from earlier
            // calls. Renames are recorded only in third-party mode, so otherwise this returns
            // false. The parse also inlines imports into objWSDL.
            bool blnReturn = false;
            //Need to parse to know existance of special WSDL.
            List<string> lstOperations = GetWSDLOperations();
            if (lstOperations.Count > 0)
            {
                // Only the first operation is parsed, and the list it returns is discarded; only
                // its side effects matter here.
                ParseWSDL(lstOperations[0]);
            }
            if (objReplaceTypes.Count > 0)
            {
                blnReturn = true;
            }
            return blnReturn;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Method name: GetOperation
        /// This method identifies and returns the operation based on the selected operation of WSDL.
        /// </summary>
        /// <remarks></remarks>
        /// <returns></returns>
        private WSDLOperation GetOperation(string pstrOperationName)
        {
            // Scans the port types that have a SOAP 1.1 binding for an operation whose name
            // matches pstrOperationName ignoring case, and records its name and its input and
            // output message names. The break leaves only the inner loop, so a same-named
            // operation in a later port type overwrites the values. If nothing matches, the
            // WSDLOperation is returned with none of its properties set here.
            WSDLOperation objReturn = new WSDLOperation();
            ServiceDescription objWSDLDescription = ServiceDescription.Read(new XmlNodeReader(objWSDL));
            foreach (PortType objPortType in objWSDLDescription.PortTypes)
            {
                if (HasSOAPBinding(objPortType, objWSDLDescription))
                {
                    foreach (Operation pobjOperation in objPortType.Operations)
                    {
                        if (pobjOperation.Name.Equals(pstrOperationName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            objReturn.OperationName = pobjOperation.Name;

                            foreach (OperationMessage pobjMessage in pobjOperation.Messages)
                            {
                                string strMessageName = pobjMessage.Message.Name;
                                // Keeps the text after the first colon, so a qualified name such
                                // as "tns:Req" becomes "Req", which is the form
                                // ProcessMessageElements matches against a message's name
                                // attribute.
                                if (strMessageName.Contains(":"))
                                {
                                    strMessageName = strMessageName.Substring(strMessageName.IndexOf(":") + 1);
                                }

                                // Fault messages are neither input nor output and are ignored.
                                if (pobjMessage is OperationInput)
                                {
                                    objReturn.OperationInput = strMessageName;
                                }
                                else if (pobjMessage is OperationOutput)
                                {
                                    objReturn.OperationOutput = strMessageName;
                                }
                            }

                            break;
                        }
                    }
                }
            }

            return objReturn;
        }

        /// <summary>
        /// Method name: ProcessMessageElements
        /// It identifies input and output messages from the WSDL file and creates an object for each element in the input and output messages.
        /// All these out objects are returned from this method.
        /// </summary>
        /// <remarks></remarks>
        /// <returns></returns>
        private List<InfopathElementDetails> ProcessMessageElements(XmlDocument pobjWSDL, WSDLOperation pobjWSDLOperation, XmlNamespaceManager pobjManager)
        {
            // Handles the input message first and then the output message, each followed by its
            // SOAP headers. An operation message name that matches no wsdl:message skips that half
            // without error.
            List<InfopathElementDetails> objReturn = new List<InfopathElementDetails>();

            // The message name is quoted with single quotes inside the XPath. strWSDLPrefix
            // already carries its colon, and // returns the first matching message in document
            // order.
            XmlNode objInputMessageNode = pobjWSDL.SelectSingleNode("//" + strWSDLPrefix + "message" + "[@name='" + pobjWSDLOperation.OperationInput + "']", pobjManager);
            if (objInputMessageNode != null)
            {
                ////Read all message parts for the message
                objReturn.AddRange(ProcessPartElements(pobjWSDL, objInputMessageNode, pobjManager, pobjWSDLOperation.OperationName, InfopathElementScope.Input));

                // Headers come from the operation's input element in the binding; each returned
                // node is the wsdl:part that a header refers to.
                List<XmlNode> lstSoapHeader = GetSoapHeaders(InfopathElementScope.Input, pobjWSDLOperation.OperationName, pobjManager, pobjWSDLOperation.OperationInput);
                if (lstSoapHeader.Count > 0)
                {
                    foreach (XmlNode objParNode in lstSoapHeader)
                    {
                        // Only element-based header parts are used; a header part declared with a
                        // type attribute is skipped.
                        if (objParNode.Attributes["element"] != null)
                        {
                            string curPartNodeType = objParNode.Attributes["element"].Value;
                            if (curPartNodeType.Contains(":"))
                            {
                                // Keeps the local name of the header part's element, for example
                                // "tns:Auth" becomes "Auth".
                                curPartNodeType = curPartNodeType.Substring(curPartNodeType.IndexOf(":") + 1);
                            }
                            XmlNode objTypeNode = objParNode.ParentNode;
                            string strId = Guid.NewGuid().ToString();
                            // Header entries default to minOccurs "0" and maxOccurs "1", unlike
                            // body fields, which default to empty strings when the attribute is
                            // absent.
                            string strMinOccurs = "0";
                            string strMaxOccurs = "1";
                            int intFieldLength = intDefaultFieldLength;
                            if (objParNode.Attributes["minOccurs"] != null)
                            {
                                strMinOccurs = objParNode.Attributes["minOccurs"].Value;
                            }
                            if (objParNode.Attributes["maxOccurs"] != null)
                            {
                                strMaxOccurs = objParNode.Attributes["maxOccurs"].Value;
                            }
                            if (objParNode.Attributes["fieldLength"] != null)
                            {
                                // Convert.ToInt32 throws FormatException on a non-numeric
                                // fieldLength, and the exception propagates out of ParseWSDL.
                                intFieldLength = Convert.ToInt32(objParNode.Attributes["fieldLength"].Value);
                            }
                            string curPartName = objParNode.Attributes["name"].Value;
                            // The header gets its own entry, and its GUID becomes the parent ID of
                            // the fields read from its element by the next call.
                            objReturn.Add(new InfopathElementDetails(strId, curPartNodeType, curPartName, string.Empty, true, false, InfopathElementScope.InputSOAPHeader, pobjWSDLOperation.OperationName, false, strMinOccurs, strMaxOccurs, null, false, true, false, curPartNodeType, intFieldLength));
                            ////Read all message parts for the message
                            objReturn.AddRange(ProcessPartElements(pobjWSDL, new List<XmlNode> { objParNode }, pobjManager, pobjWSDLOperation.OperationName, InfopathElementScope.InputSOAPHeader, strId));
                        }
                    }
                }
            }

            // The same variable is reused to hold the output message node.
            objInputMessageNode = pobjWSDL.SelectSingleNode("//" + strWSDLPrefix + "message" + "[@name='" + pobjWSDLOperation.OperationOutput + "']", pobjManager);
            if (objInputMessageNode != null)
            {
                ////Read all message parts for the message
                objReturn.AddRange(ProcessPartElements(pobjWSDL, objInputMessageNode, pobjManager, pobjWSDLOperation.OperationName, InfopathElementScope.Output));

                // Unlike the input branch there is no Count check, which behaves the same because
                // an empty list gives no iterations.
                List<XmlNode> lstSoapOutHeader = GetSoapHeaders(InfopathElementScope.Output, pobjWSDLOperation.OperationName, pobjManager, pobjWSDLOperation.OperationInput);
                foreach (XmlNode objParNode in lstSoapOutHeader)
                {
                    if (objParNode.Attributes["element"] != null)
                    {
                        string curPartNodeType = objParNode.Attributes["element"].Value;
                        if (curPartNodeType.Contains(":"))
                        {
                            curPartNodeType = curPartNodeType.Substring(curPartNodeType.IndexOf(":") + 1);
                        }
                        XmlNode objTypeNode = objParNode.ParentNode;
                        string strId = Guid.NewGuid().ToString();
                        string strMinOccurs = "0";
                        string strMaxOccurs = "1";
                        int intFieldLength = intDefaultFieldLength;
                        if (objParNode.Attributes["minOccurs"] != null)
                        {
                            strMinOccurs = objParNode.Attributes["minOccurs"].Value;
                        }
                        if (objParNode.Attributes["maxOccurs"] != null)
                        {
                            strMaxOccurs = objParNode.Attributes["maxOccurs"].Value;
                        }
                        if (objParNode.Attributes["fieldLength"] != null)
                        {
                            intFieldLength = Convert.ToInt32(objParNode.Attributes["fieldLength"].Value);
                        }
                        string curPartName = objParNode.Attributes["name"].Value;
                        objReturn.Add(new InfopathElementDetails(strId, curPartNodeType, curPartName, string.Empty, true, false, InfopathElementScope.OutputSOAPHeader, pobjWSDLOperation.OperationName, false, strMinOccurs, strMaxOccurs, null, false, true, false, curPartNodeType, intFieldLength));
                        ////Read all message parts for the message
                        objReturn.AddRange(ProcessPartElements(pobjWSDL, new List<XmlNode> { objParNode }, pobjManager, pobjWSDLOperation.OperationName, InfopathElementScope.OutputSOAPHeader, strId));
                    }
                }
            }

            return objReturn;
        }

        /// <summary>
        /// Method name: ProcessPartElements
        /// It recursively reads the 'message' and 'element' parts from the input and output messages of the WSDL file and
        /// creates an object for each element in the input and output messages.
        /// </summary>
        /// <remarks></remarks>
        /// <returns></returns>
        private List<InfopathElementDetails> ProcessPartElements(XmlDocument pobjWSDL, XmlNode pobjParent, XmlNamespaceManager pobjManager, string pstrFunctionName, InfopathElementScope pobjElementScope)
        {
            // Builds entries for every wsdl:part under pobjParent. A part with a type attribute
            // becomes one entry, expanded through GetElementsInType when the type is not built in.
            // A part with an element attribute is resolved to nested element declarations, tried
            // in turn as an element, then as a complexType of the same name, then as the
            // complexType named by that element's type attribute. Top-level entries get an empty
            // parent ID.
            List<InfopathElementDetails> objReturn = new List<InfopathElementDetails>();

            // The descendant axis collects parts at any depth below the message.
            XmlNodeList objMessagePartNodes = pobjParent.SelectNodes(".//" + strWSDLPrefix + "part", pobjManager);
            if (objMessagePartNodes != null)
            {
                foreach (XmlNode objPartNode in objMessagePartNodes)
                {
                    #region Element 'Type' part

                    // Set when, in third-party mode, the named element exists but declares no
                    // nested elements; the child types found afterwards are then recorded in
                    // objReplaceTypes.
                    bool isSpecialNode = false; //denotes a node not in line with expected WSDL structure.
                    string strMappedElementType = string.Empty;
                    XmlNodeList objTypeElements = null;

                    //check if part has a 'type'.
                    if (objPartNode.Attributes["element"] == null)
                    {
                        // This is a type-based part, so the part node itself supplies the name,
                        // type and occurrence attributes.
                        XmlNode objTypeNode = objPartNode;

                        string strType = string.Empty;
                        if (objTypeNode.Attributes["type"] != null)
                        {
                            strType = objTypeNode.Attributes["type"].Value;
                            if (strType.Contains(":"))
                            {
                                strType = strType.Substring(strType.IndexOf(":") + 1);
                            }
                        }

                        string ElementName = string.Empty;
                        bool IsOptional = true;
                        bool IsNillable = false;

                        if (objTypeNode.Attributes["name"] != null)
                        {
                            ElementName = objTypeNode.Attributes["name"].Value;
                        }
                        string strMinOccurs = string.Empty;
                        string strMaxOccurs = string.Empty;
                        int intFieldLength = intDefaultFieldLength;
                        if (objTypeNode.Attributes["minOccurs"] != null)
                        {
                            strMinOccurs = objTypeNode.Attributes["minOccurs"].Value;

                        }

                        // Any nillable attribute marks the field as nillable, and its value
                        // decides IsOptional. For example, nillable="false" gives IsNillable true
                        // and IsOptional false. Convert.ToBoolean throws FormatException for any
                        // value other than true or false.
                        if (objTypeNode.Attributes["nillable"] != null)
                        {
                            IsNillable = true;
                            IsOptional = Convert.ToBoolean(objTypeNode.Attributes["nillable"].Value);
                        }

                        if (objTypeNode.Attributes["maxOccurs"] != null)
                        {
                            strMaxOccurs = objTypeNode.Attributes["maxOccurs"].Value;

                        }
                        if (objTypeNode.Attributes["fieldLength"] != null)
                        {
                            intFieldLength = Convert.ToInt32(objTypeNode.Attributes["fieldLength"].Value);

                        }
                        string strId = Guid.NewGuid().ToString();
                        // A non-null GetFormType result means a built-in XML Schema type such as
                        // string or int, which needs no further expansion.
                        if (GetFormType(strType) != null)
                        {
                            //"int", "boolean", "double", "time", "Datetime",  "string"
                            objReturn.Add(new InfopathElementDetails(strId, ElementName, strType, string.Empty, true, IsRepeating(objTypeNode),
                                pobjElementScope, pstrFunctionName, false, strMinOccurs, strMaxOccurs, IsNillable, IsOptional, false, intFieldLength));
                        }
                        else
                        {
                            objReturn.Add(new InfopathElementDetails(strId, ElementName, strType, string.Empty, true, IsRepeating(objTypeNode),
                                pobjElementScope, pstrFunctionName, false, strMinOccurs, strMaxOccurs, IsNillable, IsOptional, false, intFieldLength));

                            //element is not any of the standard (string, double etc.)
                            //means this is a node structure
                            objReturn.AddRange(GetElementsInType(pobjWSDL, pobjManager, objTypeNode,
                                strType, string.Empty, string.Empty, pstrFunctionName, pobjElementScope, strId, string.Empty));
                        }
                    }
                    else
                    {
                        ////This contains element definitions which should be read now.
                        string pstrTypeName = objPartNode.Attributes["element"].Value;
                        // The element's local name is used for the lookups below, and as
                        // strMappedElementType it is the rename target for special nodes.
                        if (pstrTypeName.Contains(":"))
                        {
                            pstrTypeName = pstrTypeName.Substring(pstrTypeName.IndexOf(":") + 1);
                        }

                        strMappedElementType = pstrTypeName;

                        // The name is searched with // across the whole document, so the first
                        // element declaration with that name in document order is used, whether it
                        // is global or nested.
                        XmlNode objElementTypeNode = pobjWSDL.SelectSingleNode("//" + strElementPrefix + "element[@name='" + pstrTypeName + "']", pobjManager);
                        if (objElementTypeNode != null)
                        {
                            // The descendant axis collects nested element declarations at every
                            // depth, not only direct children.
                            objTypeElements = objElementTypeNode.SelectNodes(".//" + strElementPrefix + "element", pobjManager);
                        }
                        // Falls back to a complexType of the same name when no element was found
                        // or when the element has no nested elements.
                        if (!(objElementTypeNode != null && objTypeElements != null) || objTypeElements.Count == 0)
                        {
                            // An element found without nested elements is the special case; the
                            // complexType lookup below still runs for it.
                            if (blnIsThirdPartyWSDL && objTypeElements != null && objTypeElements.Count == 0)
                            {
                                isSpecialNode = true;
                            }

                            objElementTypeNode = pobjWSDL.SelectSingleNode("//" + strElementPrefix + "complexType[@name='" + pstrTypeName + "']", pobjManager);
                            if (objElementTypeNode != null)
                            {
                                objTypeElements = objElementTypeNode.SelectNodes(".//" + strElementPrefix + "element", pobjManager);
                            }

                        }
                        // As a last resort, the element's type attribute is followed to a
                        // complexType. For example, an element named "Req" with type "tns:ReqType"
                        // leads to the complexType named "ReqType".
                        if (objTypeElements == null || objTypeElements.Count == 0)
                        {
                            XmlNode objCosmicNode = pobjWSDL.SelectSingleNode("//" + strElementPrefix + "element[@name='" + pstrTypeName + "']", pobjManager);
                            if (objCosmicNode != null)
                            {
                                XmlAttribute objTypeAtt = objCosmicNode.Attributes["type"];
                                if (objTypeAtt != null)
                                {
                                    string strTypeValue = string.Empty;
                                    strTypeValue = objTypeAtt.Value;
                                    if (!string.IsNullOrEmpty(strTypeValue) && strTypeValue.Contains(":"))
                                    {
                                        strTypeValue = strTypeValue.Substring(strTypeValue.IndexOf(":") + 1);
                                    }

                                    // Starting from the document node, .// searches the whole
                                    // document just as // does.
                                    objCosmicNode = pobjWSDL.SelectSingleNode(".//" + strElementPrefix + "complexType[@name='" + strTypeValue + "']", pobjManager);
                                    if (objCosmicNode != null)
                                    {
                                        objTypeElements = objCosmicNode.SelectNodes(".//" + strElementPrefix + "element", pobjManager);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    ////Loop through 'types and elements' 
                    if (objTypeElements != null)
                    {
                        foreach (XmlNode objTypeElement in objTypeElements)
                        {
                            string strType = string.Empty;
                            if (objTypeElement.Attributes["type"] != null)
                            {
                                strType = objTypeElement.Attributes["type"].Value;
                                if (strType.Contains(":"))
                                {
                                    strType = strType.Substring(strType.IndexOf(":") + 1);
                                }
                            }

                            // Records each non-built-in child type against the part's element
                            // name, so that HandleSpecialWSDL can later rename that type. For
                            // example, a child of type Item under part element Order maps Item to
                            // Order, unless Item was already mapped.
                            if (isSpecialNode)
                            {
                                //Map the child element's type to the part's element name, as both share the same element part names.
                                if (GetFormType(strType) == null && !objReplaceTypes.ContainsKey(strType))
                                {
                                    objReplaceTypes.Add(strType, strMappedElementType);
                                }
                                
                            }

                            string ElementName = string.Empty;
                            bool IsOptional = true;
                            bool IsNillable = false;

                            if (objTypeElement.Attributes["name"] != null)
                            {
                                ElementName = objTypeElement.Attributes["name"].Value;

                            }

                            string strMinOccurs = string.Empty;
                            string strMaxOccurs = string.Empty;
                            int intFieldLength = intDefaultFieldLength;
                            if (objTypeElement.Attributes["minOccurs"] != null)
                            {
                                strMinOccurs = objTypeElement.Attributes["minOccurs"].Value;

                            }
                            if (objTypeElement.Attributes["nillable"] != null)
                            {
                                //Nillable is denoted by an _instance_ of an element defining the allowance for NULL value (if set).
                                IsNillable = true;
                                IsOptional = Convert.ToBoolean(objTypeElement.Attributes["nillable"].Value);

                            }
                            if (objTypeElement.Attributes["maxOccurs"] != null)
                            {
                                strMaxOccurs = objTypeElement.Attributes["maxOccurs"].Value;

                            }
                            if (objTypeElement.Attributes["fieldLength"] != null)
                            {
                                intFieldLength = Convert.ToInt32(objTypeElement.Attributes["fieldLength"].Value);

                            }

                            bool isSimpleType = false;
                            // A simpleType with the field's type name marks the field as an
                            // enumeration. This applies only when the type is not built in, since
                            // the built-in check comes first.
                            XmlNode objElementSimpleType = pobjWSDL.SelectSingleNode("//" + strElementPrefix + "simpleType[@name='" + strType + "']", pobjManager);
                            if (objElementSimpleType != null)
                            {
                                isSimpleType = true;
                            }
                            string elementId = Guid.NewGuid().ToString();
                            if (GetFormType(strType) != null)
                            {
                                //"int", "boolean", "double", "time", "Datetime",  "string"
                                objReturn.Add(new InfopathElementDetails(elementId, ElementName, strType, string.Empty, true, IsRepeating(objTypeElement),
                                    pobjElementScope, pstrFunctionName, false, strMinOccurs, strMaxOccurs, IsNillable, IsOptional, false, intFieldLength));
                            }
                            else if (isSimpleType)
                            {
                                List<string> enumList = new List<string>();
                                string enumType = string.Empty;
                                // The restriction's base type, with its prefix stripped, becomes
                                // the enum's underlying type; without a restriction or a base
                                // attribute it stays empty.
                                XmlNode enumBaseTypeNode = objElementSimpleType.SelectSingleNode(".//" + strElementPrefix + "restriction", pobjManager);

                                if (enumBaseTypeNode != null)
                                {
                                    if (enumBaseTypeNode.Attributes["base"] != null)
                                    {
                                        enumType = enumBaseTypeNode.Attributes["base"].Value;
                                        if (enumType.Contains(":"))
                                        {
                                            enumType = enumType.Substring(enumType.IndexOf(":") + 1);
                                        }
                                    }
                                }

                                // Every enumeration value under the simpleType is collected in
                                // document order; a simpleType without enumerations yields an
                                // empty list.
                                XmlNodeList objEnums = objElementSimpleType.SelectNodes(".//" + strElementPrefix + "enumeration", pobjManager);
                                foreach (XmlNode objType in objEnums)
                                {
                                    if (objType.Attributes["value"] != null)
                                    {
                                        enumList.Add(objType.Attributes["value"].Value);
                                    }
                                }

                                objReturn.Add(new InfopathElementDetails(elementId, ElementName, strType, string.Empty, false, false,
                                        pobjElementScope, pstrFunctionName, true, strMinOccurs, strMaxOccurs, new EnumDetails(enumType, enumList), IsNillable, IsOptional, false, string.Empty, intFieldLength));
                            }
                            else
                            {
                                objReturn.Add(new InfopathElementDetails(elementId, ElementName, strType, string.Empty, true, IsRepeating(objTypeElement),
                                    pobjElementScope, pstrFunctionName, false, strMinOccurs, strMaxOccurs, IsNillable, IsOptional, false, intFieldLength));


                                // Complex child types are expanded recursively, with this entry's
                                // GUID as the parent ID and with empty name and type hierarchies.
                                objReturn.AddRange(GetElementsInType(pobjWSDL, pobjManager, objTypeElement,
                                    strType, string.Empty, string.Empty, pstrFunctionName, pobjElementScope, elementId, string.Empty));
                            }
                        }
                    }
                }
            }

            return objReturn;
        }


        /// <summary>
        /// Expands SOAP header parts. Each part's element attribute, which must be present, names
        /// an element or a same-named complexType whose nested element declarations become entries
        /// under pstrParentGuid, and each of those is expanded further through GetElementsInType.
        /// Unlike the message overload, there is no type-attribute fallback and no special-node
        /// handling.
        /// </summary>
        private List<InfopathElementDetails> ProcessPartElements(XmlDocument pobjWSDL, List<XmlNode> pobjParNodes, XmlNamespaceManager pobjManager, string pstrFunctionName, InfopathElementScope pobjElementScope, string pstrParentGuid)
        {
            List<InfopathElementDetails> objReturn = new List<InfopathElementDetails>();
            XmlNode objParent = null;

            foreach (XmlNode objParNode in pobjParNodes)
            {
                objParent = objParNode.ParentNode;
                string pstrTypeName = objParNode.Attributes["element"].Value;
                if (pstrTypeName.Contains(":"))
                {
                    pstrTypeName = pstrTypeName.Substring(pstrTypeName.IndexOf(":") + 1);
                }

                XmlNode objElementTypeNode = pobjWSDL.SelectSingleNode("//" + strElementPrefix + "element[@name='" + pstrTypeName + "']", pobjManager);
                XmlNodeList objTypeElements = null;
                if (objElementTypeNode != null)
                {
                    objTypeElements = objElementTypeNode.SelectNodes(".//" + strElementPrefix + "element", pobjManager);
                }
                if (!(objElementTypeNode != null && objTypeElements != null) || objTypeElements.Count == 0)
                {
                    objElementTypeNode = pobjWSDL.SelectSingleNode("//" + strElementPrefix + "complexType[@name='" + pstrTypeName + "']", pobjManager);
                    if (objElementTypeNode != null)
                    {
                        objTypeElements = objElementTypeNode.SelectNodes(".//" + strElementPrefix + "element", pobjManager);
                    }
                }
                // A part whose element name resolves to neither an element nor a complexType
                // produces no entries.
                if (objTypeElements == null)
                {
                    continue;
                }

                foreach (XmlNode objTypeElement in objTypeElements)
                {
                    string strType = string.Empty;
                    int intFieldLength = intDefaultFieldLength;
                    if (objTypeElement.Attributes["type"] != null)
                    {
                        strType = objTypeElement.Attributes["type"].Value;
                        if (strType.Contains(":"))
                        {
                            strType = strType.Substring(strType.IndexOf(":") + 1);
                        }
                    }

                    string ElementName = string.Empty;
                    bool IsOptional = true;
                    bool IsNillable = false;

                    if (objTypeElement.Attributes["name"] != null)
                    {
                        ElementName = objTypeElement.Attributes["name"].Value;

                    }
                    string strMinOccurs = string.Empty;
                    string strMaxOccurs = string.Empty;

                    if (objTypeElement.Attributes["minOccurs"] != null)
                    {
                        strMinOccurs = objTypeElement.Attributes["minOccurs"].Value;

                    }
                    if (objTypeElement.Attributes["nillable"] != null)
                    {
                        IsNillable = true;
                        IsOptional = Convert.ToBoolean(objTypeElement.Attributes["nillable"].Value);

                    }
                    if (objTypeElement.Attributes["maxOccurs"] != null)
                    {
                        strMaxOccurs = objTypeElement.Attributes["maxOccurs"].Value;

                    }
                    if (objTypeElement.Attributes["fieldLength"] != null)
                    {
                        intFieldLength = Convert.ToInt32(objTypeElement.Attributes["fieldLength"].Value);

                    }
                    string strId = Guid.NewGuid().ToString();
                    // The header's element name is passed along as the SOAP header type, so every
                    // entry beneath it carries that name.
                    objReturn.Add(new InfopathElementDetails(strId, ElementName, strType, pstrParentGuid, true, IsRepeating(objTypeElement),
                         pobjElementScope, pstrFunctionName, false, strMinOccurs, strMaxOccurs, IsNillable, IsOptional, false, pstrTypeName, intFieldLength));

                    // The new entry's GUID is passed both as the starting name hierarchy and as
                    // the parent ID for its children.
                    objReturn.AddRange(GetElementsInType(pobjWSDL, pobjManager, objTypeElement,
                        strType, strId, string.Empty, pstrFunctionName, pobjElementScope, strId, pstrTypeName));
                }
            }

            return objReturn;
        }
        /// <summary>
        /// Method name: GetElementsInType
        /// Gets the elements in the given type and creates an object for each element, returning them collectively to caller method.
        /// </summary>
        /// <remarks></remarks>
        /// <returns></returns>
        private List<InfopathElementDetails> GetElementsInType(XmlDocument pobjWSDL, XmlNamespaceManager pobjManager, XmlNode pobjParent, string pstrType, string pstrParentNameHierarchy,
            string pstrParentTypeHierarchy, string pstrParentOperationName, InfopathElementScope pobjElementScope, string pstrParentID, string pstrSOAPHeaderType)
        {
            // Expands a named type into entries for its nested element declarations, recursing
            // into each child's type. A built-in type returns an empty list at once, which ends
            // the recursion at leaf fields. The name and type hierarchies carry dotted paths of
            // the complex types already entered, so a type that repeats one of its ancestors is
            // listed once with the loop flag set and is not expanded further.
            List<InfopathElementDetails> objReturn = new List<InfopathElementDetails>();

            if (GetFormType(pstrType) == null) //it is element type
            {
                // complexType is tried before simpleType. A simpleType normally has no nested
                // element declarations, so it yields no entries here.
                XmlNode objTypeNode = pobjWSDL.SelectSingleNode("//" + strElementPrefix + "complexType[@name='" + pstrType + "']", pobjManager);
                if (objTypeNode == null)
                {
                    //Support for new style too (October 2012)
                    objTypeNode = pobjWSDL.SelectSingleNode("//" + strElementPrefix + "simpleType[@name='" + pstrType + "']", pobjManager);
                }

                if (objTypeNode != null)
                {
                    XmlNodeList objTypeElements = objTypeNode.SelectNodes(".//" + strElementPrefix + "element", pobjManager);
                    foreach (XmlNode objTypeElement in objTypeElements)
                    {
                        string strType = string.Empty;
                        string curElementId = Guid.NewGuid().ToString();

                        if (objTypeElement.Attributes["type"] != null)
                        {
                            strType = objTypeElement.Attributes["type"].Value;
                            if (strType.Contains(":"))
                            {
                                strType = strType.Substring(strType.IndexOf(":") + 1);
                            }
                        }

                        string ElementName = string.Empty;
                        if (objTypeElement.Attributes["name"] != null)
                        {
                            ElementName = objTypeElement.Attributes["name"].Value;
                            // Element names are stripped of any prefix too, keeping the text after
                            // the first colon.
                            if (ElementName.Contains(":"))
                            {
                                ElementName = ElementName.Substring(ElementName.IndexOf(":") + 1);
                            }
                        }
                        // The parent node's name and type feed the hierarchy strings below. A
                        // parent without a type attribute passes an empty type, and GetFormType
                        // treats an empty type as not built in, so the type hierarchy gains an
                        // empty segment.
                        string strParentName = string.Empty;
                        if (pobjParent.Attributes["name"] != null)
                        {
                            strParentName = pobjParent.Attributes["name"].Value;
                        }
                        string strParentType = string.Empty;
                        if (pobjParent.Attributes["type"] != null)
                        {
                            strParentType = pobjParent.Attributes["type"].Value;
                            if (strParentType.Contains(":"))
                            {
                                strParentType = strParentType.Substring(strParentType.IndexOf(":") + 1);
                            }
                        }
                        string strMinOccurs = string.Empty;
                        if (objTypeElement.Attributes["minOccurs"] != null)
                        {
                            strMinOccurs = objTypeElement.Attributes["minOccurs"].Value;

                        }
                        bool IsNillable = false;
                        bool IsOptional = true;
                        if (objTypeElement.Attributes["nillable"] != null)
                        {
                            IsNillable = true;
                            IsOptional = Convert.ToBoolean(objTypeElement.Attributes["nillable"].Value);

                        }
                        string strMaxOccurs = string.Empty;
                        if (objTypeElement.Attributes["maxOccurs"] != null)
                        {
                            strMaxOccurs = objTypeElement.Attributes["maxOccurs"].Value;

                        }
                        int intFieldLength = intDefaultFieldLength;
                        if (objTypeElement.Attributes["fieldLength"] != null)
                        {
                            // TryParse sets 0 when the value is not a number, so "abc", "0" and
                            // "-5" all fall back to the default of 512, while "100" gives 100.
                            int.TryParse(objTypeElement.Attributes["fieldLength"].Value, out intFieldLength);
                            if (intFieldLength <= 0)
                            {
                                intFieldLength = intDefaultFieldLength;
                            }
                        }

                        //Below logic is used to loop the repeated process - use case -below structure is repeated

                        ////<element minOccurs="0" nillable="true" name="Ticket" type="tns:Ticket" />
                        ////<element minOccurs="0" nillable="true" name="ParentTicket" type="tns:Ticket" />

                        ////<xs:element name="Customer">
                        ////<xs:complexType>
                        ////...........
                        ////<xs:element name="Parent" type="xs:string" minOccurs="0" nillable="true" />
                        ////</xs:complexType>
                        ////</xs:element>


                        List<string> lstParentType = UpdateHierarchy(pstrParentNameHierarchy, strParentName, pstrParentTypeHierarchy, strParentType, objTypeElement, pobjManager);
                        // Take a Ticket element whose type contains ParentTicket of type Ticket.
                        // At the first level the type hierarchy is "Ticket.", so there is no loop
                        // and ParentTicket is expanded. When ParentTicket's children are read, it
                        // becomes "Ticket.Ticket.", which is a loop, so those children are added
                        // with the loop flag and not expanded.
                        bool blnIsLoopUnending = IsUnendingLoopAhead(lstParentType[1]);
                        if (!blnIsLoopUnending)
                        {
                            bool IsComplexType = false;
                            bool isSimpleType = false;
                            XmlNode objElementSimpleType = pobjWSDL.SelectSingleNode("//" + strElementPrefix + "simpleType[@name='" + strType + "']", pobjManager);
                            if (objElementSimpleType != null)
                            {
                                isSimpleType = true;
                            }
                            // A field is complex when its type is neither built in nor a named
                            // simpleType.
                            if (GetFormType(strType) == null && !isSimpleType)
                            {
                                IsComplexType = true;
                            }

                            // Non-simple fields, whether built in or complex, get an entry and a
                            // recursive call; the call returns nothing for built-in types.
                            if (!isSimpleType)
                            {
                                objReturn.Add(new InfopathElementDetails(curElementId, ElementName, strType, pstrParentID, IsComplexType, IsRepeating(objTypeElement),
                                pobjElementScope, pstrParentOperationName, false, strMinOccurs, strMaxOccurs, IsNillable, IsOptional, false, pstrSOAPHeaderType, intFieldLength));

                                objReturn.AddRange(GetElementsInType(pobjWSDL, pobjManager, objTypeElement,
                                strType, lstParentType[0], lstParentType[1], pstrParentOperationName, pobjElementScope, curElementId, pstrSOAPHeaderType));
                            }
                            else
                            {
                                List<string> enumList = new List<string>();
                                string enumType = string.Empty;
                                XmlNode enumBaseTypeNode = objElementSimpleType.SelectSingleNode(".//" + strElementPrefix + "restriction", pobjManager);

                                if (enumBaseTypeNode != null)
                                {
                                    if (enumBaseTypeNode.Attributes["base"] != null)
                                    {
                                        enumType = enumBaseTypeNode.Attributes["base"].Value;
                                        if (enumType.Contains(":"))
                                        {
                                            enumType = enumType.Substring(enumType.IndexOf(":") + 1);
                                        }
                                    }
                                }

                                XmlNodeList objEnums = objElementSimpleType.SelectNodes(".//" + strElementPrefix + "enumeration", pobjManager);
                                foreach (XmlNode objType in objEnums)
                                {
                                    if (objType.Attributes["value"] != null)
                                    {
                                        enumList.Add(objType.Attributes["value"].Value);
                                    }
                                }

                                string enumTypeInfo = strParentType;
                                if (!string.IsNullOrEmpty(pstrParentTypeHierarchy))
                                {
                                    enumTypeInfo = GetImmediateParentOrType(pstrParentTypeHierarchy);
                                }

                                // Enum fields are added without recursion, with the enum flag set
                                // and the collected base type and values.
                                objReturn.Add(new InfopathElementDetails(curElementId, ElementName, strType, pstrParentID, IsComplexType, IsRepeating(objTypeElement),
                                pobjElementScope, pstrParentOperationName, true, strMinOccurs, strMaxOccurs, new EnumDetails(enumType, enumList), IsNillable, IsOptional, false, pstrSOAPHeaderType, intFieldLength));
                            }
                        }
                        else
                        {
                            // On a loop the field is still listed and marked complex with the loop
                            // flag set, but its type is not expanded again.
                            objReturn.Add(new InfopathElementDetails(curElementId, ElementName, strType, pstrParentID, true, IsRepeating(objTypeElement),
                               pobjElementScope, pstrParentOperationName, false, strMinOccurs, strMaxOccurs, IsNillable, IsOptional, true, pstrSOAPHeaderType, intFieldLength));
                        }
                    }
                }
            }

            return objReturn;
        }

        /// <summary>
        /// Returns the last segment of a dotted hierarchy that ends in a dot. For example, "A.B.C."
        /// drops the text from the last dot to give "A.B.C", then keeps the text after its last
        /// dot, "C". A single segment such as "A." gives "A", and a string with no dot gives an
        /// empty result.
        /// </summary>
        private string GetImmediateParentOrType(string pstrCorrespondingHierarchy)
        {
            string strReturn = string.Empty;
            if (!string.IsNullOrEmpty(pstrCorrespondingHierarchy))
            {
                if (pstrCorrespondingHierarchy.Contains("."))
                {
                    strReturn = pstrCorrespondingHierarchy.Substring(0, pstrCorrespondingHierarchy.LastIndexOf("."));
                    if (strReturn.Contains("."))
                    {
                        strReturn = strReturn.Substring(strReturn.LastIndexOf(".") + 1);
                    }
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Method name: IsRepeating
        /// Checks if the section is a repeating section or not from the patterns in XSD.
        /// </summary>
        /// <remarks></remarks>
        /// <returns></returns>
        private bool IsRepeating(XmlNode pobjSection)
        {
            // A missing maxOccurs counts as 1. Numeric values above 1, and "unbounded" in any
            // case, make the section repeating; "0", "1" and any other text do not.
            bool blnReturn = false;
            string strMaxOccurs = "1";
            if (pobjSection.Attributes["maxOccurs"] != null)
            {
                strMaxOccurs = pobjSection.Attributes["maxOccurs"].Value;
            }

            int intMaxOccurs = 1;
            if (int.TryParse(strMaxOccurs, out intMaxOccurs))
            {
                if (intMaxOccurs > 1)
                {
                    blnReturn = true;
                }
            }
            else
            {
                // This branch is reached only when maxOccurs is not an integer.
                if (strMaxOccurs.Equals("unbounded", StringComparison.InvariantCultureIgnoreCase))
                {
                    blnReturn = true;
                }
            }
            return blnReturn;
        }

        /// <summary>
        /// Method name: GetSoapHeaders
        /// This method identifies and returns the headers at soap level in the WSDL file.
        /// </summary>
        /// <remarks></remarks>
        /// <returns></returns>
        private List<XmlNode> GetSoapHeaders(InfopathElementScope pobjScope, string pstrOperationName, XmlNamespaceManager pobjManager, string pstrMessageName)
        {
            // Finds header elements under the named operation's input or output element. The XPath
            // step is the scope's enum name in lower case, so Input selects the input element and
            // Output selects the output element. The operation name is matched wherever it
            // appears, but only binding operations carry header children.
            List<XmlNode> objReturn = new List<XmlNode>();

            XmlNodeList objSoapHeaders = objWSDL.SelectNodes("//" + strWSDLPrefix + "operation[@name='" + pstrOperationName +
                "']/" + strWSDLPrefix + pobjScope.ToString().ToLower() + "/" + strSOAPHeaderPrefix + "header", pobjManager);

            // SOAP 1.2 headers are tried only when no SOAP 1.1 header is found for this operation
            // and scope.
            if (objSoapHeaders == null || objSoapHeaders.Count == 0)
            {
                objSoapHeaders = objWSDL.SelectNodes("//" + strWSDLPrefix + "operation[@name='" + pstrOperationName +
                "']/" + strWSDLPrefix + pobjScope.ToString().ToLower() + "/" + strSOAPHeaderV12Prefix + "header", pobjManager);
            }

            if (objSoapHeaders != null)
            {
                foreach (XmlNode objHeader in objSoapHeaders)
                {
                    string strPart = string.Empty;
                    if (objHeader.Attributes["part"] != null)
                    {
                        strPart = objHeader.Attributes["part"].Value;
                        if (strPart.Contains(":"))
                        {
                            strPart = strPart.Substring(strPart.IndexOf(":") + 1);
                        }
                    }
                    // The part is looked up by name across the whole document, so the first
                    // wsdl:part with that name is returned even if it belongs to a different
                    // message. A part attribute that names no part is dropped.
                    XmlNode objPartNode = objWSDL.SelectSingleNode("//" + strWSDLPrefix + "part[@name='" + strPart + "']", pobjManager);
                    if (objPartNode != null)
                    {
                        objReturn.Add(objPartNode);
                    }
                }
            }

            return objReturn;
        }

        /// <summary>
        /// Method: UpdateHierarchy
        /// Updates the new hierarchy (Type and Name) at any given point.
        /// </summary>
        /// <param name="pstrOldNameValue"></param> Complete element Name Hierarchy from any intermediate loop
        /// <param name="pstrCurrentName"></param> Current element name
        /// <param name="pstrOldTypeValue"></param> Complete element Type Hierarchy from any intermediate loop 
        /// <param name="pstrCurrentType"></param> Current element type
        /// <param name="pobjTypeNode"></param> Element node of the current element for future validation
        /// <param name="pobjManager"></param> combination of Namespace and prefix.
        /// <returns></returns>
        private List<string> UpdateHierarchy(string pstrOldNameValue, string pstrCurrentName, string pstrOldTypeValue, string pstrCurrentType, XmlNode pobjTypeNode, XmlNamespaceManager pobjManager)
        {
            // Returns a two-item list, with the name hierarchy first and the type hierarchy
            // second. When the current type is not built in, both hierarchies get the current
            // value and a dot appended: "" and "Order" give "Order.", and a later "Line" gives
            // "Order.Line.". For a built-in type both are returned unchanged.
            List<string> objReturn = new List<string>();

            string strNameHierarchy = string.Empty;
            string strTypeHierarchy = string.Empty;

            // An empty type counts as not built in, so it still appends a segment.
            if (GetFormType(pstrCurrentType) == null)
            {
                strNameHierarchy = pstrOldNameValue + pstrCurrentName + ".";
                strTypeHierarchy = pstrOldTypeValue + pstrCurrentType + ".";
            }
            else //If you are currently at the lowest type don't update the hierarchy
            {
                strNameHierarchy = pstrOldNameValue;
                strTypeHierarchy = pstrOldTypeValue;
            }

            objReturn.Add(strNameHierarchy);
            objReturn.Add(strTypeHierarchy);

            return objReturn;
        }

        /// <summary>
        /// Method: IsUnendingLoopAhead
        /// This loop returns the information to the called method if there is loop encountered or not.
        /// </summary>
        /// <param name="pstrTypeHierarchy"></param>
        /// <returns></returns>
        private bool IsUnendingLoopAhead(string pstrTypeHierarchy)
        {
            // Drops one trailing dot, splits on dots, and reports a loop when the last segment
            // equals any earlier one, compared case-sensitively. For example, "Order.Item.Order."
            // gives Order, Item, Order and so returns true, while "Order.Item." and any single
            // segment return false.
            bool blnReturn = false;
            if (pstrTypeHierarchy.EndsWith("."))
            {
                pstrTypeHierarchy = pstrTypeHierarchy.Substring(0, pstrTypeHierarchy.LastIndexOf("."));
            }

            if (pstrTypeHierarchy.Contains("."))
            {
                //Create an array out of the current type hierarchy
                string[] strTypes = pstrTypeHierarchy.Split('.');
                //Traverse through the types and determine if there is a loop.
                for (int i = 0; i < strTypes.Length - 1; i++)
                {
                    if (strTypes[i].Equals(strTypes[strTypes.Length - 1]))
                    {
                        blnReturn = true;
                        break;
                    }
                }
            }

            return blnReturn;
        }

        /// <summary>
        /// Method: GetSchemaPrefix
        /// Identifies the prefix in the give schema /provider
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="pstrProvider"></param>
        /// <returns></returns>
        private string GetSchemaPrefix(XmlDocument xmlDoc, string pstrProvider)
        {
            // Scans the root element's attributes for one whose value, with trailing slashes or
            // backslashes removed, equals pstrProvider ignoring case. A prefixed declaration such
            // as xmlns:wsdl with the xmlsoap WSDL URI stops the scan and yields "wsdl:". A
            // matching default xmlns yields "wsdl:" for whatever provider is asked, but the scan
            // continues, so a later prefixed declaration of the same URI takes precedence.
            string strReturn = string.Empty;
            XmlNamespaceManager objManager = new XmlNamespaceManager(xmlDoc.NameTable);
            foreach (XmlAttribute ta in xmlDoc.DocumentElement.Attributes)
            {
                string strSchemaValue = ta.Value;
                strSchemaValue = strSchemaValue.TrimEnd('/', '\\');
                if (strSchemaValue.Equals(pstrProvider, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (ta.Name.Contains(":"))
                    {
                        strReturn = ta.Name;
                        break;
                    }
                    else if (ta.Name.Equals("xmlns"))
                    {
                        //WSDL can as well be a default namespace.
                        strReturn = "wsdl";
                    }
                }
            }

            // With no match strReturn is empty, IndexOf returns -1 and Substring(0) leaves it
            // empty, so the prefix is empty and no colon is added. Otherwise the text after
            // "xmlns:" is kept.
            strReturn = strReturn.Substring(strReturn.IndexOf(":") + 1);
            if (!string.IsNullOrEmpty(strReturn))
            {
                strReturn += ":";
            }
            return strReturn;
        }

        private XmlNamespaceManager LoadXmlNamespace(XmlDocument xmlDoc)
        {
            // Registers each xmlns:name declaration on the root under its name, and the default
            // namespace under "wsdl" whatever its URI. Declarations on inner elements are not
            // read.
            XmlNamespaceManager objManager = new XmlNamespaceManager(xmlDoc.NameTable);
            foreach (XmlAttribute ta in xmlDoc.DocumentElement.Attributes)
            {
                if (ta.Name.IndexOf("xmlns:") == 0)
                {
                    // Substring(6) removes the six characters of "xmlns:".
                    string strNamespaceKey = ta.Name.Substring(6);
                    objManager.AddNamespace(strNamespaceKey, ta.Value);
                }
                else if (ta.Name.Equals("xmlns"))
                {
                    objManager.AddNamespace("wsdl", ta.Value);
                }
            }

            // Also sets the shared strSchemaPrefix to the XML Schema prefix without a colon. When
            // the root does not declare that namespace, it registers "xsd" for it, so schema XPath
            // queries built from this manager always have a prefix.
            strSchemaPrefix = objManager.LookupPrefix(strXMLElementsSchema);
            if (strSchemaPrefix == null || strSchemaPrefix.Equals(string.Empty))
            {
                strSchemaPrefix = "xsd";
                objManager.AddNamespace(strSchemaPrefix, strXMLElementsSchema);
            }

            return objManager;
        }

        /// <summary>
        /// Method name: GetFormType
        /// Literally is doing the mapping between the data elements in a WSDL with that of respective SOA version.
        /// Eg: xsd:string, xsd:int etc.
        /// </summary>
        /// <remarks></remarks>
        /// <returns></returns>
        private string GetFormType(string theType)
        {
            // Recognises built-in XML Schema type local names, matched case-insensitively, and
            // returns null for everything else; callers in this file only test for null to tell
            // leaf fields from types that need expansion. Several names share a result: decimal
            // and double both give double, base64Binary gives string, and int gives integer. An
            // empty name returns null.
            string strReturn = null;
            string soapPrefix = "";
            if (strSchemaPrefix.Length > 0)
                soapPrefix = strSchemaPrefix + ":";

            // Callers initialise type strings to empty, so theType is not null here.
            switch (theType.ToLower())
            {
                case "string":
                    strReturn = soapPrefix + "string";
                    break;
                case "datetime":
                    strReturn = soapPrefix + "dateTime";
                    break;
                case "date":
                    strReturn = soapPrefix + "date";
                    break;
                case "boolean":
                    strReturn = soapPrefix + "boolean";
                    break;
                case "unsignedbyte":
                    strReturn = soapPrefix + "unsignedByte";
                    break;
                case "decimal":
                case "double":
                    strReturn = soapPrefix + "double";
                    break;
                case "short":
                    strReturn = soapPrefix + "short";
                    break;
                case "int":
                    strReturn = soapPrefix + "integer";
                    break;
                case "base64binary":
                    strReturn = soapPrefix + "string";
                    break;
                case "byte":
                    strReturn = soapPrefix + "byte";
                    break;
                case "time":
                    strReturn = soapPrefix + "time";
                    break;
                case "long":
                    strReturn = soapPrefix + "long";
                    break;
                case "float":
                    strReturn = soapPrefix + "float";
                    break;
            }
            return strReturn;
        }

        /// <summary>
        /// Method name: UpdateEnumParentType
        /// Updates the type of the section node which will hold the enum values.
        /// </summary>
        /// <remarks></remarks>
        /// <returns></returns>
        private void UpdateEnumParentType(List<InfopathElementDetails> plstElements)
        {
            // For every enum entry, copies its element type onto the entry whose unique ID equals
            // its ParentID. An enum without a matching parent is left alone, and when a parent has
            // several enum children the last one processed wins.
            foreach (InfopathElementDetails objEle in plstElements)
            {
                if (objEle.IsEnum)
                {
                    InfopathElementDetails objParentEle = GetElementById(objEle.ParentID, plstElements);
                    if (objParentEle != null)
                    {
                        objParentEle.ElementType = objEle.ElementType;
                    }
                }
            }
        }

        /// <summary>
        /// Method name: GetElementById
        /// Identifies the original element searching through xml object model.
        /// </summary>
        /// <remarks></remarks>
        /// <returns></returns>
        private InfopathElementDetails GetElementById(string pstrElementID, List<InfopathElementDetails> plstElements)
        {
            // Linear search that returns the first entry with the given unique ID, or null when
            // none matches. pstrElementID must not be null because Equals is called on it.
            InfopathElementDetails objReturn = null;

            foreach (InfopathElementDetails objEle in plstElements)
            {
                if (pstrElementID.Equals(objEle.ElementUniqueID))
                {
                    objReturn = objEle;
                    break;
                }
            }

            return objReturn;
        }

        private bool HasSOAPBinding(PortType pobjPortType, ServiceDescription pobjWSDLDescription)
        {
            // Finds the first binding whose type local name equals the port type name, ignoring
            // namespaces, and checks only that binding's extensions. Soap12Binding derives from
            // SoapBinding, so the test accepts SOAP 1.1 bindings only. A port type bound only with
            // SOAP 1.2, or with no binding at all, gives false.
            bool blnReturn = false;

            foreach (Binding objBinding in pobjWSDLDescription.Bindings)
            {
                if (pobjPortType.Name.Equals(objBinding.Type.Name))
                {
                    for (int a = 0; a < objBinding.Extensions.Count; a++)
                    {
                        if (objBinding.Extensions[a] is ServiceDescriptionFormatExtension)
                        {
                            ServiceDescriptionFormatExtension format = (ServiceDescriptionFormatExtension)objBinding.Extensions[a];

                            if ((format is SoapBinding) && !(format is Soap12Binding))
                            {
                                blnReturn = true;//This is going to be valid indeed for the 1st contract/binding that we read.
                                break;//No need to do anything else.
                            }
                        }
                    }
                    // Stops after the first name match even when that binding has no SOAP 1.1
                    // extension.
                    break;
                }
            }

            return blnReturn;
        }

        private void HandleSpecialWSDL(List<InfopathElementDetails> pobjReturn)
        {
            // Replaces the element type of each entry whose type is a key in objReplaceTypes with
            // the mapped part element name. Hashtable keys are compared case-sensitively here, and
            // a replaced value is not looked up again, so mappings do not chain.
            if (objReplaceTypes.Count > 0)
            {
                foreach (InfopathElementDetails objElement in pobjReturn)
                {
                    if (objReplaceTypes.ContainsKey(objElement.ElementType))
                    {
                        objElement.ElementType = objReplaceTypes[objElement.ElementType].ToString();
                    }
                }
            }
        }

        #endregion
    }
}
