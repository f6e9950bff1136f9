/*
 * Publishes the solution document's transaction and query scripts as web services and writes the
 * resulting service ids back into the same XmlDocument. publishScriptsWebServices has three
 * loaders unpack each script's content into subfolders of a temporary directory and turn every
 * ScriptMapping child into a script object. It then asks the IWSDLService to publish each script
 * that is flagged, has no stored id, or whose id the service no longer reports. Finally it stamps
 * ids or third-party URLs into the Wsdl attributes of matching WebService nodes, and ResetFlags
 * clears the republish flags and stores the ids in each mapping's JSON; any exception becomes a
 * failure response, and a finally block deletes the temporary directory.
 */
#region Require the following directives for Talberen scripts/projects

using MelriTro.ComposerFormPackager;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Shared;
using Talberen.Solution;
using SystemUsageLevel = Talberen.Solution.SystemUsageLevel;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using MelriTro.SharedInfra.IServices.IS;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.FR.Constant;

#endregion

namespace MelriTro.WF.Services
{
    /// <summary>
    /// Publish web services
    /// </summary>
    public class PublishWebService : IPublishWebService
    {
        private readonly ILogger<ImportService> logger;
        private readonly FinxContext finxContext = null;
        /// <summary>
        /// Set once by the constructor and used both to check whether a stored service id still
        /// exists and to publish scripts.
        /// </summary>
        private IWSDLService wsdlService = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="finxContext"></param>
        /// <param name="wSDLService"></param>
        public PublishWebService(ILogger<ImportService> logger, FinxContext finxContext, IWSDLService wSDLService)
        {
            this.logger = logger;
            this.finxContext = finxContext;
            this.wsdlService = wSDLService;
        }

        /// <summary>
        /// Steps run in a fixed order: load all three kinds, publish transaction scripts and then
        /// query scripts, then write ids into the document and reset flags. Nothing is written to
        /// solutionDoc until both publish loops finish, so an error while publishing leaves the
        /// document unchanged and the ids returned for earlier scripts are not recorded in it.
        /// </summary>
        public async Task<SharedInfra.ServiceResponse<object>> publishScriptsWebServices(XmlDocument solutionDoc, bool isRepublishRequired)
        {
            logger.LogDebug("Entering");
            List<String> lstErrors = new List<String>();
            var serviceResponse = new ServiceResponse<object>();
            // Created before the try so that the finally block can delete it on every path; the
            // loaders create the transaction, query and webservice subfolders inside it.
            var slnTempDir = Utils.GetTemporaryDirectory();
            try
            {
                // SelectSingleNode returns null when the logon type element is absent, so a
                // missing element throws here and the call returns a failure before anything is
                // loaded or published.
                string strSAPLogonType = solutionDoc.SelectSingleNode(".//SAPLogonType").InnerText.Trim();

                // Only direct children of the SolutionModel root are read. The same node lists are
                // passed to ResetFlags later, so the flags are cleared on exactly the elements
                // that were loaded.
                XmlNodeList txScriptsNodes = solutionDoc.SelectNodes("/SolutionModel/TransactionScript");
                XmlNodeList qyScriptsNodes = solutionDoc.SelectNodes("/SolutionModel/QueryScript");
                XmlNodeList wsScriptsNodes = solutionDoc.SelectNodes("/SolutionModel/WebService");
                // Each loader yields one object per ScriptMapping child, so a script element with
                // two mappings gives two entries that share one saved file.
                var txScripts = loadTransactionScripts(solutionDoc, txScriptsNodes, slnTempDir);
                var qyScripts = loadQueryScripts(solutionDoc, qyScriptsNodes, slnTempDir);
                var wsScripts = loadWebServices(wsScriptsNodes, slnTempDir);
                ServiceResponse<PublishResponseEntity> response = null;
                logger.LogDebug("Is Republish Required is True");
                foreach (TransactionScript txs in txScripts)
                {
                    // The || chain short-circuits, so the remote lookup runs only when RePublish
                    // is false and an id is stored. Example: RePublish false and WsdlUrl holding a
                    // Guid the service reports as missing gives Result false, and the script is
                    // published again. A WsdlUrl that is not a Guid makes new Guid throw, which
                    // fails the whole call.
                    if (txs.RePublish 
                            || string.IsNullOrWhiteSpace(txs.WsdlUrl) 
                            || (!(await this.wsdlService.CheckServiceByServiceId(new Guid(txs.WsdlUrl))).Result))
                    {
                        var spp = new ServerPublishProperties();
                        // When the mapping does not use a system post user, an empty string is
                        // sent instead of the stored user name.
                        if (txs.SystemPostOrDelegate)
                        {
                            spp.SystemPostUser = txs.SystemPostUserName;
                        }
                        else
                        {
                            spp.SystemPostUser = string.Empty;
                        }

                        spp.ServiceName = txs.WebServiceName;
                        spp.ProductType = ProductType.Transaction;
                        spp.IsAsync = true;
                        spp.ServiceDescription = txs.WebServiceDescription;
                        spp.EnableCache = false;
                        spp.ConnectionName = txs.SapServer;
                        // Checked after the properties are filled but before any file is read or
                        // request sent, so a missing server stops the whole run at this script.
                        if (string.IsNullOrEmpty(txs.SapServer))
                        {
                            throw new Exception(string.Format("SAP Server missing for script {0}", txs.ScriptName));
                        }

                        var scriptEntity = new ServerScriptEntity();
                        // Reads the file named by ScriptName from the transaction folder through
                        // the same path check the loader used; if no such file was saved,
                        // ReadAllBytes throws and the call fails.
                        scriptEntity.ScriptBlob = File.ReadAllBytes(GetPathInFolder(Path.Combine(slnTempDir, "transaction"), txs.ScriptName));
                        var prop = new ScriptProps();
                        prop.ScriptName = txs.WebServiceName;
                        // Transaction scripts go out with this script type and
                        // ProductType.Transaction; the query loop below differs only in
                        // SapDownload, ProductType.Query and the query folder.
                        prop.ScriptType = "SapUpload";
                        scriptEntity.ScriptProps = prop;
                        var requestEntity = new PublishRequestEntity();
                        var scriptInfo = new List<ServerScriptEntity>() { scriptEntity };
                        requestEntity.PublishProperties = spp;
                        requestEntity.Scripts = scriptInfo;
                        response = await this.wsdlService.Publish(requestEntity);
                        // The returned ServiceId becomes the script's WsdlUrl. Later steps write
                        // it into the Wsdl attribute and the mapping JSON, and the next run passes
                        // it to CheckServiceByServiceId.
                        txs.WsdlUrl = response.Result.ServiceId.ToString();
                    }
                }

                foreach (QueryScript qys in qyScripts)
                {
                    // Same publish decision as for transaction scripts, including the
                    // FormatException when the stored id is not a Guid.
                    if (qys.RePublish || string.IsNullOrWhiteSpace(qys.WsdlUrl) || (!(await this.wsdlService.CheckServiceByServiceId(new Guid(qys.WsdlUrl))).Result))
                    {
                        var spp = new ServerPublishProperties();
                        if (qys.SystemPostOrDelegate)
                        {
                            spp.SystemPostUser = qys.SystemPostUserName;
                        }
                        else
                        {
                            spp.SystemPostUser = string.Empty;
                        }

                        spp.ServiceName = qys.WebServiceName;
                        spp.ProductType = ProductType.Query;
                        spp.IsAsync = true;
                        spp.ServiceDescription = qys.WebServiceDescription;
                        spp.EnableCache = false;
                        spp.ConnectionName = qys.SapServer;
                        if (string.IsNullOrEmpty(qys.SapServer))
                        {
                            throw new Exception(string.Format("SAP Server missing for script {0}", qys.ScriptName));
                        }

                        var scriptEntity = new ServerScriptEntity();
                        scriptEntity.ScriptBlob = File.ReadAllBytes(GetPathInFolder(Path.Combine(slnTempDir, "query"), qys.ScriptName));
                        var prop = new ScriptProps();
                        prop.ScriptName = qys.WebServiceName;
                        prop.ScriptType = "SapDownload";
                        scriptEntity.ScriptProps = prop;
                        var requestEntity = new PublishRequestEntity();
                        var scriptInfo = new List<ServerScriptEntity>() { scriptEntity };
                        requestEntity.PublishProperties = spp;
                        requestEntity.Scripts = scriptInfo;
                        response = await this.wsdlService.Publish(requestEntity);
                        qys.WsdlUrl = response.Result.ServiceId.ToString();
                    }
                }

                if (lstErrors.Count == 0)
                {
                    // isRepublishRequired only changes which of these two messages is logged;
                    // whether a script is published is decided per script above.
                    if (isRepublishRequired == false)
                    {
                        logger.LogDebug("Webservices retrieved successfully.");
                    }
                    else
                    {
                        logger.LogDebug("Webservices published successfully.");
                    }

                    // Every WebService element with a matching Name attribute gets the id, so
                    // duplicate elements all receive the same value. Scripts that were not
                    // published write back the id they were loaded with.
                    foreach (TransactionScript txScript in txScripts)
                    {
                        XmlNodeList theNodes = solutionDoc.SelectNodes
                            ("/SolutionModel/HomeNet/Process/TalberenWebServices/WebService[@Name='" 
                            + txScript.WebServiceName + "']");
                        if (theNodes != null && theNodes.Count > 0)
                        {
                            for (int i = 0, c = theNodes.Count; i < c; i++)
                            {
                                ((XmlElement)theNodes.Item(i)).SetAttribute("Wsdl", txScript.WsdlUrl);
                            }
                        }
                    }

                    foreach (QueryScript qyScript in qyScripts)
                    {
                        XmlNodeList theNodes = solutionDoc.SelectNodes
                            ("/SolutionModel/HomeNet/Process/TalberenWebServices/WebService[@Name='" 
                            + qyScript.WebServiceName + "']");
                        if (theNodes != null && theNodes.Count > 0)
                        {
                            for (int i = 0, c = theNodes.Count; i < c; i++)
                            {
                                ((XmlElement)theNodes.Item(i)).SetAttribute("Wsdl", qyScript.WsdlUrl);
                            }
                        }
                    }

                    // Third-party services are not published here; their URL is copied into the
                    // Wsdl attribute as is.
                    foreach (ThirdPartyWebservice wsScript in wsScripts)
                    {
                        XmlNodeList theNodes = solutionDoc.SelectNodes
                            ("/SolutionModel/HomeNet/Process/TalberenWebServices/WebService[@Name='" 
                            + wsScript.Name + "']");
                        if (theNodes != null && theNodes.Count > 0)
                        {
                            for (int i = 0, c = theNodes.Count; i < c; i++)
                            {
                                ((XmlElement)theNodes.Item(i)).SetAttribute("Wsdl", wsScript.URL);
                            }
                        }
                    }

                    // Runs after the Wsdl attributes are set, because ResetFlags copies each
                    // in-memory WsdlUrl into the matching mapping JSON. Each kind is reset only
                    // against its own list of scripts.
                    ResetFlags(txScriptsNodes, txScripts.ToList<ITalberenScript>());
                    ResetFlags(qyScriptsNodes, qyScripts.ToList<ITalberenScript>());
                }
                else
                {
                    if (lstErrors.Count > 0)
                    {
                        string strErrorMessage = string.Join("\r\n", lstErrors.ToArray());

                        logger.LogError("Please correct below errors and try again.");
                        throw new Exception("Please correct below errors and try again.\r\n" + strErrorMessage);
                    }
                }

                // The same XmlDocument instance that was passed in is returned, now carrying the
                // updated attributes and mapping JSON.
                serviceResponse.Result = solutionDoc;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, loading, remote calls or ResetFlags all land here.
                // Result is left unassigned, and the message is prefixed with fixed text.
                serviceResponse.AddError("ErrorInPublishingWebServices", "Error in Publish webservices:" + ex.Message).ResponseStatus = ResponseStatus.Failure;
            }
            finally
            {
                // Delete the temporary directory
                Directory.Delete(slnTempDir, true);
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Load the transaction scripts from the nodes in solution package document.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="tempDir">The temporary directory.</param>
        /// <returns></returns>
        private List<TransactionScript> loadTransactionScripts(XmlDocument solutionDocument, XmlNodeList nodes, string tempDir)
        {
            logger.LogDebug("Entering");

            List<TransactionScript> trScripts = new List<TransactionScript>();

            // The transaction subfolder is where the publish loop later looks for the saved files.
            string txScriptsPath = Path.Combine(tempDir, "transaction");

            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(txScriptsPath);
            
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlElement txScript = (XmlElement)nodes.Item(i);

                string txrPath = null;

                // A rejected name or undecodable content is only logged. txrPath becomes null and
                // the mappings are still loaded, so the failure surfaces later only if that script
                // is published and its file is read.
                try
                {
                    txrPath = GetPathInFolder(txScriptsPath, txScript.GetAttribute("name"));
                    File.Create(txrPath).Close();
                    // Content holds the script as Base64. A missing Content element makes
                    // SelectSingleNode return null, which lands in the catch like a decoding
                    // error.
                    File.WriteAllBytes(txrPath, Convert.FromBase64String(txScript.SelectSingleNode("Content").InnerText));
                }
                catch (Exception e)
                {
                    logger.LogWarning("Error saving TxR file!", e);
                    txrPath = null;
                }

                XmlNodeList webSvcScriptMappings = txScript.SelectNodes("ScriptMapping");
                if (webSvcScriptMappings != null && webSvcScriptMappings.Count > 0)
                {
                    foreach (XmlElement webSvcNode in webSvcScriptMappings)
                    {
                        string webSvcName = webSvcNode.GetAttribute("name");
                        // Each mapping's inner text is a JSON object. Keys with no matching
                        // property, such as the wsdlServiceId written by ResetFlags, are ignored
                        // under Newtonsoft's default settings. Malformed JSON throws out of the
                        // loader, and empty text yields null, so the next line throws.
                        var scriptMapping = Newtonsoft.Json.JsonConvert.DeserializeObject<ScriptMapping>(webSvcNode.InnerText);
                        string webSvcDescription = scriptMapping.Description;
                        // The script-level RePublish child is read once per mapping and ORed with
                        // the mapping's own flag, so either one forces a publish. Example: element
                        // false and MappingRePublish true gives RePublish true.
                        bool rePublish = getBoolNodeValue(txScript, "RePublish", false);
                        TransactionScript tr = new TransactionScript(txrPath, webSvcName, webSvcDescription, rePublish);

                        tr.SapServer = scriptMapping.SapServer;
                        tr.SystemPostOrDelegate = scriptMapping.IsSystemPostUser;
                        tr.SystemPostUserName = scriptMapping.SystemPostUserLoginId;
                        tr.RePublish = scriptMapping.MappingRePublish || rePublish;

                        //Check for webservice and get the URL if available
                        var webServiceNodes = solutionDocument.SelectNodes("/SolutionModel/HomeNet/Process/TalberenWebServices/WebService[@Name='" + tr.WebServiceName + "']");

                        // Only the first matching WebService element supplies the stored Wsdl
                        // value. If there is none, or it has no Wsdl attribute, WsdlUrl keeps
                        // whatever the constructor set.
                        if(webServiceNodes!=null && webServiceNodes.Count > 0)
                        {
                            var node = (XmlElement)webServiceNodes.Item(0);
                            if(node.HasAttribute("Wsdl"))
                            {
                                tr.WsdlUrl = node.GetAttribute("Wsdl");
                            }

                        }
                        trScripts.Add(tr);
                    }
                }
            }

            logger.LogDebug("Exiting");
            return trScripts;
        }

        /// <summary>
        /// Load the Query scripts from the nodes in solution package document.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="tempDir">The temporary directory.</param>
        /// <returns></returns>
        private List<QueryScript> loadQueryScripts(XmlDocument solutionDocument, XmlNodeList nodes, string tempDir)
        {
            logger.LogDebug("Entering");

            List<QueryScript> queryScripts = new List<QueryScript>();

            // Works like loadTransactionScripts but saves into the query folder and also reads
            // per-script SystemUsageLevel, EnableCache and Timeout children.
            string qsScriptsPath = Path.Combine(tempDir, "query");

            Directory.CreateDirectory(qsScriptsPath);

            for (int i = 0; i < nodes.Count; i++)
            {
                XmlElement queryScript = (XmlElement)nodes.Item(i);

                string qsqPath = null;

                try
                {
                    qsqPath = GetPathInFolder(qsScriptsPath, queryScript.GetAttribute("name"));
                    File.Create(qsqPath).Close();
                    File.WriteAllBytes(qsqPath, Convert.FromBase64String(queryScript.SelectSingleNode("Content").InnerText));
                }
                catch (Exception e)
                {
                    logger.LogWarning("Error saving QsQ file!", e);
                    qsqPath = null;
                }

                XmlNodeList webSvcScriptMappings = queryScript.SelectNodes("ScriptMapping");
                if (webSvcScriptMappings != null && webSvcScriptMappings.Count > 0)
                {
                    foreach (XmlElement webSvcNode in webSvcScriptMappings)
                    {
                        string webSvcName = webSvcNode.GetAttribute("name");

                        var scriptMapping = Newtonsoft.Json.JsonConvert.DeserializeObject<ScriptMapping>(webSvcNode.InnerText);
                        string webSvcDescription = scriptMapping.Description;
                        // A missing or empty SystemUsageLevel child gives 1 before the cast;
                        // casting an int to an enum does no range check, so any integer is
                        // accepted.
                        SystemUsageLevel systemUse = (SystemUsageLevel)getIntNodeValue(queryScript, "SystemUsageLevel", 1);
                        bool rePublish = getBoolNodeValue(queryScript, "RePublish", false);
                        bool enableCache = getBoolNodeValue(queryScript, "EnableCache", false);
                        // Timeout defaults to 0 when absent. The publish loop sets EnableCache to
                        // false on the request whatever value is read here.
                        int timeout = getIntNodeValue(queryScript, "Timeout", 0);
                        QueryScript qy = new QueryScript(qsqPath, webSvcName, webSvcDescription, rePublish, systemUse, enableCache, timeout);

                        qy.SapServer = scriptMapping.SapServer;
                        qy.SystemPostOrDelegate = scriptMapping.IsSystemPostUser;
                        qy.SystemPostUserName = scriptMapping.SystemPostUserLoginId;
                        qy.RePublish = scriptMapping.MappingRePublish || rePublish;

                        //Check for webservice and get the URL if available
                        var webServiceNodes = solutionDocument.SelectNodes("/SolutionModel/HomeNet/Process/TalberenWebServices/WebService[@Name='" + qy.WebServiceName + "']");

                        if (webServiceNodes != null && webServiceNodes.Count > 0)
                        {
                            var node = (XmlElement)webServiceNodes.Item(0);
                            if (node.HasAttribute("Wsdl"))
                            {
                                qy.WsdlUrl = node.GetAttribute("Wsdl");
                            }

                        }

                        queryScripts.Add(qy);

                    }
                }
            }

            logger.LogDebug("Exiting");
            return queryScripts;
        }

        /// <summary>
        /// Load the webservices from the nodes in solution package document.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="tempDir">The temporary directory.</param>
        /// <returns></returns>
        private List<ThirdPartyWebservice> loadWebServices(XmlNodeList nodes, string tempDir)
        {
            logger.LogDebug("Entering");

            List<ThirdPartyWebservice> wsScripts = new List<ThirdPartyWebservice>();

            // Unlike the script loaders, this content is plain text, not Base64.
            string wsScriptsPath = Path.Combine(tempDir, "webservice");

            Directory.CreateDirectory(wsScriptsPath);
            
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlElement wsScript = (XmlElement)nodes.Item(i);

                string wsPath = null;

                try
                {
                    wsPath = GetPathInFolder(wsScriptsPath, wsScript.GetAttribute("name"));
                    // The false argument overwrites any existing file of the same name, and
                    // Encoding.UTF8 makes the writer emit a byte order mark before the
                    // declaration.
                    StreamWriter sw = new StreamWriter(wsPath, false, Encoding.UTF8);

                    XmlNode node = wsScript.SelectSingleNode("Content");
                    // An XML declaration is written ahead of the stored text, so the saved file
                    // starts with it even if the content has none.
                    sw.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
                    sw.Write(node.InnerText);
                    sw.Flush();
                    sw.Close();
                }
                catch (Exception e)
                {
                    logger.LogWarning("Error saving WSDL file!", e);
                    wsPath = null;
                }

                XmlNodeList webSvcScriptMappings = wsScript.SelectNodes("ScriptMapping");
                if (webSvcScriptMappings != null && webSvcScriptMappings.Count > 0)
                {
                    foreach (XmlElement webSvcNode in webSvcScriptMappings)
                    {
                        string webSvcName = webSvcNode.GetAttribute("name");
                        var scriptMapping = Newtonsoft.Json.JsonConvert.DeserializeObject<ScriptMapping>(webSvcNode.InnerText);
                        string webSvcDescription = scriptMapping.Description;
                        string userName = scriptMapping.Username;
                        string domain = scriptMapping.Domain;
                        string password = scriptMapping.Password;
                        bool isWindowsAuthentication = scriptMapping.IsWindowsAuthentication;

                        // One entry per mapping, all pointing at the same saved file, or at null
                        // if saving failed; the credentials come from the mapping JSON.
                        ThirdPartyWebservice ei = new ThirdPartyWebservice(webSvcName, wsPath, "", true, userName, password, domain, isWindowsAuthentication);
                        wsScripts.Add(ei);

                    }
                }
            }

            logger.LogDebug("Exiting");
            return wsScripts;
        }

        /// <summary>
        /// Combines a folder and a file name and ensures the result lies inside that folder.
        /// </summary>
        private static string GetPathInFolder(string baseFolder, string fileName)
        {
            // The base is normalised to end in exactly one separator, so a sibling folder such as
            // transaction2 cannot pass the prefix test for transaction.
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseFolder, fileName ?? string.Empty));
            // Example: base /tmp/t/transaction and name ../x.txr resolve to /tmp/t/x.txr, which
            // lacks the prefix /tmp/t/transaction/ and is rejected. A null or empty name resolves
            // to the folder itself, which lacks the trailing separator and is also rejected. The
            // comparison ignores case.
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("Invalid file name {0}", fileName));
            }

            return fullPath;
        }

        /// <summary>
        /// Gets the boolean value from a node child.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="childNode">The child node.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        private bool getBoolNodeValue(XmlNode node, string childNode, bool defaultValue)
        {
            logger.LogDebug("Entering");

            bool output = defaultValue;
            // childNode is an XPath relative to node. Only the first match is read, and the cast
            // expects that match to be an element.
            XmlElement ele = (XmlElement)node.SelectSingleNode(childNode);
            if (ele != null)
            {
                string nodeValue = ele.InnerText;
                if (nodeValue != null && nodeValue.Length > 0)
                {
                    // bool.Parse accepts True or false in any letter case with surrounding white
                    // space, but text such as 1 or yes throws. The loaders call this outside their
                    // try blocks, so that exception fails the whole publish call; an empty element
                    // keeps the default.
                    output = bool.Parse(nodeValue);
                }
            }

            logger.LogDebug("Exiting");
            return output;
        }

        /// <summary>
        /// Gets the int value from a node child.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="childNode">The child node.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        private int getIntNodeValue(XmlNode node, string childNode, int defaultValue)
        {
            logger.LogDebug("Entering");

            int output = defaultValue;
            XmlElement ele = (XmlElement)node.SelectSingleNode(childNode);
            if (ele != null)
            {
                string nodeValue = ele.InnerText;
                if (nodeValue != null && nodeValue.Length > 0)
                {
                    // int.Parse throws on non-numeric or out-of-range text and, as with the
                    // boolean reader, fails the whole call; an empty element keeps the default.
                    output = int.Parse(nodeValue);
                }
            }

            logger.LogDebug("Exiting");
            return output;
        }

        /// <summary>
        /// Resets the 'RePublish' flag in the solution package document.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="talberenScripts">The talberen scripts.</param>
        private void ResetFlags(XmlNodeList nodes, List<ITalberenScript> talberenScripts)
        {
            logger.LogDebug("Entering");

            // Walks the same element list the loaders read. Every RePublish child is set to false,
            // even for scripts that were not published, so the next run publishes again only if a
            // flag is set anew or the id check fails.
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlElement qyScript = (XmlElement)nodes.Item(i);
                XmlElement rePublish = (XmlElement)qyScript.SelectSingleNode("RePublish");
                if (rePublish != null)
                {
                    rePublish.InnerText = "false";
                }

                XmlNodeList webSvcScriptMappings = qyScript.SelectNodes("ScriptMapping");
                if (webSvcScriptMappings != null && webSvcScriptMappings.Count > 0)
                {
                    foreach (XmlElement webSvcNode in webSvcScriptMappings)
                    {
                        var wsName = webSvcNode.GetAttribute("name");
                        // JObject keeps every key already in the mapping JSON, so properties this
                        // code does not know survive the rewrite.
                        var scriptMappingJson = Newtonsoft.Json.Linq.JObject.Parse(webSvcNode.InnerText);

                        // SingleOrDefault throws if two loaded scripts share this web service
                        // name, which sends the whole call to the failure path after the Wsdl
                        // attributes have already been written. When no script matches,
                        // wsdlServiceId is left as it was.
                        var firstOrDefault = talberenScripts.SingleOrDefault(s => s.WebServiceName.Equals(wsName));
                        if (firstOrDefault != null)
                            scriptMappingJson["wsdlServiceId"] = firstOrDefault.WsdlUrl;
                        
                        // MappingRePublish is cleared on every mapping, since the loaders OR it
                        // into RePublish. The JSON is then rewritten without indentation, with any
                        // newly added key at the end.
                        scriptMappingJson["MappingRePublish"] = false;
                        webSvcNode.InnerText = scriptMappingJson.ToString(Newtonsoft.Json.Formatting.None);
                    }


                }
            }

            logger.LogDebug("Exiting");
        }

    }

    /// <summary>
    /// Shape of the JSON stored in each ScriptMapping element. The loaders deserialize it with
    /// Newtonsoft, whose default property matching ignores case, and the publishing code reads only
    /// some of these properties.
    /// </summary>
    public class ScriptMapping
    {
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        /// <value>
        /// The domain.
        /// </value>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        /// <value>
        /// The name of the group.
        /// </value>
        public string GroupName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ScriptMapping"/> is isrepeating.
        /// </summary>
        /// <value>
        ///   <c>true</c> if isrepeating; otherwise, <c>false</c>.
        /// </value>
        public bool IsRepeating { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ScriptMapping"/> is thirdpartywsdl.
        /// </summary>
        /// <value>
        ///   <c>true</c> if thirdpartywsdl; otherwise, <c>false</c>.
        /// </value>
        public bool IsThirdPartyWSDL { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is Windows authentication.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is Windows authentication; otherwise, <c>false</c>.
        /// </value>
        public bool IsWindowsAuthentication { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the operation.
        /// </summary>
        /// <value>
        /// The name of the operation.
        /// </value>
        public string OperationName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the name of the script.
        /// </summary>
        /// <value>
        /// The name of the script.
        /// </value>
        public string ScriptName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use sap credentials].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use sap credentials]; otherwise, <c>false</c>.
        /// </value>
        public bool UseSAPCredentials { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ScriptMapping"/> is validate.
        /// </summary>
        /// <value>
        ///   <c>true</c> if validate; otherwise, <c>false</c>.
        /// </value>
        public bool Validate { get; set; }

        /// <summary>
        /// Decides whether SystemPostUserLoginId is sent as the publish request's system post user;
        /// when false, an empty user is sent.
        /// </summary>
        public bool IsSystemPostUser { get; set; }

        /// <summary>
        /// Becomes the request's connection name. An empty or missing value stops publishing with
        /// an error naming the script, but only when that script is about to be published.
        /// </summary>
        public string SapServer { get; set; }

        public string SystemPostUserLoginId { get; set; }

        /// <summary>
        /// ORed with the script element's RePublish child to force publishing. ResetFlags writes it
        /// back as false after a successful run.
        /// </summary>
        public bool MappingRePublish { get; set; }
    }
}
