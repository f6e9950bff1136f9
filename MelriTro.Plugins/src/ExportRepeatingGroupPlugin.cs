/*
 * Reads the workflow's form XML, selects every node matching the repeating-element XPath, and
 * turns each one into a JSON object that is then handed, as a single array, to ExportDataToList
 * for the named export list. Arguments are read from the hashtable built by ParseArguments; the
 * list name and key column also pass through ProcessArgumentSubstitutions with the form XML before
 * use. Column values are found relative to each repeating node through FindNode, while merge
 * fields are evaluated against the whole document, so a merge value repeats on every row. The
 * column types returned by GetExportListColumns decide whether a value is stored as a DateTime or
 * as text. A missing required argument, an XPath that finds no node or a column absent from the
 * export list raises an exception before ExportDataToList is reached, so no rows are written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Xml.XPath;
using MelriTro.SharedInfra;
using MelriTro.Plugins.PluginHelper;

namespace MelriTro.Plugins
{
    /// <summary>
    /// Workflow action that exports a repeating group to a list; form XML, arguments and the export
    /// helpers come from PluginCommon.
    /// </summary>
    class ExportRepeatingGroupPlugin : PluginCommon, IWFPluginAction
    {
        private ILogger logger;

        public ExportRepeatingGroupPlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = loggerFactory.CreateLogger<Wait>();
        }

        /// <summary>
        /// Returns true once ExportDataToList has been called; every failure surfaces as an
        /// exception rather than a false result.
        /// </summary>
        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");

            // Debugging
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("AppDomain.BaseDirectory: '{0}'", AppDomain.CurrentDomain.BaseDirectory);
                logger.LogDebug("Site Url: " + this.relativeURL);
                logger.LogDebug("Host: " + this.hostName);
                logger.LogDebug("Web Guid: " + this.webId);
                logger.LogDebug("List Name: " + this.listName);
                logger.LogDebug("List Guid: " + this.listId.ToString());
                logger.LogDebug("Item Id: " + this.itemId.ToString());
            }

            logger.LogInformation("About to get the list item.");

            logger.LogInformation("About to get the FormXml.");
            string inXml = this.FormXml;

            // Each argument is read by exact key, which is why the lookups below try several
            // spellings in turn.
            Hashtable arg = ParseArguments(this.arguments, false);

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("FormXml: {0}", inXml);
            }
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Arguments: {0}", this.arguments);
            }

            try
            {
                // The export list
                String listname = (string)arg["list"];
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Export List: {0}", listname);
                }
                // Fallback chain for the list name: "list", then "List", then "ExportList"; a null
                // or empty value at each step moves on to the next, and if all three are empty the
                // export stops with an exception.
                if (listname == null || listname.Length == 0)
                {
                    listname = (string)arg["List"];
                    if (listname == null || listname.Length == 0)
                    {
                        listname = (string)arg["ExportList"];
                        if (listname == null || listname.Length == 0)
                        {
                            throw new Exception("Plugin.ExportRepeatingGroup.MissingExportList");
                        }
                    }
                }
                // Substitution runs after the fallback, so whichever spelling supplied the name is
                // resolved against the form XML.
                listname = ProcessArgumentSubstitutions(listname, inXml);
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Export List: {0}", listname);
                }

                // The key column
                string keycolumn = (string)arg["keycolumn"];
                // The key column is optional; a null or empty value skips substitution and later
                // means no key is passed to the export.
                if (keycolumn != null && keycolumn.Length > 0)
                {
                    keycolumn = ProcessArgumentSubstitutions(keycolumn, inXml);
                }
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Key Column: {0}", keycolumn);
                }

                // Repeating Element
                String replement = (string)arg["repeatingelement"];
                if (replement == null || replement.Length == 0)
                {
                    replement = (string)arg["RepeatingElement"];
                    if (replement == null || replement.Length == 0)
                    {
                        throw new Exception("Plugin.ExportRepeatingGroup.MissingRepeatingElement");
                    }
                }
                // stripEscape removes every square bracket, so "[/my:fields/my:Items]" becomes
                // "/my:fields/my:Items"; it also removes brackets that belong to XPath predicates.
                replement = stripEscape(replement);
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Repeating Element: {0}", replement);
                }

                // Merge fields
                string merge = (string)arg["merge"];
                // The fallback to "Merge" happens only when "merge" is null; an empty string still
                // enters the parsing below.
                if (merge == null)
                {
                    merge = (string)arg["Merge"];
                }
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Merge: {0}", merge);
                }

                char[] splitpattern = { ',' };
                string[] splitmerge = { };
                Hashtable mergehash = new Hashtable();
                // Merge entries are comma-separated, and each is either a bare XPath or
                // "name=xpath".
                if (merge != null)
                {
                    logger.LogInformation("Merge fields is non-null.");
                    merge = stripEscape(merge);
                    splitmerge = merge.Split(splitpattern);
                    for (int i = 0; i < splitmerge.Length; i++)
                    {
                        // find the equal sign
                        int e = splitmerge[i].IndexOf("=");
                        // A bare XPath is keyed by the text after its last colon, e.g.
                        // "/my:fields/my:Total" gives key "Total" with the full path as the value;
                        // the first entry for a key wins.
                        if (e < 0)
                        {
                            // Put the full xpath to the field, but assign the field name as the key.
                            if (!mergehash.Contains(getFieldName(splitmerge[i].Trim())))
                                mergehash.Add(getFieldName(splitmerge[i].Trim()), splitmerge[i].Trim());
                        }
                        else
                        {
                            char[] splitpattern2 = { '=' };
                            // "Amount=/my:fields/my:Sum" gives key "Amount" and value
                            // "/my:fields/my:Sum"; anything after a second '=' is dropped, and the
                            // first entry for a key wins.
                            string[] splitmerge2 = splitmerge[i].Split(splitpattern2);
                            if (!mergehash.Contains(splitmerge2[0].Trim()))
                                mergehash.Add(splitmerge2[0].Trim(), splitmerge2[1].Trim());
                        }

                    }
                }

                // Column Map
                String columnmap = (string)arg["columnmap"];
                // As with merge, "ColumnMap" is tried only when "columnmap" is null.
                if (columnmap == null)
                {
                    columnmap = (string)arg["ColumnMap"];
                }
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Column map: {0}", columnmap);
                }
                string[] splitcolumnmap = { };
                Hashtable columnmaphash = new Hashtable();
                // Step 1, parse the Xml for the repeating items.
                XmlDocument ProcDataDom = new XmlDocument();
                // The whole form is parsed once; the namespace manager from LoadXmlNamespace is
                // used for every XPath below so that prefixed names resolve, and pnl drives both
                // column discovery and the output rows.
                ProcDataDom.LoadXml(inXml);
                XmlNamespaceManager nsmgr = LoadXmlNamespace(ProcDataDom);
                XmlNodeList pnl = ProcDataDom.SelectNodes(replement, nsmgr);

                if (columnmap != null && columnmap.Length > 0)
                {
                    logger.LogInformation("Column map is non-null.  About to process.");
                    // The column map is a comma-separated list of "Column=xpath" pairs; an entry
                    // that does not split into exactly two parts stops the export.
                    splitcolumnmap = columnmap.Split(splitpattern);
                    for (int i = 0; i < splitcolumnmap.Length; i++)
                    {
                        char[] splitpattern2 = { '=' };
                        string[] splitcolumnmap2 = splitcolumnmap[i].Split(splitpattern2);
                        if (splitcolumnmap2.Length != 2)
                        {
                            string format = String.Format("Plugin.ExportRepeatingGroup.InvalidColumnList", splitcolumnmap[i]);
                            throw new Exception(format);
                        }
                        string key = stripEscape(splitcolumnmap2[0].Trim());

                        // Note:  Remove the /TransactionData/ xml prefix.
                        string value2 = getRelativeXpath(stripEscape(splitcolumnmap2[1].Trim()));
                        // If a column is mapped twice, the first mapping is kept.
                        if (!columnmaphash.Contains(key))
                        {
                            // it doesn't already exist,
                            columnmaphash.Add(key, value2);
                        }
                    }
                    logger.LogInformation("Processed the column maps.");
                }
                else
                {
                    logger.LogInformation("Column map in null.  About to process based on field values.");
                    // Without a column map, every child of every repeating node that has zero or
                    // one child nodes becomes a column, so an element holding only text qualifies
                    // while one with two or more children is skipped. The key is the name after
                    // the prefix and the value is the qualified name, e.g. "my:Qty" maps Qty to
                    // my:Qty; columns are collected across all rows and the first occurrence wins.
                    foreach (XmlNode g in pnl)
                    {
                        foreach (XmlNode n in g.ChildNodes)
                        {
                            if (n.ChildNodes.Count == 0 || n.ChildNodes.Count == 1)
                            {
                                string key = n.Name.Trim();
                                string key2 = getFieldName(key).Trim();
                                if (!columnmaphash.Contains(key2))
                                {
                                    columnmaphash.Add(key2, key);
                                }
                            }
                        }
                    }
                    logger.LogInformation("Processed based on field values.");
                }


                int count = 0;

                // get the export list 

                Dictionary<string, string> exportlistcolumns = GetExportListColumns(listname);

                // Collects one JSON object per repeating node, in document order.
                JArray newitems = new JArray();
                foreach (XmlNode repeatingitem in pnl)
                {
                    count++;
                    JObject newitem = new JObject();
                    // check the key column
                    if (keycolumn != null && keycolumn.Length > 0)
                    {
                        logger.LogInformation("Key Column is non-null.");
                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("Key Column: {0}", keycolumn);
                        }
                        if (columnmaphash[keycolumn] != null)
                        {
                            logger.LogInformation("Key column is mapped.");
                            String keycolumnvalue = (string)columnmaphash[keycolumn];

                            // Only the part after the last '/' of the mapped XPath is kept before
                            // the key node is looked up under the repeating node.
                            int e = keycolumnvalue.LastIndexOf("/");
                            if (e != -1)
                            {
                                keycolumnvalue = keycolumnvalue.Substring(e + 1);
                            }
                            if (logger.IsEnabled(LogLevel.Debug))
                            {
                                logger.LogDebug("Key column XPath: {0}", keycolumnvalue);
                            }
                            XmlNode kn = FindNode(repeatingitem, nsmgr, keycolumnvalue);
                        }

                    }

                    // process the regular column list
                    foreach (string colkey in columnmaphash.Keys)
                    {
                        // get the element
                        String columnvalue = (string)columnmaphash[colkey];
                        // Each column XPath is resolved under the current repeating node; if no
                        // node is found, the whole export stops.
                        XmlNode columnvaluenode = FindNode(repeatingitem, nsmgr, columnvalue);
                        if (columnvaluenode == null)
                        {
                            string format = String.Format("Plugin.ExportRepeatingGroup.XPathNotFound", columnvalue);
                            throw new Exception(format);
                        }

                        var elementvalue = columnvaluenode.InnerText;

                        logger.LogInformation("About to get export list field type.");
                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("About to get the field '{0}' from the export list.", colkey);
                        }

                        // Every mapped column must exist in the export list, and otherwise a
                        // FinxException is thrown.
                        if (exportlistcolumns.ContainsKey(colkey))
                        {
                            if (exportlistcolumns[colkey] == "DateTime")
                            {
                                logger.LogInformation("The field type is a date.");
                                // An empty date leaves the property unset. Non-empty text goes
                                // through DateTime.Parse with the current culture, and text it
                                // cannot read throws FormatException.
                                if (elementvalue.Length > 0)
                                {
                                    DateTime dupdatedvalue = DateTime.Parse(elementvalue);
                                    logger.LogInformation("About to set the value.");
                                    if (logger.IsEnabled(LogLevel.Debug))
                                    {
                                        logger.LogDebug("Setting to the value: {0}", dupdatedvalue);
                                    }
                                    newitem[colkey] = dupdatedvalue;
                                }
                            }
                            else
                            {
                                logger.LogInformation("The field type is NOT a date or user.");
                                logger.LogInformation("About to set the value.");
                                if (logger.IsEnabled(LogLevel.Debug))
                                {
                                    logger.LogDebug("Setting to the value: {0}", elementvalue);
                                }
                                // Columns of any other type are stored as the element's raw text.
                                newitem[colkey] = elementvalue;
                            }
                        }
                        else
                        {
                            if (logger.IsEnabled(LogLevel.Debug))
                            {
                                logger.LogDebug("Invalid column: {0}", colkey);
                            }
                            throw new FinxException("INVALID_COLUMN", $"Invalid column: '{colkey}'");
                        }
                    }
                    // process the merge fields
                    foreach (string mergekey in mergehash.Keys)
                    {
                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("Processing Merge Field: {0}", mergekey);
                        }
                        string mergevalue = (string)mergehash[mergekey];
                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("Mapped Merge Field: {0}", mergevalue);
                        }

                        // Merge XPaths are evaluated from the document root, not from the
                        // repeating node, so every row receives the same merge value.
                        XmlNode mergevaluenode = ProcDataDom.SelectSingleNode(mergevalue, nsmgr);
                        if (mergevaluenode == null)
                        {
                            string format3 = String.Format("Plugin.ExportRepeatingGroup.XPathNotFound", mergevalue);
                            throw new Exception(format3);
                        }

                        // Merge keys are read with the dictionary indexer without a ContainsKey
                        // check, so a merge key that is not an export-list column throws
                        // KeyNotFoundException.
                        if (exportlistcolumns[mergekey] == "DateTime")
                        {
                            if (mergevaluenode.InnerText.Length > 0)
                            {
                                logger.LogInformation("About to set the value.");
                                DateTime dupdatedvalue = DateTime.Parse(mergevaluenode.InnerText);
                                if (logger.IsEnabled(LogLevel.Debug))
                                {
                                    logger.LogDebug("Setting to the value: {0}", dupdatedvalue);
                                }
                                // Merge fields are set after the columns, so if a merge key
                                // matches a column name, the merge value replaces the column value
                                // in the row.
                                newitem[mergekey] = dupdatedvalue;
                            }
                        }
                        else
                        {
                            logger.LogInformation("The field type is NOT a date or user.");
                            logger.LogInformation("About to set the value.");
                            if (logger.IsEnabled(LogLevel.Debug))
                            {
                                logger.LogDebug("Setting to the value: {0}", mergevaluenode.InnerText);
                            }
                            newitem[mergekey] = mergevaluenode.InnerText;
                        }
                    }
                    logger.LogInformation("About to update the new item.");
                    // Rows only accumulate here; nothing is sent to the list until the loop has
                    // finished.
                    newitems.Add(newitem);
                }
                // All rows go out in one call; when there is no key column, an empty string is
                // passed instead of null.
                logger.LogInformation("About to update the export list.");
                // Update the Export List database
                if (keycolumn != null && keycolumn.Length > 0)
                    ExportDataToList(listname, newitems, keycolumn);
                else
                    ExportDataToList(listname, newitems, "");
            }
            finally
            {
            }

            logger.LogDebug("Exiting");
            return true;
        }

        /// <summary>
        /// Returns the text after the last ':', e.g. "my:Total" gives "Total" and
        /// "/my:fields/my:Total" also gives "Total"; input without a colon is returned unchanged.
        /// </summary>
        private string getFieldName(String inName)
        {
            String fieldName = "";
            int e = inName.LastIndexOf(":");
            if (e == -1)
            {
                return inName;
            }
            else
            {
                fieldName = inName.Substring(e + 1);
                return fieldName;
            }
        }

        /// <summary>
        /// Returns the text after the last '/', e.g. "/my:fields/my:Qty" gives "my:Qty"; input
        /// without a slash is returned unchanged, and a trailing slash gives an empty string.
        /// </summary>
        private string getRelativeXpath(String inName)
        {
            String fieldName = "";
            int e = inName.LastIndexOf("/");
            if (e == -1)
            {
                return inName;
            }
            else
            {
                fieldName = inName.Substring(e + 1);
                return fieldName;
            }
        }

        /// <summary>
        /// The regex character class matches '[' and ']' individually and removes each occurrence,
        /// so "[a][b]" becomes "ab".
        /// </summary>
        private string stripEscape(String inStr)
        {
            return Regex.Replace(inStr, @"[\[\]]", string.Empty);
        }

    }
}
