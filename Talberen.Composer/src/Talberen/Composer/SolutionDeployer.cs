/*
 * Deploys a solution, given as an XML solution model, to a SharePoint workflow web service and
 * records what the published form depends on. DeploySolution first picks a deployment profile from
 * the model. It then packages the form into an .xsn file in a temporary directory while
 * impersonating the app pool identity. Next it builds a WFServices proxy from the profile's
 * settings, looks up the site GUIDs and rewrites the HomeNet Process XML with status, site IDs,
 * variant substitutions and decoded arguments. Form and workflow are published in one call, whose
 * returned version then keys the field pack and data connection references; name templates and
 * WSDL definitions are stored after that. GetServicesObject, ServicesUrl and GetCredentials
 * together choose the endpoint and the authentication, and the loaders and node-value helpers turn
 * script nodes into files and script objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Services;
using System.Globalization;
using System.Drawing;
using System.Net;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using NLog;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using System.Web;
using System.Security.AccessControl;
using MelriTro.Solution;
using Talberen.Solution;
using MelriTro.SharedInfra.Models.WF;

namespace Talberen.Composer
{
    /// <summary>
    /// The tmpDir field is only handed to the XSN packager; DeploySolution declares a local of the
    /// same name for its own per-call temporary directory, and that local is the one deleted at the
    /// end.
    /// </summary>
    public class SolutionDeployer
    {
        private static readonly Logger log = LogManager.GetLogger("Talberen.Composer");
        private string tmpDir;
        /// <summary>
        /// Written as the SPListType attribute of the Process node just before the solution XML is
        /// serialized and published.
        /// </summary>
        private const int FORMLIBRARYTYPE = 32111;

        public SolutionDeployer() { }
        /// <summary>
        /// The directory is passed unchanged as the second argument of
        /// BFFormXsnPackagerImpl.ProcessForm; with the parameterless constructor that argument is
        /// null.
        /// </summary>
        public SolutionDeployer(string tmpDir)
        {
            this.tmpDir = tmpDir;
        }
        /// <summary>
        /// Returns true once every publish and registration step has run; any exception is logged
        /// and rethrown, and the temporary directory is removed in the finally block either way.
        /// slnDoc is changed in place (Process attributes, variant and argument rewrites) before it
        /// is serialized and sent, so callers see those edits afterwards. graphImages feeds
        /// GetWGWorkflow, which iterates it directly.
        /// </summary>
        public bool DeploySolution(string solutionName, XmlDocument slnDoc, string domain, string user, string password, bool forceUpdateNameTemplate, bool republishScripts, String deploymentProfileName, bool asyncPreProcessForm, WFGraphData[] graphImages)
        {
            // This local shadows the field; it is assigned inside the impersonation block and is
            // the directory deleted in finally.
            string tmpDir = null;
            try
            {
                DeploymentProfile deploymentProfile;
                XmlNode homeNetNode;
                XmlNode processNode;
                string processName;
                byte[] content;
                FileInfo fileInfo;
                // Only temp directory creation, XSN packaging and reading the package happen
                // inside this impersonation scope; every web service call below is made after the
                // block has been left.
                using (var context = AppPoolImpersonationContext.Impersonate())
                {
                    tmpDir = Utils.GetTemporaryDirectory();

                    string xsnOutputFilename = Path.Combine(tmpDir, solutionName + ".xsn");

                    BFFormXsnPackagerImpl packager = new BFFormXsnPackagerImpl();
                    packager.SolutionName = solutionName; //got to be before the call to ProcessForm!

                    // The deployment profile of the project - holds configuration specific to the deployment environment
                    XmlNode activeDeploymentProfile = slnDoc.SelectSingleNode("/SolutionModel/ActiveDeploymentProfile");
                    if (activeDeploymentProfile == null) throw new Exception("No Active Deployment profile specified in solution");
                    // The active profile is stored as a zero-based position into the
                    // DeploymentProfile node list, held in the first child's text; int.Parse
                    // throws on non-numeric text. An index past the end makes Item return null,
                    // which is caught two checks below.
                    int activeDeploymentProfileIndex = int.Parse(activeDeploymentProfile.FirstChild.Value);

                    // load the deployment profiles.
                    XmlNodeList deploymentProfileNodes = slnDoc.SelectNodes("/SolutionModel/DeploymentProfile");
                    if (deploymentProfileNodes == null) throw new Exception("No Deployment profiles in solution");

                    // if a deployment profile name is given, find that one instead of the active one.
                    if (String.IsNullOrEmpty(deploymentProfileName))
                    {
                        // Example: ActiveDeploymentProfile text "1" selects the second
                        // DeploymentProfile node in document order.
                        XmlNode deploymentProfileNode = deploymentProfileNodes.Item(activeDeploymentProfileIndex);
                        if (deploymentProfileNode == null) throw new Exception("Unable to locate the active deployment profile in solution");
                        // Each profile is a JSON document held as the text of its node's first
                        // child.
                        deploymentProfile = JsonConvert.DeserializeObject<DeploymentProfile>(deploymentProfileNode.FirstChild.Value);
                    }
                    else
                    {
                        // A named lookup ignores the active index entirely; names are compared
                        // exactly, so case must match.
                        deploymentProfile = findDeploymentProfile(deploymentProfileNodes, deploymentProfileName);
                        if (deploymentProfile == null) throw new Exception("Unable to find deployment profile by name: " + deploymentProfileName);
                    }

                    // Generate the XSN
                    homeNetNode = slnDoc.SelectSingleNode("/SolutionModel/HomeNet");
                    processNode = slnDoc.SelectSingleNode("/SolutionModel/HomeNet/Process");
                    // The Process node and its Name attribute are required; if either is absent
                    // this line throws a NullReferenceException.
                    processName = processNode.Attributes["Name"].Value;
                    packager.ProcessDefinitionName = processName; //got to be before the call to ProcessForm!
                    // ProcessForm must leave a file at xsnOutputFilename, because the next lines
                    // open it and read the whole package into memory.
                    packager.ProcessForm(slnDoc, this.tmpDir, xsnOutputFilename, deploymentProfile);

                    fileInfo = new FileInfo(xsnOutputFilename);
                    // The buffer is sized to the file length and its bytes are sent later as the
                    // form content of publishComposerFormAndWorkflow.
                    content = new byte[fileInfo.Length];
                    using (FileStream fs = fileInfo.OpenRead())
                    {

                        fs.Read(content, 0, content.Length);
                    }

                    log.Debug("Completed XSN package");
                }

                //pull the settings from the deployment profile
                string spsite1 = string.Empty;
                string appURL1 = string.Empty;
                // Each setting comes from the profile's DeploymentVariants dictionary; a missing
                // key leaves the empty string in place.
                if (deploymentProfile.DeploymentVariants.ContainsKey("SPSite")) spsite1 = deploymentProfile.DeploymentVariants["SPSite"].GetValue();
                if (deploymentProfile.DeploymentVariants.ContainsKey("WorkflowAppUrl")) appURL1 = deploymentProfile.DeploymentVariants["WorkflowAppUrl"].GetValue();

                string tasklistsite1 = string.Empty;
                if (deploymentProfile.DeploymentVariants.ContainsKey("SPTaskListSite")) tasklistsite1 = deploymentProfile.DeploymentVariants["SPTaskListSite"].GetValue();

                string statuslistsite = string.Empty;
                if (deploymentProfile.DeploymentVariants.ContainsKey("SVStatusListSite")) statuslistsite = deploymentProfile.DeploymentVariants["SVStatusListSite"].GetValue();

                string centralProxyURL = string.Empty;
                // A WorkflowAppUrl, when present, takes precedence over the profile's CENTRALsite
                // for this URL.
                if (!string.IsNullOrEmpty(appURL1))
                {
                    centralProxyURL = Utils.CleanupURL(appURL1);
                }
                else
                {
                    centralProxyURL = Utils.CleanupURL(deploymentProfile.CENTRALsite);
                }
                string talberenCentralDomain = deploymentProfile.CENTRALdomain;
                string talberenCentralUser = deploymentProfile.CENTRALusername;
                // The stored password is Base64 AES ciphertext; AES_decrypt yields an empty string
                // if it cannot be decrypted.
                string talberenCentralPassword = AES_decrypt(deploymentProfile.CENTRALpassword);
                // CC and BCC are copied onto the Process element, so they travel both inside
                // homeNetNode and inside the serialized solution sent at publish time.
                if (deploymentProfile.DeploymentVariants.ContainsKey("CC"))
                {
                    ((XmlElement)processNode).SetAttribute("CC", deploymentProfile.DeploymentVariants["CC"].GetValue());
                }
                if (deploymentProfile.DeploymentVariants.ContainsKey("BCC"))
                {
                    ((XmlElement)processNode).SetAttribute("BCC", deploymentProfile.DeploymentVariants["BCC"].GetValue());
                }

                // The SharePoint site is the one mandatory setting; the check runs only after all
                // other profile values have been read.
                if (String.IsNullOrEmpty(spsite1))
                {
                    throw new Exception("No SharePoint site URL specified! Check deployment profile!");
                }
                string cenID = string.Empty;
                if (!string.IsNullOrEmpty(centralProxyURL))
                {
                    XmlNodeList webServices = slnDoc.SelectNodes("/SolutionModel/TransactionScript");
                    XmlNodeList queryScripts = slnDoc.SelectNodes("/SolutionModel/QueryScript");
                    XmlNodeList thirdPartyWebServices = slnDoc.SelectNodes("/SolutionModel/WebService");

                    if (webServices.Count > 0 || queryScripts.Count > 0 || thirdPartyWebServices.Count > 0)
                    {
                        try
                        {
                            log.Debug("publishing CENTRAL web services: " + centralProxyURL);
                        }
                        catch (System.Exception se)
                        {
                            throw se;
                        }
                    }

                }
                log.Debug("publishing to sharepoint site: " + spsite1);
                // Empty domain, user or password make GetServicesObject fall back to
                // session-cached or default network credentials instead of explicit ones.
                ComposerFormPackager.WFServices.WFServices wfServices = GetServicesObject(domain, user, password, spsite1, appURL1);
                // Overrides whatever proxy GetServicesObject set, so both the app and the classic
                // path use the default web proxy here.
                wfServices.Proxy = WebRequest.DefaultWebProxy;
                log.Debug("Using credentials: " + domain + "\\" + user);
                log.Debug("calling wfServices.getContextSites: " + spsite1 + ", taskListSite: " + tasklistsite1 + ", statusListSite: " + statuslistsite);
                // The array is the task list site, the status list site and an empty third entry;
                // a null DataSet is reported as missing site admin rights.
                DataSet dsContextSite = wfServices.getContextSites(new string[] { tasklistsite1, statuslistsite, "" });
                if (dsContextSite == null)
                {
                    throw new Exception("Insufficent SharePoint Privilege - Site Admin required");
                }
                log.Debug("retrieved site GUIDs");
                string siteGUID = null;
                string siteCollectionGUID = null;
                if (dsContextSite.Tables.Count > 0)
                {
                    DataTable dt = dsContextSite.Tables[0];
                    DataRowCollection cl = dt.Rows;
                    // Every row overwrites the same three variables, so with several rows the last
                    // row wins, and spsite1 is replaced by the URL the service reports.
                    foreach (DataRow dr in cl)
                    {
                        spsite1 = (string)dr["Url"];
                        siteGUID = (string)dr["ID"];
                        siteCollectionGUID = (string)dr["SiteCollectionGUID"];
                    }
                }
                // No table or no rows leaves both GUIDs null and stops deployment here.
                if (siteCollectionGUID == null || siteGUID == null) throw new Exception("Error getting SharePoint site info");

                log.Debug("siteGUID: " + siteGUID + ", siteCollectionGUID: " + siteCollectionGUID);
                log.Debug("publishing Form: " + fileInfo.Name);
                ((XmlElement)processNode).SetAttribute("Status", "Released");
                ((XmlElement)processNode).SetAttribute("SPDoc", solutionName);
                ((XmlElement)processNode).SetAttribute("SPSiteGUID", siteGUID);
                ((XmlElement)processNode).SetAttribute("SPSiteCollectionGUID", siteCollectionGUID);
                ((XmlElement)processNode).SetAttribute("SPListType", FORMLIBRARYTYPE.ToString());

                // The workflow layout is built before the variant and argument rewrites;
                // GetWGWorkflow only reads layout, Name, Type, Owner and Participant attributes,
                // which those rewrites do not change.
                string workFlowInfo = Serialize(typeof(WGWorkflow), GetWGWorkflow(homeNetNode, graphImages));
                // Variants are substituted while '=' and ',' inside argument values are still
                // entity-encoded, so substitutePluginArgument's split on ',' and '=' sees one
                // name=value pair per argument; fixPluginArguments decodes them only afterwards.
                // Swapping these two calls would let a decoded value such as x=y produce three
                // parts and be skipped.
                processWorkflowVariants(homeNetNode, deploymentProfile.DeploymentVariants);
                UpdateCentralIdentifiers(homeNetNode, cenID);
                fixPluginArguments(homeNetNode);
                log.Debug("publishing Process Definition: " + processName + " and associating with Form: " + solutionName);
                StringWriter sw = new StringWriter();
                // The whole solution document, with every edit above, is sent as text alongside
                // the packaged form.
                slnDoc.Save(sw);
                // The returned version number is what the field pack and data connection
                // references below are registered against.
                int version = wfServices.publishComposerFormAndWorkflow(siteCollectionGUID, siteGUID, solutionName, content, workFlowInfo, homeNetNode, sw.ToString(), asyncPreProcessForm);

                // check to see if there are any Field Packs in the solution and add references in DB
                XmlNodeList fieldPacks = slnDoc.SelectNodes("/SolutionModel/FieldPack");
                if (fieldPacks != null && fieldPacks.Count > 0)
                {
                    string fpGuid, fpMajorVersion;
                    String[] references = new String[fieldPacks.Count];
                    // Each reference is "guid.majorVersion"; for guid "abc" and majorVersion "2"
                    // the entry is "abc.2". A FieldPack missing either attribute throws.
                    for (int i = 0; i < fieldPacks.Count; ++i)
                    {
                        fpGuid = ((XmlElement)fieldPacks.Item(i)).Attributes["guid"].Value;
                        fpMajorVersion = ((XmlElement)fieldPacks.Item(i)).Attributes["majorVersion"].Value;
                        references[i] = fpGuid + "." + fpMajorVersion;
                    }
                    log.Debug("Adding fieldpack reference: form site: " + siteGUID + ", form name: " + solutionName + ", version: " + version + ", fp references: " + String.Join(",", references));
                    wfServices.addFieldPackReferences(siteGUID, solutionName, version, references);
                }


                // check to see if there are datalibraries and add references in DB
                XmlNodeList dataConnections = slnDoc.SelectNodes("/SolutionModel/DataConnection");
                List<string> dcLibReferences = new List<string>();
                if (dataConnections != null)
                {
                    foreach (XmlNode dcNode in dataConnections)
                    {
                        // Each DataConnection node's text is JSON; the dcLib key is matched
                        // case-insensitively, and missing or empty values are skipped while
                        // duplicates are kept.
                        JObject dcJson = JObject.Parse(dcNode.InnerText);
                        JToken dcLibToken = dcJson.GetValue("dcLib", StringComparison.OrdinalIgnoreCase);
                        string dcLib = dcLibToken == null ? null : dcLibToken.Value<string>();

                        if (dcLib != null && dcLib.Length > 0)
                        {
                            dcLibReferences.Add(dcLib);
                        } //if the dclib exists in the dc
                    } //for each data connection
                } //if we have data connections

                // The service is only called when at least one library name was found.
                if (dcLibReferences.Count > 0)
                {
                    log.Debug("Adding data connection reference: form site: " + siteGUID + ", form name: " + solutionName + ", version: " + version + ", dclibs: " + String.Join(",", dcLibReferences));
                    wfServices.addDataConnectionReferences(siteGUID, solutionName, version, dcLibReferences.ToArray());
                }



                // check to see if there are name templates that are not yet in DB and merge/create
                XmlNodeList nameTemplates = slnDoc.SelectNodes("/SolutionModel/NameTemplate");
                if (nameTemplates != null && nameTemplates.Count > 0)
                {
                    log.Debug("Processing name templates");
                    // All existing templates are fetched once and then searched locally for each
                    // template in the model.
                    DataSet nameTemplateData = wfServices.retrieveNameTemplates();
                    for (int n = 0; n < nameTemplates.Count; ++n)
                    {
                        string nodeValue = nameTemplates.Item(n).InnerText;
                        NameTemplate nameTemplateDef = JsonConvert.DeserializeObject<NameTemplate>(nodeValue);
                        // each name template is prefixed with project name and colon
                        // project name is part of the unique name index in the database
                        // so that deletion of project can delete all name templates for the project
                        string templateName = solutionName + ":" + nameTemplateDef.name;
                        long templateId = getNameTemplateId(nameTemplateData, templateName); 
                        // A template not found in the DataSet is written with id -1; an existing
                        // one is rewritten only when forced or flagged modified.
                        if (forceUpdateNameTemplate || nameTemplateDef.modified || templateId == -1)
                        {
                            log.Debug("updateNameTemplate: " + templateName);
                            long returnedId = wfServices.updateNameTemplate(templateId, templateName, nameTemplateDef.template, nameTemplateDef.lastValue);
                            log.Debug("updateNameTemplate returned: " + returnedId);
                        }
                        else
                        {
                            log.Debug("Name template: " + templateName + " unchanged. Not updating.");
                        }
                    }
                }

                // check to see if there are webservices and store them to folder on sharepoint site and save information to database
                XmlNodeList webServices1 = slnDoc.SelectNodes("/SolutionModel/WebService");
                if (webServices1 != null && webServices1.Count > 0)
                {
                    log.Debug("Processing web services");
                    ArrayList wsTxRList = new ArrayList();
                    ArrayList wsQsQList = new ArrayList();
                    for (int i = 0; i < webServices1.Count; ++i)
                    {
                        string fileName = ((XmlElement)webServices1.Item(i)).GetAttribute("name");
                        XmlNode contentNode = webServices1.Item(i).SelectSingleNode("Content");
                        // Only entries whose name ends in .wsdl (any case) and that have a Content
                        // child are stored; the definition is taken from Content's first child
                        // text and filed under the process name.
                        if (fileName.ToLower().EndsWith(".wsdl") && contentNode != null)
                        {
                            string webServiceDefinition = contentNode.FirstChild.Value;
                            wfServices.storeWebServiceDefinitions(processName, fileName, webServiceDefinition);
                        }
                    }
                }


                // check to see if there are salesforce script and store them to folder on sharepoint site and save information to database
                XmlNodeList sfScripts = slnDoc.SelectNodes("/SolutionModel/SalesForceScript");
                if (sfScripts != null && sfScripts.Count > 0)
                {
                    log.Debug("Processing SalesForce Scripts");
                    ArrayList wsTxRList = new ArrayList();
                    ArrayList wsQsQList = new ArrayList();
                    for (int i = 0; i < sfScripts.Count; ++i)
                    {
                        string fileName = ((XmlElement)sfScripts.Item(i)).GetAttribute("name");
                        XmlNode contentNode = sfScripts.Item(i).SelectSingleNode("Content");
                        if (fileName.ToLower().EndsWith(".wsdl") && contentNode != null)
                        {
                            string webServiceDefinition = contentNode.FirstChild.Value;
                            wfServices.storeWebServiceDefinitions(processName, fileName, webServiceDefinition);
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                log.ErrorException("Error during DeploySolution", e);
                // The error is logged here once and then propagated to the caller.
                throw e;
            }
            finally
            {
                // The directory was created under the app pool identity, so it is deleted under
                // the same impersonation, recursively with all package files.
                using (var context = AppPoolImpersonationContext.Impersonate())
                    Directory.Delete(tmpDir, true);
            }
        }

        /// <summary>
        /// Targets the first Process descendant of the given node; the CentralSite attribute is
        /// created when absent so the assignment below always has an attribute to write into.
        /// </summary>
        private void UpdateCentralIdentifiers(XmlNode pobjWorkflowNode, string pstrCentralIdentifier)
        {
            XmlNode objProcessNode = pobjWorkflowNode.SelectSingleNode(".//Process");
            if (objProcessNode.Attributes["CentralSite"] == null)
            {
                objProcessNode.Attributes.SetNamedItem(objProcessNode.OwnerDocument.CreateAttribute("CentralSite"));
            }
            objProcessNode.Attributes["CentralSite"].InnerText = pstrCentralIdentifier;

        }

        /// <summary>
        /// Deserializes each profile node in document order and returns the first whose Name equals
        /// the given name exactly; null when none matches. Every node before the match must hold
        /// valid JSON, otherwise deserialization throws first.
        /// </summary>
        private DeploymentProfile findDeploymentProfile(XmlNodeList dpNodes, string name)
        {
            DeploymentProfile dp;
            for (int i = 0; i < dpNodes.Count; i++)
            {
                dp = JsonConvert.DeserializeObject<DeploymentProfile>(dpNodes[i].FirstChild.Value);
                if (dp.Name.Equals(name)) return dp;
            }
            return null;
        }

        /// <summary>
        /// Builds one WGGraph per entry of graphImages, each holding the image bytes and the nodes
        /// whose Activity Owner equals that graph's ownerId, plus one WGSwimlane per Participant.
        /// The "//" queries start at the document root, so nodes anywhere in the owning document
        /// are considered, not only those under the passed node.
        /// </summary>
        private WGWorkflow GetWGWorkflow(XmlNode theXmlDocument, WFGraphData[] graphImages)
        {
            log.Debug("Entering GetWGWorkflow(XmlDocument theXmlDocument)");

            ArrayList aryObjGraphs = new ArrayList();
            int maxGraphX = 0;     // max x position for graph placement in workflow

            // calculate the width required for our main graph
            float w = 0;
            XmlNodeList xmlNodeList = theXmlDocument.SelectNodes(@"//Node");
            if (xmlNodeList != null)
            {
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    // Tracks the rightmost edge Left+Width over all nodes; for Left 100 and Width
                    // 50 the edge is 150, which ConvertPoint turns into 200.
                    w = Math.Max(w, Convert.ToSingle(xmlNode.Attributes["Left"].Value, CultureInfo.InvariantCulture) + Convert.ToSingle(xmlNode.Attributes["Width"].Value, CultureInfo.InvariantCulture));
                }
                Point p = ConvertPoint(new PointF(w, 0));
                maxGraphX = p.X;
            }

            // graphImages is iterated directly, so a null array throws here.
            foreach (WFGraphData graph in graphImages)
            {
                string ownerId = graph.ownerId;
                string graphName = graph.graphName;
                string parentName = graph.parentName;
                Size graphSize = new Size(graph.dataSize.Width, graph.dataSize.Height);
                // The image is decoded from its data URL at the graph's declared width and height.
                byte[] graphImageData = Utils.getImageBytesFromDataURL(graph.dataURL, graphSize);

                log.Debug("graph size is: " + graphSize);

                // add this graph
                ArrayList aryObjNodes = new ArrayList();
                // The node query is rerun for each graph, and isOwnedBy filters it down to that
                // graph's owner.
                XmlNodeList xmlNodeList1 = theXmlDocument.SelectNodes(@"//Node");

                if (xmlNodeList1 != null)
                {
                    foreach (XmlNode xmlNode2 in xmlNodeList1)
                    {
                        if (!isOwnedBy(xmlNode2, ownerId)) continue;

                        float orgX = Convert.ToSingle(xmlNode2.Attributes["Left"].Value, CultureInfo.InvariantCulture);
                        float orgY = Convert.ToSingle(xmlNode2.Attributes["Top"].Value, CultureInfo.InvariantCulture);
                        float orgW = Convert.ToSingle(xmlNode2.Attributes["Width"].Value, CultureInfo.InvariantCulture);
                        float orgH = Convert.ToSingle(xmlNode2.Attributes["Height"].Value, CultureInfo.InvariantCulture);
                        Point ptTopLeft = ConvertPoint(new PointF(orgX, orgY));
                        // The bottom-right corner is the last pixel inside the node, hence the -1
                        // here and the +1 in width and height; with Left 72 and Width 72 the
                        // top-left x is 96, the corner x is 143 scaled to 191, and the width is
                        // 191-96+1 = 96.
                        Point ptBottomRight = ConvertPoint(new PointF(orgX + orgW - 1, orgY + orgH - 1));
                        int newX = ptTopLeft.X;
                        int newY = ptTopLeft.Y;
                        int newW = ptBottomRight.X - ptTopLeft.X + 1;
                        int newH = ptBottomRight.Y - ptTopLeft.Y + 1;

                        XmlNode xmlNodeActivity = xmlNode2.SelectSingleNode("Activity");
                        // Every owned node must have an Activity child with Name and Type
                        // attributes, or this line throws.
                        aryObjNodes.Add(new WGNode(xmlNodeActivity.Attributes["Name"].Value, xmlNodeActivity.Attributes["Type"].Value, newX, newY, newW, newH));
                    }
                }

                WGGraph objGraph = new WGGraph(graphName, parentName, graphImageData, (WGNode[])aryObjNodes.ToArray(typeof(WGNode)));
                aryObjGraphs.Add(objGraph);
            }

            // Process Swimlanes on the graph
            xmlNodeList = theXmlDocument.SelectNodes(@"//Participant");
            ArrayList swimlanes = new ArrayList();
            // typical swimlane height so we can calculate where the graph begins (X), swimlane height is 75 pixels typical plus some padding
            int swimlaneHeight = 135;

            if (xmlNodeList != null)
            {
                int laneCount = 0;
                foreach (XmlNode xmlNode1 in xmlNodeList)
                {
                    string role = xmlNode1.Attributes["Name"].Value;
                    string description = xmlNode1.Attributes["Description"] != null ? xmlNode1.Attributes["Description"].Value : "";
                    // The third argument is the running offset, which grows by swimlaneHeight
                    // after each Participant.
                    swimlanes.Add(new WGSwimlane(role, description, laneCount, swimlaneHeight));
                    laneCount += swimlaneHeight;
                }
            }

            WGWorkflow objWorkflow = new WGWorkflow((WGGraph[])aryObjGraphs.ToArray(typeof(WGGraph)), (WGSwimlane[])swimlanes.ToArray(typeof(WGSwimlane)));

            log.Debug(@"Exiting method GetWGWorkflow(XmlDocument theXmlDocument)");
            return objWorkflow;
        }

        /// <summary>
        /// True when any direct Activity child has an Owner attribute equal to ownerId; a null
        /// ownerId is compared as the empty string, so it matches Owner="" and nothing else.
        /// </summary>
        private static bool isOwnedBy(XmlNode node, string ownerId)
        {
            string expectedOwner = ownerId ?? string.Empty;
            foreach (XmlNode activity in node.SelectNodes("Activity"))
            {
                XmlAttribute owner = activity.Attributes == null ? null : activity.Attributes["Owner"];
                if (owner != null && owner.Value == expectedOwner) return true;
            }
            return false;
        }

        /// <summary>
        /// Serializes the object with an XmlSerializer for the given type; a StringWriter keeps its
        /// text after Close, so ToString still returns the full XML.
        /// </summary>
        private string Serialize(Type theType, object o)
        {
            log.Debug(@"Entering method Serialize(Type theType, Object o)");
            XmlSerializer x = new XmlSerializer(theType);
            TextWriter w = new StringWriter();
            x.Serialize(w, o);
            w.Close();
            log.Debug(@"Exiting method Serialize(Type theType, Object o)");
            return w.ToString();
        }

        /// <summary>
        /// Scales both coordinates by 96/72 and rounds with Math.Round's default to-even rule; 54
        /// becomes 72, and 1.125, which scales to 1.5, becomes 2.
        /// </summary>
        private Point ConvertPoint(PointF thePoint)
        {
            log.Debug(@"Entering method ConvertPoint(PointF thePoint)");
            Point objPoint = new Point(Convert.ToInt32(Math.Round((thePoint.X * 96d / 72d)), CultureInfo.InvariantCulture), Convert.ToInt32(Math.Round((thePoint.Y * 96d / 72d)), CultureInfo.InvariantCulture));
            log.Debug(@"Exiting method ConvertPoint(PointF thePoint)");
            return objPoint;
        }

        /// <summary>
        /// Decodes three numeric character references in the RoleResolutionArguments of every
        /// Participant and in the PlugInArgs of every Action activity. Both "//" queries start at
        /// the document root, so matching elements anywhere in the owning document are rewritten.
        /// </summary>
        private void fixPluginArguments(XmlNode workflowNode)
        {
            XmlNodeList participants = workflowNode.SelectNodes(@"//Participant");
            if (participants.Count > 0)
            {
                //for each participant node, fix up the string that contains the RoleResolutionArguments, which contains illegal symbols, 
                //before entering the string into the database
                foreach (XmlNode aNode in participants)
                {
                    if (((XmlElement)aNode).HasAttribute("RoleResolutionArguments"))
                    {
                        //if it has the RoleResolutionArguments created from VDX plugin, fix them
                        string args = ((XmlElement)aNode).Attributes["RoleResolutionArguments"].Value;

                        log.Debug("role resolution arguments node (BEFORE): " + args);

                        //correct the html encoded characters
                        args = args.Replace("&#61;", "=");
                        args = args.Replace("&#44;", ",");
                        // Because "&#38;" is decoded last, an encoded literal such as "&#38;#61;"
                        // ends as the text "&#61;" rather than being turned into "=" by the
                        // earlier replacement.
                        args = args.Replace("&#38;", "&"); //equals sign needs to come first, lest it translate ampersdand back to #38 from partially encoded values

                        //write back into the node in the doc 
                        ((XmlElement)aNode).SetAttribute("RoleResolutionArguments", args);

                        log.Debug("role resolution arguments node (AFTER): " + ((XmlElement)aNode).Attributes["RoleResolutionArguments"].Value);
                    }
                }
            }

            XmlNodeList activityNodes = workflowNode.SelectNodes(@"//Activity[@Type='Action']");
            if (activityNodes.Count > 0)
            {
                //for each activity node that has a PlugInArgs attribute, fix up the string that contains the Args, which contains illegal symbols, 
                //before entering the string into the database
                foreach (XmlNode aNode in activityNodes)
                {
                    if (((XmlElement)aNode).HasAttribute("PlugInArgs"))
                    {
                        //if it has the PlugInArgs, fix them
                        string args = ((XmlElement)aNode).Attributes["PlugInArgs"].Value;

                        log.Debug("plugin arguments node (BEFORE): " + args);

                        //correct the html encoded characters
                        args = args.Replace("&#61;", "=");
                        args = args.Replace("&#44;", ",");
                        // Same ordering as for RoleResolutionArguments: "&#38;#44;" becomes
                        // "&#44;" and stays that way.
                        args = args.Replace("&#38;", "&"); //equals sign needs to come first, lest it translate ampersdand back to #38 from partially encoded values

                        //write back into the node in the doc 
                        ((XmlElement)aNode).SetAttribute("PlugInArgs", args);

                        log.Debug("plugin arguments node (AFTER): " + ((XmlElement)aNode).Attributes["PlugInArgs"].Value);
                    }
                }
            }
        }

        /// <summary>
        /// Applies each deployment variant to the workflow XML. A variant's signature, after HTML
        /// decoding, must have the form source-XPath&gt;target; signatures without '&gt;' are
        /// skipped, and only the first two '&gt;'-separated parts are used. A missing XPath match
        /// also leaves the document unchanged.
        /// </summary>
        private void processWorkflowVariants(XmlNode workflowNode, Dictionary<string, DeploymentVariant> variants)
        {
            foreach (KeyValuePair<string, DeploymentVariant> kvp in variants)
            {
                String sourceXPath = null;
                String targetName;
                DeploymentVariant dv = kvp.Value;
                string signature = System.Web.HttpUtility.HtmlDecode(dv.Signature);

                if (signature.Contains(">"))
                {
                    string[] sigParts = signature.Split('>');
                    sourceXPath = sigParts[0];
                    targetName = sigParts[1];
                }
                else
                {
                    continue;
                }

                // Workflow sources only support targets of the form PlugInArgs[name]; any other
                // target is ignored. The XPath is evaluated relative to workflowNode.
                if (dv.Source.StartsWith("Workflow")) // then it is a child of Process so attributes need set on Process node
                {
                    XmlNode processNode = workflowNode.SelectSingleNode(sourceXPath);
                    if (processNode != null)
                    {
                        // The greedy group takes everything between "PlugInArgs[" and the final
                        // "]", so the target PlugInArgs[url] yields the argument name "url".
                        Regex PlugInArgsRegex = new Regex(@"^PlugInArgs\[(.*)\]$");
                        Match match = PlugInArgsRegex.Match(targetName);
                        if (match.Success && match.Groups[1].Captures.Count == 1)
                        {
                            //if it calls for modifying the PlugInArgs, then do that and continue the loop
                            string plugInArgs = ((XmlElement)processNode).GetAttribute("PlugInArgs");
                            log.Debug("Setting W/F Plugin Argument Deployment Variant: " + match.Groups[1].Captures[0].Value + "=" + dv.GetValue());
                            string replacedPluginArgs = substitutePluginArgument(plugInArgs, match.Groups[1].Captures[0].Value, dv.GetValue());
                            ((XmlElement)processNode).SetAttribute("PlugInArgs", replacedPluginArgs);
                        }
                    }
                }
                else if (dv.Source.Equals("Swimlane"))
                {
                    XmlNode activityNode = workflowNode.SelectSingleNode(sourceXPath);
                    if (activityNode != null)
                    {
                        if (targetName.Equals("Role"))
                        {
                            log.Debug("Setting S/L Deployment Variant: " + dv);
                            ((XmlElement)activityNode).SetAttribute("Role", dv.GetValue());
                        }
                        else if (targetName.Equals("User"))
                        {
                            log.Debug("Setting S/L Deployment Variant: " + dv);
                            ((XmlElement)activityNode).SetAttribute("User", dv.GetValue());
                        }
                        else
                        {
                            // The target prefix is RoleResolutionArgs, while the attribute being
                            // edited is named RoleResolutionArguments.
                            Regex RoleResArgsRegex = new Regex(@"^RoleResolutionArgs\[(.*)\]$");
                            Match match = RoleResArgsRegex.Match(targetName);
                            if (match.Success && match.Groups[1].Captures.Count == 1)
                            {
                                //if it calls for modifying the RoleResolutionArguments, then do that and continue the loop
                                string rraText = ((XmlElement)activityNode).GetAttribute("RoleResolutionArguments");
                                log.Debug("Setting S/L Role Resolution Argument Variant: " + match.Groups[1].Captures[0].Value + " = " + dv.GetValue());
                                string replacedArgs = substitutePluginArgument(rraText, match.Groups[1].Captures[0].Value, dv.GetValue());
                                ((XmlElement)activityNode).SetAttribute("RoleResolutionArguments", replacedArgs);
                            }
                        }
                    }
                }
                else
                { //ignore for now - we don't have other variant sources defined
                }
            } //for each variant
        }

        /// <summary>
        /// Splits the argument list on ',' and each entry on '=' after trimming its quotes. Every
        /// entry with exactly one '=' is re-quoted, and its value is replaced when its name matches
        /// exactly. Example: "\"url=a\",id=5" with argument url and value b gives
        /// "\"url=b\",\"id=5\"". Entries without exactly one '=' are kept untouched, and an empty
        /// input comes back empty.
        /// </summary>
        private string substitutePluginArgument(string plugInArgs, string argument, string value)
        {
            string[] argsA = plugInArgs.Split(',');
            for (int i = 0; i < argsA.Length; i++)
            {
                string[] parts = argsA[i].Trim('\"').Split('=');
                if (parts.Length == 2)
                {
                    if (parts[0].Equals(argument))
                    {
                        parts[1] = value; //save the replacement value
                    }
                    argsA[i] = "\"" + String.Join("=", parts) + "\"";
                }
            } //for each name value pair

            return String.Join(",", argsA);
        }

        /// <summary>
        /// Lowercases the URL, turns backslashes into slashes and cuts every .aspx page back to the
        /// preceding '/'. For Srv\sites\a\default.aspx the result is srv/sites/a/, and the loop
        /// repeats while any ".aspx" remains.
        /// </summary>
        private string CleanupURL(string theUrl)
        {
            theUrl = theUrl.ToLower();
            theUrl = theUrl.Replace(@"\", "/");
            while (theUrl.IndexOf(@".aspx") != -1)
            {
                theUrl = theUrl.Substring(0, theUrl.IndexOf(@".aspx"));
                while (theUrl.EndsWith(@"/") == false && theUrl.Length > 0)
                {
                    theUrl = theUrl.Substring(0, theUrl.Length - 1);
                }
            }
            return theUrl;
        }
        /// <summary>
        /// Creates a WFServices proxy for the workflow web service, using the given credentials or those of the current user.
        /// </summary>
        /// <param name="spSiteUrl">String representing the location of the SharePoint Server.</param>
        /// <returns>The configured WFServices proxy.</returns>
        public ComposerFormPackager.WFServices.WFServices GetServicesObject(string domain, string user, string pw, string spSiteUrl, string appUrl)
        {
            ComposerFormPackager.WFServices.WFServices objWFServices = new ComposerFormPackager.WFServices.WFServices();
            objWFServices.Timeout = Utils.getWFServicesTimeout();
            // The endpoint comes from ServicesUrl, which prefers the app URL and otherwise uses
            // the SharePoint site.
            objWFServices.Url = ServicesUrl(appUrl, spSiteUrl);

            // use the credentials provided in the deployment, or for the current user 
            if (user.Length > 0 && pw.Length > 0 && domain.Length > 0)
            {
                objWFServices.Credentials = GetCredentials(user, pw, domain, spSiteUrl, appUrl);
            }
            else
            {
                object _creds = null;
                // Session caching applies only inside an ASP.NET request that has session state;
                // elsewhere the default network credentials are used on every call.
                bool hasSession = HttpContext.Current != null && HttpContext.Current.Session != null;
                if (hasSession)
                {
                    _creds = HttpContext.Current.Session["ComposernetCredentials"];
                }
                if (_creds == null)
                {
                    objWFServices.Credentials = CredentialCache.DefaultNetworkCredentials;
                    if (hasSession)
                    {
                        HttpContext.Current.Session["ComposernetCredentials"] = objWFServices.Credentials;
                    }
                }
                else
                {
                    objWFServices.Credentials = (ICredentials)_creds;
                }
            }

            if (!String.IsNullOrEmpty(appUrl))
            {
                objWFServices.PreAuthenticate = true;
                objWFServices.Proxy = WebRequest.DefaultWebProxy;
            }

            return objWFServices;
        }

        public string ServicesUrl(string appUrl, string theSiteURL)
        {
            string url = CleanupURL(string.IsNullOrEmpty(appUrl) ? theSiteURL : appUrl);
            string theWSURL;
            if (!String.IsNullOrEmpty(appUrl))
            {
                string hostUrl = HttpUtility.UrlEncode(CleanupURL(theSiteURL));
                theWSURL = String.Format(CultureInfo.InvariantCulture, "/WFWebService/WFServices.asmx?SPHostUrl={0}&SPAppWebUrl={0}", hostUrl);
            }
            else
            {
                theWSURL = "/_vti_bin/WFServices.asmx";
            }

            StringBuilder objServiceUrl = new StringBuilder(url);
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                objServiceUrl.Insert(0, "http://");
            }

            if (!url.EndsWith(theWSURL, StringComparison.OrdinalIgnoreCase))
            {
                // Dropping the trailing '/' avoids a double slash; it stays correct after the
                // scheme insert because only the end of the builder is touched.
                if (url.EndsWith("/")) objServiceUrl.Remove(objServiceUrl.Length - 1, 1);

                objServiceUrl.Append(theWSURL);
            }

            return objServiceUrl.ToString();
        }

        /// <summary>
        /// Without an app URL this returns the plain domain credential. With one, it first asks the
        /// service for an app redirect using default credentials; an empty redirect falls back to
        /// the domain credential. Otherwise an app token from SVOAuth.Helper.GetSPAppToken is
        /// exchanged for an access token, which is returned as a Basic credential for the service
        /// URL, with the token as user name and "ws" as password.
        /// </summary>
        public ICredentials GetCredentials(string user, string pw, string domain, string siteurl, string appUrl)
        {
            if (!string.IsNullOrEmpty(appUrl))
            {
                string wsUrl = ServicesUrl(appUrl, siteurl);
                ComposerFormPackager.WFServices.WFServices svc = new ComposerFormPackager.WFServices.WFServices();
                svc.Proxy = WebRequest.DefaultWebProxy;
                svc.Url = wsUrl;
                svc.Credentials = CredentialCache.DefaultCredentials;
                svc.PreAuthenticate = false;

                string redirUrl = null;
                try
                {
                    redirUrl = svc.GetAppRedirect();
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }


                if (string.IsNullOrEmpty(redirUrl))
                {
                    return new NetworkCredential(user, pw, domain);
                }

                string appToken = SVOAuth.Helper.GetSPAppToken(siteurl, redirUrl, user, pw, domain);

                string accToken = svc.GetAccessToken(appToken);

                NetworkCredential creds = new NetworkCredential(accToken, "ws");

                Uri uri = new Uri(wsUrl);
                return creds.GetCredential(uri, "Basic");
            }

            else
            {
                return new NetworkCredential(user, pw, domain);
            }
        }

        /// <summary>
        /// Writes each script's Base64 Content to tempDir/transaction/&lt;name&gt; and emits one
        /// TransactionScript per ScriptMapping child. A script with no mappings produces no
        /// entries, and three mappings produce three entries sharing one file path. If the file
        /// cannot be written the path becomes null, but the mappings are still turned into scripts.
        /// </summary>
        private List<TransactionScript> loadTransactionScripts(XmlNodeList nodes, string tempDir)
        {
            List<TransactionScript> scriptList = new List<TransactionScript>();
            string dir = Path.Combine(tempDir, "transaction");
            Directory.CreateDirectory(dir);

            // Get the transaction scripts
            for (int i = 0; i < nodes.Count; ++i)
            {
                XmlElement txScript = (XmlElement)nodes.Item(i);
                string path = Path.Combine(dir, txScript.GetAttribute("name"));
                try
                {
                    File.Create(path).Close();
                    File.WriteAllBytes(path, Convert.FromBase64String(txScript.SelectSingleNode("Content").InnerText));
                }
                catch (Exception e)
                {
                    log.ErrorException("Error saving TxR file!", e);
                    path = null;
                }

                XmlNodeList mappings = txScript.SelectNodes("ScriptMapping");
                if (mappings != null && mappings.Count > 0)
                {
                    foreach (XmlElement mapping in mappings)
                    {
                        string name = mapping.GetAttribute("name");
                        ScriptMapping mapJson = JsonConvert.DeserializeObject<ScriptMapping>(mapping.InnerText);
                        string description = mapJson.Description;                        
                        // RePublish is read from the script node, not from the mapping, so every
                        // mapping of one script gets the same flag.
                        bool rePublish = getBoolNodeValue(txScript, "RePublish", false);

                        TransactionScript script = new TransactionScript(path, name, description, rePublish);

                        scriptList.Add(script);
                    }
                }
            }

            return scriptList;
        }

        /// <summary>
        /// Works like the transaction loader, writing into a "query" subdirectory. Per-script
        /// settings default to usage level 1, no republish, no cache and a timeout of 0 when their
        /// child elements are absent or empty.
        /// </summary>
        private List<QueryScript> loadQueryScripts(XmlNodeList nodes, string tempDir)
        {
            List<QueryScript> scriptList = new List<QueryScript>();
            string dir = Path.Combine(tempDir, "query");
            Directory.CreateDirectory(dir);

            // Get the query scripts
            for (int i = 0; i < nodes.Count; ++i)
            {
                XmlElement qsqScript = (XmlElement)nodes.Item(i);
                string path = Path.Combine(dir, qsqScript.GetAttribute("name"));
                try
                {
                    File.Create(path).Close();
                    File.WriteAllBytes(path, Convert.FromBase64String(qsqScript.SelectSingleNode("Content").InnerText));
                }
                catch (Exception e)
                {
                    log.ErrorException("Error saving QsQ file!", e);
                    path = null;
                }

                XmlNodeList mappings = qsqScript.SelectNodes("ScriptMapping");
                if (mappings != null && mappings.Count > 0)
                {
                    foreach (XmlElement mapping in mappings)
                    {
                        string name = mapping.GetAttribute("name");
                        ScriptMapping mapJson = JsonConvert.DeserializeObject<ScriptMapping>(mapping.InnerText);
                        string description = mapJson.Description;
                        // The integer is cast straight to the SystemUsageLevel enum, so a number
                        // outside its defined members is kept as is.
                        SystemUsageLevel usageLevel = (SystemUsageLevel)getIntNodeValue(qsqScript, "SystemUsageLevel", 1);
                        bool rePublish = getBoolNodeValue(qsqScript, "RePublish", false);
                        bool enableCache = getBoolNodeValue(qsqScript, "EnableCache", false);
                        int timeout = getIntNodeValue(qsqScript, "Timeout", 0);

                        QueryScript script = new QueryScript(path, name, description, rePublish, usageLevel, enableCache, timeout);

                        scriptList.Add(script);
                    }
                }
            }

            return scriptList;
        }

        /// <summary>
        /// Writes each WSDL as UTF-8 text under tempDir/webservice, prefixed with an XML
        /// declaration, and emits one ThirdPartyWebservice per ScriptMapping. Each entry carries
        /// the user name, domain, password and Windows-authentication flag from the mapping's JSON.
        /// </summary>
        private List<ThirdPartyWebservice> loadWebServices(XmlNodeList nodes, string tempDir)
        {
            List<ThirdPartyWebservice> systemList = new List<ThirdPartyWebservice>();
            string dir = Path.Combine(tempDir, "webservice");
            Directory.CreateDirectory(dir);

            // Get the webservices
            for (int i = 0; i < nodes.Count; ++i)
            {
                XmlElement tpScript = (XmlElement)nodes.Item(i);
                string path = Path.Combine(dir, tpScript.GetAttribute("name"));

                try
                {
                    StreamWriter stream = new StreamWriter(path, false, Encoding.UTF8);
                    XmlNode contentNode = tpScript.SelectSingleNode("Content");
                    stream.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
                    // Content's InnerText is written as is, so any declaration already inside it
                    // would follow the one written above.
                    stream.Write(contentNode.InnerText);

                    stream.Flush();
                    stream.Close();
                }
                catch (Exception e)
                {
                    log.ErrorException("Error saving WSDL file!", e);
                    path = null;
                }

                XmlNodeList mappings = tpScript.SelectNodes("ScriptMapping");
                if (mappings != null && mappings.Count > 0)
                {
                    foreach (XmlElement mapping in mappings)
                    {
                        string name = mapping.GetAttribute("name");
                        ScriptMapping mapJson = JsonConvert.DeserializeObject<ScriptMapping>(mapping.InnerText);
                        string description = mapJson.Description;
                        string username = mapJson.Username;
                        string domain = mapJson.Domain;
                        string password = mapJson.Password;
                        bool winCredentials = mapJson.IsWindowsAuthentication;


                        ThirdPartyWebservice script = new ThirdPartyWebservice(name, path, "", true, username, password, domain, winCredentials);

                        systemList.Add(script);
                    }
                }
            }

            return systemList;
        }

        /// <summary>
        /// Returns the default when the child element is missing or empty; otherwise bool.Parse
        /// accepts "true" or "false" in any case and throws on anything else, such as "1" or "yes".
        /// </summary>
        private bool getBoolNodeValue(XmlNode node, string childNode, bool defaultValue)
        {
            bool retValue = defaultValue;
            XmlElement boolTxt = (XmlElement)node.SelectSingleNode(childNode);
            if (boolTxt != null)
            {
                string val = boolTxt.InnerText;
                if (val != null && val.Length > 0)
                {
                    retValue = bool.Parse(val);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Returns the default when the child element is missing or empty; otherwise int.Parse uses
        /// the current culture and throws on non-numeric or out-of-range text.
        /// </summary>
        private int getIntNodeValue(XmlNode node, string childNode, int defaultValue)
        {
            int retValue = defaultValue;
            XmlElement intTxt = (XmlElement)node.SelectSingleNode(childNode);
            if (intTxt != null)
            {
                string val = intTxt.InnerText;
                if (val != null && val.Length > 0)
                {
                    retValue = int.Parse(val);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Returns the database id for a name template based on a result set of name templates.
        /// </summary>
        /// <param name="ntData">DataSet returned from retrieveNameTemplates()</param>
        /// <param name="name">String representing the fully qualified name of a name template for which to return the id.</param>
        /// <returns>A long representing the id of the name template or -1 if is not found.</returns>
        public static long getNameTemplateId(DataSet ntData, string name)
        {
            if (ntData == null) return -1;

            if (ntData.Tables.Count != 1) return -1;

            DataTable ntTable = ntData.Tables[0];

            for (int i = 0; i < ntTable.Rows.Count; ++i)
            {
                if (ntTable.Rows[i]["Name"].Equals(name))
                {
                    return (long)ntTable.Rows[i]["ID"];
                }
            }

            return -1;
        }

        #region Decryptions

        /// <summary>
        /// Decrypts Base64 input with AES-256 in CBC mode with PKCS7 padding, using a key and IV
        /// fixed in this method, and reads the plaintext as ASCII. Any failure, including null or
        /// malformed Base64 or bad padding, is logged and yields an empty string instead of an
        /// exception.
        /// </summary>
        private string AES_decrypt(string encrypted)
        {
            try
            {
                // The key must encode to 32 bytes and the IV to 16 for the sizes set below; other
                // lengths make the Key or IV assignment throw, and the method then returns the
                // empty string.
                byte[] key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_AES_KEY_XXX");
                byte[] IV = Encoding.UTF8.GetBytes("REPLACE_WITH_IV_");
                byte[] cipherBytes = Convert.FromBase64String(encrypted);

                using (var aesCryptoServiceProvider = new System.Security.Cryptography.AesCryptoServiceProvider())
                {
                    aesCryptoServiceProvider.BlockSize = 128;
                    aesCryptoServiceProvider.KeySize = 256;
                    aesCryptoServiceProvider.Mode = CipherMode.CBC;
                    aesCryptoServiceProvider.Padding = PaddingMode.PKCS7;
                    aesCryptoServiceProvider.Key = key;
                    aesCryptoServiceProvider.IV = IV;

                    var clearBytes = aesCryptoServiceProvider.CreateDecryptor(aesCryptoServiceProvider.Key, aesCryptoServiceProvider.IV).TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);

                    // ASCII decoding turns every byte above 127 into '?', so only ASCII passwords
                    // round-trip unchanged.
                    return Encoding.ASCII.GetString(clearBytes);
                }
            }
            catch (Exception e)
            {
                log.ErrorException("Error in AES_decrypt", e);
                return "";
            }
        }
        #endregion Decryptions

        /// <summary>
        /// Builds a proxy from the profile's SPSite and WorkflowAppUrl variants with empty explicit
        /// credentials, so session-cached or default network credentials apply. It then returns
        /// whatever the service's GetCamlQuery gives for the site, list and query.
        /// </summary>
        public string getCamlQuery(string site, string list, string query, DeploymentProfile dp)
        {
            string retVal = string.Empty;
            string spsite = string.Empty;
            if (dp.DeploymentVariants.ContainsKey("SPSite")) spsite = (string)dp.DeploymentVariants["SPSite"].GetValue();

            string appURL = string.Empty;
            if (dp.DeploymentVariants.ContainsKey("WorkflowAppUrl")) appURL = (string)dp.DeploymentVariants["WorkflowAppUrl"].GetValue();

            ComposerFormPackager.WFServices.WFServices svc = this.GetServicesObject(string.Empty, string.Empty, string.Empty, spsite, appURL);
            retVal = svc.GetCamlQuery(site, list, query);

            return retVal;
        }

    }
}
