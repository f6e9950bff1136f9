/*
 * These methods rewrite a form view's XML in place and build JavaScript snippets for the client.
 * Two lookup methods find `object` elements by a fixed classid and replace each one with a link
 * and an image that call a client function. They also store each control's `param` values in a
 * Hashtable keyed by its `xd:binding`. The other three methods turn lists of control Hashtables
 * into JavaScript array or object literals. Every method overwrites its own instance fields
 * (`webServiceLookupControls`, `objTalberenF4Help`, `fieldChangePoolJavascript`,
 * `attachmentValidationJavascript`, `formValidationJavascript`, `strTalberenF4HelpJavascript`), so
 * a repeated call keeps only the latest result. Text placed inside single-quoted script strings
 * goes through `Utils.ScriptEncode`.
 */
using System;
using System.Xml;
using System.Collections;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using MelriTro.SharedInfra;
using MelriTro.DAL;
using MelriTro.QMS;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Services;
using MelriTro.Shared;
using System.Linq;
using System.IO;
using System.IO.Compression;
using MelriTro.Logging;

namespace MelriTro.WF.Services
{
    internal partial class FormPackageing : MelriTro.SharedInfra.IServices.IFormPackageing
    {
        /// <summary>
        /// Replaces each lookup object control with a clickable link that calls TalberenLookup, and
        /// keeps each control's params keyed by binding for later use. The table is rebuilt on
        /// every call.
        /// </summary>
        private void ProcessTalberenWebServiceLookupControls(XmlDocument theXmlDocument, XmlNamespaceManager theManager,
            FormView theFormView, string theXmlPrefix, XmlDocument theManifest)
        {
            // The table is assigned before the search, so a call that finds no controls still
            // leaves an empty table, and a second call discards the first call's entries.
            webServiceLookupControls = new Hashtable();

            // XPath string equality is case-sensitive, so an `object` whose classid differs only
            // in letter case is not selected.
            XmlNodeList oXWFLookupControls = theXmlDocument.SelectNodes(
                "//object" +
                "[@classid='clsid:ea824fcb-a971-463e-8436-5566ce4a00b1']",
                theManager);

            if (oXWFLookupControls != null)
            {
                FileInfo fiSV = new FileInfo(theFormView.Filename);
                string sPackageName = fiSV.Directory.ToString();
                string sPackageID = null;
                // The loop walks back over four backslashes in the directory path and keeps
                // everything after the fourth, which is the last four folder names with their
                // separators. For example, C:\Root\Forms\P1\v2\Views gives Forms\P1\v2\Views. With
                // fewer backslashes, `sPackageID` stays null.
                int nFound = sPackageName.LastIndexOf("\\");
                if (nFound != -1)
                {
                    nFound = sPackageName.LastIndexOf("\\", nFound - 1);
                    if (nFound != -1)
                    {
                        nFound = sPackageName.LastIndexOf("\\", nFound - 1);
                        if (nFound != -1)
                        {
                            nFound = sPackageName.LastIndexOf("\\", nFound - 1);
                            if (nFound != -1)
                            {
                                sPackageID = sPackageName.Substring(nFound + 1);
                            }
                        }
                    }
                }

                //	Now we loop through everything and get it.
                foreach (XmlNode theNode in oXWFLookupControls)
                {
                    // A missing or empty binding aborts the whole call. Controls handled earlier
                    // in the loop have already been replaced in the document by then.
                    if (theNode.Attributes["xd:binding"] == null || string.IsNullOrEmpty(theNode.Attributes["xd:binding"].Value))
                    {
                        throw new Exception(string.Format("The {0} control in the form does not have the expected format.  It is missing an 'xd:binding' attribute.", "SAP Field Lookup"));
                    }
                    string sBinding = theNode.Attributes["xd:binding"].Value;

                    Hashtable parameterTable = new Hashtable();

                    // Only these seven names are read, and any other `param` children are ignored.
                    // A name the control lacks leaves no key in `parameterTable`, so readers of
                    // `webServiceLookupControls` must allow for missing keys.
                    ArrayList parameterList = new ArrayList();
                    parameterList.Add("WebServiceName");
                    parameterList.Add("LOVFieldName");
                    parameterList.Add("FieldBinding");
                    parameterList.Add("WindowHeight");
                    parameterList.Add("WindowWidth");
                    parameterList.Add("PageSize");
                    parameterList.Add("LookupType");
                    foreach (string parameterName in parameterList)
                    {
                        // The match is on the exact, case-sensitive value of the NAME attribute.
                        // If several `param` elements share a name, `SelectSingleNode` takes the
                        // first.
                        XmlNode paramNode = theNode.SelectSingleNode("param[@NAME='" + parameterName + "']", theManager);
                        if (paramNode != null)
                        {
                            string parameterValue = paramNode.Attributes["VALUE"].Value;
                            if (parameterValue != null)
                            {
                                parameterTable.Add(parameterName, parameterValue);
                            }
                            else
                            {
                                // This branch stores an empty string so the key still exists. The
                                // F4 method below has no such branch.
                                parameterTable.Add(parameterName, String.Empty);
                            }
                        }
                    }

                    // The raw binding is wrapped in braces and followed by /@SVFormElementId.
                    // Unlike the other call arguments, it does not pass through `ScriptEncode`.
                    string aParimeter = "{" + sBinding + "/@SVFormElementId}";

                    string methodName = "TalberenLookup";
                    string methodCaption = "Talberen Workflow";
                    string width = "640";
                    string height = "480";
                    int nSize;

                    // WindowHeight and WindowWidth are read without a presence check. The indexer
                    // returns null for a key the control lacks, which converts to an empty string.
                    string buf = Convert.ToString(parameterTable["WindowHeight"]);
                    // Surrounding spaces are trimmed before parsing, so " 800 " sets height to
                    // 800. A value of 0 or text that isn't a number keeps the 480 default.
                    if (int.TryParse(buf.Trim(), out nSize) && nSize != 0)
                    {
                        height = nSize.ToString();
                    }

                    buf = Convert.ToString(parameterTable["WindowWidth"]);
                    if (int.TryParse(buf.Trim(), out nSize) && nSize != 0)
                    {
                        width = nSize.ToString();
                    }

                    // This piece closes the quote opened after the view name and then appends
                    // caption, width and height. With the defaults the call ends in "...',
                    // 'Talberen Workflow',640, 480)".
                    string aCaption = "','" + Utils.ScriptEncode(methodCaption) + "'," + width + ", " + height;

                    // Trace with binding my:Vendor, package ID P and view View1:
                    // TalberenLookup('my:Vendor', 'P', 'View1',
                    // '{my:Vendor/@SVFormElementId}','Talberen Workflow',640, 480).
                    string javascript = methodName + "('" + Utils.ScriptEncode(sBinding) + "', '" + Utils.ScriptEncode(sPackageID) + "', '" + Utils.ScriptEncode(theFormView.Viewname) + "', '" + aParimeter + aCaption + ")";

                    // The anchor carries `SVType`=SVLookup, the script call in `href`, and the
                    // mouse-down and focus handlers. Its id is a fresh GUID, so output differs on
                    // every run even for the same input.
                    XmlNode newelm = theXmlDocument.CreateElement("a");
                    XmlAttribute newatt = theXmlDocument.CreateAttribute("SVType");
                    newatt.Value = "SVLookup";
                    newelm.Attributes.Append(newatt);
                    newatt = theXmlDocument.CreateAttribute("href");
                    newatt.Value = "javascript:" + javascript + ";";
                    newelm.Attributes.Append(newatt);
                    newatt = theXmlDocument.CreateAttribute("id");
                    newatt.Value = System.Guid.NewGuid().ToString();
                    newelm.Attributes.Append(newatt);
                    newatt = theXmlDocument.CreateAttribute("onmousedown");
                    newatt.Value = "javascript:SVFormInternalOnMouseDown(this)";
                    newelm.Attributes.Append(newatt);
                    newatt = theXmlDocument.CreateAttribute("onfocus");
                    newatt.Value = "javascript:SVFormInternalOnSetFocus(this)";
                    newelm.Attributes.Append(newatt);

                    // The link's only visible content is this borderless image.
                    XmlNode theChildNode = theXmlDocument.CreateElement("img");
                    XmlAttribute newatt2 = theXmlDocument.CreateAttribute("src");
                    newatt2.Value = "/_layouts/images/zentevex_lookup.png";
                    theChildNode.Attributes.Append(newatt2);
                    XmlAttribute newatt3 = theXmlDocument.CreateAttribute("border");
                    newatt3.Value = "0";
                    theChildNode.Attributes.Append(newatt3);
                    newelm.AppendChild(theChildNode);

                    // `ReplaceChild` puts the anchor at the object's own position inside its
                    // parent, so surrounding layout is kept.
                    theNode.ParentNode.ReplaceChild(newelm, theNode);
                    // `Hashtable.Add` throws `ArgumentException` on a duplicate key. Two lookup
                    // controls with the same binding therefore fail the call after the second one
                    // has already been swapped into the document.
                    webServiceLookupControls.Add(sBinding, parameterTable);
                }
            }
        }

        /// <summary>
        /// Builds the `SVFormInternalFieldChangePools` array with one `{ path, controlBinding }`
        /// entry per pool of each control. A control's "Pool" value, when present, must be a
        /// `string[]`, and controls with no pools add nothing.
        /// </summary>
        private void ProcessWorkflowParticipantControls(ArrayList theWorkflowParticipantControls)
        {
            StringWriter sw = new StringWriter();

            sw.WriteLine("var SVFormInternalFieldChangePools =");
            sw.WriteLine("[");

            // `firstOne` really means "an entry has been written". A comma goes before every entry
            // except the first.
            bool firstOne = false;
            foreach (Hashtable aControl in theWorkflowParticipantControls)
            {
                string pathBinding = (string)aControl["xd:binding"];
                if (aControl["Pool"] != null
                    && ((string[])aControl["Pool"]).Length > 0)
                {
                    string[] pools = (string[])aControl["Pool"];
                    for (int nPool = 0; nPool < pools.Length; nPool += 1)
                    {
                        string pool = pools[nPool];
                        // Only one leading "//" is removed. A pool "//my:A" is written as 'my:A',
                        // while "my:B" stays as it is.
                        if (pool.StartsWith("//"))
                        {
                            pool = pool.Substring(2);
                        }
                        if (firstOne)
                        {
                            sw.WriteLine(",");
                        }

                        sw.Write("\t{ path: '" + Utils.ScriptEncode(pool) + "', controlBinding: '" + Utils.ScriptEncode(pathBinding) + "' }");
                        firstOne = true;
                    }
                }
            }
            // With no pools at all, the result is still a declaration of an empty array.
            sw.WriteLine("");
            sw.WriteLine("];");

            sw.Close();

            // The array text replaces any earlier value of the field.
            fieldChangePoolJavascript = sw.ToString();


        }
        /// <summary>
        /// Builds `SVFormInternalAttachmentValidations`, an object keyed by control binding whose
        /// values hold a minimum count, a maximum count and a message.
        /// </summary>
        private void ProcessAttachmentValidationJavascript(ArrayList theControls)
        {
            StringWriter sw = new StringWriter();

            // An empty list leaves the writer empty, so the field becomes an empty string and no
            // variable is declared. The pools array above, by contrast, is always declared.
            if (theControls.Count > 0)
            {

                sw.WriteLine("var SVFormInternalAttachmentValidations =");
                sw.WriteLine("{");

                bool firstOne = false;
                foreach (Hashtable aControl in theControls)
                {
                    if (firstOne)
                    {
                        sw.Write(",");
                    }
                    string aBinding = (string)aControl["xd:binding"];
                    string aMax = (string)aControl["Maximum"];
                    string aMin = (string)aControl["Minimum"];
                    string aMessage = (string)aControl["Message"];

                    int nMax;
                    int nMin;
                    // A missing or unparsable maximum becomes 2147483647 (`Int32.MaxValue`), which
                    // effectively means no upper limit. A valid value is re-emitted from the
                    // parsed number, so " 05 " becomes 5.
                    if (string.IsNullOrEmpty(aMax) || !int.TryParse(aMax.Trim(), out nMax))
                    {
                        aMax = Int32.MaxValue.ToString();
                    }
                    else
                    {
                        aMax = nMax.ToString();
                    }
                    // A missing or unparsable minimum becomes 0.
                    if (string.IsNullOrEmpty(aMin) || !int.TryParse(aMin.Trim(), out nMin))
                    {
                        aMin = "0";
                    }
                    else
                    {
                        aMin = nMin.ToString();
                    }
                    if (string.IsNullOrEmpty(aMessage))
                    {
                        aMessage = "You must enter the proper number of attachments.";
                    }

                    // Each binding becomes a quoted property name. Repeated bindings produce
                    // repeated keys in the literal, and in JavaScript the later one wins.
                    sw.WriteLine("");
                    sw.WriteLine("\'" + Utils.ScriptEncode(aBinding) + "\':");
                    // Example entry: 'my:Docs': { minimum: 1, maximum: 2147483647, message: 'You
                    // must enter the proper number of attachments.' }.
                    sw.Write("\t{ minimum: " + aMin + ", maximum: " + aMax + ", message: '" + Utils.ScriptEncode(aMessage) + "' }");
                    firstOne = true;
                }
                sw.WriteLine("");
                sw.WriteLine("};");
            }

            attachmentValidationJavascript = sw.ToString();
        }
        /// <summary>
        /// Builds one flat array of validation rules from every control. For each control it adds
        /// up to three regexp rules, then up to three comparison rules, then at most one plugin
        /// rule.
        /// </summary>
        private void ProcessFormValidationControls(ArrayList theControls)
        {
            StringWriter sw = new StringWriter();

            // Unlike the other snippets, this is an assignment with no var.
            sw.WriteLine("SVFormInternalFormValidationControls =");
            sw.WriteLine("[");

            bool firstOne = false;
            foreach (Hashtable aControl in theControls)
            {
                // Row n reads RegExpn, Fieldn and RegExpMessagen. The row is skipped unless all
                // three are non-empty.
                for (int nRow = 0; nRow < 3; nRow += 1)
                {
                    string regExp = (string)aControl["RegExp" + nRow.ToString()];
                    string field = (string)aControl["Field" + nRow.ToString()];
                    string regExpMessage = (string)aControl["RegExpMessage" + nRow.ToString()];

                    if ((!string.IsNullOrEmpty(regExp)) && (!string.IsNullOrEmpty(field)) && (!string.IsNullOrEmpty(regExpMessage)))
                    {
                        if (firstOne)
                        {
                            sw.Write(",");
                        }
                        sw.WriteLine("");
                        // The pattern is written unquoted and not script-encoded, so the stored
                        // value must already be a JavaScript regular-expression literal. Doubled
                        // braces are collapsed, so /^\d{{4}}$/ becomes /^\d{4}$/.
                        var r = regExp;
                        r = r.Replace("{{", "{");
                        r = r.Replace("}}", "}");
                        sw.Write("\t{ type: 'regexp', regexp: " + r + ", field: '" + Utils.ScriptEncode(field) + "', message: '" + Utils.ScriptEncode(regExpMessage) + "' }");

                        firstOne = true;
                    }
                }

                // The key is built by concatenation, so row 0 reads Field10 and Field20 and row 2
                // reads Field12 and Field22. The message is not required for the rule to be
                // written.
                for (int nRow = 0; nRow < 3; nRow += 1)
                {
                    string field0 = (string)aControl["Field1" + nRow];
                    string field1 = (string)aControl["Field2" + nRow];
                    string comparison = (string)aControl["Comparison" + nRow];
                    string compMessage = (string)aControl["ComparisonMessage" + nRow];
                    if ((!string.IsNullOrEmpty(field0)) && (!string.IsNullOrEmpty(field1)) && (!string.IsNullOrEmpty(comparison)))
                    {
                        if (firstOne)
                        {
                            sw.Write(",");
                        }
                        sw.WriteLine("");
                        sw.Write("\t{ type: 'comp', field0: '" + Utils.ScriptEncode(field0) + "', field1: '" + Utils.ScriptEncode(field1) + "', message: '" + Utils.ScriptEncode(compMessage) + "', comparison: '");
                        // Codes 0 through 5 map in order to <, >, <=, >=, == and !=. For example,
                        // "2" ends the entry with comparison: '<=' }.
                        switch (comparison)
                        {
                            case "0":
                                sw.Write("<' }");
                                break;

                            case "1":
                                sw.Write(">' }");
                                break;

                            case "2":
                                sw.Write("<=' }");
                                break;

                            case "3":
                                sw.Write(">=' }");
                                break;

                            case "4":
                                sw.Write("==' }");
                                break;

                            case "5":
                                sw.Write("!=' }");
                                break;

                        }
                        firstOne = true;
                    }
                }

                // A plugin rule is written only when both Assembly and Class are set. It comes
                // after that control's regexp and comparison rules.
                string assembly = (string)aControl["Assembly"];
                string aClass = (string)aControl["Class"];
                if ((!string.IsNullOrEmpty(assembly)) && (!string.IsNullOrEmpty(aClass)))
                {
                    // firstOne is set after this entry, so a following control's first rule
                    // gets a separating comma.
                    if (firstOne)
                    {
                        sw.Write(",");
                    }
                    
                    sw.WriteLine("");
                    sw.Write("\t{ type: 'plugin', assembly: '" + Utils.ScriptEncode(assembly) + "', classname: '" + Utils.ScriptEncode(aClass) + "' }");
                    firstOne = true;
                }
                           
            }

            sw.WriteLine("");
            sw.WriteLine("];");

            sw.Close();

            // The rule array replaces any earlier value of the field.
            formValidationJavascript = sw.ToString();
        }
        /// <summary>
        /// Same link substitution as the web-service lookup, but it calls TalberenF4HelpPopLookup
        /// and records params in objTalberenF4Help.
        /// </summary>
        private void ProcessTalberenF4Help(XmlDocument theXmlDocument, XmlNamespaceManager theManager,
            FormView theFormView, string theXmlPrefix, XmlDocument theManifest)
        {

            // The table is reset on every call, exactly like the web-service lookup table.
            objTalberenF4Help = new Hashtable();

            StringWriter sw = new StringWriter();
            StringWriter swf4 = new StringWriter();

            // swf4 only ever receives the array brackets, and sw stays empty. The F4 data itself
            // lives in objTalberenF4Help.
            swf4.WriteLine("var TalberenF4Help =");
            swf4.WriteLine("[");

            // Selects a different classid from the web-service lookup, so each control type is
            // handled by only one of the two methods.
            XmlNodeList oXWFLookupControls = theXmlDocument.SelectNodes(
                "//object" +
                "[@classid='clsid:defebab5-c525-4eac-812b-fbfae7447a7c']",
                theManager);

            if (oXWFLookupControls != null)
            {
                // Same package ID derivation as the web-service lookup: the last four folder names
                // of the view file's directory, or null when the path is too short.
                FileInfo fiSV = new FileInfo(theFormView.Filename);
                string sPackageName = fiSV.Directory.ToString();
                string sPackageID = null;
                int nFound = sPackageName.LastIndexOf("\\");
                if (nFound != -1)
                {
                    nFound = sPackageName.LastIndexOf("\\", nFound - 1);
                    if (nFound != -1)
                    {
                        nFound = sPackageName.LastIndexOf("\\", nFound - 1);
                        if (nFound != -1)
                        {
                            nFound = sPackageName.LastIndexOf("\\", nFound - 1);
                            if (nFound != -1)
                            {
                                sPackageID = sPackageName.Substring(nFound + 1);
                            }
                        }
                    }
                }

                //	Now we loop through everything and get it.
                foreach (XmlNode theNode in oXWFLookupControls)
                {
                    // The error text names the same control type as in the web-service lookup, so
                    // the message alone does not tell which method rejected the control.
                    if (theNode.Attributes["xd:binding"] == null || string.IsNullOrEmpty(theNode.Attributes["xd:binding"].Value))
                    {
                        throw new Exception(string.Format("The {0} control in the form does not have the expected format.  It is missing an 'xd:binding' attribute.", "SAP Field Lookup"));
                    }
                    string sBinding = theNode.Attributes["xd:binding"].Value;

                    Hashtable parameterTable = new Hashtable();

                    // These six names differ from the web-service list: WebserviceName in this
                    // letter case, SAPField, and no LookupType. A missing `param` adds no key.
                    ArrayList parameterList = new ArrayList();
                    parameterList.Add("WebserviceName");
                    parameterList.Add("SAPField");
                    parameterList.Add("FieldBinding");
                    parameterList.Add("WindowHeight");
                    parameterList.Add("WindowWidth");
                    parameterList.Add("PageSize");
                    foreach (string parameterName in parameterList)
                    {
                        XmlNode paramNode = theNode.SelectSingleNode("param[@NAME='" + parameterName + "']", theManager);
                        if (paramNode != null)
                        {
                            string parameterValue = paramNode.Attributes["VALUE"].Value;
                            if (parameterValue != null)
                            {
                                parameterTable.Add(parameterName, parameterValue);
                            }
                        }
                    }

                    string aParimeter = "{" + sBinding + "/@SVFormElementId}";

                    string methodName = "TalberenF4HelpPopLookup";
                    string methodCaption = "Talberen Workflow";
                    string width = "640";
                    string height = "480";
                    int nSize;

                    string buf = Convert.ToString(parameterTable["WindowHeight"]);
                    if (int.TryParse(buf.Trim(), out nSize) && nSize != 0)
                    {
                        height = nSize.ToString();
                    }

                    buf = Convert.ToString(parameterTable["WindowWidth"]);
                    if (int.TryParse(buf.Trim(), out nSize) && nSize != 0)
                    {
                        width = nSize.ToString();
                    }

                    string aCaption = "','" + Utils.ScriptEncode(methodCaption) + "'," + width + ", " + height;

                    // Same argument layout as the web-service link. For example:
                    // TalberenF4HelpPopLookup('my:Mat', 'P', 'View1',
                    // '{my:Mat/@SVFormElementId}','Talberen Workflow',640, 480).
                    string javascript = methodName + "('" + Utils.ScriptEncode(sBinding) + "', '" + Utils.ScriptEncode(sPackageID) + "', '" + Utils.ScriptEncode(theFormView.Viewname) + "', '"
                        + aParimeter + aCaption + ")";

                    XmlNode newelm = theXmlDocument.CreateElement("a");
                    XmlAttribute newatt = theXmlDocument.CreateAttribute("SVType");
                    newatt.Value = "SVLookup";
                    newelm.Attributes.Append(newatt);
                    newatt = theXmlDocument.CreateAttribute("href");
                    newatt.Value = "javascript:" + javascript + ";";
                    newelm.Attributes.Append(newatt);
                    newatt = theXmlDocument.CreateAttribute("id");
                    newatt.Value = System.Guid.NewGuid().ToString();
                    newelm.Attributes.Append(newatt);
                    newatt = theXmlDocument.CreateAttribute("onmousedown");
                    newatt.Value = "javascript:SVFormInternalOnMouseDown(this)";
                    newelm.Attributes.Append(newatt);
                    newatt = theXmlDocument.CreateAttribute("onfocus");
                    newatt.Value = "javascript:SVFormInternalOnSetFocus(this)";
                    newelm.Attributes.Append(newatt);

                    XmlNode theChildNode = theXmlDocument.CreateElement("img");
                    XmlAttribute newatt2 = theXmlDocument.CreateAttribute("src");
                    newatt2.Value = "/_layouts/images/zentevex_lookup.png";
                    theChildNode.Attributes.Append(newatt2);
                    XmlAttribute newatt3 = theXmlDocument.CreateAttribute("border");
                    newatt3.Value = "0";
                    theChildNode.Attributes.Append(newatt3);
                    newelm.AppendChild(theChildNode);

                    theNode.ParentNode.ReplaceChild(newelm, theNode);
                    // A duplicate binding makes `Add` throw, after the second control has already
                    // been replaced in the document.
                    objTalberenF4Help.Add(sBinding, parameterTable);
                }


                swf4.WriteLine("");
                swf4.WriteLine("];");

                swf4.Close();
                sw.Close();

                // The result is the empty array declaration followed by two newline characters. It
                // is assigned only inside the null check, so without a node list the field keeps
                // its earlier value.
                strTalberenF4HelpJavascript = swf4.ToString() + "\n\n" + sw.ToString();
            }
        }
    }
}
