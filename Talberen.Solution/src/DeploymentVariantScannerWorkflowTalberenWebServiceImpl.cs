/*
 * Finds each web-service node under the workflow's TalberenWebServices element that has a Wsdl
 * attribute, and adds a web-service executor for it. The executor gets the node's own XPath, the
 * ScriptName as summary and the current Wsdl text as default. Nodes without Wsdl are skipped, and
 * a missing Name or ScriptName becomes an empty string.
 */
using System;
using System.IO;
using System.Xml;

namespace Talberen.Solution
{
    /// <summary>
    /// Scanner for variants in the files
    /// </summary>
    public class DeploymentVariantScannerWorkflowTalberenWebServiceImpl : IDeploymentVariantScanner
    {
        public void Scan(SolutionModel theSolutionModel, System.Collections.ArrayList theVariantContainer)
        {
            string strWorkFlowXml;
            strWorkFlowXml = File.ReadAllText(theSolutionModel.GetWorkflowPath().FullName);
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(strWorkFlowXml);

            string path = "/HomeNet/Process/TalberenWebServices/WebService";
            string attribute = "Wsdl";
            XmlNodeList myProcessNodeList = xDoc.SelectNodes(path);
            foreach (XmlNode myProcessNode in myProcessNodeList)
            {
                string value = myProcessNode.Attributes[attribute] != null ? myProcessNode.Attributes[attribute].Value : null;
                if (value != null)
                {

                    // path is reused here: after the query it holds this node's own XPath, which
                    // the executor stores.
                    path = SolutionUtility.GetXPath(myProcessNode, true);
                    String name = "";
                    if (myProcessNode.Attributes["Name"] != null)
                        name = myProcessNode.Attributes["Name"].Value;

                    String scriptName = "";
                    if (myProcessNode.Attributes["ScriptName"] != null)
                        scriptName = myProcessNode.Attributes["ScriptName"].Value;

                    // The summary receives ScriptName, which UpdateScriptVariant matches by its
                    // .txr or .qsq ending.
                    DeploymentVariant variant = new DeploymentVariantExecutorWorkflowTalberenWebServiceImpl(path, attribute, scriptName, String.Format(MelriTro.Solution.Properties.Resources.TalberenWebServiceDetail, name), value);
                    theVariantContainer.Add(variant);
                }
            }
        }
    }
}
