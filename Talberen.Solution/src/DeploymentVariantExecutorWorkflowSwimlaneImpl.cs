/*
 * Treats one attribute of a workflow participant, such as Role or User, as a deployment variant.
 * The swimlane scanner builds it with an XPath that selects the participant by name, plus the
 * attribute name. GetSignature hashes source, path and that name for DeploymentProfile's lookup.
 * SetValue loads the workflow file, by default the temporary copy, and writes the attribute only
 * when its value actually differs.
 */
using System.Xml;
using System.IO;
namespace Talberen.Solution
{
    public class DeploymentVariantExecutorWorkflowSwimlaneImpl : DeploymentVariantExecutor
    {
        private string path;
        private string name;

        public DeploymentVariantExecutorWorkflowSwimlaneImpl()
        {
        }

        public DeploymentVariantExecutorWorkflowSwimlaneImpl(string thePath, string theName, string theSummary, string theDetail, string theDefaultValue, string AdditionalSourceInfo) : base(theSummary, theDetail, theDefaultValue, DeploymentVariantSource.Swimlane.ToString())
        {
        
            this.path = thePath;
            this.name = theName;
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

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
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
                // Equal values are skipped so the file is not rewritten when nothing changes. The
                // node must carry the named attribute.
                if (myNode.Attributes[Name].Value != theValue)
                {
                    myNode.Attributes[Name].Value = theValue;
                    string myDocAsString = SolutionUtility.GetString(myDocument, true);
                    File.WriteAllText(fullName, myDocAsString);
                }
            }
        }

        /// <summary>
        /// The attribute name, not its value, goes into the signature, so the key stays stable when
        /// the value is edited.
        /// </summary>
        public override string GetSignature()
        {
            return SolutionUtility.GetHexSignature(GetSource().ToString() + path + name);
        }

    }
}
