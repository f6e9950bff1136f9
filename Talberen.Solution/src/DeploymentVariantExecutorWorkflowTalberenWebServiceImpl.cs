/*
 * Treats the Wsdl attribute of a workflow web-service node as a deployment variant. Its summary
 * holds the script name. DeploymentProfile.UpdateScriptVariant reads that name to find a .txr
 * transaction or .qsq query script, then stores that script's WsdlUrl as this variant's entry.
 * SetValue loads the workflow file, by default the temporary copy, sets the attribute on the node
 * at path and writes the file back.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;

namespace Talberen.Solution
{
    public class DeploymentVariantExecutorWorkflowTalberenWebServiceImpl : DeploymentVariantExecutor
    {
        private string path;
        private string attribute;

        public DeploymentVariantExecutorWorkflowTalberenWebServiceImpl()
        {
        }

        public DeploymentVariantExecutorWorkflowTalberenWebServiceImpl(string thePath, string theAttribute, string theSummary, string theDetail, string theDefaultValue) : base(theSummary, theDetail, theDefaultValue, DeploymentVariantSource.Workflow.ToString())
        {
            
            this.path = thePath;
            this.attribute = theAttribute;
        }

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        public string Attribute
        {
            get
            {
                return attribute;
            }
            set
            {
                attribute = value;
            }
        }

        /// <summary>
        /// The two-argument form always edits the temporary workflow copy.
        /// </summary>
        internal override void SetValue(SolutionModel theSolutionModel, string theValue)
        {
            SetValue(theSolutionModel, theValue, true);
        }

        internal override void SetValue(SolutionModel theSolutionModel, string theValue, bool isTemp)
        {
            string fullName = string.Empty;
            if (isTemp)
                fullName = theSolutionModel.GetTempWorkflowPath().FullName;
            else
                fullName = theSolutionModel.GetWorkflowPath().FullName;

            XmlDocument myDocument = new XmlDocument();
            myDocument.Load(fullName);
            XmlNode myNode = myDocument.SelectSingleNode(path);
            if ((myNode != null))
            {
                // Unlike the swimlane executor, this writes even when the value is unchanged. The
                // attribute must already exist on the node.
                myNode.Attributes[attribute].Value = theValue;
                string myDocAsString = SolutionUtility.GetString(myDocument, true);
                File.WriteAllText(fullName, myDocAsString);
            }
        }

        /// <summary>
        /// Source, path and attribute alone form the key; the script name in the summary does not
        /// affect it.
        /// </summary>
        public override string GetSignature()
        {
            return SolutionUtility.GetHexSignature(GetSource().ToString() + path + attribute);
        }

    }
}
