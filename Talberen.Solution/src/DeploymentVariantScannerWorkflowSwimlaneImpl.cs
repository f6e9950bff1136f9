/*
 * Finds variants in every workflow participant. For each one, it checks the Role and User
 * attributes and adds a swimlane executor for each attribute that holds a non-empty value. The
 * executor records an XPath that selects the participant by name, the attribute name, and the
 * current value as its default, so SetValue can later rewrite that attribute.
 */
using System;
using System.Xml;
using System.Collections;
namespace Talberen.Solution

{
    /// <summary>

    /// Scanner for variants in the files

    /// </summary>

    public class DeploymentVariantScannerWorkflowSwimlaneImpl : IDeploymentVariantScanner

    {
        public DeploymentVariantScannerWorkflowSwimlaneImpl()
        {
        }

        public void Scan(SolutionModel theSolutionModel, ArrayList theVariantContainer)
        {
            XmlDocument myWorkflowDocument = new XmlDocument();
            myWorkflowDocument.Load(theSolutionModel.GetWorkflowPath().FullName);

            string path = "/HomeNet/Process/Participant";
            XmlNodeList myNodeList = myWorkflowDocument.SelectNodes(path);
            string attributes = "Role,User";
            foreach (XmlNode myObjectNode in myNodeList)
            {
                string swimLaneName = myObjectNode.Attributes["Name"].Value;
                string quote = swimLaneName.Contains("'") ? "\"" : "'";
                // The path selects by participant name, so participants sharing a name share one
                // path. The executor's SelectSingleNode would then reach the first of them.
                string objectPath = path + "[(@Name=" + quote + swimLaneName + quote + ")]";
                foreach (string attribute in attributes.Split(',' ))
                {
                    DeploymentVariant variantRole = CheckAttribute(attribute, swimLaneName, myObjectNode, objectPath);
                    if (variantRole != null)
                    {
                        theVariantContainer.Add(variantRole);
                    }
                }
            }
        }

        private DeploymentVariantExecutorWorkflowSwimlaneImpl CheckAttribute(String theAttributeName, String theSwimLaneName, XmlNode theNode, string thePath)
        {
            DeploymentVariantExecutorWorkflowSwimlaneImpl deploymentVariant = null;
            string value = theNode.Attributes[theAttributeName].Value;
            // Empty values produce no variant, so only attributes with content reach the
            // container.
            if (!string.IsNullOrEmpty(value))
            {
                deploymentVariant = new DeploymentVariantExecutorWorkflowSwimlaneImpl(thePath, theAttributeName, String.Format(MelriTro.Solution.Properties.Resources.SwimlaneAttributeDetail, theAttributeName, theSwimLaneName), String.Format(MelriTro.Solution.Properties.Resources.SwimlaneAttributeSummary, theSwimLaneName), value, (" " + theSwimLaneName));
            }
            return deploymentVariant;
        }

    }

}
