/*
 * Offers up to four site attributes of the workflow's /HomeNet/Process element as deployment
 * variants, each paired with its own summary and detail resources. Every variant targets the same
 * XPath and differs only in the attribute name, so the URL executor later rewrites just that
 * attribute.
 */
using System.Xml;
using System.Collections;
using System.IO;

namespace Talberen.Solution
{
    public class DeploymentVariantScannerWorkflowUrlImpl : IDeploymentVariantScanner
    {

        public void Scan(SolutionModel theSolutionModel, ArrayList theVariantContainer)
        {
            string workflow = File.ReadAllText(theSolutionModel.GetWorkflowPath().FullName);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(workflow);

            string xpath = "/HomeNet/Process";

            string attribute = "SPSite";
            // The workflow must have a Process element under HomeNet; the attribute lookups below
            // assume the node exists.
            XmlNode nodeList = xmlDocument.SelectSingleNode(xpath);
            string val = nodeList.Attributes[attribute] != null ? nodeList.Attributes[attribute].Value : null;
            // SPSite is offered whenever the attribute exists, even when it is empty. The three
            // attributes below need a non-empty value.
            if (val != null)
            {
                DeploymentVariant variant = new DeploymentVariantExecutorWorkflowUrlImpl(xpath, attribute,
                   MelriTro.Solution.Properties.Resources.SPSiteSummary, MelriTro.Solution.Properties.Resources.SPSiteDetail, val);
                theVariantContainer.Add(variant);
            }
            
            // For the remaining attributes, absent and empty values are treated alike: neither
            // adds a variant.
            attribute = "SharePointTaskListSite";
            val = nodeList.Attributes[attribute] != null ? nodeList.Attributes[attribute].Value : null;
            if (val != null && val.Length > 0)
            {
                DeploymentVariant variant = new DeploymentVariantExecutorWorkflowUrlImpl(xpath, attribute,
                   MelriTro.Solution.Properties.Resources.SharePointTaskListSiteSummary, MelriTro.Solution.Properties.Resources.SharePointTaskListSiteDetail, val);
                theVariantContainer.Add(variant);
            }

            attribute = "ZenteVexStatusListSite";
            val = nodeList.Attributes[attribute] != null ? nodeList.Attributes[attribute].Value : null;
            if (val != null && val.Length > 0)
            {
                DeploymentVariant variant = new DeploymentVariantExecutorWorkflowUrlImpl(xpath, attribute,
                   MelriTro.Solution.Properties.Resources.ZenteVexStatusListSiteSummary, MelriTro.Solution.Properties.Resources.ZenteVexStatusListSiteDetail, val);
                theVariantContainer.Add(variant);
            }

            attribute = "AutoAttachedDocumentSite";
            val = nodeList.Attributes[attribute] != null ? nodeList.Attributes[attribute].Value : null;
            if (val != null && val.Length > 0)
            {
                DeploymentVariant variant = new DeploymentVariantExecutorWorkflowUrlImpl(xpath, attribute,
                   MelriTro.Solution.Properties.Resources.AutoAttachedDocumentSiteSummary, MelriTro.Solution.Properties.Resources.AutoAttachedDocumentSiteDetail, val);
                theVariantContainer.Add(variant);
            }
            
        }

    }
}
