/*
 * Holds a workflow definition file path and the XML text read from that file. The path constructor
 * reads the file once, and setting either property later neither rereads nor rewrites anything, so
 * the two values can diverge.
 */
using System.IO;
using MelriTro.Solution.Properties;
using System.Xml.Serialization;


namespace Talberen.Solution
{
    public class WorkflowModel
    {
        private string workflowDefinitionFilePath;
        private string workflowXml;

        public WorkflowModel(string theWorkflowDefinitionFilePath)
        {
            System.Diagnostics.Debug.Assert(theWorkflowDefinitionFilePath != null, "Workflow file cannot be null.");
            System.Diagnostics.Debug.Assert(new FileInfo(theWorkflowDefinitionFilePath).Exists, "Workflow file must exist.");

            this.workflowDefinitionFilePath = theWorkflowDefinitionFilePath;
            this.workflowXml = SolutionUtility.ReadFile(this.workflowDefinitionFilePath);
        }

        /// <summary>
        /// Leaves both fields null until they are set.
        /// </summary>
        public WorkflowModel()
        {
        }

        public string WorkflowDefinitionFilePath
        {
            get { return this.workflowDefinitionFilePath; }
            set { this.workflowDefinitionFilePath = value; }
        }

        public string WorkflowXml
        {
            get { return this.workflowXml; }
            set { this.workflowXml = value; }
        }
    }

}
