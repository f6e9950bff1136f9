/*
 * Rewrites a form view's XSL before packaging by turning placeholder object elements into working
 * markup. Lookup and web-service objects are replaced with an anchor, a button or a generated
 * script stub, or removed, and each one's parameters are stored in a per-binding hashtable. Each
 * of those passes also builds a JavaScript array of field-change entries and stores it in a field
 * for later output. URL controls listed in urlControls become iframes or anchors whose src or href
 * comes from an xsl:value-of, and the view file is written back only when something changed. The
 * schema pass fills the non-blank-field, element-name and element-type arrays, and the caption
 * pass maps repeating-section names to the captions of their menu actions.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using MelriTro.SharedInfra.Services;
using MelriTro.SharedInfra.IServices;
using MelriTro.WF.Common;

namespace MelriTro.WF.Services
{
    internal partial class FormPackageing : IFormPackageing
    {
        /// <summary>
        /// For every lookup object in the view, reads its param children into a hashtable and
        /// resolves where its data comes from, either a connection string given inline or a
        /// dataObject in the manifest. It then replaces or removes the object node and records the
        /// hashtable in lookupControls under the control's binding. It throws if no usable source
        /// is found. The output is a field-change array followed by any lazy-query stub functions,
        /// stored together in fieldChangeLookupJavascript.
        /// </summary>
        private void ProcessLookupControls(XmlDocument theXmlDocument, XmlNamespaceManager theManager, FormView theFormView, string theXmlPrefix, XmlDocument theManifest)
        {
            // Collects one stub function for each lookup that runs its query lazily; the result is
            // placed after the array in the final script.
            StringWriter initScriptWriter = new StringWriter();
            StringWriter valueChangedWriter = new StringWriter();
            // The array is always opened and, at the end, closed, so a view with no lookups still
            // yields a valid empty JavaScript array.
            valueChangedWriter.WriteLine("var SVFormInternalFieldChangeLookups =");
            valueChangedWriter.WriteLine("[");

            //<OBJECT classid=clsid:ed8a9c11-ba06-484b-8f87-902d6d002746>
            XmlNodeList nodes = theXmlDocument.SelectNodes("//object[@classid='clsid:ed8a9c11-ba06-484b-8f87-902d6d002746']", theManager);
            // Rebuilt on every call so no entries from a previously processed view remain; a later
            // control with the same binding overwrites an earlier one.
            lookupControls = new Hashtable();

            // Set after the first entry is written so that commas go only between entries, never
            // before the first or after the last.
            bool needsComma = false;

            if (nodes != null)
            {
                // The relative path keeps the last four directory segments of the view file's
                // folder. For example, C:\a\b\c\d\e gives b\c\d\e. With fewer than four
                // backslashes relPath stays null.
                FileInfo fileInfo = new FileInfo(theFormView.Filename);
                string tmpPath = fileInfo.Directory.ToString();
                string relPath = null;

                int idx = tmpPath.LastIndexOf("\\");
                if (idx != -1)
                {
                    // Each search starts one character before the previous match, so it moves one
                    // backslash further left each time.
                    idx = tmpPath.LastIndexOf("\\", idx - 1);
                    if (idx != -1)
                    {
                        idx = tmpPath.LastIndexOf("\\", idx - 1);
                        if (idx != -1)
                        {
                            idx = tmpPath.LastIndexOf("\\", idx - 1);

                            if (idx != -1)
                                relPath = tmpPath.Substring(idx + 1);
                        }
                    }
                }

                // Ordinal of dropdown-type lookups, passed as the last script argument. It
                // advances only for interactive controls of type 1 that have a data source.
                int count = 0;
                foreach (XmlNode node in nodes)
                {
                    // A lookup without a binding stops the whole pass, because the binding is the
                    // key for lookupControls and is the first argument of every generated call.
                    if (node.Attributes["xd:binding"] == null || string.IsNullOrEmpty(node.Attributes["xd:binding"].Value))
                    {
                        throw new Exception(string.Format("The {0} control in the form does not have the expected format.  It is missing an 'xd:binding' attribute.", "Zentevex.Lookup"));
                    }

                    string binding = node.Attributes["xd:binding"].Value;

                    Hashtable hashtable = new Hashtable();

                    // Process all params and add to hashtable
                    ArrayList arrayList = new ArrayList();
                    // Only the parameter names in this list are copied. A missing param leaves no
                    // key at all, so later reads of that key return null.
                    arrayList.Add(Constants.XdocLookupParamFieldChange);
                    arrayList.Add(Constants.XdocLookupParamDataSourceName);
                    arrayList.Add(Constants.XdocLookupParamTable);
                    arrayList.Add(Constants.XdocLookupParamDisplayColumns);
                    arrayList.Add(Constants.XdocLookupParamOrderBy);
                    arrayList.Add(Constants.XdocLookupParamSearchOperator);
                    arrayList.Add(Constants.XdocLookupParamSearchColumn);
                    arrayList.Add(Constants.XdocLookupParamAutoRunAtStart);
                    arrayList.Add(Constants.XdocLookupParamAutoRunAtEnd);
                    arrayList.Add(Constants.XdocLookupParamRunQueryOnly);
                    arrayList.Add(Constants.XdocLookupParamInteractive);
                    arrayList.Add(Constants.XdocLookupParamInteractiveType);
                    arrayList.Add(Constants.XdocLookupParamAutoWildcardStart);
                    arrayList.Add(Constants.XdocLookupParamAutoWildcardEnd);
                    arrayList.Add(Constants.XdocLookupParamMinimumSearchKeySize);
                    arrayList.Add(Constants.XdocLookupParamDropDownList);
                    arrayList.Add(Constants.XdocLookupParamRawWhere);
                    arrayList.Add(Constants.XdocLookupParamAutorunLockouts);
                    arrayList.Add(Constants.XdocLookupParamAllowMultiple);
                    arrayList.Add(Constants.XdocLookupParamAppend);
                    arrayList.Add(Constants.XdocLookupParamWindowTitle);
                    arrayList.Add(Constants.XdocLookupParamTableTitle);
                    arrayList.Add(Constants.XdocLookupParamWindowWidth);
                    arrayList.Add(Constants.XdocLookupParamWindowHeight);
                    arrayList.Add(Constants.XdocLookupParamOrdinal);
                    arrayList.Add(Constants.XdocLookupParamImageUrl);
                    arrayList.Add(Constants.XdocLookupParamClearWhenEmpty);

                    foreach (string var in arrayList)
                    {
                        // Matches a direct param child by its NAME attribute. The comparison is
                        // exact, so the case must match the constant.
                        XmlNode par = node.SelectSingleNode("param[@NAME='" + var + "']", theManager);

                        if (par != null)
                        {
                            // The VALUE attribute is read directly, so every matched param must
                            // carry one.
                            string parValue = par.Attributes["VALUE"].Value;
                            if (parValue != null)
                            {
                                // A DropDownList value without a namespace prefix gets the view's
                                // prefix added. For example, prefix my and value States give
                                // my:States. The element bound to that name is then marked with a
                                // new SVLookupGuid. A value that already has a colon is stored
                                // unchanged and nothing is marked.
                                if (parValue.Length > 0 && var == Constants.XdocLookupParamDropDownList && parValue.IndexOf(":") == -1)
                                {
                                    parValue = theXmlPrefix + ":" + parValue;

                                    XmlNode dropDownList = theXmlDocument.SelectSingleNode("//*[@xd:binding='" + parValue + "']", theManager);
                                    if (dropDownList != null)
                                    {
                                        XmlAttribute guidAttr = theXmlDocument.CreateAttribute("SVLookupGuid");
                                        guidAttr.Value = System.Guid.NewGuid().ToString();
                                        dropDownList.Attributes.Append(guidAttr);
                                    }
                                }

                                hashtable.Add(var, parValue);
                            }
                        }
                    }

                    // RunQueryOnly defaults to "0". As a result, supportsLazyQuery is true only
                    // when the param is present with some other value, such as "-1".
                    if (hashtable[Constants.XdocLookupParamRunQueryOnly] == null)
                        hashtable[Constants.XdocLookupParamRunQueryOnly] = "0";

                    string seedFunctionName = "";
                    bool supportsLazyQuery = (hashtable[Constants.XdocLookupParamRunQueryOnly] != null && (string)hashtable[Constants.XdocLookupParamRunQueryOnly] != "0");

                    string dataSourceName = (string)hashtable[Constants.XdocLookupParamDataSourceName];
                    // Doubled braces are collapsed, so {{Source}} becomes {Source}. The cleaned
                    // name is written back so that the stored hashtable holds the same form used
                    // below.
                    dataSourceName = dataSourceName.Replace("{{", "{");
                    dataSourceName = dataSourceName.Replace("}}", "}");
                    hashtable[Constants.XdocLookupParamDataSourceName] = dataSourceName;

                    // Each comma-separated item of these three params becomes an XPath. An item
                    // with no slash gets the prefix when it has no colon, then a leading //. For
                    // example, with prefix my, City,my:Zip,/my:a/b becomes
                    // //my:City,//my:Zip,/my:a/b.
                    ArrayList fields = new ArrayList();
                    fields.Add(Constants.XdocLookupParamSearchKeyField);
                    fields.Add(Constants.XdocLookupParamSetFields);
                    fields.Add(Constants.XdocLookupParamFieldChangeField);
                    foreach (string var in fields)
                    {
                        XmlNode par = node.SelectSingleNode("param[@NAME='" + var + "']", theManager);

                        if (par != null)
                        {
                            string parValue = par.Attributes["VALUE"].Value;
                            if (!string.IsNullOrEmpty(parValue))
                            {
                                string[] arr = parValue.Split(new char[] { ',' });
                                for (int i = 0; i < arr.Length; i++)
                                {
                                    parValue = arr[i];
                                    if (parValue.IndexOf("/") == -1)
                                    {
                                        if (parValue.IndexOf(":") == -1)
                                        {
                                            parValue = theXmlPrefix + ":" + parValue;
                                        }

                                        parValue = "//" + parValue;
                                    }

                                    arr[i] = parValue;
                                }

                                parValue = string.Join(",", arr);

                                hashtable.Add(var, parValue);

                            }
                        }
                    }

                    // Stays false until a data source that can actually be queried is found. If it
                    // is still false after the checks below, the control is rejected with an
                    // exception.
                    bool isTableFetch = false;

                    // An empty or missing data source skips all resolution, leaves isTableFetch
                    // false, and so leads to the "Data source is empty" error.
                    if (hashtable[Constants.XdocLookupParamDataSourceName] != null && ((string)hashtable[Constants.XdocLookupParamDataSourceName]).Length > 0)
                    {
                        string sourceName = (string)hashtable["DataSourceName"];

                        XmlNode dataObject = null;
                        XmlNamespaceManager manager = MelriTro.SharedInfra.Services.Utils.LoadXmlNamespace(theManifest);

                        // A name containing '=' is treated as a connection string, and the Table
                        // param builds the command. For example, Table Customers gives select *
                        // from Customers.
                        if (sourceName.IndexOf("=") != -1)
                        {
                            string tableName = ((string)hashtable["Table"]);

                            if (String.IsNullOrEmpty(tableName))
                                throw new Exception("The Lookup Control uses a DSN-style of data source, and does not have the required table specified.");
                                
                            string connectionString = sourceName;
                            hashtable["ConnectionString"] = connectionString;
                            string commandText = "select * from " + tableName;
                            hashtable["CommandText"] = commandText;
                            isTableFetch = true;
                        }
                        else
                        {
                            // Any other name must match the name attribute of a dataObject in the
                            // manifest, searched with the manifest's own namespace manager.
                            dataObject = theManifest.SelectSingleNode("//xsf:dataObject[@name='" + sourceName + "']", manager);
                            if (dataObject != null)
                            {
                                // For an ADO adapter, the connection string and command text are
                                // copied. The control counts as fetchable only when both are
                                // non-empty.
                                XmlNode sub = dataObject.SelectSingleNode("xsf:query/xsf:adoAdapter", manager);
                                if (sub != null)
                                {
                                    if (sub.Attributes["connectionString"] != null && sub.Attributes["connectionString"].Value != null)
                                    {
                                        string connectionString = sub.Attributes["connectionString"].Value;
                                        if (!string.IsNullOrEmpty(connectionString))
                                        {
                                            hashtable["ConnectionString"] = connectionString;

                                            string commandText = sub.Attributes["commandText"].Value;
                                            if (!string.IsNullOrEmpty(commandText))
                                            {
                                                hashtable["CommandText"] = commandText;

                                                isTableFetch = true;
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    // A reference-data adapter stores its base URL and two ids. An
                                    // id that does not parse as a long is stored as -1.
                                    // Fetchability for this adapter is decided further down.
                                    sub = dataObject.SelectSingleNode("xsf:query/xsf:refDataAdapter", manager);
                                    if (sub != null)
                                    {
                                        long refObjId, viewId;
                                        string baseUrl = sub.Attributes["baseUrl"].Value;
                                        if (!long.TryParse(sub.Attributes["refObjId"].Value, out refObjId))
                                            refObjId = -1;
                                        if (!long.TryParse(sub.Attributes["viewId"].Value, out viewId))
                                            viewId = -1;

                                        hashtable["RefDataBaseUrl"] = baseUrl;
                                        hashtable["RefObjId"] = refObjId;
                                        hashtable["ViewId"] = viewId;
                                    }
                                }
                            }
                        }

                        // Any value other than "0" counts as interactive, including a missing
                        // param, because null does not equal "0". Non-interactive lookups have
                        // their object node removed.
                        if ((string)hashtable[Constants.XdocLookupParamInteractive] != "0")
                        {
                            // Brace-wrapped XPath to the bound node's SVFormElementId attribute,
                            // passed to the script as a string.
                            string inputCtrlFullXpath = "{" + binding + "/@SVFormElementId}";

                            string windowFuncName;
                            string dropdownListCaptionsJs;
                            // Type 1 fills a dropdown list and passes the list binding and the
                            // ordinal. Every other type opens a popup window and passes its
                            // options instead.
                            if ((string)hashtable[Constants.XdocLookupParamInteractiveType] == "1")
                            {
                                windowFuncName = "SVFormPopulateLookupDropdownList";
                                dropdownListCaptionsJs = ", '" + Utils.ScriptEncode((string)hashtable[Constants.XdocLookupParamDropDownList]) + "', " + (count++).ToString();
                            }
                            else
                            {
                                windowFuncName = "SVFormPopLookup";
                                // These flags are true only for the value "-1". Any other value,
                                // or a missing param, gives false.
                                bool allowmultiple = (string)hashtable[Constants.XdocLookupParamAllowMultiple] == "-1";
                                bool append = (string)hashtable[Constants.XdocLookupParamAppend] == "-1";
                                string autorunLockouts = Convert.ToString(hashtable[Constants.XdocLookupParamAutorunLockouts]);
                                string windowTitle = Convert.ToString(hashtable[Constants.XdocLookupParamWindowTitle]);
                                // Empty options fall back to defaults: the built-in window title,
                                // a width of 250 and a height of 200.
                                if (windowTitle.Length == 0)
                                {
                                    windowTitle = "Talberen Lookup";
                                }
                                string tableTitle = Convert.ToString(hashtable[Constants.XdocLookupParamTableTitle]);
                                string windowWidth = Convert.ToString(hashtable[Constants.XdocLookupParamWindowWidth]);
                                if (windowWidth.Length == 0)
                                {
                                    windowWidth = "250";
                                }
                                // Width and height are written into the script without quotes, so
                                // anything that is not a plain number is replaced by the default.
                                // For example, 300px becomes 250.
                                windowWidth = JsNumberOrDefault(windowWidth, "250");
                                string windowHeight = Convert.ToString(hashtable[Constants.XdocLookupParamWindowHeight]);
                                if (windowHeight.Length == 0)
                                {
                                    windowHeight = "200";
                                }
                                windowHeight = JsNumberOrDefault(windowHeight, "200");

                                // The argument tail starts with a comma so it can follow
                                // minimumSearchKeySize directly. Booleans are lower-cased to form
                                // JavaScript true and false.
                                dropdownListCaptionsJs =
                                    ", " + allowmultiple.ToString().ToLower() + ", " +
                                    append.ToString().ToLower() + ", '" +
                                    Utils.ScriptEncode(autorunLockouts) + "', '" +
                                    Utils.ScriptEncode(windowTitle) + "', '" +
                                    Utils.ScriptEncode(tableTitle) + "', " +
                                    windowWidth + ", " +
                                    windowHeight;
                            }

                            // Already converted to an XPath by the fields loop above.
                            // Convert.ToString gives an empty string when the param is absent.
                            string searchKeyField = Convert.ToString(hashtable[Constants.XdocLookupParamSearchKeyField]);
                            string minimumSearchKeySize = Convert.ToString(hashtable[Constants.XdocLookupParamMinimumSearchKeySize]);
                            if (minimumSearchKeySize.Length == 0)
                            {
                                minimumSearchKeySize = "0";
                            }
                            // Also written into the script without quotes, so it is forced to a
                            // number, with 0 as the fallback.
                            minimumSearchKeySize = JsNumberOrDefault(minimumSearchKeySize, "0");

                            // Eager lookups get an anchor whose href calls the window function
                            // with every argument fixed at packaging time, including the
                            // brace-wrapped element-id XPath.
                            if (!supportsLazyQuery)
                            {
                                string windowFuncCallingCode =
                                    windowFuncName + "('" + Utils.ScriptEncode(binding) + "', '" +
                                    Utils.ScriptEncode(relPath) + "', '" +
                                    Utils.ScriptEncode(searchKeyField) + "', '" +
                                    Utils.ScriptEncode(theFormView.Viewname) + "', '" +
                                    Utils.ScriptEncode(inputCtrlFullXpath) + "', " +
                                    minimumSearchKeySize + dropdownListCaptionsJs + ")";

                                XmlNode aTag = theXmlDocument.CreateElement("a");

                                // SVType marks the anchor as a lookup trigger. The id is a new
                                // GUID so that each generated anchor is distinct.
                                XmlAttribute at2a = theXmlDocument.CreateAttribute("SVType");
                                at2a.Value = "SVLookup";
                                aTag.Attributes.Append(at2a);

                                XmlAttribute at2b = theXmlDocument.CreateAttribute("href");
                                at2b.Value = "javascript:" + windowFuncCallingCode + ";";
                                aTag.Attributes.Append(at2b);

                                XmlAttribute at2c = theXmlDocument.CreateAttribute("id");
                                at2c.Value = System.Guid.NewGuid().ToString();
                                aTag.Attributes.Append(at2c);

                                XmlAttribute at2d = theXmlDocument.CreateAttribute("onmousedown");
                                at2d.Value = "javascript:SVFormInternalOnMouseDown(this)";
                                aTag.Attributes.Append(at2d);

                                XmlAttribute at2e = theXmlDocument.CreateAttribute("onfocus");
                                at2e.Value = "javascript:SVFormInternalOnSetFocus(this)";
                                aTag.Attributes.Append(at2e);

                                XmlNode img = theXmlDocument.CreateElement("img");
                                XmlAttribute attr = theXmlDocument.CreateAttribute("src");
                                // The image source is ImageUrl when it is non-empty, otherwise the
                                // default lookup icon under /_layouts/images.
                                if (hashtable[Constants.XdocLookupParamImageUrl] != null && ((string)hashtable[Constants.XdocLookupParamImageUrl]).Length > 0)
                                {
                                    attr.Value = (string)hashtable[Constants.XdocLookupParamImageUrl];
                                }
                                else
                                {
                                    attr.Value = "/_layouts/images/zentevex_lookup.png";
                                }

                                img.Attributes.Append(attr);
                                attr = theXmlDocument.CreateAttribute("border");
                                attr.Value = "0";
                                img.Attributes.Append(attr);

                                aTag.AppendChild(img);

                                // The anchor takes the object's place in the document, so the
                                // lookup trigger appears where the control was placed.
                                node.ParentNode.ReplaceChild(aTag, node);
                            }
                            else
                            {
                                // Lazy lookups pass formElementId as a script variable instead of
                                // a literal. The stub below sets that variable at run time before
                                // making the call.
                                string windowFuncCallingCode =
                                    windowFuncName + "('" + Utils.ScriptEncode(binding) + "', '" +
                                    Utils.ScriptEncode(relPath) + "', '" +
                                    Utils.ScriptEncode(searchKeyField) + "', '" +
                                    Utils.ScriptEncode(theFormView.Viewname) + "', formElementId, " +
                                    minimumSearchKeySize + dropdownListCaptionsJs + ")";

                                // The GUID in N format is 32 hex digits without hyphens, so the
                                // name stays a valid, unique JavaScript identifier.
                                seedFunctionName = "SVFormInternalStub" + Guid.NewGuid().ToString("N");

                                initScriptWriter.Write("function ");
                                initScriptWriter.Write(seedFunctionName);
                                // The stub takes an XPath, finds that node in the form's XML,
                                // reads its SVFormElementId, and then makes the window call. The
                                // field-change entry refers to the stub through runQuery.
                                initScriptWriter.Write("(xpath) { var theFormId = SVFormInternalGetFormId(); var theXmlDocument = SVFormInternalGetXmlNode(theFormId); var theNode = theXmlDocument.selectSingleNode(xpath); var formElementId = theNode.getAttribute('SVFormElementId'); ");
                                initScriptWriter.Write(windowFuncCallingCode);
                                initScriptWriter.WriteLine("; }");

                                // In the lazy case no visible trigger is left in the view; the
                                // lookup runs only through the stub.
                                node.ParentNode.RemoveChild(node);
                            }
                        }
                        else
                        {
                            node.ParentNode.RemoveChild(node);
                        }

                        // Registered under the full binding, such as my:Customer, which is the
                        // same string used as lookupXPath in the script entries.
                        lookupControls[binding] = hashtable;

                        // Without an ADO or inline connection, a dataObject still counts as
                        // fetchable when its query uses a list, read-write list, web-service or
                        // reference-data adapter.
                        if (!isTableFetch)
                        {
                            if (dataObject != null)
                            {
                                if (dataObject.SelectSingleNode("xsf:query/xsf:sharepointListAdapter", manager) != null ||
                                    dataObject.SelectSingleNode("xsf:query/xsf:sharepointListAdapterRW", manager) != null ||
                                    dataObject.SelectSingleNode("xsf:query/xsf:webServiceAdapter", manager) != null ||
                                    dataObject.SelectSingleNode("xsf:query/xsf:refDataAdapter", manager) != null ||
                                    false)
                                {
                                    isTableFetch = true;
                                }
                            }
                        }
                    }

                    if (!isTableFetch)
                    {
                        // Only the part after the last colon goes into the message. For example,
                        // my:Customer gives Customer; a binding with no colon is used whole.
                        string targetBinding = binding.Substring(binding.LastIndexOf(":") + 1);
                        string trimmedSourceName = ((string)hashtable[Constants.XdocLookupParamDataSourceName]).Trim();
                        string errorMessage;
                        if (string.IsNullOrEmpty(trimmedSourceName))
                        {
                            errorMessage = string.Format("Data source is empty in view '{0}' in a Lookup Control({1}).", theFormView.Caption, targetBinding);
                        }
                        else
                        {
                            errorMessage = string.Format("There was a problem with the data source specification '{0}' in view '{1}' in a Lookup Control({2}).", trimmedSourceName, theFormView.Caption, targetBinding);
                        }
                        throw new Exception(errorMessage);
                    }

                    // A field-change entry is written only when FieldChange is not "0" (a missing
                    // param counts as enabled) and a FieldChangeField was given.
                    if ((string)hashtable[Constants.XdocLookupParamFieldChange] != "0")
                    {
                        string path = (string)hashtable[Constants.XdocLookupParamFieldChangeField];
                        if (!string.IsNullOrEmpty(path))
                        {
                            if (needsComma)
                                valueChangedWriter.WriteLine(",");

                            // The // added by the fields loop is removed from the start, so
                            // //my:City becomes my:City. Only the first XPath of a comma-separated
                            // list is affected.
                            if (path.StartsWith("//"))
                                path = path.Substring(2);

                            var searchKeyField = Convert.ToString(hashtable[Constants.XdocLookupParamSearchKeyField]);

                            if (searchKeyField.StartsWith("//"))
                                searchKeyField = searchKeyField.Substring(2);

                            valueChangedWriter.Write("\t{ path: '" + Utils.ScriptEncode(path) + "', searchKeyField: '" + Utils.ScriptEncode(searchKeyField) + "', lookupXPath: '" + Utils.ScriptEncode(binding) + "'");
                            // runQuery names the stub created for this control. It is added only
                            // for lazy lookups, which are the only ones that set seedFunctionName.
                            if (supportsLazyQuery)
                                valueChangedWriter.Write(", runQuery: '" + seedFunctionName + "'");
                            valueChangedWriter.Write(" }");

                            needsComma = true;
                        }
                    }
                }
            }

            // The array is closed after the last entry without a trailing comma, matching the
            // needsComma handling above.
            valueChangedWriter.WriteLine("");
            valueChangedWriter.WriteLine("];");
            valueChangedWriter.Close();
            initScriptWriter.Close();

            // Result shape: the var declaration with its array, a blank line, then one stub
            // function per line.
            this.fieldChangeLookupJavascript = valueChangedWriter.ToString() + "\n\n" + initScriptWriter.ToString();
        }

        /// <summary>
        /// Handles web service control objects the same way as lookups. It rebuilds
        /// talberenWebServiceControls and sets fieldChangeTalberenWebServiceJavascript to an array
        /// of field-change entries.
        /// </summary>
        private void ProcessTalberenWebServiceControls(XmlDocument theXmlDocument, XmlNamespaceManager theManager, FormView theFormView, string theXmlPrefix, XmlDocument theManifest)
        {
            //<OBJECT classid=clsid:69ed8d10-26d0-4f5a-9670-28b9b0892e4b>
            XmlNodeList nodes = theXmlDocument.SelectNodes("//object[@classid='clsid:69ed8d10-26d0-4f5a-9670-28b9b0892e4b']", theManager);

            // Built the same way as the lookup array: opened here, entries joined by commas,
            // closed after the loop.
            StringWriter valueChangedWriter = new StringWriter();
            valueChangedWriter.WriteLine("var SVFormInternalFieldChangeTalberenWebServices =");
            valueChangedWriter.WriteLine("[");

            bool needsComma = false;
            talberenWebServiceControls = new Hashtable();

            if (nodes != null)
            {
                // Same four-segment relative path as for lookups, for example b\c\d\e. It stays
                // null for shallow paths.
                FileInfo fileInfo = new FileInfo(theFormView.Filename);
                string tmpPath = fileInfo.Directory.ToString();
                string relPath = null;

                int idx = tmpPath.LastIndexOf("\\");
                if (idx != -1)
                {
                    idx = tmpPath.LastIndexOf("\\", idx - 1);
                    if (idx != -1)
                    {
                        idx = tmpPath.LastIndexOf("\\", idx - 1);
                        if (idx != -1)
                        {
                            idx = tmpPath.LastIndexOf("\\", idx - 1);

                            if (idx != -1)
                                relPath = tmpPath.Substring(idx + 1);
                        }
                    }
                }

                foreach (XmlNode node in nodes)
                {
                    if (node.Attributes["xd:binding"] == null || string.IsNullOrEmpty(node.Attributes["xd:binding"].Value))
                    {
                        throw new Exception(string.Format("The {0} control in the form does not have the expected format.  It is missing an 'xd:binding' attribute.", "SAP Web Service"));
                    }

                    string binding = node.Attributes["xd:binding"].Value;

                    // Brace-wrapped XPath to the bound node's SVFormElementId attribute, passed as
                    // a string to the web-service call.
                    string inputCtrlFullXpath = "{" + binding + "/@SVFormElementId}";

                    Hashtable hashtable = new Hashtable();

                    // Process all params and add to hashtable
                    ArrayList arrayList = new ArrayList();
                    // Only these names are read. Unlike lookups, no value is rewritten with the
                    // prefix or //.
                    arrayList.Add(Constants.XdocWsParamWebServiceName);
                    arrayList.Add(Constants.XdocWsParamWebServiceNameArray);
                    arrayList.Add(Constants.XdocWsParamButtonLabel);
                    arrayList.Add(Constants.XdocWsParamRunWhenButtonPressed);
                    arrayList.Add(Constants.XdocWsParamRunWhenFormLoads);
                    arrayList.Add(Constants.XdocWsParamRunWhenFieldChanges);
                    arrayList.Add(Constants.XdocWsParamAutoRunField);
                    arrayList.Add(Constants.XdocWsParamOrdinal);

                    foreach (string var in arrayList)
                    {
                        XmlNode par = node.SelectSingleNode("param[@NAME='" + var + "']", theManager);

                        if (par != null)
                        {
                            string parValue = par.Attributes["VALUE"].Value;
                            if (parValue != null)
                            {
                                hashtable.Add(var, parValue);
                            }
                        }
                    }
                    
                    // The comparison is exact and case-sensitive, so only the value True creates a
                    // button. Any other value removes the object node.
                    if ((string)hashtable[Constants.XdocWsParamRunWhenButtonPressed] == "True")
                    {
                        // The click handler ends with return false so that the click does nothing
                        // beyond the service call.
                        string windowFuncCallingCode =
                            "SVFormProcessTalberenWebService('" + Utils.ScriptEncode(binding) + "', '" +
                            Utils.ScriptEncode(relPath) + "', '" +
                            Utils.ScriptEncode(theFormView.Viewname) + "', '" +
                            Utils.ScriptEncode(inputCtrlFullXpath) + "'); return false";

                        XmlNode buttonTag = theXmlDocument.CreateElement("button");

                        XmlAttribute at2b = theXmlDocument.CreateAttribute("onclick");
                        at2b.Value = "javascript:" + windowFuncCallingCode + ";";
                        buttonTag.Attributes.Append(at2b);

                        XmlAttribute at2c = theXmlDocument.CreateAttribute("onfocus");
                        at2c.Value = "javascript:SVFormInternalOnSetFocus(this)";
                        buttonTag.Attributes.Append(at2c);

                        // A missing or empty label falls back to Submit.
                        string buttonLabel = (string)hashtable[Constants.XdocWsParamButtonLabel];
                        if (String.IsNullOrEmpty(buttonLabel))
                            buttonLabel = "Submit";
                        buttonTag.InnerText = buttonLabel;

                        // An explicit button type keeps the element from acting as a submit
                        // button, which is the HTML default.
                        XmlAttribute attr = theXmlDocument.CreateAttribute("type");
                        attr.Value = "button";
                        buttonTag.Attributes.Append(attr);

                        node.ParentNode.ReplaceChild(buttonTag, node);
                    }
                    else
                    {
                        node.ParentNode.RemoveChild(node);
                    }

                    // Again only the exact value True. The entry also needs a non-empty
                    // AutoRunField.
                    if ((string)hashtable[Constants.XdocWsParamRunWhenFieldChanges] == "True")
                    {
                        string autoRunField = (string)hashtable[Constants.XdocWsParamAutoRunField];
                        if (!string.IsNullOrEmpty(autoRunField))
                        {
                            if (needsComma)
                                valueChangedWriter.WriteLine(",");

                            valueChangedWriter.Write("\t{ path: '");
                            // The field name is always given the fixed prefix my:, not
                            // theXmlPrefix. For example, Status becomes my:Status.
                            valueChangedWriter.Write(Utils.ScriptEncode("my:" + autoRunField));
                            valueChangedWriter.Write("', lookupXPath: '");
                            valueChangedWriter.Write(Utils.ScriptEncode(binding));
                            valueChangedWriter.Write("' }");

                            needsComma = true;
                        }
                    }

                    // Every web-service control is registered, whether it produced a button or was
                    // removed.
                    talberenWebServiceControls[binding] = hashtable;
                }
            }

            valueChangedWriter.WriteLine("");
            valueChangedWriter.WriteLine("];");
            valueChangedWriter.Close();

            this.fieldChangeTalberenWebServiceJavascript = valueChangedWriter.ToString();
        }

        /// <summary>
        /// Parses with invariant culture and float style, so decimal points and exponents pass but
        /// thousands separators do not. For example, 12.5 stays 12.5, " 300 " becomes 300 and 1,5
        /// gives the default. On success it returns the trimmed original text, which is valid
        /// JavaScript.
        /// </summary>
        private static string JsNumberOrDefault(string theValue, string theDefault)
        {
            double number;
            return double.TryParse(theValue, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? theValue.Trim() : theDefault;
        }

        /// <summary>
        /// Runs the URL-control rewrite once for each of the two view-file variants chosen by the
        /// MSXML constants. Each variant is read and written separately.
        /// </summary>
        private void ProcessUrlControls(FormView theView)
        {
            ProcessUrlControls(Constants.eXMLDOCUMENT_MSXML3, theView);
            // Process view with MSXML program ID
            ProcessUrlControls(Constants.eXMLDOCUMENT_MSXML6, theView);
            // Process view with MSXML2 program ID.
        }

        /// <summary>
        /// Loads the chosen variant of the view file and replaces every element bound to a URL
        /// control's Result field with an iframe or an anchor. It writes the file back and calls
        /// theView.Update only when at least one element was replaced.
        /// </summary>
        private void ProcessUrlControls(int theMsxmlVersion, FormView theView)
        {
            #region URL control processing

            bool modified = false;

            string strFormView;

            strFormView = Utils.ReadFile(Utils.GetViewFilename(theMsxmlVersion, theView.Filename));

            XmlDocument theXmlDocument = new XmlDocument();
            theXmlDocument.LoadXml(strFormView);
            XmlNamespaceManager manager = Utils.LoadXmlNamespace(theXmlDocument);

            // Each entry is a hashtable keyed by Link, Text, Result, DataFile,
            // SupportingDocuments, NewWindow and ShowInline. Missing keys read as null.
            foreach (Hashtable obj in urlControls)
            {
                string link = (string)obj["Link"];
                string text = (string)obj["Text"];
                string result = (string)obj["Result"];
                string dataFile = (string)obj["DataFile"];
                string supportDocs = (string)obj["SupportingDocuments"];
                string newWindow = (string)obj["NewWindow"];
                string showInline = (string)obj["ShowInline"];

                // A control is rejected only when one of Result, Link or Text is missing and it
                // has neither DataFile nor SupportingDocuments. A data-file control may lack all
                // three.
                if ((result == null || link == null || text == null) && (dataFile == null && supportDocs == null))
                    throw new ArgumentException("Required arguments to a URL control are missing.");

                int idx;
                // Keeps the part after the last slash. For example, /my:myFields/my:URL1 becomes
                // my:URL1. With no slash, LastIndexOf returns -1 and the whole string is kept.
                idx = (result != null) ? result.LastIndexOf("/") : 0;
                result = (result != null) ? result.Substring(idx + 1) : null;

                idx = (link != null) ? link.LastIndexOf("/") : 0;
                link = (link != null) ? link.Substring(idx + 1) : null;

                idx = (text != null) ? text.LastIndexOf("/") : 0;
                text = (text != null) ? text.Substring(idx + 1) : null;

                // Without a Result there is no XPath, and the control changes nothing in the view.
                string xPath = (result != null) ? "//*[contains(@xd:binding,'" + result + "')]" : string.Empty;
                if (!string.IsNullOrEmpty(xPath))
                {
                    XmlNodeList nodeList = theXmlDocument.SelectNodes(xPath, manager);
                    foreach (XmlNode node in nodeList)
                    {
                        string xdBindingString = node.Attributes["xd:binding"].Value;
                        // contains() also matches bindings where the name sits in the middle, such
                        // as my:URL10 for my:URL1. Only bindings that end with the name are kept.
                        if (!xdBindingString.EndsWith(result))
                            continue;

                        // The part of the binding before the field name is reused to reach the
                        // sibling fields. For example, binding my:group/my:URL1 with result
                        // my:URL1 gives my:group/, and the select becomes my:group/my:Link1.
                        string prefix = xdBindingString.Substring(0, xdBindingString.Length - result.Length);
                        // ShowInline "-1" embeds the URL in an iframe that keeps the original
                        // element's style if it had one. Any other value produces an anchor.
                        if (showInline == "-1")
                        {
                            // <iframe xsl:attribute="src"><xsl:value-of select="my:URL1"/></iframe>
                            string style = null;
                            if (node.Attributes["style"] != null && !string.IsNullOrEmpty(node.Attributes["style"].Value))
                            {
                                style = node.Attributes["style"].Value;
                            }

                            XmlNode parent = node.ParentNode;

                            XmlNode nodeIframe = theXmlDocument.CreateElement("iframe");

                            if (style != null)
                            {
                                XmlAttribute attr = theXmlDocument.CreateAttribute("style");
                                attr.Value = style;
                                nodeIframe.Attributes.Append(attr);
                            }

                            // The src is set by an xsl:attribute child, so the URL is read from
                            // the form data when the XSL runs, not fixed now.
                            XmlNode attribute = theXmlDocument.CreateElement("xsl", "attribute", "http://www.w3.org/1999/XSL/Transform");
                            XmlAttribute attributeName = theXmlDocument.CreateAttribute("name");
                            attributeName.Value = "src";
                            attribute.Attributes.Append(attributeName);

                            XmlNode valueOf = theXmlDocument.CreateElement("xsl", "value-of", "http://www.w3.org/1999/XSL/Transform");
                            XmlAttribute valueOfSelect = theXmlDocument.CreateAttribute("select");
                            valueOfSelect.Value = prefix + link;
                            valueOf.Attributes.Append(valueOfSelect);

                            attribute.AppendChild(valueOf);
                            nodeIframe.AppendChild(attribute);

                            parent.ReplaceChild(nodeIframe, node);
                            modified = true;
                        }
                        else
                        {
                            XmlNode parent = node.ParentNode;

                            XmlNode aNode = theXmlDocument.CreateElement("a");

                            // NewWindow "-1" opens the link in a new tab. The rel value keeps the
                            // opened page from reaching back to this page through window.opener.
                            if (newWindow == "-1")
                            {
                                XmlAttribute attr = theXmlDocument.CreateAttribute("target");
                                attr.Value = "_blank";
                                aNode.Attributes.Append(attr);

                                // Mitigate tab-jacking
                                XmlAttribute rel = theXmlDocument.CreateAttribute("rel");
                                rel.Value = "noopener noreferrer";
                                aNode.Attributes.Append(rel);
                            }


                            XmlNode xslTag = theXmlDocument.CreateElement("xsl", "attribute", "http://www.w3.org/1999/XSL/Transform");
                            XmlAttribute xslName = theXmlDocument.CreateAttribute("name");
                            xslName.Value = "href";
                            xslTag.Attributes.Append(xslName);

                            XmlNode valueNode = theXmlDocument.CreateElement("xsl", "value-of", "http://www.w3.org/1999/XSL/Transform");
                            XmlAttribute valueAttr = theXmlDocument.CreateAttribute("select");
                            valueAttr.Value = prefix + link;
                            valueNode.Attributes.Append(valueAttr);

                            xslTag.AppendChild(valueNode);
                            aNode.AppendChild(xslTag);

                            // The link's visible text is the value of the Text field under the
                            // same prefix.
                            xslTag = theXmlDocument.CreateElement("xsl", "value-of", "http://www.w3.org/1999/XSL/Transform");
                            xslName = theXmlDocument.CreateAttribute("select");
                            xslName.Value = prefix + text;
                            xslTag.Attributes.Append(xslName);
                            aNode.AppendChild(xslTag);

                            parent.ReplaceChild(aNode, node);
                            modified = true;
                        }
                    }
                }
            }

            // The file is rewritten and the view updated only after a replacement, which leaves
            // unchanged views untouched.
            if (modified == true)
            {
                strFormView = Utils.GetString(theXmlDocument);

                Utils.WriteFile(Utils.GetViewFilename(theMsxmlVersion, theView.Filename), strFormView);
                theView.Update();
            }

            #endregion URL control processing
        }


        /// <summary>
        /// Reads the schema file from tmpDir and stores three string arrays. If the document has no
        /// xsd:schema root, all three arrays are empty.
        /// </summary>
        private void ProcessSchema()
        {
            //load the schema named in schemaFile and collect the xpaths of non blank fields and the names and types of all elements
            XmlDocument theSchemaXmlDocument = new XmlDocument();
            theSchemaXmlDocument.Load(Path.Combine(tmpDir, schemaFile));

            XmlNamespaceManager theManager = Utils.LoadXmlNamespace(theSchemaXmlDocument);
            XmlNode theSchemaNode = theSchemaXmlDocument.SelectSingleNode("/xsd:schema", theManager);

            ArrayList nonBlankFields = new ArrayList();
            ArrayList elementNames = new ArrayList();
            ArrayList elementTypes = new ArrayList();

            if (theSchemaNode != null)
            {
                string targetNamespace = "";
                // targetNamespacePrefix actually holds the namespace URI. The loop finds the
                // xmlns: declaration with that URI and leaves its prefix in targetNamespace. For
                // example, xmlns:my with the same URI gives my. If none matches, targetNamespace
                // stays empty.
                string targetNamespacePrefix = theSchemaNode.Attributes["targetNamespace"].Value;
                for (int idxSchemaPrefix = 0; idxSchemaPrefix < theSchemaNode.Attributes.Count; idxSchemaPrefix++)
                {
                    if (theSchemaNode.Attributes[idxSchemaPrefix].Name.StartsWith("xmlns:"))
                    {
                        if (theSchemaNode.Attributes[idxSchemaPrefix].Value == targetNamespacePrefix)
                        {
                            targetNamespace = theSchemaNode.Attributes[idxSchemaPrefix].Name;
                            int idx = targetNamespace.IndexOf(":");
                            if (idx != -1)
                            {
                                targetNamespace = targetNamespace.Substring(idx + 1);
                                break;
                            }
                        }
                    }
                }

                //find the main structure of the schema
                if (topLevelElement == null)
                {
                    // Only the first child node is checked. If it has no name attribute, for
                    // example when it is a comment or an import, the root is taken to be myFields.
                    XmlNode theCurrentNode = theSchemaNode.FirstChild;
                    if (theCurrentNode != null && theCurrentNode.Attributes != null && theCurrentNode.Attributes["name"] != null)
                    {
                        topLevelElement = theCurrentNode.Attributes["name"].Value;
                    }
                    else
                    {
                        topLevelElement = "myFields";
                    }
                }

                //find all non blank reqired strings in the schema
                XmlNodeList theList = theSchemaXmlDocument.SelectNodes("//xsd:element[@type='" + targetNamespace + ":requiredString']", theManager);
                if (theList != null)
                {
                    if (theList.Count > 0)
                    {
                        for (int idxNodes = 0; idxNodes < theList.Count; idxNodes++)
                        {
                            // Each matched element is turned into an XPath by the shared helper,
                            // using the prefix found above.
                            nonBlankFields.Add(SharedInfra.Services.Utils.GetXPath(theSchemaXmlDocument, theManager, targetNamespace, theList[idxNodes]));
                        }
                    }
                }
                //find all other non blank fields in the schema
                theList = theSchemaXmlDocument.SelectNodes("//xsd:element[@type!='" + targetNamespace + ":requiredString' and @type!='xsd:string' and (not(@nillable) or @nillable != 'true')]", theManager);
                if (theList != null)
                {
                    if (theList.Count > 0)
                    {
                        for (int idxNodes = 0; idxNodes < theList.Count; idxNodes++)
                        {
                            nonBlankFields.Add(SharedInfra.Services.Utils.GetXPath(theSchemaXmlDocument, theManager, targetNamespace, theList[idxNodes]));
                        }
                    }
                }

                //record names and types of all fields
                theList = theSchemaXmlDocument.SelectNodes("//xsd:element", theManager);
                if (theList != null)
                {
                    if (theList.Count > 0)
                    {
                        for (int idxNodes = 0; idxNodes < theList.Count; idxNodes++)
                        {
                            // Elements without a name, such as ref elements, are skipped entirely.
                            // Every recorded name adds exactly one type, with unknown when there
                            // is no type attribute, so the two lists line up by index.
                            if (theList[idxNodes].Attributes != null && theList[idxNodes].Attributes["name"] != null)
                            {
                                elementNames.Add(theList[idxNodes].Attributes["name"].Value);

                                if (theList[idxNodes].Attributes["type"] != null)
                                {
                                    elementTypes.Add(theList[idxNodes].Attributes["type"].Value);
                                }
                                else
                                {
                                    elementTypes.Add("unknown");
                                }
                            }
                        }
                    }
                }
            }

            // ArrayList.ToArray with typeof(string) gives a string[], so the casts hold. The
            // arrays are assigned even when they are empty.
            this.nonBlankFields = (string[])(nonBlankFields.ToArray(typeof(string)));
            this.elements = (string[])(elementNames.ToArray(typeof(string)));
            this.elementTypes = (string[])(elementTypes.ToArray(typeof(string)));
        }


        /// <summary>
        /// Reads this view's structural-editing context-menu buttons from the manifest. Each
        /// button's caption is stored in a table keyed by the repeating section's last path
        /// segment, then by the action name after ::.
        /// </summary>
        private void ProcessXslRepeatingCaptions(FormView theView, XmlDocument theManifest)
        {
            // Build a hashtable describing the captions used for repeating sections so we can insert it into the generated XSL
            repeatingSectionCaptions = new Hashtable();

            XmlNamespaceManager manager = SharedInfra.Services.Utils.LoadXmlNamespace(theManifest);
            XmlNodeList viewNodeList = theManifest.SelectNodes("//xsf:view[@name='" + theView.Viewname + "']/xsf:menuArea[@name='msoStructuralEditingContextMenu']/xsf:button", manager);
            foreach (XmlNode node in viewNodeList)
            {
                // Every button matched here must have an xmlToEdit attribute, which links it to an
                // editing entry of the same view.
                string xmlToEditName = node.Attributes["xmlToEdit"].Value;
                XmlNode structureContext = theManifest.SelectSingleNode("//xsf:view[@name='" + theView.Viewname + "']/xsf:editing/xsf:xmlToEdit[@name='" + xmlToEditName + "']", manager);
                if (structureContext != null)
                {
                    if (structureContext.Attributes["item"] != null)
                    {
                        string structContext = structureContext.Attributes["item"].Value;

                        // Only items that contain a slash are used. For example,
                        // /my:myFields/my:group/my:row is keyed as my:row.
                        int idx = structContext.LastIndexOf("/");
                        if (idx != -1)
                        {
                            structContext = structContext.Substring(idx + 1);

                            // A caption table is created for the section even if this button turns
                            // out to lack an action or a caption.
                            Hashtable captions = (Hashtable)repeatingSectionCaptions[structContext];
                            if (captions == null)
                            {
                                captions = new Hashtable();
                                repeatingSectionCaptions[structContext] = captions;
                            }

                            if (node.Attributes["action"] != null && node.Attributes["caption"] != null)
                            {
                                string action = node.Attributes["action"].Value;
                                // Keeps the text after the double colon. For example,
                                // xCollection::insertBefore gives insertBefore. A later button
                                // with the same action replaces the earlier caption.
                                idx = action.IndexOf("::");
                                action = action.Substring(idx + 2);

                                captions[action] = node.Attributes["caption"].Value;
                            }
                        }
                    }
                }
            }
        }
    }
}
