/*
 * Selects the repeating nodes of the form XML in the same way as the list export, but writes them
 * as CSV text to a file instead of list items. The header row holds the column-map keys followed
 * by the merge keys; each repeating node then yields one line whose cells follow the same key
 * order. Every cell is wrapped in double quotes, with any inner quotes doubled. An XPath that
 * finds no node is logged and written as an empty quoted cell, so the row keeps its width. The
 * text is built in a StringWriter and passed to WriteFile, using the "filepath" argument after
 * substitution and after illegal characters are replaced with "_".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using MelriTro.SharedInfra;
using MelriTro.Plugins.PluginHelper;

namespace MelriTro.Plugins
{
    /// <summary>
    /// Workflow action that writes a repeating group from the form XML to a CSV file through
    /// PluginCommon helpers.
    /// </summary>
    public class ExportRepeatingGroupToFilePlugin : PluginCommon, IWFPluginAction
    {
        private ILogger logger;

        public ExportRepeatingGroupToFilePlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = loggerFactory.CreateLogger<Wait>();
        }

        /// <summary>
        /// Returns true after WriteFile has been called.
        /// </summary>
        public bool OnWorkFlowEvent()
        {
            Dictionary<object, object> data = new Dictionary<object, object>();
            Dictionary<object, object> jobdata = new Dictionary<object, object>();

            string inXml = this.FormXml;

            Hashtable arg = ParseArguments(this.arguments, false);

            string filepath = (string)arg["filepath"];
            if (filepath == null || filepath.Length == 0)
            {
                logger.LogInformation("Plugin.ExportRepeatingGroup.MissingFilePath");
            }
            filepath = filepath.Trim();
            filepath = ProcessArgumentSubstitutions(filepath, inXml);

            // The illegal-character replacement runs on the substituted path, so it also covers
            // parts of the path taken from the form.
            filepath = ReplaceIllegalCharactersInFilePath(filepath, "_");

            // -- Get the Xpath set up for the Repeating Group
            String replement = (string)arg["repeatingelement"];
            if (replement == null || replement.Length == 0)
            {
                replement = (string)arg["RepeatingElement"];
                if (replement == null || replement.Length == 0)
                {
                    logger.LogInformation("Plugin.ExportRepeatingGroup.MissingRepeatingElement");
                }
            }

            // Square brackets are removed from the XPath, including any that belong to predicates.
            replement = stripEscape(replement);
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Repeating Element: {0}", replement);
            }
            // -- Merge Fields
            string merge = (string)arg["merge"];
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

            // Merge parsing matches the list export: a bare XPath is keyed by the name after its
            // last ':', "name=xpath" is keyed by name, and the first entry for a key wins.
            if (merge != null)
            {
                logger.LogInformation("Merge fields is non-null.");
                merge = stripEscape(merge);
                splitmerge = merge.Split(splitpattern);
                // find the equal sign
                int e = merge.IndexOf("=");
                for (int i = 0; i < splitmerge.Length; i++)
                {
                    if (splitmerge[i].IndexOf("=") < 0)
                    {
                        // Put the full xpath to the field, but assign the field name as the key.                        
                        if (!mergehash.Contains(getFieldName(splitmerge[i].Trim()))) {
                            mergehash.Add(getFieldName(splitmerge[i].Trim()), splitmerge[i].Trim());
                        }
                    }
                    else
                    {
                        char[] splitpattern2 = { '=' };
                        string[] splitmerge2 = splitmerge[i].Split(splitpattern2);
                        if (!mergehash.Contains(splitmerge2[0].Trim()))
                        {
                            mergehash.Add(splitmerge2[0].Trim(), splitmerge2[1].Trim());
                        }
                    }

                }
            }

            // Convert.ToString turns a missing value into an empty string, so here "ColumnMap" is
            // tried when "columnmap" is null or empty.
            String columnmap = Convert.ToString(arg["columnmap"]);
            if (string.IsNullOrEmpty(columnmap))
            {
                columnmap = Convert.ToString(arg["ColumnMap"]);
            }
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Column map: {0}", columnmap);
            }

            string[] splitcolumnmap = { };
            // NameValueCollection returns keys in the order they were added, which fixes the CSV
            // column order; its default key comparison ignores case, so "Qty" and "qty" count as
            // one column.
            NameValueCollection columnmaphash = new NameValueCollection();

            // Step 1, parse the Xml for the repeating items.
            XmlDocument ProcDataDom = new XmlDocument();
            ProcDataDom.LoadXml(inXml);
            XmlNamespaceManager nsmgr = LoadXmlNamespace(ProcDataDom);
            XmlNodeList pnl = ProcDataDom.SelectNodes(replement, nsmgr);

            if (columnmap != null && columnmap.Length > 0)
            {
                logger.LogInformation("Column map is non-null.  About to process.");
                splitcolumnmap = columnmap.Split(splitpattern);
                for (int i = 0; i < splitcolumnmap.Length; i++)
                {
                    char[] splitpattern2 = { '=' };
                    string[] splitcolumnmap2 = splitcolumnmap[i].Split(splitpattern2);
                    if (splitcolumnmap2.Length != 2)
                    {
                        logger.LogInformation("Plugin.ExportRepeatingGroup.InvalidColumnList");
                    }
                    string key = stripEscape(splitcolumnmap2[0].Trim());

                    // Note:  Remove the /TransactionData/ xml prefix.
                    string value2 = getRelativeXpath(stripEscape(splitcolumnmap2[1].Trim()));
                    // A key is added only while it holds no non-empty value.
                    if (string.IsNullOrEmpty(columnmaphash[key]))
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
                foreach (XmlNode g in pnl)
                {                    
                    foreach (XmlNode n in g.ChildNodes)
                    {                        
                        // With no column map, children that have zero or one child node become
                        // columns, keyed by their unprefixed name and mapped to their qualified
                        // name.
                        if (n.ChildNodes.Count == 0 || n.ChildNodes.Count == 1)
                        {
                            string key = n.Name.Trim();
                            string key2 = getFieldName(key).Trim();
                            if (string.IsNullOrEmpty(columnmaphash[key2]))
                            {
                                columnmaphash.Add(key2, key);
                            }
                        }
                    }
                }
                logger.LogInformation("Processed based on field values.");
            }
            // Create in memory stream
            StringWriter m = new StringWriter();
            
            // Header row
            bool first = false;
            foreach (String key in columnmaphash.Keys)
            {
                if (first)
                {
                    m.Write(",");
                }
                // Quotes are doubled to keep the cell valid CSV, e.g. He said "Hi" becomes "He
                // said ""Hi""".
                string key2 = key.Replace("\"", "\"\"");
                m.Write("\"");
                m.Write(key2);
                m.Write("\"");
                first = true;
            }
            // The header and each data row enumerate the same unchanged merge hashtable, so merge
            // cells line up with their headers even though the order is the hashtable's own.
            foreach (String key in mergehash.Keys)
            {
                if (first)
                {
                    m.Write(",");
                }
                string key2 = key.Replace("\"", "\"\"");
                m.Write("\"");
                m.Write(key2);
                m.Write("\"");
                first = true;
            }
            m.WriteLine("");
            

            // Get Data
            foreach (XmlNode n in pnl)
            {
                // first write out the column values
                
                first = false;
                // first is reset before this loop, so each data row starts without a leading
                // comma.
                foreach (String key in columnmaphash.Keys)
                {
                    if (logger.IsEnabled(LogLevel.Debug))
                    {
                        logger.LogDebug("Processing Field: {0}", key);
                    }
                    // Find the xpath
                    String value = columnmaphash[key];
                    if (logger.IsEnabled(LogLevel.Debug))
                    {
                        logger.LogDebug("Mapped XPath: {0}", value);
                    }

                    // Column XPaths are resolved under the current repeating node.
                    XmlNode vn = FindNode(n, nsmgr, value);
                    if (vn == null)
                    {
                        logger.LogInformation("Plugin.ExportRepeatingGroup.XPathNotFound");
                    }

                    if (first)
                    {
                        m.Write(",");
                    }
                    // A missing node becomes an empty string, so the row still has one cell per
                    // header.
                    string value2 = SafeToString(vn == null ? "" : vn.InnerText);
                    value2 = value2.Replace("\"", "\"\"");
                    m.Write("\"");
                    m.Write(value2);
                    m.Write("\"");
                    first = true;
                }
                // Then process the merge fields
                foreach (String key in mergehash.Keys)
                {
                    if (logger.IsEnabled(LogLevel.Debug))
                    {
                        logger.LogDebug("Processing Merge Field: {0}", key);
                    }
                    string value = (String)mergehash[key];
                    if (logger.IsEnabled(LogLevel.Debug))
                    {
                        logger.LogDebug("Mapped Merge Field: {0}", value);
                    }

                    // Merge XPaths are resolved from the document root, so every row repeats the
                    // same merge values.
                    XmlNode vn = ProcDataDom.SelectSingleNode(value, nsmgr);
                    if (vn == null)
                    {
                        logger.LogInformation("Plugin.ExportRepeatingGroup.XPathNotFound");
                    }

                    if (first)
                    {
                        m.Write(",");
                    }
                    string value2 = SafeToString(vn == null ? "" : vn.InnerText);
                    value2 = value2.Replace("\"", "\"\"");
                    m.Write("\"");
                    m.Write(value2);
                    m.Write("\"");
                    first = true;
                }
                // Each row ends with Environment.NewLine.
                m.WriteLine("");
            }
            // Closing a StringWriter keeps its buffer, so ToString still returns the full text.
            m.Close();

            // Post the data
            WriteFile(filepath, m.ToString());

            logger.LogDebug("Exiting");
            return true;
        }

        /// <summary>
        /// Returns the text after the last ':', e.g. "my:Qty" gives "Qty"; input without a colon is
        /// returned unchanged.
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
        /// without a slash is returned unchanged.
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
        /// Removes every '[' and ']', e.g. "[/my:fields]" gives "/my:fields".
        /// </summary>
        private string stripEscape(String inStr)
        {
            String outStr = inStr.Replace("[", "");
            outStr = outStr.Replace("]", "");
            return outStr;
        }

    }
}
