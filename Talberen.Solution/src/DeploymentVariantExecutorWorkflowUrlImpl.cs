/*
 * Sets one attribute on a single workflow node chosen by XPath. It writes either the temporary
 * workflow copy or, when isTemp is false, the solution's own workflow file. The scanner supplies
 * the XPath and attribute name, and the signature is built from the source, path and attribute.
 */
using System;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Talberen.Solution
{
    public class DeploymentVariantExecutorWorkflowUrlImpl : DeploymentVariantExecutor
    {
        private string path;
        private string attribute;

        public DeploymentVariantExecutorWorkflowUrlImpl()
        {
        }

        public DeploymentVariantExecutorWorkflowUrlImpl(string thePath, string theAttribute, 
            string theSummary, string theDetail, string theDefaultValue):
            base(theSummary, theDetail, theDefaultValue, DeploymentVariantSource.Workflow.ToString())
        {
            this.path = thePath;
            this.attribute = theAttribute;
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string Attribute
        {
            get { return attribute; }
            set { attribute = value; }
        }

        /// <summary>
        /// Defaults to the temporary workflow copy.
        /// </summary>
        internal override void SetValue(SolutionModel theSolutionModel, string theValue)
        {
            this.SetValue(theSolutionModel, theValue, true);
        }
		internal override void SetValue(SolutionModel theSolutionModel, string theValue,bool isTemp)
		{
			string workflowPath=string.Empty;;
			if(isTemp)// if request is coming from Deploy setting modal window then we want to save values to temp location instead of orignal solution file
			{
				workflowPath = theSolutionModel.GetTempWorkflowPath().FullName;
			}
			else//if request is Data only Screen deployment then we want to update and save changes to orginal solution.
			{
				workflowPath = theSolutionModel.GetWorkflowPath().FullName;
			}
			
			
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(workflowPath);
            XmlNode nodeToUpdate = xmlDocument.SelectSingleNode(path);
            // A missing node leaves the file unwritten. A node that is present must already carry
            // the attribute, since the indexer yields null for an absent one.
            if (nodeToUpdate != null)
            {
                nodeToUpdate.Attributes[attribute].Value = theValue;
                // The whole document is serialized again and replaces the file content.
                string xml = SolutionUtility.GetString(xmlDocument, true);
                File.WriteAllText(workflowPath, xml);
            }
        }

        /// <summary>
        /// The same source, path and attribute always give the same signature.
        /// </summary>
        public override string GetSignature()
        {
            return SolutionUtility.GetHexSignature(GetSource().ToString() + path + attribute);
        }
    }
}
