/*
 * Writes values from the plugin arguments into the text of nodes in the work item's form XML, then
 * saves the changed XML back to the item. OnWorkFlowEvent parses the arguments and loads FormXml.
 * It then applies the xpath/value pairs in the order xpath, xpath0, xpath1, xpath2 and so on,
 * replacing the text of every node each xpath selects. stripEscape cleans each xpath first, and
 * ifMarkedForEncryption collects the xpaths whose first match carries enc="true" so they can be
 * encrypted after all writes. The item is saved only when at least one node was written.
 */
using Microsoft.Extensions.Logging;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using System;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.Plugins.Impl
{
    public class SetFormDataPlugin : PluginCommon, IWFPluginAction
    {
        #region Fields

        private ILogger logger;
        private Hashtable symTable = new Hashtable();

        #endregion

        #region Constructors

        public SetFormDataPlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<SetColumn>(loggerFactory);
        }

        #endregion

        #region IWFPluginAction Members

        /// <summary>
        /// Run the plugin after a workflow event
        /// </summary>
        /// <returns></returns>
        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering OnWorkFlowEvent of SetFormData Plugin");
            logger.LogDebug("Entering");

            var data = new Dictionary<object, object>();
            var data1 = new Dictionary<object, object>();
            // Holds the xpaths whose first matched node is flagged for encryption, and is handed
            // to InternalProcessData before saving; an xpath given in two pairs is added twice.
            var existingColumns = new List<string>();
            Hashtable argHash = ParseArguments(arguments, false);
            var theXml = FormXml;
            ProcessArgumentSubstitutions(argHash, theXml);
            var doc = new XmlDocument();
            // LoadXml throws an XmlException when FormXml is not well-formed, and then nothing is
            // written or saved.
            doc.LoadXml(theXml);
            // Set only when a node's text is actually written, and it alone decides whether the
            // encrypt-and-save step at the end runs.
            var found = false;
            XmlNamespaceManager nsmgr = LoadXmlNamespace(doc);

            // A pair is skipped when either its xpath or its value argument is missing. When
            // several pairs select the same node, the later pair's value wins, since the
            // unnumbered pair runs before xpath0 and the numbered ones.
            if (argHash["xpath"] != null && argHash["value"] != null)
            {
                logger.LogDebug("BRANCH: xpath and value were non-null.");

                logger.LogDebug("XPath argument: {0}", argHash["xpath"]);

                // For example an argument of [/root/field] is evaluated as /root/field.
                string xpath = stripEscape((string)argHash["xpath"]);
                XmlNodeList selectednodes = doc.SelectNodes(xpath, nsmgr);
                if (selectednodes != null && selectednodes.Count > 0)
                {
                    // Only the first matched node's enc attribute is checked, and that decision
                    // covers every node the xpath selects.
                    if (ifMarkedForEncryption(selectednodes[0]))
                    {
                        existingColumns.Add(xpath);
                        logger.LogDebug("Value has been marked for encryption for XPath: {0}.", xpath);
                    }

                    foreach (XmlNode node in selectednodes)
                    {
                        logger.LogDebug("BRANCH: Selected path was non-null.");
                        // Setting InnerText replaces any child elements of the node with a single
                        // text node holding the value.
                        node.InnerText = (string)argHash["value"];
                        found = true;
                    }
                }
                else
                {
                    logger.LogDebug("No nodes found for XPath: '{0}'.", xpath);
                }
            }

            if ((argHash["xpath0"] != null) && (argHash["value0"] != null))
            {
                logger.LogDebug("BRANCH: xpath0 and value0 were non-null.");
                logger.LogDebug("XPath0 argument: {0}", argHash["xpath0"]);
                logger.LogDebug("Value0 argument: {0}", argHash["value0"]);
                string xpath = stripEscape((string)argHash["xpath0"]);
                XmlNodeList selectednodes = doc.SelectNodes(xpath, nsmgr);
                if (selectednodes != null && selectednodes.Count > 0)
                {
                    if (ifMarkedForEncryption(selectednodes[0]))
                    {
                        existingColumns.Add(xpath);
                        logger.LogDebug("Value has been marked for encryption for XPath: {0}.", xpath);
                    }

                    foreach (XmlNode node in selectednodes)
                    {
                        logger.LogDebug("BRANCH: Selected path was non-null.");
                        node.InnerText = (string)argHash["value0"];
                        found = true;
                    }
                }
                else
                {
                    logger.LogDebug("No nodes found for XPath: '{0}'.", xpath);
                }
            }
            // Numbered pairs start at 1 and must be consecutive: the loop stops at the first index
            // whose xpath or value is missing, so with xpath1 and xpath3 given, xpath3 is never
            // read.
            var i = 1;
            logger.LogInformation("About to iterate over xpaths and values.");
            while ((argHash["xpath" + i.ToString()] != null) && (argHash["value" + i.ToString()] != null))
            {
                string xpath = stripEscape((string)argHash["xpath" + i.ToString()]);
                logger.LogDebug("XPath: {0}", xpath);
                XmlNodeList selectednodes = doc.SelectNodes(xpath, nsmgr);
                if (selectednodes != null && selectednodes.Count > 0)
                {
                    if (ifMarkedForEncryption(selectednodes[0]))
                    {
                        existingColumns.Add(xpath);
                        logger.LogDebug("Value has been marked for encryption for XPath: {0}.", xpath);
                    }

                    foreach (XmlNode node in selectednodes)
                    {
                        node.InnerText = (string)argHash["value" + i.ToString()];
                        found = true;
                    }
                }
                else
                {
                    logger.LogDebug("No nodes found for XPath: '{0}'.", xpath);
                }

                i++;
            }
            logger.LogInformation("Iterated over xpaths and values.");


            if (found)
            {
                logger.LogInformation("BRANCH: Item was updated.");

                // Encryption runs after every write so it sees the new values, and then the
                // document is serialized for saving.
                encryption.InternalProcessData(doc, nsmgr, existingColumns, EncryptionOperation.Encrypt, false, WFConstants.EncryptionKey);
                theXml = GetString(doc);

                var listfieldstoUpdate = new List<string>();
                // Only the FormXml field of the item is named for update.
                listfieldstoUpdate.Add("FormXml");

                // Wait blocks the workflow thread until the update finishes; an exception from
                // UpdateFormItem surfaces here wrapped in an AggregateException.
                Task.Run(async () =>
                {
                    await dataFileService.UpdateFormItem(finxContext, ItemId, theXml, "", listfieldstoUpdate);
                }).Wait();
            }

            logger.LogDebug("Exiting OnWorkFlowEvent of SetFormData Plugin");

            // Returns true on every path that completes, whether or not any node matched.
            return true;
        }

        /// <summary>
        /// Strips Escape brackets
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        private string stripEscape(string inStr)
        {
            logger.LogDebug("Entering stripEscape");
            logger.LogDebug("String: {0}", inStr);
            
            // An empty string throws IndexOutOfRangeException here, and so does a lone "[" at the
            // next check once it has been reduced to empty. At most one bracket is removed from
            // each end.
            if (inStr[0] == '[')
            {
                inStr = inStr.Substring(1);
            }
            if (inStr[inStr.Length - 1] == ']')
            {
                inStr = inStr.Substring(0, inStr.Length - 1);
            }

            logger.LogDebug("Return: {0}", inStr);
            logger.LogDebug("Exiting stripEscape");

            return inStr;
        }

        /// <summary>
        /// check for encrypted keyword
        /// </summary>
        /// <param name="pxmlNode"></param>
        /// <returns></returns>
        private bool ifMarkedForEncryption(XmlNode pxmlNode)
        {
            logger.LogDebug("Entering ifMarked For Encryption");
            var markedforEncryption = false;
            // XmlNode.Attributes is null for nodes that are not elements, such as text or
            // attribute nodes picked by an xpath, and then this line throws a
            // NullReferenceException.
            var attribute = pxmlNode.Attributes["enc"];
            if (attribute != null)
            {
                if (attribute.Value != null)
                {
                    // The match is exact and case-sensitive, so "True" or "1" leave the node
                    // unmarked.
                    if (attribute.Value == "true")
                    {
                        markedforEncryption = true;
                    }
                }
            }
            logger.LogDebug("Exiting ifMarked For Encryption");
            return markedforEncryption;
        }
        #endregion
    }
}
