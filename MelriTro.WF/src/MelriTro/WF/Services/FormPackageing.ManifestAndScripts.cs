/*
 * Turns an unpacked form package into the data the renderer needs. ProcessManifest loads the
 * manifest XML from the temporary folder and stores the root schema, template, sample data,
 * upgrade transform and view list in instance fields. It then derives repeating-section paths and
 * three JavaScript arrays (calculations, rules and custom validations) from manifest nodes. The
 * script builders write their output to instance fields instead of returning it, and
 * ProcessManifest reads those fields back after each call. CalculateRepeatingSections must run
 * before the builders because it sets myPrefix and topLevelElement, which the calculation regex
 * and ReplaceGetDOM read. Manifest-supplied file names are opened through CombineInsideFolder,
 * which rejects paths that resolve outside the package folder.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talberen.Composer;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Services;
using Utils = MelriTro.SharedInfra.Services.Utils;
using MelriTro.WF.Properties;
using System.Security.Cryptography.X509Certificates;
using MelriTro.SharedInfra.Models;

using Microsoft.Extensions.Logging;

namespace MelriTro.WF.Services
{
    internal partial class FormPackageing : IFormPackageing
    {
        #region Public Methods

        #region private methods

        /// <summary>
        /// Builds one schema element reference per FormDataSchema by filling the MySchema_Element
        /// resource template through Utils.ReplaceKeys and appending each result in list order; an
        /// empty list returns an empty builder.
        /// </summary>
        private StringBuilder getSchemaElementReferences(IList<FormDataSchema> fdList)
        {
            StringBuilder theXsdElements = new StringBuilder();

            // These keys are shared by every element; only binding and maxoccurs are rewritten
            // inside the loop.
            Hashtable replacementValues = new Hashtable();
            replacementValues["name_ref"] = "ref";
            replacementValues["datatype"] = "";
            replacementValues["minoccurs"] = "minOccurs=\"0\"";
            replacementValues["maxoccurs"] = "";
            replacementValues["nillable"] = "";

            for (int i = 0, len = fdList.Count; i < len; i++)
            {
                var sds = fdList[i];
                replacementValues["binding"] = fdList[i].nodeName;
                // Set on every pass so the unbounded value of one "rowbindings" entry does not
                // carry over to the next entry; any other type gets an empty string.
                replacementValues["maxoccurs"] = sds.type == "rowbindings" ? "maxOccurs=\"unbounded\"" : "";
                theXsdElements.Append(Utils.ReplaceKeys(Resource.MySchema_Element, replacementValues));
            }
            return theXsdElements;
        }

        /// <summary>
        /// Walks a view or group tree recursively and collects each FormControl's img_src; null and
        /// empty values are skipped, and the HashSet keeps each image path once even if several
        /// controls use it.
        /// </summary>
        private HashSet<string> getViewImages(object fe)
        {
            HashSet<string> viewimages = new HashSet<string>();
            // Starts empty so an object that is neither a FormGroup nor a ComposerFormView skips
            // the loop and contributes only its own image, if any.
            IList<FormElement> elements = new List<FormElement>();
            if (fe is FormGroup)
                elements = ((FormGroup)fe).Elements;
            if (fe is ComposerFormView)
                elements = ((ComposerFormView)fe).Elements;
            for (int i = 0, len = elements.Count; i < len; i++)
            {
                viewimages.UnionWith(getViewImages(elements[i]));
            }
            if (fe is FormControl)
            {
                string image = ((FormControl)fe).img_src;
                if (image != null && image.Length > 0)
                    viewimages.Add(image);
            }

            return viewimages;
        }



        /// <summary>
        /// Records the view in the list of every encrypted field that the view contains.
        /// </summary> 
        /// <param name="fv">The fv.</param>
        /// <param name="collEncryptionFieldviews">The collection encryption fieldviews.</param>
        private void CheckIfViewContainsField(ComposerFormView fv, Dictionary<string, List<string>> collEncryptionFieldviews)
        {
            // The key matches the per-view script file naming, e.g. name "Main" with spGroup "A"
            // gives "Main-A", and "Main" alone when spGroup is null or empty.
            string name = String.IsNullOrEmpty(fv.spGroup) ? fv.name : fv.name + "-" + fv.spGroup;
            innerCheckIfViewContainsField(name, fv.Elements, collEncryptionFieldviews);
        }

        /// <summary>
        /// Searches the elements of a view for the encrypted fields.
        /// </summary>
        /// <param name="strViewName">The view name.</param>
        /// <param name="elements">The elements.</param>
        /// <param name="collEncryptionFieldviews">The collection encryption fieldviews.</param>
        private void innerCheckIfViewContainsField(string strViewName, IList<FormElement> elements, Dictionary<string, List<string>> collEncryptionFieldviews)
        {
            // Iterates over a copy of the keys because the body writes back into the dictionary,
            // which must not change while its own key collection is enumerated.
            foreach (string strColKey in new List<string>(collEncryptionFieldviews.Keys))
            {
                List<string> collFields = collEncryptionFieldviews[strColKey];
                // A view already listed for this field is not searched again for it.
                if (!collFields.Contains(strViewName))
                {
                    foreach (FormElement element in elements)
                    {
                        bool boolFieldFound = false;

                        if (element is FormGroup)
                        {
                            // The recursive call checks the nested group against all keys, not
                            // only strColKey, and adds to the same list objects held in the
                            // dictionary.
                            innerCheckIfViewContainsField(strViewName, ((FormGroup)element).Elements, collEncryptionFieldviews);
                        }
                        else if (element is FormControl)
                        {
                            FormControl fc = (FormControl)element;
                            foreach (FormComponent c in fc.Component)
                            {
                                // The first component bound to the key records the view and ends
                                // both the component loop and, through boolFieldFound, the element
                                // loop for this key.
                                if (c.binding == strColKey)
                                {
                                    collFields.Add(strViewName);
                                    boolFieldFound = true;
                                    break;
                                }
                            }
                        }

                        if (boolFieldFound)
                        {
                            break;
                        }
                    }
                    // collFields is the list already stored under this key and was changed in
                    // place, so this assignment stores the same reference.
                    collEncryptionFieldviews[strColKey] = collFields;
                }
            }
        }


        /// <summary>
        /// Processes the svcustomform js for view JS.
        /// </summary>
        /// <param name="tmpPath">The temporary path.</param>
        /// <param name="customFormJSPath">The custom form js path.</param>
        private void ProcessSVCustomFormJsForViewJS(string tmpPath, string customFormJSPath)
        {
            string jsonData = string.Empty;
            string lookFor = "var formJSON";

            using (StreamReader reader = new StreamReader(customFormJSPath))
            {
                string line = string.Empty;
                using (StreamWriter writer = new StreamWriter(customFormJSPath + ".new"))
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (string.IsNullOrEmpty(line))
                        { 
                            //Skip Blank line.
                        }      
                        else
                        {
                           var formManifestLine = line;
                            line = line.Trim();
                            // The prefix test is case-insensitive and runs on the trimmed line, so
                            // leading indentation does not hide it.
                            if (line.StartsWith(lookFor, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Example: "var formJSON = {\"View\":[...]};" loses the prefix,
                                // then the leading '=' and trailing ';' are trimmed away, leaving
                                // just the JSON object text for JObject.Parse.
                                jsonData = line.Substring(lookFor.Length).Trim().Trim('=', ';').Trim();

                                JObject o = JObject.Parse(jsonData);
                                // The line must hold a JSON object whose View property is an
                                // array; JObject.Parse throws on text that is not a JSON object.
                                JArray viewArr = (JArray)o["View"];
                                if (viewArr.Count > 0)
                                {
                                    foreach (JObject item in viewArr)
                                    {
                                        StringBuilder sbObject = new StringBuilder();
                                        sbObject.Append("var formview = ");
                                        sbObject.Append(item.ToString(Newtonsoft.Json.Formatting.None));
                                        sbObject.AppendLine(";");

                                        string strSpGroup = item["spGroup"] != null ? item["spGroup"].ToString() : string.Empty;
                                        // Example: name "Main" with spGroup "A" gives "Main-A.js",
                                        // and without spGroup "Main.js"; each item must have a
                                        // name property.
                                        string strFileName = item["name"].ToString() + (string.IsNullOrEmpty(strSpGroup) ? string.Empty : "-" + strSpGroup) + ".js";

                                        // Each file holds "var formview = {...};" with the view
                                        // compacted to one line; CombineInsideFolder throws if the
                                        // built name leaves tmpPath.
                                        File.WriteAllText(CombineInsideFolder(tmpPath, strFileName), sbObject.ToString());
                                    }
                                    //Remove all View tag.
                                    viewArr.RemoveAll();

                                    // Serialised after RemoveAll, so the rewritten formJSON keeps
                                    // every other property but carries an empty View array.
                                    jsonData = o.ToString(Newtonsoft.Json.Formatting.None);
                                    writer.Write("var formJSON = ");
                                    writer.Write(jsonData);
                                    writer.WriteLine(";");

                                    // The rewritten script pushes a variable named formview into
                                    // formJSON.View; the per-view files written above are what
                                    // define that variable.
                                    writer.Write("formJSON.View.push(formview);\n");
                                }
                                else
                                {
                                    // With an empty View array, the original untrimmed line is
                                    // kept as it was.
                                    writer.WriteLine(formManifestLine);
                                }
                            }
                            else
                            {
                                writer.WriteLine(line);
                            }
                        }
                    }
                    writer.Flush();
                }
            }

            // Runs only after both using blocks have closed their streams, so the original can be
            // deleted and the rewritten file moved into its name.
            if (File.Exists(customFormJSPath + ".new"))
            {
                File.Delete(customFormJSPath);
                File.Move(customFormJSPath + ".new", customFormJSPath);
            }
        }

        /// <summary>
        /// Analyze the Manifest and get the Needed Information views, functions, scripts and rules
        /// </summary>
        /// <param name="tmpDir"></param>
        /// <returns></returns>
        private XmlDocument ProcessManifest(string tmpDir, SolutionModel theSolutionModel)
        {
            string manifestPath;
            XmlDocument theDocument;
            try
            {
               manifestPath = Path.Combine(tmpDir, MANIFEST_FILENAME);
               theDocument = new XmlDocument();
                // Whitespace is preserved so that saving the document at the end changes only the
                // edited attribute values.
                theDocument.PreserveWhitespace = true;
                theDocument.Load(manifestPath);

                XmlNodeList theNodeList;
                XmlNode theXmlNode;
                XmlNamespaceManager theXmlNamespaceManager = Utils.LoadXmlNamespace(theDocument);
                theNodeList = theDocument.SelectNodes("//xsf:documentSchemas/xsf:documentSchema", theXmlNamespaceManager);
                // Stops at the first documentSchema marked rootSchema="yes"; if none is marked,
                // schemaFile keeps the location of the last one.
                foreach (XmlNode theSchemaDocument in theNodeList)
                {
                    schemaFile = theSchemaDocument.Attributes["location"].Value;
                    if (theSchemaDocument.Attributes["rootSchema"] != null && theSchemaDocument.Attributes["rootSchema"].Value == "yes")
                    {
                        break;
                    }
                }
                // The location is "namespace file"; e.g. "urn:x my.xsd" gives schemaNamespace
                // "urn:x " (trailing space kept by the +1) and schemaFile "my.xsd". Without a
                // space, IndexOf returns -1, so the namespace is empty and the whole value is the
                // file name.
                schemaNamespace = schemaFile.Substring(0, schemaFile.IndexOf(" ") + 1);
                schemaFile = schemaFile.Substring(schemaFile.IndexOf(" ") + 1);

                theXmlNode = theDocument.SelectSingleNode("//xsf:fileNew/xsf:initialXmlDocument", theXmlNamespaceManager);
                templateFile = theXmlNode.Attributes["href"].Value;

                //load the template XML file
                var templateDocument = new XmlDocument();
                var xmlText = Utils.ReadFile(CombineInsideFolder(tmpDir, templateFile));
                // Holds the raw text only until the parse succeeds; it is then replaced by
                // Utils.GetString's serialisation of the parsed template.
                templateXml = xmlText;
                templateDocument.LoadXml(xmlText);
                templateXml = Utils.GetString(templateDocument, false);

                //load the sample data file
                theXmlNode = theDocument.SelectSingleNode("//xsf:property[@name='fileType' and @value='sampleData']", theXmlNamespaceManager);
                if (theXmlNode != null)
                {
                    if (theXmlNode.ParentNode != null && theXmlNode.ParentNode.ParentNode != null && theXmlNode.ParentNode.ParentNode.Attributes !=null && theXmlNode.ParentNode.ParentNode.Attributes["name"] !=null)
                    {
                        sampleDataFile = theXmlNode.ParentNode.ParentNode.Attributes["name"].Value;
                    }
                }

                theXmlNode = theDocument.SelectSingleNode("//xsf:documentVersionUpgrade/xsf:useTransform", theXmlNamespaceManager);
                // An empty string means the manifest declares no upgrade transform.
                upgradeFile = theXmlNode == null ? "" : theXmlNode.Attributes["transform"].Value;

                theXmlNode = theDocument.SelectSingleNode("//xsf:views", theXmlNamespaceManager);
                // The views element and its default attribute are required; the default name is
                // handed to FormViewCollection.
                defaultViewName = theXmlNode.Attributes["default"].Value;
                viewFiles = new FormViewCollection(defaultViewName, theSolutionModel);
                foreach (XmlNode node in theXmlNode.ChildNodes)
                {
                    // Only element children become views, since preserved whitespace also appears
                    // as child nodes.
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        var name = node.Attributes["name"].Value;
                        XmlNode n1 = node.SelectSingleNode("xsf:mainpane/@transform", theXmlNamespaceManager);
                        string viewPath = CombineInsideFolder(tmpDir, n1.Value);
                        // The stylesheet path replaces the transform's extension, e.g.
                        // ".../view1.xsl" becomes ".../view1.css".
                        var cssFile = viewPath.Substring(0, viewPath.LastIndexOf(".")) + ".css";
                        var displayName = node.Attributes["caption"].Value;
                        viewFiles.AddView(new FormView(viewPath, name, cssFile, displayName));
                    }
                }

                theNodeList = null;
                // Arguments are passed by value, so GetJavaScript's reassignment of theNodeList
                // and theXmlNode leaves these locals unchanged.
                GetJavaScript(theNodeList, theDocument, theXmlNode, theXmlNamespaceManager);

                //Calculate the repeating sections
                List<string> theRepeatingSections = new List<string>();
                // Must precede the script builders: besides the repeating sections it sets
                // myPrefix and topLevelElement, which the calculation regex and ReplaceGetDOM use.
                CalculateRepeatingSections(theRepeatingSections, theNodeList, templateDocument);

                string theCalculatedJavascript = "";

                // create calculation fields
                theNodeList = theDocument.SelectNodes("/xsf:xDocumentClass/xsf:calculations/xsf:calculatedField", theXmlNamespaceManager);
                if (theNodeList != null)
                {
                    if (theNodeList.Count > 0)
                    {
                        GetCalculatedJavaScript(theNodeList, theRepeatingSections, theCalculatedJavascript);
                        theCalculatedJavascript = this.calculatedJavascript;
                    }
                }

                string theActionJavascript = "";

                theNodeList = theDocument.SelectNodes("/xsf:xDocumentClass/xsf:domEventHandlers/xsf:domEventHandler", theXmlNamespaceManager);
                if (theNodeList != null)
                {
                    if (theNodeList.Count > 0)
                    {
                        CreateJSActions(theNodeList, theDocument, theXmlNamespaceManager, theActionJavascript);
                        // As with calculations, the rules array is taken from the field the
                        // builder wrote.
                        theActionJavascript = this.actionJavascript;
                    }
                }

                theNodeList = theDocument.SelectNodes("//xsf:customValidation/xsf:errorCondition/@expression", theXmlNamespaceManager);
                if (theNodeList != null)
                {
                    foreach (XmlNode curNode in theNodeList)
                    {
                        // Drops the colon that ends a quoted time value, e.g. ":30:\"" becomes
                        // ":30\"". The edit is made in the document, so the builder below sees the
                        // changed expressions and the save at the end keeps them.
                        curNode.Value = Regex.Replace(curNode.Value, "(?<min>:\\d{2}):\"", "${min}\"");
                    }
                }

                string theCustomValidationsJavascript = "";

                theNodeList = theDocument.SelectNodes("//xsf:customValidation/xsf:errorCondition", theXmlNamespaceManager);

                if (theNodeList != null)
                {
                    // There is no count check here, so an empty node list still produces an empty
                    // SVFormCustomValidations array.
                    CreateCustomValidationActions(theNodeList, theXmlNamespaceManager, theCustomValidationsJavascript);
                    theCustomValidationsJavascript = this.customValidationsJavascript;
                }


                //create field to node mappings
                fields = new Hashtable();
                theNodeList = theDocument.SelectNodes("//xsf:fields/xsf:field", theXmlNamespaceManager);
                if (theNodeList != null)
                {
                    foreach (XmlNode node in theNodeList)
                    {
                        // Maps each field name to its node path; a repeated name keeps the last
                        // node.
                        fields[node.Attributes["name"].Value] = node.Attributes["node"].Value;
                    }
                }

                //We have to save these so the intermediateProxy has access to it on initialization
                repeatingSections = new ArrayList(theRepeatingSections);
                this.calculatedJavascript = theCalculatedJavascript;
                this.actionJavascript = theActionJavascript;
                this.customValidationsJavascript = theCustomValidationsJavascript;

                // GetEncryptedFields returns null when the manifest lists no encrypted fields, so
                // the block below is skipped.
                encryptFields = GetEncryptedFields(theDocument, theXmlNamespaceManager);

                if (encryptFields != null && encryptFields.Count > 0)
                {
                    var templateNamespaceManager = Utils.LoadXmlNamespace(templateDocument);
                    // Each key is used as an XPath into the template; a key that finds a node with
                    // non-empty text records that text as the field's default, and other keys
                    // record nothing.
                    foreach (string key in encryptFields.GetAllFields().Keys)
                    {
                        var node = templateDocument.SelectSingleNode(key, templateNamespaceManager);
                        if (node != null && !string.IsNullOrEmpty(node.InnerText))
                        {
                            encryptFields.AddDefaultValueField(key, node.InnerText);
                        }
                    }
                }

                // Writes the modified manifest back over the file it was loaded from.
                theDocument.Save(manifestPath);
            }
            catch (Exception)
            {
                throw;
            }
            return theDocument;
        }

        /// <summary>
        /// Gets the JavaScript.
        /// </summary>
        /// <param name="theNodeList">The the node list.</param>
        /// <param name="theDocument">The the document.</param>
        /// <param name="theXmlNode">The the XML node.</param>
        /// <param name="theXmlNamespaceManager">The the XML namespace manager.</param>
        private void GetJavaScript(XmlNodeList theNodeList, XmlDocument theDocument, XmlNode theXmlNode,
            XmlNamespaceManager theXmlNamespaceManager)
        {
            //look for any embedded JavaScript files
            theXmlNode = theDocument.SelectSingleNode("//xsf:scripts", theXmlNamespaceManager);
            if (theXmlNode != null)
            {
                theNodeList = theXmlNode.SelectNodes("xsf:script", theXmlNamespaceManager);
                if (theNodeList != null)
                {
                    for (int i = 0; i < theNodeList.Count; i++)
                    {
                        XmlNode curNode = theNodeList[i];
                        if (curNode.Attributes["src"] != null)
                        {
                            string theFilter = curNode.Attributes["src"].Value;
                            string theTextFile = Utils.ReadFile(CombineInsideFolder(tmpDir, theFilter));

                            //scan for ZenteVex javascript which would indicate that this file was edited by us
                            string beginComment = "==ZenteVexBeginScript==";
                            // The begin marker is searched without a comment prefix, so it is
                            // found whether or not it is preceded by "//".
                            int theIndex = theTextFile.IndexOf(beginComment);

                            string endComment = "//==ZenteVexEndScript==";
                            // The "//" form is tried first so the comment slashes before the end
                            // marker are excluded from the extracted text; the bare marker is the
                            // fallback.
                            int endIndex = theTextFile.IndexOf(endComment);

                            if (endIndex.Equals(-1))
                            {
                                endComment = "==ZenteVexEndScript==";
                                endIndex = theTextFile.IndexOf(endComment);
                            }

                            if (theIndex != -1)
                            {
                                //ready javascript text file between the comment boundaries
                                if (!(endIndex == -1))
                                {
                                    // Example: for
                                    // "a==ZenteVexBeginScript==XYZ//==ZenteVexEndScript==",
                                    // theIndex is 1 and the 23-character begin marker ends at 24,
                                    // while endIndex is 27, so the length is 27-1-23=3 and "XYZ"
                                    // is extracted. The end marker must come after the begin
                                    // marker.
                                    int theTextEndLength = endIndex - theIndex - beginComment.Length;
                                    string theJavascript = theTextFile.Substring(theIndex + beginComment.Length, theTextEndLength);
                                    Utils.WriteFile(Path.Combine(tmpDir, SVCUSTOMFORM_FILENAME), theJavascript);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the repeating sections.
        /// </summary>
        /// <param name="theRepeatingSections">The repeating sections.</param>
        /// <param name="theNodeList">The the node list.</param>
        /// <param name="theTemplateDocument">The template document.</param>
        private void CalculateRepeatingSections(List<string> theRepeatingSections, XmlNodeList theNodeList,
            XmlDocument theTemplateDocument)
        {

            XmlDocument theSchemaDocument = new XmlDocument();
            theSchemaDocument.LoadXml(Utils.ReadFile(CombineInsideFolder(tmpDir, schemaFile)));

            // Takes the node after the first child as the schema root, i.e. it expects one leading
            // node such as the XML declaration; e.g. "xsd:schema" gives the prefix "xsd".
            XmlNode theFirstElement = theSchemaDocument.FirstChild.NextSibling;
            string thePrefix = "";
            int theColonIndex = theFirstElement.Name.IndexOf(":");

            if (theColonIndex != -1)
            {
                thePrefix = theFirstElement.Name.Substring(0, theColonIndex);
            }
            XmlNamespaceManager theXmlNamespaceExp1 = Utils.LoadXmlNamespace(theSchemaDocument);

            //select the repeating sections
            theNodeList = theSchemaDocument.SelectNodes("//" + thePrefix + ":element[@maxOccurs='unbounded']", theXmlNamespaceExp1);

            if (theNodeList.Count > 0)
            {
                XmlNamespaceManager theXmlNamespaceExp2 = Utils.LoadXmlNamespace(theTemplateDocument);

                //seach the sample data file for each repeating sections
                foreach (XmlNode theSchemaElement in theNodeList)
                {

                    string theName = theSchemaElement.Attributes["ref"].Value;
                    string thePath = "/" + theName;


                    XmlNode theNode = null;

                    string nodeName = Utils.locateParentElementNodeName(theSchemaElement);
                    // Finds the template node under the schema element's parent name that has a
                    // my:Repeating_Content child; its parent is where the path walk starts.
                    theNode = theTemplateDocument.SelectSingleNode("//" + nodeName + "/my:Repeating_Content", theXmlNamespaceExp2); //We are getting this first node from some other xpath, sometime it creates the problem

                    theNode = theNode?.ParentNode;
                    if (theNode != null)
                    {
                        // Example: a match at /my:myFields/my:Group/my:Repeating_Content with ref
                        // "my:Row" starts from my:Group, giving "/my:Group/my:Row", and the loop
                        // below prefixes "/my:myFields".
                        thePath = "/" + theNode.Name + thePath;
                    }

                    // A section with no matching template node is left out of the list.
                    if (theNode != null)
                    {
                        theNode = theNode.ParentNode;
                        // Climbs until the document node, prefixing each ancestor's qualified
                        // name.
                        while (theNode != null && !(theNode.NodeType == XmlNodeType.Document))
                        {
                            thePath = "/" + theNode.Name + thePath;
                            theNode = theNode.ParentNode;
                        }
                        theRepeatingSections.Add(thePath);
                    }
                }
                theRepeatingSections.Sort();
            }

            // Uses the sample data file to determine the prefix and the top level element
            string theSampleDataContents = Utils.ReadFile(CombineInsideFolder(tmpDir, sampleDataFile));

            // Reads the first tag of the sample data; e.g. "<my:myFields xmlns:my=...>" has '<' at
            // 0 and ':' at 3, giving myPrefix "my", and the first space or '>' after that ends
            // topLevelElement "myFields". If either character is missing, both fields keep their
            // earlier values.
            theColonIndex = theSampleDataContents.IndexOf("<");
            if (theColonIndex != -1)
            {
                int theNamespaceIndex = theSampleDataContents.IndexOf(":");
                if (theNamespaceIndex != -1)
                {
                    myPrefix = theSampleDataContents.Substring(theColonIndex + 1, theNamespaceIndex - theColonIndex - 1);
                    theColonIndex = theSampleDataContents.IndexOfAny(new char[] { ' ', '>' }, theNamespaceIndex);
                    if (theColonIndex != -1)
                    {
                        topLevelElement = theSampleDataContents.Substring(theNamespaceIndex + 1, theColonIndex - theNamespaceIndex - 1);
                    }


                }
            }
        }

        /// <summary>
        /// Gets the calculated java script.
        /// </summary>
        /// <param name="theNodeList">The the node list.</param>
        /// <param name="theRepeatingSections">The repeating sections.</param>
        /// <param name="theCalculatedJavascript">The calculated javascript.</param>
        private void GetCalculatedJavaScript(XmlNodeList theNodeList, List<string> theRepeatingSections, string theCalculatedJavascript)
        {
            StringWriter stringWriter = new StringWriter();
            stringWriter.WriteLine("var SVFormInternalCalculations =");
            stringWriter.WriteLine("[");
            ArrayList theList = new ArrayList();

            for (int i = 0; i < theNodeList.Count; i++)
            {
                XmlNode curNode = theNodeList[i];
                if (curNode.Attributes["target"] != null && curNode.Attributes["expression"] != null)
                {
                    string target = curNode.Attributes["target"].Value;
                    string shortTarget = target;
                    string expression = curNode.Attributes["expression"].Value;
                    string refreshAttr = "onChange";
                    // The refresh attribute defaults to "onChange" when absent.
                    if (curNode.Attributes["refresh"] != null)
                    {
                        refreshAttr = curNode.Attributes["refresh"].Value;
                    }

                    int lastIndex = shortTarget.LastIndexOf("/");
                    if (lastIndex != -1)
                    {
                        // The short target is the last step of the path, e.g.
                        // "/my:myFields/my:Total" gives "my:Total", which is the form that
                        // references in other expressions are matched against.
                        shortTarget = shortTarget.Substring(lastIndex + 1);
                    }


                    string theSearchString = expression;
                    // Collects prefixed names referenced by the expression; a name followed by '/'
                    // is a path step and is skipped. The pattern needs one character after the
                    // name, so a name ending the expression is not collected.
                    Match theMatch = Regex.Match(theSearchString, "(" + myPrefix + ":[\\w_\\-]+)[^\\w_\\-/]");
                    ArrayList theQuotedResults = new ArrayList();


                    while (theMatch.Success)
                    {
                        theQuotedResults.Add(theMatch.Groups[1].Value);
                        theMatch = theMatch.NextMatch();
                    }
                    // Entry layout: short target, full target, expression, referenced names,
                    // refresh mode.
                    theList.Add(new object[] { shortTarget, target, expression, theQuotedResults, refreshAttr });
                }
            }

            // hash table to check for circular dependencies
            Hashtable theCircularTable = new Hashtable();
            // For entry i, the first later entry whose short target it references is moved in
            // front of i, and i is checked again; i advances only when it depends on nothing
            // later, so dependencies end up first.
            for (int i = 0; i < theList.Count; )
            {
                bool theChangeMade = false;
                object[] theObjectArray = (object[])theList[i];
                ArrayList theSearchList = (ArrayList)theObjectArray[3];

                for (int j = 0, len = theSearchList.Count; j < len; j++)
                {
                    string theSearchStringShort = (string)theSearchList[j];
                    for (int k = i + 1; k < theList.Count; k++)
                    {
                        object[] theObjectArrayK = (object[])theList[k];
                        if (theSearchStringShort == (string)theObjectArrayK[0])
                        {
                            theList.RemoveAt(k);
                            theList.Insert(i, theObjectArrayK);
                            theChangeMade = true;
                            break;
                        }
                    }
                    if (theChangeMade)
                    {
                        break;
                    }
                }

                if (!theChangeMade)
                {
                    i++;
                }
                else
                {
                    // Fingerprints the current order of short targets plus i; reaching the same
                    // arrangement at the same i twice means the moves are cycling. Example: A
                    // references B and B references A, so [A,B] becomes [B,A], then [A,B], then
                    // [B,A] again at i=0, and the repeated hash throws.
                    StringWriter theStringWriter = new StringWriter();
                    for (int j = 0, len = theList.Count; j < len; j++)
                    {
                        object[] theEntry = (object[])theList[j];
                        theStringWriter.Write((string)theEntry[0]);
                    }
                    theStringWriter.Write(i);
                    theStringWriter.Close();

                    byte[] theKey = Encoding.UTF8.GetBytes(theStringWriter.ToString());
                    MD5 theHashFunction = new MD5CryptoServiceProvider();

                    byte[] theHash = theHashFunction.ComputeHash(theKey);

                    string theHashString = Convert.ToBase64String(theHash);


                    if (theCircularTable[theHashString] != null)
                    {

                        throw new Exception("Circular calculation dependency detected.  This form cannot be rendered.");
                    }
                    theCircularTable[theHashString] = 1;

                }
            }

            for (int i = 0, len = theList.Count; i < len; i++)
            {
                object[] theObjectArray = (object[])theList[i];
                string target = (string)theObjectArray[1];
                string expression = (string)theObjectArray[2];
                string theRefreshAttr = (string)theObjectArray[4];
                // Matches xdXDocument:GetDOM with a single- or double-quoted name; ReplaceGetDOM
                // turns it into a DataConnection path under the top-level element.
                string getDOM = "xdXDocument:GetDOM\\([" + Regex.Escape("'\"") + "]([^" + Regex.Escape("'\"") + "]+)[" + Regex.Escape("'\"") + "]\\)";
                expression = Regex.Replace(expression, getDOM, new MatchEvaluator(ReplaceGetDOM));
                expression = expression.Replace("xdXDocument:get-DOM()", "");
                // Both the Today and Now date functions are mapped to the same SVDateToday() call.
                expression = expression.Replace("xdDate:Today()", "SVDateToday()");
                expression = expression.Replace("xdDate:Now()", "SVDateToday()");
                string processedFormulaField = ProcessCalculatedField(target, expression);


                string theParentRepeatingSection = "";
                // Picks the longest repeating-section path that the target starts with; e.g. with
                // "/my:a/my:b" and "/my:a/my:b/my:c", the target "/my:a/my:b/my:c/my:x" takes the
                // second. It stays empty when no section contains the target.
                for (int j = 0; j < theRepeatingSections.Count; j++)
                {
                    string theSection = theRepeatingSections[j];
                    if (target.IndexOf(theSection) == 0 && theSection.Length > theParentRepeatingSection.Length)
                    {
                        theParentRepeatingSection = theRepeatingSections[j];
                    }
                }
                stringWriter.Write("\t{repeating:\"" + Utils.ScriptEncode(theParentRepeatingSection) + "\", " + "xpath:\"" + Utils.ScriptEncode(target) + "\", " + "f:\"" + processedFormulaField + "\", refresh:\"" + Utils.ScriptEncode(theRefreshAttr) + "\"}");
                if (i < theNodeList.Count - 1)
                {
                    stringWriter.WriteLine(",");
                }
                else
                {
                    stringWriter.WriteLine("");
                }
            }

            stringWriter.WriteLine("];");
            stringWriter.Close();
            this.calculatedJavascript = stringWriter.ToString();
        }

        /// <summary>
        /// Creates the java script actions.
        /// </summary>
        /// <param name="theNodeList">The the node list.</param>
        /// <param name="theDocument">The the document.</param>
        /// <param name="theNamespaceManager">The the namespace manager.</param>
        /// <param name="theActionJavascript">The action javascript.</param>
        private void CreateJSActions(XmlNodeList theNodeList, XmlDocument theDocument,
            XmlNamespaceManager theNamespaceManager, string theActionJavascript)
        {
            // Build JavaScript array that function srules will fire from
            bool theFirstFunction = false;

            StringWriter theStringWriter = new StringWriter();
            theStringWriter.WriteLine("var SVFormInternalRules = [");
            for (int i = 0; i < theNodeList.Count; i++)
            {
                XmlNode theDomEventHandlerNode = theNodeList[i];

                string theMatch = theDomEventHandlerNode.Attributes["match"].Value;

                XmlNodeList theXmlNodeTemp = theDomEventHandlerNode.SelectNodes("xsf:ruleSetAction", theNamespaceManager);
                for (int j = 0; j < theXmlNodeTemp.Count; j++)
                {
                    XmlNode theRuleSetAction = theXmlNodeTemp[j];
                    string theRuleSetName = theRuleSetAction.Attributes["ruleSet"].Value;

                    // A ruleSetAction naming a ruleSet that is not in the manifest adds nothing.
                    XmlNode theXmlNode = theDocument.SelectSingleNode("//xsf:ruleSets/xsf:ruleSet[@name='" + theRuleSetName + "']", theNamespaceManager);
                    if (theXmlNode != null)
                    {
                        XmlNodeList theRuleList = theXmlNode.SelectNodes("xsf:rule", theNamespaceManager);
                        foreach (XmlNode theRule in theRuleList)
                        {
                            // A rule counts as enabled when isEnabled is absent or exactly "yes".
                            if (theRule.Attributes["isEnabled"] == null || theRule.Attributes["isEnabled"].Value == "yes")
                            {
                                string theCondition = "";
                                if (theRule.Attributes["condition"] != null)
                                {
                                    theCondition = theRule.Attributes["condition"].Value;

                                    // Handles conditions that quote the GetDOM name with the
                                    // "&quot;" entity text as well as with single quotes.
                                    string getDOM = "xdXDocument:GetDOM\\(&quot;([^&]+)&quot;\\)";
                                    theCondition = Regex.Replace(theCondition, getDOM, new MatchEvaluator(ReplaceGetDOM));

                                    getDOM = "xdXDocument:GetDOM\\('([^']+)'\\)";
                                    theCondition = Regex.Replace(theCondition, getDOM, new MatchEvaluator(ReplaceGetDOM));


                                    string xdMatchFunction = "xdUtil:Match\\(";
                                    if (Regex.IsMatch(theCondition, xdMatchFunction))
                                    {
                                        theCondition = Regex.Replace(theCondition, xdMatchFunction, new MatchEvaluator(ReplaceXDUtilMatch));
                                    }

                                    string theNotFunction = "not\\(";
                                    if (Regex.IsMatch(theCondition, theNotFunction))
                                    {
                                        theCondition = Regex.Replace(theCondition, theNotFunction, new MatchEvaluator(ReplaceNot));
                                    }

                                    // string(true()) and string(false()) are rewritten before the
                                    // general string(...) pattern, which would otherwise match
                                    // them first.
                                    String trueStringFunction = "string\\(true\\(\\)\\)";
                                    if (Regex.IsMatch(theCondition, trueStringFunction))
                                    {
                                            theCondition = Regex.Replace(theCondition, trueStringFunction, new MatchEvaluator(ReplaceTrueString));
                                    }

                                    String falseStringFunction = "string\\(false\\(\\)\\)";
                                    if (Regex.IsMatch(theCondition, falseStringFunction))
                                    {
                                            theCondition = Regex.Replace(theCondition, falseStringFunction, new MatchEvaluator(ReplaceFalseString));
                                    }

                                    String stringFunction = "string\\(([^)]+)\\)";
                                    if (Regex.IsMatch(theCondition, stringFunction))
                                    {
                                            theCondition = Regex.Replace(theCondition, stringFunction, new MatchEvaluator(ReplaceString));
                                    }
                                }

                                XmlNodeList theXmlNodeList = theRule.SelectNodes("xsf:assignmentAction", theNamespaceManager);
                                if (theXmlNodeList != null)
                                {
                                    foreach (XmlNode theAssignmentAction in theXmlNodeList)
                                    {
                                        string theTarget = theAssignmentAction.Attributes["targetField"].Value;
                                        string theExpression = theAssignmentAction.Attributes["expression"].Value;

                                        string getDOM = "xdXDocument:GetDOM\\(&quot;([^&]+)&quot;\\)";
                                        theExpression = Regex.Replace(theExpression, getDOM, new MatchEvaluator(ReplaceGetDOM));
                                        getDOM = "xdXDocument:GetDOM\\([" + Regex.Escape("'\"") + "]([^" + Regex.Escape("'\"") + "]+)[" + Regex.Escape("'\"") + "]\\)";
                                        theExpression = Regex.Replace(theExpression, getDOM, new MatchEvaluator(ReplaceGetDOM));

                                        // The handler's match path is passed as the context. Here
                                        // the get-DOM and date replacements run after
                                        // ProcessCalculatedField, whereas in
                                        // GetCalculatedJavaScript the date replacements run before
                                        // it.
                                        theExpression = ProcessCalculatedField(theMatch, theExpression);

                                        theExpression = theExpression.Replace("xdXDocument:get-DOM()", "");
                                        theExpression = theExpression.Replace("xdDate:Today()", "SVDateToday()");
                                        theExpression = theExpression.Replace("xdDate:Now()", "SVDateToday()");


                                        if (theFirstFunction)
                                        {
                                            theStringWriter.WriteLine(",");
                                        }

                                        theStringWriter.Write("{ match:\"" + Utils.ScriptEncode(theMatch) + "\", " +
                                            "target:\"" + Utils.ScriptEncode(theTarget) + "\", " +
                                            "f:\"" + theExpression + "\", " +
                                            "condition: \"" + Utils.ScriptEncode(theCondition) + "\" }");
                                        theFirstFunction = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Ends the line of the last entry, or leaves an empty array when no entry was written.
            theStringWriter.WriteLine("");
            theStringWriter.WriteLine("];");
            theStringWriter.Close();
            this.actionJavascript = theStringWriter.ToString();
        }

        /// <summary>
        /// Creates the custom validation actions.
        /// </summary>
        /// <param name="validationNodeList">The the node list.</param>
        /// <param name="theNamespaceManager">The the namespace manager.</param>
        /// <param name="theCustomValidationsJavascript">The custom validations javascript.</param>
        private void CreateCustomValidationActions(XmlNodeList validationNodeList,
            XmlNamespaceManager theNamespaceManager, string theCustomValidationsJavascript)
        {
            // Build JavaScript array that function srules will fire from
            bool theFirstFunction = false;
            StringWriter theStringWriter = new StringWriter();
            theStringWriter.WriteLine("var SVFormCustomValidations = [");
            foreach (XmlNode validationNode in validationNodeList)
            {
                string theMatch = validationNode.Attributes["match"].Value;
                string theContext = validationNode.Attributes["expressionContext"].Value;
                string theExpression = validationNode.Attributes["expression"].Value;
                string theShortMessage = "";
                string theErrorMessage = "";
                XmlNode errorNode = validationNode.SelectSingleNode("xsf:errorMessage", theNamespaceManager);
                if (errorNode != null)
                {
                    theShortMessage = errorNode.Attributes["shortMessage"].Value;
                    theErrorMessage = errorNode.InnerText;
                }

                // make sure our CalcFields are functional within
                string getDOM = "xdXDocument:GetDOM\\(&quot;([^&]+)&quot;\\)";
                theExpression = Regex.Replace(theExpression, getDOM, new MatchEvaluator(ReplaceGetDOM));
                getDOM = "xdXDocument:GetDOM\\([" + Regex.Escape("'\"") + "]([^" + Regex.Escape("'\"") + "]+)[" + Regex.Escape("'\"") + "]\\)";
                theExpression = Regex.Replace(theExpression, getDOM, new MatchEvaluator(ReplaceGetDOM));

                // The expression gets the same GetDOM rewriting as the rules, with the condition's
                // match path as context, but no date function replacement.
                theExpression = ProcessCalculatedField(theMatch, theExpression);
                theExpression = theExpression.Replace("xdXDocument:get-DOM()", "");

                if (theFirstFunction)
                {
                    theStringWriter.WriteLine(",");
                }
                theStringWriter.Write("{ match:\"" + Utils.ScriptEncode(theMatch) + "\", " +
                                      "expressionContext:\"" + Utils.ScriptEncode(theContext) + "\", " +
                                      "f:\"" + theExpression + "\", " +
                                      "shortMessage: \"" + Utils.ScriptEncode(theShortMessage) + "\", " +
                                      "message: \"" + Utils.ScriptEncode(theErrorMessage) + "\" }");
                theFirstFunction = true;
            }
            // Unlike the rules array, no line break is written before the closing "];", so it
            // follows the last entry directly.
            theStringWriter.WriteLine("];");
            theStringWriter.Close();
            this.customValidationsJavascript = theStringWriter.ToString();
        }

        /// <summary>
        /// Gets the encrypted fields.
        /// </summary>
        /// <param name="theDocument">The the document.</param>
        /// <param name="theNamespaceManager">The the namespace manager.</param>
        /// <returns>EncryptedField.</returns>
        private EncryptedField GetEncryptedFields(XmlDocument theDocument, XmlNamespaceManager theNamespaceManager)
        {
            EncryptedField encryptedFields = null;
            if (theDocument != null)
            {
                XmlNodeList encryptFields = theDocument.SelectNodes("//xsf:encryptProperties/xsf:encryptFields/xsf:encryptField", theNamespaceManager);
                if (encryptFields != null && encryptFields.Count > 0)
                {
                    encryptedFields = new EncryptedField();
                    foreach (XmlNode node in encryptFields)
                    {
                        XmlAttribute binding = node.Attributes["binding"];
                        if (binding != null)
                        {
                            string strEncryptField = binding.Value;
                            XmlNodeList viewNames = node.SelectNodes("./xsf:viewNames/xsf:viewName", theNamespaceManager);
                            if (viewNames != null && viewNames.Count > 0)
                            {
                                foreach (XmlNode node1 in viewNames)
                                {
                                    var viewNames1 = node1.Attributes["name"];
                                    if (viewNames1 != null)
                                    {
                                        encryptedFields.AddField(strEncryptField, viewNames1.Value);
                                    }
                                }
                            }
                            else
                            {
                                encryptedFields.AddField(strEncryptField);
                            }
                        }
                    }
                }
            }
            return encryptedFields;
        }

        /// <summary>
        /// Process get dom as a lambda function.
        /// </summary>
        /// <param name="m">regex matches of the capture group</param>
        /// <returns>xpath representation of the original getdom.</returns>
        private string ReplaceGetDOM(Match m)
        {
            // Example: with myPrefix "my", topLevelElement "myFields" and captured name "Lookup",
            // the result is "/my:myFields/xd:DataConnection[@Name='Lookup']". Both fields must
            // already be set by CalculateRepeatingSections.
            string path = m.Groups[1].ToString();
            return "/" + myPrefix + ":" + topLevelElement + "/xd:DataConnection[@Name='" + path + "']";
        }

        /// <summary>
        /// Combines a package-relative file name with the package folder, requiring the result to stay inside that folder.
        /// </summary>
        private static string CombineInsideFolder(string baseDir, string relativePath)
        {
            // A null or empty base folder resolves against the current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            string rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            // Fully resolving both paths makes "..", "." and absolute relative paths count; e.g.
            // base "/tmp/pkg" with "../x.xml" resolves to "/tmp/x.xml", which lacks the
            // "/tmp/pkg/" prefix and throws. A relative path naming the folder itself also throws,
            // because the separator is required.
            string full = Path.GetFullPath(Path.Combine(root, relativePath));
            if (!full.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The file '" + relativePath + "' is outside the form package folder.");
            }
            // Returns the plain combination rather than the resolved full path, so a relative base
            // folder yields a relative result.
            return Path.Combine(baseDir ?? string.Empty, relativePath);
        }
        #endregion
        #endregion
    }
}
