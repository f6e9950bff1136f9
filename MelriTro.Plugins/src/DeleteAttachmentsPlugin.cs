/*
 * Deletes the attachments of one form item that belong to a single binding. The parameterless
 * OnWorkFlowEvent reads the binding name from the plugin arguments and fetches the item's
 * attachment list as XML from dataFileService. It collects the Name attribute of every Attachment
 * whose Binding attribute matches, then passes those names to DeleteFormAttachments and waits for
 * it. The XML-string overload returns true without doing anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using MelriTro.DAL;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra;
using MelriTro.Plugins.PluginHelper;
using System.Data.Odbc;

namespace MelriTro.Plugins
{
    public class DeleteAttachmentsPlugin : PluginCommon, IWFPluginAction
    {
        private ILogger logger;
        Dictionary<string, string> _fileMetaData = new Dictionary<string, string>();

        public DeleteAttachmentsPlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<ApproveFile>(loggerFactory);
        }
        /// <summary>
        /// No-op override of the base handler; the deletion happens in the parameterless overload
        /// below.
        /// </summary>
        public override bool OnWorkFlowEvent(string theXml)
        {

            return true;
        }
        #region IWFPluginAction Members

        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Site URL: " + relativeURL);
                logger.LogDebug("Host: " + hostName);
                logger.LogDebug("Web Guid: " + webId);
                logger.LogDebug("List Name " + listName);
                logger.LogDebug("List Guid: " + listId.ToString());
                logger.LogDebug("Item Id: " + ItemId.ToString());
            }

            Hashtable hashTable = ParseArguments(arguments, true);

            // A missing "binding" key gives null from the Hashtable; concatenated into the XPath
            // it becomes an empty string, so only attachments with Binding='' would match.
            string binding = (string)hashTable["binding"];

            string theAttachments = dataFileService.GetFormAttachmentXML(ItemId);
            List<string> theDeletions = new List<string>();

            XmlDocument doc = new XmlDocument();
            // With no resolver, the loader does not fetch DTDs or external entities referenced by
            // the attachment XML.
            doc.XmlResolver = null;
            doc.LoadXml(theAttachments);
            // For binding "Photos" the query is /Attachments/Attachment[@Binding='Photos'],
            // matching only Attachment children of the Attachments root element.
            XmlNodeList xNodes = doc.SelectNodes("/Attachments/Attachment[@Binding='" + binding + "']");

            if (xNodes != null)
            {
                foreach (XmlNode xNode in xNodes)
                {
                    // A matched node without a Name attribute makes Attributes["Name"] null and
                    // throws NullReferenceException here.
                    theDeletions.Add(xNode.Attributes["Name"].Value);
                }
            }

            // The list is passed even when no attachment matched; the blocking wait makes any
            // failure surface from this method.
            var task = Task.Run(async () => await dataFileService.DeleteFormAttachments(ItemId, theDeletions));
            task.Wait();
            return true;
        }

        #endregion
    }
}
